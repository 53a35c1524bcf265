/*
 * Checks how the program starts and exits. Run under mono with too few arguments, it must return
 * exit code 1. A dialog opened through Harness.Open must show the product name in its title text
 * and labels, and mark both install and license with × when the registry key was never created.
 * Clicking the exit button must dispose the dialog.
 */
using System.Windows.Forms;
using Xunit;

namespace VAPSeirialChanger.Tests
{
    /// <summary>
    /// Jobs 1 (start) and 5 (exit).
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FewerThanFourArgumentsExitWithCodeOne()
        {
            string exe = typeof(SerialChangerForm).Assembly.Location;
            // Only three product arguments follow the assembly path here, one short of four.
            Assert.Equal(1, Harness.Run("mono", exe, Harness.GroupAName, Harness.NewRegKey(), "VM"));
        }

        [Fact]
        public void AddAppShowsTheNameAndCrossesForAMissingKey()
        {
            InstallInfo ii;
            using (SerialChangerForm form = Harness.Open(Harness.GroupAName, Harness.NewRegKey(), "VM", "/tmp/none.info", out ii))
            {
                Assert.Equal("シリアルID更新ツール", form.Text);
                Assert.Equal(Harness.GroupAName + " の シリアルID を更新します。", Harness.Find<Label>(form, "ChangeSerialLabel").Text);
                Assert.Equal(Harness.GroupAName, Harness.Find<Label>(form, "NameLabel").Text);
                // NewRegKey returns a new random path that nothing has written, so the key is
                // missing and both status labels read ×.
                Assert.Equal("×", Harness.Find<Label>(form, "InstallLabel").Text);
                Assert.Equal("×", Harness.Find<Label>(form, "LicenseLabel").Text);
            }
        }

        [Fact]
        public void ExitButtonClosesTheDialog()
        {
            InstallInfo ii;
            // The form is not wrapped in using, because the exit click itself is expected to
            // dispose it.
            SerialChangerForm form = Harness.Open(Harness.GroupAName, Harness.NewRegKey(), "VM", "/tmp/none.info", out ii);
            Harness.Find<Button>(form, "exitButton").PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}
