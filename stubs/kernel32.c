/* Stand-in for kernel32: the three calls UnManagedDLL imports, which Linux lacks.
   Built as libkernel32.so, which Mono finds through LD_LIBRARY_PATH. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

void *LoadLibrary(const char *fileName)
{
    char *path = strdup(fileName), *p;
    void *module;
    /* Windows accepts '\' as a separator. */
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    module = dlopen(path, RTLD_NOW);
    free(path);
    return module;
}

void *GetProcAddress(void *module, const char *procName)
{
    return module ? dlsym(module, procName) : NULL;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
