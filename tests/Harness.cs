using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The tests share Mono's registry and one group A installation, and each drives its own dialog.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VAPSeirialChanger.Tests
{
    /// <summary>
    /// Stand-in installations (stubs/install.sh, environment from stubs/env.sh) and the dialog as
    /// Program opens it.
    /// </summary>
    static class Harness
    {
        public const string GroupAName = "Visual Mining Studio";
        public const string GroupCName = "VAP Application Server";

        /// <summary>
        /// Mono reads group A's INFO key once a process, so every group A test installs here.
        /// </summary>
        public static readonly string GroupARoot = NewDirectory();

        public static string NewDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "vap-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        public static string NewRegKey()
        {
            return @"SOFTWARE\VAPSeirialChanger.Tests\" + Guid.NewGuid().ToString("N");
        }

        public static void Install(string root, string group, string regKey, string serial, string version)
        {
            string stubs = Environment.GetEnvironmentVariable("STUBS_DIR");
            Assert.True(stubs != null, "source stubs/env.sh first");
            Assert.Equal(0, Run("bash", Path.Combine(stubs, "install.sh"), root, group, regKey, serial, version));
        }

        public static int Run(string fileName, params string[] args)
        {
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Opens the dialog for the product as Program does, shown so that its buttons can be
        /// clicked.
        /// </summary>
        public static SerialChangerForm Open(string name, string regKey, string prefix, string infoPath, out InstallInfo ii)
        {
            SerialChangerForm form = new SerialChangerForm();
            ii = new InstallInfo();
            ii.name = name;
            ii.regKey = regKey;
            ii.prefix = prefix;
            ii.infoPath = infoPath;
            form.addApp(ii);
            form.Show();
            return form;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Answers the message boxes that open over the form, in order, from a timer; the queue
        /// is empty once each answer was given.
        /// </summary>
        public static Queue<DialogResult> Answer(Form form, params DialogResult[] answers)
        {
            Queue<DialogResult> queue = new Queue<DialogResult>(answers);
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                if (box != null && queue.Count > 0)
                {
                    box.DialogResult = queue.Dequeue();
                }
                if (queue.Count == 0)
                {
                    timer.Dispose();
                }
            };
            timer.Start();
            return queue;
        }
    }
}
