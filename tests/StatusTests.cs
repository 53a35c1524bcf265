/*
 * Reads install status through Harness.Install, which runs install.sh to write a registry key and
 * files before the dialog is opened on that key. A group A install under the shared GroupARoot
 * shows ○ for installed, × for license and the written serial. A group C key installed with an
 * empty root shows × for installed and an empty serial, both in ii.serial and on SerialLabel.
 */
using System.Windows.Forms;
using Xunit;

namespace VAPSeirialChanger.Tests
{
    /// <summary>
    /// Job 2 (status), read through the stand-in installation.
    /// </summary>
    public class StatusTests
    {
        [Fact]
        public void InstalledProductShowsInstalledRefusedLicenseAndSerial()
        {
            string regKey = Harness.NewRegKey();
            // Group A installs must go under GroupARoot, since Mono reads group A's INFO key only
            // once per process.
            Harness.Install(Harness.GroupARoot, "A", regKey, "VM000-AAAAA-BBBBB-CCCCC", "8.1.2");
            InstallInfo ii;
            // The vendor DLL stand-in is loaded and its CheckPasswd always refuses.
            using (SerialChangerForm form = Harness.Open(Harness.GroupAName, regKey, "VM", "/tmp/none.info", out ii))
            {
                Assert.Equal("○", Harness.Find<Label>(form, "InstallLabel").Text);
                Assert.Equal("×", Harness.Find<Label>(form, "LicenseLabel").Text);
                Assert.Equal("VM000-AAAAA-BBBBB-CCCCC", Harness.Find<Label>(form, "SerialLabel").Text);
            }
        }

        [Fact]
        public void KeyWithoutRootDirShowsNotInstalledAndEmptySerial()
        {
            string regKey = Harness.NewRegKey();
            // An empty root argument still writes the key, but it points at no directory, so the
            // product counts as not installed.
            Harness.Install("", "C", regKey, "", "8.1.2");
            InstallInfo ii;
            using (SerialChangerForm form = Harness.Open(Harness.GroupCName, regKey, "VM", "/tmp/none.info", out ii))
            {
                Assert.Equal("×", Harness.Find<Label>(form, "InstallLabel").Text);
                Assert.Equal("", ii.serial);
                Assert.Equal("", Harness.Find<Label>(form, "SerialLabel").Text);
            }
        }
    }
}
