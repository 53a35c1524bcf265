/*
 * Shows one product's install, license and serial state and lets the user replace the serial.
 * addApp must run before the form is shown: it stores the InstallInfo and calls check, which
 * refreshes that object and the labels. Typing enables the update button only for a valid, changed
 * serial on an installed product. The click handler repeats those checks, asks for confirmation,
 * writes the serial and regenerates the info file, writing the old serial back if regeneration
 * fails.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace VAPSeirialChanger
{
    public class SerialChangerForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label ChangeSerialLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label NameLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label SerialLabel;
        private System.Windows.Forms.Label LicenseLabel;
        private System.Windows.Forms.Label InstallLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label SerialIDOfNameLabel;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button execButton;
        private System.Windows.Forms.TextBox serialTextBox;
        private System.Windows.Forms.Button exitButton;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set by addApp; every handler below dereferences it, so it must be set before the form is
        /// shown.
        /// </summary>
        InstallInfo m_ii;

        public SerialChangerForm()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナ

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialChangerForm));
            this.ChangeSerialLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SerialLabel = new System.Windows.Forms.Label();
            this.LicenseLabel = new System.Windows.Forms.Label();
            this.InstallLabel = new System.Windows.Forms.Label();
            this.NameLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.exitButton = new System.Windows.Forms.Button();
            this.execButton = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.serialTextBox = new System.Windows.Forms.TextBox();
            this.SerialIDOfNameLabel = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();

            // 
            // ChangeSerialLabel
            // 
            this.ChangeSerialLabel.Location = new System.Drawing.Point(8, 8);
            this.ChangeSerialLabel.Name = "ChangeSerialLabel";
            this.ChangeSerialLabel.Size = new System.Drawing.Size(464, 21);
            this.ChangeSerialLabel.TabIndex = 0;
            this.ChangeSerialLabel.Text = "製品名 の シリアルID を更新します。";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.SerialLabel);
            this.groupBox1.Controls.Add(this.LicenseLabel);
            this.groupBox1.Controls.Add(this.InstallLabel);
            this.groupBox1.Controls.Add(this.NameLabel);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(8, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(496, 122);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "インストール状況";
            // 
            // SerialLabel
            // 
            this.SerialLabel.BackColor = System.Drawing.SystemColors.Window;
            this.SerialLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SerialLabel.Location = new System.Drawing.Point(307, 40);
            this.SerialLabel.Name = "SerialLabel";
            this.SerialLabel.Size = new System.Drawing.Size(176, 24);
            this.SerialLabel.TabIndex = 9;
            this.SerialLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LicenseLabel
            // 
            this.LicenseLabel.BackColor = System.Drawing.SystemColors.Window;
            this.LicenseLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LicenseLabel.Location = new System.Drawing.Point(247, 40);
            this.LicenseLabel.Name = "LicenseLabel";
            this.LicenseLabel.Size = new System.Drawing.Size(60, 24);
            this.LicenseLabel.TabIndex = 8;
            this.LicenseLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // InstallLabel
            // 
            this.InstallLabel.BackColor = System.Drawing.SystemColors.Window;
            this.InstallLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.InstallLabel.Location = new System.Drawing.Point(182, 40);
            this.InstallLabel.Name = "InstallLabel";
            this.InstallLabel.Size = new System.Drawing.Size(66, 24);
            this.InstallLabel.TabIndex = 7;
            this.InstallLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // NameLabel
            // 
            this.NameLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.NameLabel.Location = new System.Drawing.Point(8, 40);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(174, 24);
            this.NameLabel.TabIndex = 6;
            this.NameLabel.Text = "製品名";
            this.NameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label5.Location = new System.Drawing.Point(307, 16);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(176, 24);
            this.label5.TabIndex = 5;
            this.label5.Text = "シリアルID";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label4.Location = new System.Drawing.Point(247, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 24);
            this.label4.TabIndex = 4;
            this.label4.Text = "ライセンス";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label3.Location = new System.Drawing.Point(182, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 24);
            this.label3.TabIndex = 3;
            this.label3.Text = "インストール";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Location = new System.Drawing.Point(8, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(174, 24);
            this.label2.TabIndex = 2;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.exitButton);
            this.groupBox2.Controls.Add(this.execButton);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.serialTextBox);
            this.groupBox2.Controls.Add(this.SerialIDOfNameLabel);
            this.groupBox2.Location = new System.Drawing.Point(8, 160);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(472, 104);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "新しいシリアルID";
            // 
            // exitButton
            // 
            this.exitButton.Location = new System.Drawing.Point(400, 72);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(64, 24);
            this.exitButton.TabIndex = 5;
            this.exitButton.Text = "終了";
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // execButton
            // 
            this.execButton.Enabled = false;
            this.execButton.Location = new System.Drawing.Point(328, 72);
            this.execButton.Name = "execButton";
            this.execButton.Size = new System.Drawing.Size(64, 24);
            this.execButton.TabIndex = 3;
            this.execButton.Text = "更新";
            this.execButton.Click += new System.EventHandler(this.execButton_Click);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(328, 40);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 16);
            this.label7.TabIndex = 2;
            this.label7.Text = "に更新します。";
            // 
            // serialTextBox
            // 
            this.serialTextBox.Location = new System.Drawing.Point(128, 40);
            this.serialTextBox.Name = "serialTextBox";
            this.serialTextBox.Size = new System.Drawing.Size(192, 19);
            this.serialTextBox.TabIndex = 1;
            this.serialTextBox.TextChanged += new System.EventHandler(this.serialTextBox_TextChanged);
            // 
            // SerialIDOfNameLabel
            // 
            this.SerialIDOfNameLabel.Location = new System.Drawing.Point(72, 21);
            this.SerialIDOfNameLabel.Name = "SerialIDOfNameLabel";
            this.SerialIDOfNameLabel.Size = new System.Drawing.Size(394, 16);
            this.SerialIDOfNameLabel.TabIndex = 0;
            this.SerialIDOfNameLabel.Text = "製品名 のシリアルIDを";
            // 
            // SerialChangerForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(516, 283);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.ChangeSerialLabel);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SerialChangerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "シリアルID更新ツール";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// 対象プロダクト設定
        /// </summary>
        /// <param name="app">InstallInfoクラスのオブジェクト</param>
        public void addApp(InstallInfo app)
        {
            this.m_ii = app;
            this.check();
        }

        /// <summary>
        /// シリアル番号インストール状況チェック
        /// </summary>
        private void check()
        {
            // Re-reads the registry and DLL state first, so the labels and the installed test
            // below see current values.
            this.m_ii.check();
            // The order must match the indices setLabel uses: name, install, license, serial.
            Label[] labels = { this.NameLabel,
           this.InstallLabel,
           this.LicenseLabel,
           this.SerialLabel};
            SerialChangerForm.setLabel(this.m_ii, labels);
            ChangeSerialLabel.Text = string.Format("{0} の シリアルID を更新します。", this.m_ii.name);
            SerialIDOfNameLabel.Text = string.Format("{0} のシリアルIDを", this.m_ii.name);
            // This only disables the button; when the product is installed, the button state is
            // left to serialTextBox_TextChanged.
            if (!this.m_ii.installed)
            {
                execButton.Enabled = false;
                return;
            }
        }

        private static void setLabel(InstallInfo ii, Label[] labels)
        {
            labels[0].Text = ii.name;
            if (ii.installed)
            {
                labels[1].Text = "○";
            }
            else
            {
                labels[1].Text = "×";
            }
            // The license mark needs both flags, so an uninstalled product always shows × here.
            if (ii.installed && ii.available)
            {
                labels[2].Text = "○";
            }
            else
            {
                labels[2].Text = "×";
            }
            // ii.serial is "" when no serial exists, so the label is cleared.
            if (ii.serial != null)
            {
                labels[3].Text = ii.serial;
            }
        }

        /// <summary>
        /// 終了ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 更新ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void execButton_Click(object sender, System.EventArgs e)
        {
            string serial = this.serialTextBox.Text;
            serial = serial.Trim();
            // These checks repeat those of serialTextBox_TextChanged, so the update runs only for
            // a non-empty, changed, valid serial on an installed product; the comparison with the
            // current serial is case-sensitive.
            if (serial.Length == 0)
            {
                return;
            }
            if (!this.m_ii.installed)
            {
                return;
            }
            if (serial.Equals(this.m_ii.serial))
            {
                return;
            }
            bool ret = this.m_ii.isValidSerial(serial);
            if (!ret)
            {
                return;
            }

            // InfoFile 作成
            DialogResult res = VAPMessageBox.Show("本当にシリアルID を更新してもよいですか？", "シリアルID 更新ツール", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            // Only an explicit No stops here.
            if (res == DialogResult.No) return;


            // Saved before changeSerial, because its check call reloads m_ii.serial with the new
            // value.
            string oldSerial = this.m_ii.serial;

            ret = this.changeSerial(serial);
            if (!ret)
            {
                return;
            }

            ret = this.m_ii.remakeInfoFile();
            if (ret)
            {
                // After success the button stays disabled until the text changes to another valid
                // serial.
                execButton.Enabled = false;
            }
            else
            {
                // The rollback writes the old serial through the same path, which blanks the
                // license values and calls the DLL again.
                changeSerial(oldSerial);
            }
        }

        /// <summary>
        /// シリアルナンバー変更
        /// </summary>
        private bool changeSerial(string serialID)
        {
            // Exceptions from the registry writes or the native call are caught and shown in a
            // message instead of ending the dialog.
            try
            {
                // シリアル変更
                if (this.m_ii.installed)
                {
                    if (!this.m_ii.changeSerial(serialID))
                    {
                        VAPMessageBox.Show("シリアル番号 登録情報の更新に失敗しました。", MessageBoxButtons.OK);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                string errmessage = String.Format("シリアル番号 登録情報の更新に失敗しました。{0}[{1}]", Environment.NewLine, e.Message);
                VAPMessageBox.Show(errmessage, MessageBoxButtons.OK);
                return false;
            }
            // Refreshes the labels and the m_ii fields, so the new serial is shown and becomes the
            // current one for later comparisons.
            this.check();
            return true;
        }

        /// <summary>
        /// メインエントリポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new SerialChangerForm());
        }

        private void serialTextBox_TextChanged(object sender, System.EventArgs e)
        {
            string serial = serialTextBox.Text;
            serial = serial.Trim();
            if (serial.Length == 0)
            {
                return;
            }
            if (!this.m_ii.installed)
            {
                return;
            }
            if (serial.Equals(this.m_ii.serial))
            {
                return;
            }
            // The button follows validity only after the text passes the three checks above.
            execButton.Enabled = m_ii.isValidSerial(serial);
        }
    }
}
