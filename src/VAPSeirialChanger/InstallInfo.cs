/*
 * Holds one product's install and license state, read from HKLM under regKey, and carries out a
 * serial change for it. The caller fills the public name, regKey, prefix and infoPath fields, then
 * calls check, which picks the registry view and tool paths from the product name, reads the root,
 * serial and version values, and asks a native tools DLL whether a license is present.
 * changeSerial validates the new serial, rewrites the registry values and, for some products,
 * passes the serial to the DLL. remakeInfoFile then runs an external tool to regenerate the info
 * file, keeping a backup copy until the tool has finished.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;
namespace VAPSeirialChanger
{

    /// <summary>
    /// プロダクト情報クラス
    /// </summary>
    public class InstallInfo
    {
        /// <summary>
        /// serial, installed and available are overwritten on every check, while name, regKey,
        /// infoPath and prefix must be set by the caller before check runs.
        /// </summary>
        public string serial = "";
        public string name = "";
        public bool installed = false;
        public bool available = false;
        public string regKey = "";
        public string infoPath = "";

        /// <summary>
        /// Required start of every accepted serial; with an empty prefix the StartsWith test
        /// accepts any string.
        /// </summary>
        public string prefix = "";

        /// <summary>
        /// The tool paths and the launch argument stay empty until setLicenseProgramPath fills
        /// them; an empty dllPath fails File.Exists, so every native call below is skipped.
        /// </summary>
        private string dllPath = "";
        private string regLicenseExePath = "";
        private string regLicenseExeArg = "";
        /// <summary>
        /// Filled by getInstallInfo from VERSION and required by checkLicense.
        /// </summary>
        private string majorVersion = "";

        /// <summary>
        /// Registry view used for every read and write under regKey; setLicenseProgramPath replaces
        /// it, so this default only holds before check runs.
        /// </summary>
        private RegistryView regView = RegistryView.Registry32;

        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public InstallInfo() { }

        /// <summary>
        /// インストール状況チェック
        /// </summary>
        private void getInstallInfo()
        {
            // Resetting first lets a repeated check, such as the one after a serial change, drop
            // values that are no longer in the registry.
            installed = false;
            available = false;
            serial = "";
            // getRegValue returns an empty string for a missing key or value, so only a present
            // ROOTDIR marks the product installed.
            string regRoot = getRegValue(this.regKey, "ROOTDIR", this.regView);
            if (regRoot != "")
            {
                this.installed = true;
            }
            string regSerial = getRegValue(this.regKey, "SERIAL", this.regView);
            if (regSerial != "")
            {
                this.serial = regSerial;
            }
            // For example, VERSION "5.2.1" gives majorVersion "5".
            string regVersion = getRegValue(this.regKey, "VERSION", this.regView);
            if (!string.IsNullOrEmpty(regVersion))
            {
                // A version with no dot still gives one element, so versionParts[0] always exists.
                string[] versionParts = regVersion.Split(".".ToCharArray());
                this.majorVersion = versionParts[0];
            }
        }

        /// <summary>
        /// シリアルナンバー変更
        /// </summary>
        /// <param name="newSerial"></param>
        /// <returns>boolean</returns>
        public bool changeSerial(string newSerial)
        {
            // Validation runs before any write, so a malformed serial leaves the registry
            // untouched.
            if (!this.isValidSerial(newSerial)) return false;
            // SERIAL is written first and the three license values are then blanked; a failing
            // write returns false at once, and the writes already made stay in place.
            if (!setRegValue(this.regKey, "SERIAL", newSerial,this.regView)) return false;
            if (!setRegValue(this.regKey, "INSTDAT", "",this.regView)) return false;
            if (!setRegValue(this.regKey, "NUSERS", "",this.regView)) return false;
            if (!setRegValue(this.regKey, "PASSWD", "",this.regView)) return false;

            // Only the six names in this group also pass the serial to the native DLL; any other
            // name is updated through the registry alone.
            switch (this.name)
            {
                case "Visual Mining Studio":
                case "Visual Mining Studio Runtime":
                case "Visual R Platform":
                case "Visual R Platform Runtime":
                case "Big Data Module":
                case "Big Data Module Runtime":
                    // This fails when the DLL file is missing or SetLicenseInfo returns 0, after
                    // the registry values have already been changed.
                    if (!this.setLicenseInfo(newSerial)) return false;
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// シリアルナンバーレジストリチェック
        /// </summary>
        public void check()
        {
            // Order matters: setLicenseProgramPath sets the regView that getInstallInfo reads
            // with, and getInstallInfo supplies the majorVersion that checkLicense needs.
            this.setLicenseProgramPath();
            this.getInstallInfo();
            this.checkLicense();
        }
        /// <summary>
        /// REGISTRY値取得
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        /// <returns>取得した値</returns>
        private static string getRegValue(string key1, string key2, RegistryView view = RegistryView.Registry32)
        {
            string ret = "";
            // OpenBaseKey with an explicit view selects the 32-bit or 64-bit registry view on
            // 64-bit Windows, whatever the bitness of the process.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                if (key == null) return "";
                // Opened read-only; a missing subkey gives an empty string rather than an
                // exception.
                using (RegistryKey subKey = key.OpenSubKey(key1, false))
                {
                    if (subKey == null) return "";
                    // The default argument covers a missing value; the cast expects the value to
                    // be stored as a string.
                    ret = (string)subKey.GetValue(key2, "");
                }
            }
            return ret;
        }

        /// <summary>
        /// REGISTRY値設定
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        /// <param name="s"></param>
        /// <returns>失敗したらfalse</returns>
        private static bool setRegValue(string key1, string key2, string s,RegistryView view = RegistryView.Registry32)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                if (key == null) return false;
                // Opened writable, which needs write access to HKLM; a missing subkey is not
                // created, and the method returns false.
                using (RegistryKey subKey = key.OpenSubKey(key1, true))
                {
                    if (subKey == null) return false;
                    // SetValue with a string writes a string value and creates it if absent;
                    // exceptions from here reach the caller, where the form's changeSerial catches
                    // them.
                    subKey.SetValue(key2, s);
                }
            }
            return true;
        }

        /// <summary>
        /// 入力値の妥当性チェック
        /// prefixで始まり、XXXXX-XXXXX-XXXXX-XXXXX形式の英数字かどうか
        /// </summary>
        /// <param name="serialID"></param>
        /// <returns>妥当性OKならtrue</returns>
        public bool isValidSerial(string serialID)
        {
            // Worked example with prefix "AB": "AB123-CDE45-FGH67-JKL89" passes, because the
            // prefix counts toward the first five-character group, while
            // "AB1234-CDE45-FGH67-JKL89" fails the length test.
            if (!serialID.StartsWith(this.prefix)) return false;
            // Exactly three hyphens are needed to give four groups of five characters each, so an
            // accepted serial is always 23 characters long.
            string[] serialParts = serialID.Split("-".ToCharArray());
            if (serialParts.Length != 4) return false;
            for (int i = 0; i < 4; ++i)
            {
                if (serialParts[i].Length != 5) return false;
            }
            // Hyphens are allowed here only because the split has already fixed their count; this
            // pass rejects spaces, symbols and non-ASCII letters inside the groups.
            string pattern = @"^[a-zA-Z0-9\-]+$";
            if (!Regex.IsMatch(serialID, pattern)) return false;
            return true;
        }

        /// <summary>
        /// ライセンスレジストリ存在チェック
        /// </summary>
        private void checkLicense()
        {
            // available stays false, as reset by getInstallInfo, when the DLL, the version or the
            // key is missing.
            if (!File.Exists(this.dllPath)) return;
            if ((this.majorVersion.Length == 0) || (this.regKey.Length == 0)) return;

            // The library is loaded and freed on each call, so the delegate must not outlive this
            // using block.
            using (UnManagedDLL dll = new UnManagedDLL(dllPath))
            {
                CheckPasswdDelegate checkPasswd = dll.GetProcDelegate<CheckPasswdDelegate>("CheckPasswd");

                // Any non-negative result from CheckPasswd counts as an available license; a
                // negative result leaves available false.
                if (checkPasswd(this.majorVersion, this.regKey) >= 0)
                {
                    available = true;
                }
            }
        }

        /// <summary>
        /// ライセンス情報削除
        /// </summary>
        /// <returns>OKならtrue</returns>
        private bool deleteLicenseInfo()
        {
            // Returns false when the DLL file is missing.
            if (!File.Exists(this.dllPath)) return false;
            using (UnManagedDLL dll = new UnManagedDLL(dllPath))
            {
                DeleteLicenseInfoDelegate deleteLicenseInfo = dll.GetProcDelegate<DeleteLicenseInfoDelegate>("DeleteLicenseInfo");

                // A zero return from DeleteLicenseInfo is treated as failure; null is passed for
                // the subkey.
                if (deleteLicenseInfo(this.regKey, null) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ライセンス情報設定
        /// </summary>
        /// <returns>OKならtrue</returns>
        private bool setLicenseInfo(string newSerial)
        {
            if (!File.Exists(this.dllPath)) return false;
            using (UnManagedDLL dll = new UnManagedDLL(dllPath))
            {
                SetLicenseInfoDelegate setLicenseInfo = dll.GetProcDelegate<SetLicenseInfoDelegate>("SetLicenseInfo");
                unsafe
                {
                    // maxUser is passed by address, so this block needs unsafe code, and the
                    // pointer is valid only for the duration of the native call.
                    int maxUser = 0;
                    // The arguments follow SetLicenseInfoDelegate: regKey as the key path, the
                    // product name as the label, the new serial and an empty period, with null for
                    // subKey, uname and version; a return of 0 means failure.
                    if (setLicenseInfo(this.regKey, null, this.name, &maxUser, null, newSerial, null, "") == 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each signature must match its native export exactly; LPStr marshals strings as ANSI char
        /// pointers, and a null string arrives as a null pointer.
        /// </summary>
        private delegate int DeleteLicenseInfoDelegate(
            [MarshalAs(UnmanagedType.LPStr)] string regKey,
            [MarshalAs(UnmanagedType.LPStr)] string subKey);

        private delegate int CheckPasswdDelegate(
            [MarshalAs(UnmanagedType.LPStr)] string ver,
            [MarshalAs(UnmanagedType.LPStr)] string regKey);

        private unsafe delegate int SetLicenseInfoDelegate(
            [MarshalAs(UnmanagedType.LPStr)] string keyPath,
            [MarshalAs(UnmanagedType.LPStr)] string subKey,
            [MarshalAs(UnmanagedType.LPStr)] string label,
            int* maxUser,
            [MarshalAs(UnmanagedType.LPStr)] string uname,
            [MarshalAs(UnmanagedType.LPStr)] string serial,
            [MarshalAs(UnmanagedType.LPStr)] string version,
            [MarshalAs(UnmanagedType.LPStr)] string period);


        public bool remakeInfoFile()
        {
            // info ファイル 退避
            string fileName = Path.GetFileNameWithoutExtension(this.infoPath);
            string filePath = Path.GetDirectoryName(this.infoPath);

            string bak = filePath + String.Format("\\{0}_bak{1}", fileName, Path.GetExtension(this.infoPath));
            if (File.Exists(this.infoPath))
            {
                // Copy overwrites an older backup; when no info file exists yet, nothing is backed
                // up and no restore happens later.
                File.Copy(this.infoPath, bak, true);
            }
            // info ファイル 再作成

            try
            {
                ProcessStartInfo pInfo = new ProcessStartInfo();
                // UseShellExecute must be false for CreateNoWindow to take effect, so FileName has
                // to be the path of an executable.
                pInfo.UseShellExecute = false;
                pInfo.CreateNoWindow = true;

                // An empty path, left when the product root was not found or the name is unknown,
                // makes Process.Start throw and leads to the restore path below.
                pInfo.FileName = this.regLicenseExePath;
                pInfo.Arguments = this.regLicenseExeArg;

                using (Process p = Process.Start(pInfo))
                {
                    // Success here means the process started and exited; its exit code is not
                    // read.
                    p.WaitForExit();
                }
            }
            catch (Exception e)
            {
                string errmessage = String.Format("{0} の再作成に失敗しました。{1} が正しくインストールされていない可能性があります。", Path.GetFileName(this.infoPath), this.name);
                errmessage = String.Format("{0}{1}[{2}]", errmessage, Environment.NewLine, e.Message);
                VAPMessageBox.Show(errmessage, MessageBoxButtons.OK);
                // 元に戻す
                if (File.Exists(bak))
                {
                    // Puts the previous info file back and removes the backup.
                    File.Copy(bak, this.infoPath, true);
                    File.Delete(bak);
                }
                return false;
            }

            // 退避ファイル 削除
            if (File.Exists(bak))
            {
                // After success the backup is no longer needed and is removed.
                File.Delete(bak);
            }

            // エクスプローラ開く
            DialogResult res = VAPMessageBox.Show("シリアルID を更新しました。再度 ライセンス申請 を行ってください。" + Environment.NewLine + "ライセンス申請用ファイルがあるフォルダを開きますか?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk );
            if (res == DialogResult.Yes)
            {
                // /select opens Explorer with the regenerated file highlighted; the using block
                // only releases the Process object and does not wait for Explorer.
                using (Process.Start("EXPLORER.EXE", String.Format("/select,\"{0}\"", this.infoPath))) { }
            }
            return true;
        }
        private void setLicenseProgramPath()
        {
            // The default view follows OS bitness; the product groups below may override it.
            if(Environment.Is64BitOperatingSystem)
            {
                this.regView = RegistryView.Registry64;
            }
            else
            {
                this.regView = RegistryView.Registry32;
            }


            switch (this.name)
            {
                case "Visual Mining Studio":
                case "Visual Mining Studio Runtime":
                case "Visual R Platform":
                case "Visual R Platform Runtime":
                case "Big Data Module":
                case "Big Data Module Runtime":
                    {
                        // This group is always read through the 32-bit view, and its tools sit
                        // under a shared root taken from a fixed key rather than from regKey.
                        this.regView = RegistryView.Registry32;
                        string VAProot = getRegValue(@"SOFTWARE\TelsaTec Inc.\Visual Analytics Platform\INFO", "ROOTDIR", this.regView);
                        // getRegValue returns an empty string, not null, for a missing value, so
                        // Directory.Exists is the test that rejects a missing root.
                        if ((VAProot != null) && (Directory.Exists(VAProot)))
                        {
                            // The DLL file name depends on OS bitness, with a separate 64-bit
                            // build used on 64-bit Windows.
                            if (Environment.Is64BitOperatingSystem)
                            {
                                this.dllPath = String.Format(@"{0}\Cmd\vmsTools64.dll", VAProot);
                            }
                            else
                            {
                                this.dllPath = String.Format(@"{0}\Cmd\vmsTools.dll", VAProot);
                            }

                            this.regLicenseExePath = String.Format(@"{0}\Cmd\RegLicense.exe", VAProot);
                        }
                        else
                        {
                            this.dllPath = "";
                            this.regLicenseExePath = "";
                        }
                    }
                    break;
                // This group uses a different shared root and the tool subfolder, with one DLL
                // name on every OS.
                case "VAP WEB Server":
                case "CRM Insight":
                case "Patent Mining eXpress":
                    {
                        this.regView = RegistryView.Registry32;
                        string VAPwebroot = getRegValue(@"SOFTWARE\TelsaTec Inc.\Visual Analytics Platform WEB Server\INFO", "ROOTDIR", this.regView);
                        if ((VAPwebroot != null) && (Directory.Exists(VAPwebroot)))
                        {
                            this.dllPath = String.Format(@"{0}\tool\vmsTools.dll", VAPwebroot);
                            this.regLicenseExePath = String.Format(@"{0}\tool\RegLicense.exe", VAPwebroot);
                        }
                        else
                        {
                            this.dllPath = "";
                            this.regLicenseExePath = "";
                        }
                    }
                    break;
                // The root comes from the product's own regKey, read through the OS-bitness view
                // chosen above.
                case "VAP Application Server":
                    {
                        string VAPApiRoot = getRegValue(this.regKey, "ROOTDIR", this.regView);
                        if ((VAPApiRoot != null) && (Directory.Exists(VAPApiRoot)))
                        {
                            this.dllPath = String.Format(@"{0}\aps\bin\vmsTools.dll", VAPApiRoot);
                            this.regLicenseExePath = String.Format(@"{0}\aps\bin\VAPAPTools.exe", VAPApiRoot);
                        }
                        else
                        {
                            this.dllPath = "";
                            this.regLicenseExePath = "";
                        }
                    }
                    break;
                // An unknown name keeps whatever paths the fields already hold, which are empty on
                // a fresh object.
                default:
                    break;

            }

            // Builds the command line for regLicenseExePath, with quotes that keep paths
            // containing spaces intact; for example, the first group with infoPath P gives Make
            // "P", and the next three add a product tag and the quoted regKey before P.
            switch (this.name)
            {
                case "Visual Mining Studio":
                case "Visual Mining Studio Runtime":
                case "Visual R Platform":
                case "Visual R Platform Runtime":
                case "Big Data Module":
                case "Big Data Module Runtime":
                    this.regLicenseExeArg = String.Format("Make \"{0}\"", this.infoPath);
                    break;
                case "VAP WEB Server":
                    this.regLicenseExeArg = String.Format("Make VAPWEBServer \"{0}\" \"{1}\"", this.regKey, this.infoPath);
                    break;
                case "CRM Insight":
                    this.regLicenseExeArg = String.Format("Make CRMInsight \"{0}\" \"{1}\"", this.regKey, this.infoPath);
                    break;
                case "Patent Mining eXpress":
                    this.regLicenseExeArg = String.Format("Make PMX \"{0}\" \"{1}\"", this.regKey, this.infoPath);
                    break;
                case "VAP Application Server":
                    this.regLicenseExeArg = String.Format("createLicense \"{0}\"", this.infoPath);
                    break;
                // An unknown name leaves the argument unchanged.
                default:
                    break;
            }
        }
    }
}
