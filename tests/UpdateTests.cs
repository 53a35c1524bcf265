/*
 * Tests the serial check and the update flow. isValidSerial is called directly on an InstallInfo.
 * The other tests install a product, type into serialTextBox and check whether execButton is
 * enabled. Then they click it while Harness.Answer replies, in order, to the message boxes the
 * click opens. A successful update is checked in three places: the registry values, the
 * tab-separated line appended to Cmd/SetLicenseInfo.txt under the root, and the rebuilt request
 * file. When the request tool is missing, the request file and the stored serial must both be left
 * as they were.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace VAPSeirialChanger.Tests
{
    /// <summary>
    /// Jobs 3 (input check) and 4 (update), through the stand-in installation and tools.
    /// </summary>
    public class UpdateTests
    {
        const string OldSerial = "VM000-AAAAA-BBBBB-CCCCC";
        const string NewSerial = "VM123-ABCDE-12345-FGHIJ";

        [Fact]
        public void IsValidSerialRules()
        {
            // The assertions show five groups of five characters joined by hyphens, starting with
            // prefix and letters or digits only. For example, VM123-ABCD-12345-FGHIJK is rejected
            // although it has four groups, because its group lengths are 5, 4, 5 and 6.
            InstallInfo ii = new InstallInfo();
            ii.prefix = "VM";
            Assert.True(ii.isValidSerial(NewSerial));
            Assert.False(ii.isValidSerial("XM123-ABCDE-12345-FGHIJ"));
            Assert.False(ii.isValidSerial("VM123-ABCDE-12345"));
            Assert.False(ii.isValidSerial("VM123-ABCDE-12345-FGHIJ-KLMNO"));
            Assert.False(ii.isValidSerial("VM123-ABCD-12345-FGHIJK"));
            Assert.False(ii.isValidSerial("VM123-AB_DE-12345-FGHIJ"));
            // With an empty prefix, any first group is accepted, here ZZ999.
            ii.prefix = "";
            Assert.True(ii.isValidSerial("ZZ999-ABCDE-12345-FGHIJ"));
        }

        [Fact]
        public void UpdateStaysDisabledForEmptyCurrentWrongPrefixOrNotInstalled()
        {
            string regKey = Harness.NewRegKey();
            Harness.Install(Harness.NewDirectory(), "C", regKey, OldSerial, "8.1.2");
            InstallInfo ii;
            using (SerialChangerForm form = Harness.Open(Harness.GroupCName, regKey, "VM", "/tmp/none.info", out ii))
            {
                // Whitespace only, the serial already stored and a wrong prefix must each leave
                // the button off. The text is passed as the assertion message so a failure names
                // its case.
                foreach (string text in new[] { "  ", OldSerial, "XM123-ABCDE-12345-FGHIJ" })
                {
                    Harness.Find<TextBox>(form, "serialTextBox").Text = text;
                    Assert.False(Harness.Find<Button>(form, "execButton").Enabled, text);
                }
            }
            // A second dialog opens on a key that was never installed, and it keeps the button off
            // even for a valid serial.
            using (SerialChangerForm form = Harness.Open(Harness.GroupCName, Harness.NewRegKey(), "VM", "/tmp/none.info", out ii))
            {
                Harness.Find<TextBox>(form, "serialTextBox").Text = NewSerial;
                Assert.False(Harness.Find<Button>(form, "execButton").Enabled);
            }
        }

        [Fact]
        public void UpdateWritesSerialHandsItOnAndRebuildsTheRequestFile()
        {
            string regKey = Harness.NewRegKey();
            Harness.Install(Harness.GroupARoot, "A", regKey, OldSerial, "8.1.2");
            // INSTDAT, NUSERS and PASSWD are filled beforehand so the update can be seen to blank
            // them.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey, true))
            {
                key.SetValue("INSTDAT", "20260101");
                key.SetValue("NUSERS", "5");
                key.SetValue("PASSWD", "secret");
            }
            string infoPath = Path.Combine(Harness.NewDirectory(), "license.info");
            // The request file exists before the click; a success must replace its contents and
            // leave no license_bak.info beside it.
            File.WriteAllText(infoPath, "old request");
            InstallInfo ii;
            using (SerialChangerForm form = Harness.Open(Harness.GroupAName, regKey, "VM", infoPath, out ii))
            {
                Button execButton = Harness.Find<Button>(form, "execButton");
                Harness.Find<TextBox>(form, "serialTextBox").Text = NewSerial;
                Assert.True(execButton.Enabled);

                // One Yes for each of the two boxes the click opens. The click blocks while they
                // are shown, and the timer answers them; an empty queue afterwards proves both
                // appeared.
                var answers = Harness.Answer(form, DialogResult.Yes, DialogResult.Yes);
                execButton.PerformClick();

                Assert.Empty(answers);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
                {
                    Assert.Equal(NewSerial, key.GetValue("SERIAL"));
                    Assert.Equal("", key.GetValue("INSTDAT"));
                    Assert.Equal("", key.GetValue("NUSERS"));
                    Assert.Equal("", key.GetValue("PASSWD"));
                }
                // The last line holds the registry key, product name and new serial, separated by
                // tabs.
                string handed = File.ReadAllLines(Path.Combine(Harness.GroupARoot, "Cmd", "SetLicenseInfo.txt")).Last();
                Assert.Equal(regKey + "\t" + Harness.GroupAName + "\t" + NewSerial, handed);
                // The rebuilt request file has exactly two lines: the command and this machine's
                // name.
                Assert.Equal(new[] { "command: Make", "host: " + Environment.MachineName }, File.ReadAllLines(infoPath));
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(infoPath), "license_bak.info")));
                Assert.Equal(NewSerial, Harness.Find<Label>(form, "SerialLabel").Text);
                // The typed serial now equals the stored one, which keeps the button off, as
                // typing OldSerial did in the test above.
                Assert.False(execButton.Enabled);
            }
        }

        [Fact]
        public void MissingRequestToolRestoresTheRequestFileAndSerial()
        {
            string root = Harness.NewDirectory();
            string regKey = Harness.NewRegKey();
            Harness.Install(root, "C", regKey, OldSerial, "8.1.2");
            // Removing VAPAPTools.exe from aps/bin makes the request-file step fail after the
            // update is confirmed.
            File.Delete(Path.Combine(root, "aps", "bin", "VAPAPTools.exe"));
            string infoPath = Path.Combine(Harness.NewDirectory(), "license.info");
            File.WriteAllText(infoPath, "old request");
            InstallInfo ii;
            using (SerialChangerForm form = Harness.Open(Harness.GroupCName, regKey, "VM", infoPath, out ii))
            {
                Harness.Find<TextBox>(form, "serialTextBox").Text = NewSerial;
                // Yes confirms the update, and OK dismisses the second box that follows the
                // failure.
                var answers = Harness.Answer(form, DialogResult.Yes, DialogResult.OK);
                Harness.Find<Button>(form, "execButton").PerformClick();

                Assert.Empty(answers);
                // Both the request file's text and the registry serial must be back to their
                // values from before the click.
                Assert.Equal("old request", File.ReadAllText(infoPath));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
                {
                    Assert.Equal(OldSerial, key.GetValue("SERIAL"));
                }
            }
        }
    }
}
