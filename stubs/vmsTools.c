/* Stand-in for the vendor license DLL, laid as vmsTools.dll and vmsTools64.dll: only the calls
   the code makes. CheckPasswd is a licence check and always refuses. SetLicenseInfo records what
   it is handed, one line a call, in SetLicenseInfo.txt beside this library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

int CheckPasswd(const char *ver, const char *regKey)
{
    return -1;
}

int SetLicenseInfo(const char *keyPath, const char *subKey, const char *label, int *maxUser,
                   const char *uname, const char *serial, const char *version, const char *period)
{
    Dl_info info;
    char path[4096];
    const char *slash;
    FILE *f;

    if (!keyPath || !*keyPath || !serial || !*serial)
        return 0;
    if (!dladdr((void *)SetLicenseInfo, &info))
        return 0;
    slash = strrchr(info.dli_fname, '/');
    snprintf(path, sizeof path, "%.*sSetLicenseInfo.txt",
             slash ? (int)(slash + 1 - info.dli_fname) : 0, info.dli_fname);
    if (!(f = fopen(path, "a")))
        return 0;
    fprintf(f, "%s\t%s\t%s\n", keyPath, label ? label : "", serial);
    fclose(f);
    return 1;
}
