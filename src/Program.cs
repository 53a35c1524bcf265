/*
 * Copies four command-line arguments (name, registry key, prefix, info path) into an InstallInfo,
 * attaches it to the form and shows the form modally.
 */
using System;
using VAPSeirialChanger;
class Program
{
    static void Main(string[] args)
    {
        SerialChangerForm scf = new SerialChangerForm();
        InstallInfo ii = new InstallInfo();
        if (args.Length < 4)
        {
            Environment.Exit(1);
            return;
        }
        ii.name = args[0];
        ii.regKey = args[1];
        ii.prefix = args[2];
        ii.infoPath = args[3];
        scf.addApp(ii);

        scf.ShowDialog();
    }
}
