using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UtaYomi
{
    public partial class FormSettingsEditor : Form
    {
        private IContainer components = null;
        private Label label1;
        private RadioButton RadioButtonLump;
        private Panel panel1;
        private CheckBox CheckBoxCheckRss;
        private ProgressBar ProgressBarCheckRss;
        private Button ButtonCheckRss;
        private RadioButton RadioButtonStep;
        private Panel panel2;
        private Label label2;
        private Button ButtonCheckCompati;
        private ProgressBar ProgressBarCheckCompati;
        private Button ButtonInstall;
        private ProgressBar ProgressBarInstall;
        private Panel panel3;
        private Label label3;
        private Button ButtonExport;
        private Button ButtonImport;
        private Panel panel4;
        private Button ButtonOK;
        private Button ButtonCancel;
        private OpenFileDialog OpenFileDialogImport;
        private SaveFileDialog SaveFileDialogExport;
        private Label label4;
        private Button ButtonLog;
        private Panel panel5;
        private SaveFileDialog SaveFileDialogLog;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormSettingsEditor));
            this.label1 = new System.Windows.Forms.Label();
            this.RadioButtonLump = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.CheckBoxCheckRss = new System.Windows.Forms.CheckBox();
            this.ProgressBarCheckRss = new System.Windows.Forms.ProgressBar();
            this.ButtonCheckRss = new System.Windows.Forms.Button();
            this.RadioButtonStep = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.ButtonCheckCompati = new System.Windows.Forms.Button();
            this.ProgressBarCheckCompati = new System.Windows.Forms.ProgressBar();
            this.ButtonInstall = new System.Windows.Forms.Button();
            this.ProgressBarInstall = new System.Windows.Forms.ProgressBar();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.ButtonExport = new System.Windows.Forms.Button();
            this.ButtonImport = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.OpenFileDialogImport = new System.Windows.Forms.OpenFileDialog();
            this.SaveFileDialogExport = new System.Windows.Forms.SaveFileDialog();
            this.label4 = new System.Windows.Forms.Label();
            this.ButtonLog = new System.Windows.Forms.Button();
            this.panel5 = new System.Windows.Forms.Panel();
            this.SaveFileDialogLog = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(376, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "発声のタイミング";
            // 
            // RadioButtonLump
            // 
            this.RadioButtonLump.Location = new System.Drawing.Point(32, 40);
            this.RadioButtonLump.Name = "RadioButtonLump";
            this.RadioButtonLump.Size = new System.Drawing.Size(360, 16);
            this.RadioButtonLump.TabIndex = 1;
            this.RadioButtonLump.TabStop = true;
            this.RadioButtonLump.Text = "一括合成 (&U)：文章全体を合成してから発声する";
            this.RadioButtonLump.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Location = new System.Drawing.Point(0, 88);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(412, 4);
            this.panel1.TabIndex = 3;
            // 
            // CheckBoxCheckRss
            // 
            this.CheckBoxCheckRss.Location = new System.Drawing.Point(16, 108);
            this.CheckBoxCheckRss.Name = "CheckBoxCheckRss";
            this.CheckBoxCheckRss.Size = new System.Drawing.Size(376, 16);
            this.CheckBoxCheckRss.TabIndex = 4;
            this.CheckBoxCheckRss.Text = "唄詠の最新情報・更新版を自動的に確認する (&L)";
            this.CheckBoxCheckRss.UseVisualStyleBackColor = true;
            this.CheckBoxCheckRss.CheckedChanged += new System.EventHandler(this.CheckBoxCheckRss_CheckedChanged);
            // 
            // ProgressBarCheckRss
            // 
            this.ProgressBarCheckRss.Location = new System.Drawing.Point(16, 140);
            this.ProgressBarCheckRss.MarqueeAnimationSpeed = 10;
            this.ProgressBarCheckRss.Name = "ProgressBarCheckRss";
            this.ProgressBarCheckRss.Size = new System.Drawing.Size(152, 28);
            this.ProgressBarCheckRss.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarCheckRss.TabIndex = 5;
            this.ProgressBarCheckRss.Visible = false;
            // 
            // ButtonCheckRss
            // 
            this.ButtonCheckRss.Location = new System.Drawing.Point(184, 140);
            this.ButtonCheckRss.Name = "ButtonCheckRss";
            this.ButtonCheckRss.Size = new System.Drawing.Size(208, 28);
            this.ButtonCheckRss.TabIndex = 6;
            this.ButtonCheckRss.Text = "今すぐ最新情報を確認する (&A)";
            this.ButtonCheckRss.UseVisualStyleBackColor = true;
            this.ButtonCheckRss.Click += new System.EventHandler(this.ButtonCheckRss_Click);
            // 
            // RadioButtonStep
            // 
            this.RadioButtonStep.Location = new System.Drawing.Point(32, 60);
            this.RadioButtonStep.Name = "RadioButtonStep";
            this.RadioButtonStep.Size = new System.Drawing.Size(360, 16);
            this.RadioButtonStep.TabIndex = 2;
            this.RadioButtonStep.TabStop = true;
            this.RadioButtonStep.Text = "逐次合成 (&S)：発声しながら次の文字を合成する";
            this.RadioButtonStep.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel2.Location = new System.Drawing.Point(0, 184);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(412, 4);
            this.panel2.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 204);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(376, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = "唄詠コンポーネントの互換性をチェックする";
            // 
            // ButtonCheckCompati
            // 
            this.ButtonCheckCompati.Location = new System.Drawing.Point(184, 232);
            this.ButtonCheckCompati.Name = "ButtonCheckCompati";
            this.ButtonCheckCompati.Size = new System.Drawing.Size(208, 28);
            this.ButtonCheckCompati.TabIndex = 10;
            this.ButtonCheckCompati.Text = "今すぐ互換性を確認する (&C)";
            this.ButtonCheckCompati.UseVisualStyleBackColor = true;
            this.ButtonCheckCompati.Click += new System.EventHandler(this.ButtonCheckCompati_Click);
            // 
            // ProgressBarCheckCompati
            // 
            this.ProgressBarCheckCompati.Location = new System.Drawing.Point(16, 232);
            this.ProgressBarCheckCompati.MarqueeAnimationSpeed = 10;
            this.ProgressBarCheckCompati.Name = "ProgressBarCheckCompati";
            this.ProgressBarCheckCompati.Size = new System.Drawing.Size(152, 28);
            this.ProgressBarCheckCompati.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarCheckCompati.TabIndex = 9;
            this.ProgressBarCheckCompati.Visible = false;
            // 
            // ButtonInstall
            // 
            this.ButtonInstall.Location = new System.Drawing.Point(184, 268);
            this.ButtonInstall.Name = "ButtonInstall";
            this.ButtonInstall.Size = new System.Drawing.Size(208, 28);
            this.ButtonInstall.TabIndex = 12;
            this.ButtonInstall.Text = "唄詠を再インストールする (&I)";
            this.ButtonInstall.UseVisualStyleBackColor = true;
            this.ButtonInstall.Click += new System.EventHandler(this.ButtonInstall_Click);
            // 
            // ProgressBarInstall
            // 
            this.ProgressBarInstall.Location = new System.Drawing.Point(16, 268);
            this.ProgressBarInstall.MarqueeAnimationSpeed = 10;
            this.ProgressBarInstall.Name = "ProgressBarInstall";
            this.ProgressBarInstall.Size = new System.Drawing.Size(152, 28);
            this.ProgressBarInstall.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarInstall.TabIndex = 11;
            this.ProgressBarInstall.Visible = false;
            // 
            // panel3
            // 
            this.panel3.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel3.Location = new System.Drawing.Point(2, 314);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(412, 4);
            this.panel3.TabIndex = 13;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 332);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(376, 16);
            this.label3.TabIndex = 14;
            this.label3.Text = "音源設定を外部に保存する・外部から読み込む";
            // 
            // ButtonExport
            // 
            this.ButtonExport.Location = new System.Drawing.Point(184, 360);
            this.ButtonExport.Name = "ButtonExport";
            this.ButtonExport.Size = new System.Drawing.Size(208, 28);
            this.ButtonExport.TabIndex = 15;
            this.ButtonExport.Text = "エクスポート（保存）(&E)";
            this.ButtonExport.UseVisualStyleBackColor = true;
            this.ButtonExport.Click += new System.EventHandler(this.ButtonExport_Click);
            // 
            // ButtonImport
            // 
            this.ButtonImport.Location = new System.Drawing.Point(184, 396);
            this.ButtonImport.Name = "ButtonImport";
            this.ButtonImport.Size = new System.Drawing.Size(208, 28);
            this.ButtonImport.TabIndex = 16;
            this.ButtonImport.Text = "インポート（読込）(&M)";
            this.ButtonImport.UseVisualStyleBackColor = true;
            this.ButtonImport.Click += new System.EventHandler(this.ButtonImport_Click);
            // 
            // panel4
            // 
            this.panel4.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel4.Location = new System.Drawing.Point(0, 440);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(412, 4);
            this.panel4.TabIndex = 17;
            // 
            // ButtonOK
            // 
            this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ButtonOK.Location = new System.Drawing.Point(184, 540);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(96, 28);
            this.ButtonOK.TabIndex = 21;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(296, 540);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(96, 28);
            this.ButtonCancel.TabIndex = 22;
            this.ButtonCancel.Text = "キャンセル";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 456);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(376, 16);
            this.label4.TabIndex = 18;
            this.label4.Text = "ログを保存する";
            // 
            // ButtonLog
            // 
            this.ButtonLog.Location = new System.Drawing.Point(184, 480);
            this.ButtonLog.Name = "ButtonLog";
            this.ButtonLog.Size = new System.Drawing.Size(208, 28);
            this.ButtonLog.TabIndex = 19;
            this.ButtonLog.Text = "ログ保存(&X)";
            this.ButtonLog.UseVisualStyleBackColor = true;
            this.ButtonLog.Click += new System.EventHandler(this.ButtonLog_Click);
            // 
            // panel5
            // 
            this.panel5.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.panel5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel5.Location = new System.Drawing.Point(0, 524);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(412, 4);
            this.panel5.TabIndex = 20;
            // 
            // SaveFileDialogLog
            // 
            this.SaveFileDialogLog.Filter = "zip 圧縮ファイル (*.zip)|*.zip";
            // 
            // FormSettingsEditor
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(410, 582);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.ButtonLog);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.ButtonImport);
            this.Controls.Add(this.ButtonExport);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.ButtonInstall);
            this.Controls.Add(this.ProgressBarInstall);
            this.Controls.Add(this.ButtonCheckCompati);
            this.Controls.Add(this.ProgressBarCheckCompati);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.RadioButtonStep);
            this.Controls.Add(this.ButtonCheckRss);
            this.Controls.Add(this.ProgressBarCheckRss);
            this.Controls.Add(this.CheckBoxCheckRss);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.RadioButtonLump);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSettingsEditor";
            this.Text = "FormSettingsEditor";
            this.Load += new System.EventHandler(this.FormSettingsEditor_Load);
            this.Shown += new System.EventHandler(this.FormSettingsEditor_Shown);
            this.ResumeLayout(false);
        }
    }
}
