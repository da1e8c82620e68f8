namespace DoubleFlatSettings
{
    partial class FormDoubleFlatSettings
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.LabelVoiceName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.TextBoxWavTool = new System.Windows.Forms.TextBox();
            this.ButtonBrowseWavTool = new System.Windows.Forms.Button();
            this.ButtonBrowseResampler = new System.Windows.Forms.Button();
            this.TextBoxResampler = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.TextBoxResamplerFlag = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.TextBoxModulation = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ComboBoxLowToneName = new System.Windows.Forms.ComboBox();
            this.ComboBoxLowToneOctave = new System.Windows.Forms.ComboBox();
            this.ButtonPiano = new System.Windows.Forms.Button();
            this.ComboBoxHighToneName = new System.Windows.Forms.ComboBox();
            this.ComboBoxHighToneOctave = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.LabelDoubleFlatSettings = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.ComboBoxThreadType = new System.Windows.Forms.ComboBox();
            this.LabelNumThreads = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.LabelAbout = new System.Windows.Forms.Label();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonPlay = new System.Windows.Forms.Button();
            this.OpenFileDialogBrowse = new System.Windows.Forms.OpenFileDialog();
            this.ProgressBarPlay = new System.Windows.Forms.ProgressBar();
            this.TimerPlay = new System.Windows.Forms.Timer(this.components);
            this.PictureBoxIcon = new System.Windows.Forms.PictureBox();
            this.PictureBoxVoiceIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxVoiceIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // LabelVoiceName
            // 
            this.LabelVoiceName.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.LabelVoiceName.Location = new System.Drawing.Point(16, 16);
            this.LabelVoiceName.Name = "LabelVoiceName";
            this.LabelVoiceName.Size = new System.Drawing.Size(544, 20);
            this.LabelVoiceName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "wavtool の場所 (&W)：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TextBoxWavTool
            // 
            this.TextBoxWavTool.AllowDrop = true;
            this.TextBoxWavTool.Location = new System.Drawing.Point(152, 52);
            this.TextBoxWavTool.Name = "TextBoxWavTool";
            this.TextBoxWavTool.Size = new System.Drawing.Size(304, 19);
            this.TextBoxWavTool.TabIndex = 2;
            this.TextBoxWavTool.DragDrop += new System.Windows.Forms.DragEventHandler(this.TextBoxWavTool_DragDrop);
            this.TextBoxWavTool.DragEnter += new System.Windows.Forms.DragEventHandler(this.TextBoxWavTool_DragEnter);
            this.TextBoxWavTool.Leave += new System.EventHandler(this.TextBoxWavTool_Leave);
            // 
            // ButtonBrowseWavTool
            // 
            this.ButtonBrowseWavTool.Location = new System.Drawing.Point(464, 48);
            this.ButtonBrowseWavTool.Name = "ButtonBrowseWavTool";
            this.ButtonBrowseWavTool.Size = new System.Drawing.Size(96, 28);
            this.ButtonBrowseWavTool.TabIndex = 3;
            this.ButtonBrowseWavTool.Text = "参照 (&1)";
            this.ButtonBrowseWavTool.UseVisualStyleBackColor = true;
            this.ButtonBrowseWavTool.Click += new System.EventHandler(this.ButtonBrowseWavTool_Click);
            // 
            // ButtonBrowseResampler
            // 
            this.ButtonBrowseResampler.Location = new System.Drawing.Point(464, 84);
            this.ButtonBrowseResampler.Name = "ButtonBrowseResampler";
            this.ButtonBrowseResampler.Size = new System.Drawing.Size(96, 28);
            this.ButtonBrowseResampler.TabIndex = 6;
            this.ButtonBrowseResampler.Text = "参照 (&2)";
            this.ButtonBrowseResampler.UseVisualStyleBackColor = true;
            this.ButtonBrowseResampler.Click += new System.EventHandler(this.ButtonBrowseResampler_Click);
            // 
            // TextBoxResampler
            // 
            this.TextBoxResampler.AllowDrop = true;
            this.TextBoxResampler.Location = new System.Drawing.Point(152, 88);
            this.TextBoxResampler.Name = "TextBoxResampler";
            this.TextBoxResampler.Size = new System.Drawing.Size(304, 19);
            this.TextBoxResampler.TabIndex = 5;
            this.TextBoxResampler.DragDrop += new System.Windows.Forms.DragEventHandler(this.TextBoxResampler_DragDrop);
            this.TextBoxResampler.DragEnter += new System.Windows.Forms.DragEventHandler(this.TextBoxResampler_DragEnter);
            this.TextBoxResampler.Leave += new System.EventHandler(this.TextBoxResampler_Leave);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 20);
            this.label2.TabIndex = 4;
            this.label2.Text = "resampler の場所 (&R)：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TextBoxResamplerFlag
            // 
            this.TextBoxResamplerFlag.Location = new System.Drawing.Point(152, 124);
            this.TextBoxResamplerFlag.Name = "TextBoxResamplerFlag";
            this.TextBoxResamplerFlag.Size = new System.Drawing.Size(304, 19);
            this.TextBoxResamplerFlag.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 124);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(128, 20);
            this.label3.TabIndex = 7;
            this.label3.Text = "resampler のフラグ (&F)：";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TextBoxModulation
            // 
            this.TextBoxModulation.Location = new System.Drawing.Point(152, 160);
            this.TextBoxModulation.Name = "TextBoxModulation";
            this.TextBoxModulation.Size = new System.Drawing.Size(304, 19);
            this.TextBoxModulation.TabIndex = 10;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(16, 160);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(128, 20);
            this.label4.TabIndex = 9;
            this.label4.Text = "モジュレーション (&M)：";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 224);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(128, 20);
            this.label5.TabIndex = 14;
            this.label5.Text = "低音 (&L)：";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ComboBoxLowToneName
            // 
            this.ComboBoxLowToneName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxLowToneName.FormattingEnabled = true;
            this.ComboBoxLowToneName.Location = new System.Drawing.Point(152, 224);
            this.ComboBoxLowToneName.Name = "ComboBoxLowToneName";
            this.ComboBoxLowToneName.Size = new System.Drawing.Size(72, 20);
            this.ComboBoxLowToneName.TabIndex = 15;
            // 
            // ComboBoxLowToneOctave
            // 
            this.ComboBoxLowToneOctave.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxLowToneOctave.FormattingEnabled = true;
            this.ComboBoxLowToneOctave.Location = new System.Drawing.Point(232, 224);
            this.ComboBoxLowToneOctave.Name = "ComboBoxLowToneOctave";
            this.ComboBoxLowToneOctave.Size = new System.Drawing.Size(120, 20);
            this.ComboBoxLowToneOctave.TabIndex = 16;
            // 
            // ButtonPiano
            // 
            this.ButtonPiano.Location = new System.Drawing.Point(360, 196);
            this.ButtonPiano.Name = "ButtonPiano";
            this.ButtonPiano.Size = new System.Drawing.Size(96, 48);
            this.ButtonPiano.TabIndex = 17;
            this.ButtonPiano.Text = "ピアノ (&I)";
            this.ButtonPiano.UseVisualStyleBackColor = true;
            this.ButtonPiano.Click += new System.EventHandler(this.ButtonPiano_Click);
            // 
            // ComboBoxHighToneName
            // 
            this.ComboBoxHighToneName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxHighToneName.FormattingEnabled = true;
            this.ComboBoxHighToneName.Location = new System.Drawing.Point(152, 196);
            this.ComboBoxHighToneName.Name = "ComboBoxHighToneName";
            this.ComboBoxHighToneName.Size = new System.Drawing.Size(72, 20);
            this.ComboBoxHighToneName.TabIndex = 12;
            // 
            // ComboBoxHighToneOctave
            // 
            this.ComboBoxHighToneOctave.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxHighToneOctave.FormattingEnabled = true;
            this.ComboBoxHighToneOctave.Location = new System.Drawing.Point(232, 196);
            this.ComboBoxHighToneOctave.Name = "ComboBoxHighToneOctave";
            this.ComboBoxHighToneOctave.Size = new System.Drawing.Size(120, 20);
            this.ComboBoxHighToneOctave.TabIndex = 13;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(16, 196);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(128, 20);
            this.label6.TabIndex = 11;
            this.label6.Text = "高音 (&H)：";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Location = new System.Drawing.Point(0, 264);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(580, 4);
            this.panel1.TabIndex = 18;
            // 
            // LabelDoubleFlatSettings
            // 
            this.LabelDoubleFlatSettings.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.LabelDoubleFlatSettings.Location = new System.Drawing.Point(16, 284);
            this.LabelDoubleFlatSettings.Name = "LabelDoubleFlatSettings";
            this.LabelDoubleFlatSettings.Size = new System.Drawing.Size(544, 20);
            this.LabelDoubleFlatSettings.TabIndex = 19;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(16, 320);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(128, 20);
            this.label7.TabIndex = 20;
            this.label7.Text = "音声合成の高速化 (&A)：";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ComboBoxThreadType
            // 
            this.ComboBoxThreadType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxThreadType.FormattingEnabled = true;
            this.ComboBoxThreadType.Location = new System.Drawing.Point(152, 320);
            this.ComboBoxThreadType.Name = "ComboBoxThreadType";
            this.ComboBoxThreadType.Size = new System.Drawing.Size(304, 20);
            this.ComboBoxThreadType.TabIndex = 21;
            this.ComboBoxThreadType.SelectedValueChanged += new System.EventHandler(this.ComboBoxThreadType_SelectedValueChanged);
            // 
            // LabelNumThreads
            // 
            this.LabelNumThreads.Location = new System.Drawing.Point(152, 348);
            this.LabelNumThreads.Name = "LabelNumThreads";
            this.LabelNumThreads.Size = new System.Drawing.Size(304, 20);
            this.LabelNumThreads.TabIndex = 22;
            this.LabelNumThreads.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel2.Location = new System.Drawing.Point(0, 384);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(580, 4);
            this.panel2.TabIndex = 23;
            // 
            // LabelAbout
            // 
            this.LabelAbout.Location = new System.Drawing.Point(152, 404);
            this.LabelAbout.Name = "LabelAbout";
            this.LabelAbout.Size = new System.Drawing.Size(408, 20);
            this.LabelAbout.TabIndex = 24;
            this.LabelAbout.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ButtonOK
            // 
            this.ButtonOK.Location = new System.Drawing.Point(152, 440);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(200, 28);
            this.ButtonOK.TabIndex = 26;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(360, 440);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(96, 28);
            this.ButtonCancel.TabIndex = 27;
            this.ButtonCancel.Text = "キャンセル";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonPlay
            // 
            this.ButtonPlay.Location = new System.Drawing.Point(464, 440);
            this.ButtonPlay.Name = "ButtonPlay";
            this.ButtonPlay.Size = new System.Drawing.Size(96, 28);
            this.ButtonPlay.TabIndex = 28;
            this.ButtonPlay.Text = "試聴 (&P)";
            this.ButtonPlay.UseVisualStyleBackColor = true;
            this.ButtonPlay.Click += new System.EventHandler(this.ButtonPlay_Click);
            // 
            // OpenFileDialogBrowse
            // 
            this.OpenFileDialogBrowse.Filter = "実行ファイル|*.exe|すべてのファイル|*.*";
            // 
            // ProgressBarPlay
            // 
            this.ProgressBarPlay.Location = new System.Drawing.Point(112, 440);
            this.ProgressBarPlay.MarqueeAnimationSpeed = 10;
            this.ProgressBarPlay.Name = "ProgressBarPlay";
            this.ProgressBarPlay.Size = new System.Drawing.Size(32, 28);
            this.ProgressBarPlay.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarPlay.TabIndex = 25;
            this.ProgressBarPlay.Visible = false;
            // 
            // TimerPlay
            // 
            this.TimerPlay.Interval = 2500;
            this.TimerPlay.Tick += new System.EventHandler(this.TimerPlay_Tick);
            // 
            // PictureBoxIcon
            // 
            this.PictureBoxIcon.Location = new System.Drawing.Point(16, 404);
            this.PictureBoxIcon.Name = "PictureBoxIcon";
            this.PictureBoxIcon.Size = new System.Drawing.Size(83, 64);
            this.PictureBoxIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.PictureBoxIcon.TabIndex = 26;
            this.PictureBoxIcon.TabStop = false;
            // 
            // PictureBoxVoiceIcon
            // 
            this.PictureBoxVoiceIcon.Location = new System.Drawing.Point(464, 144);
            this.PictureBoxVoiceIcon.Name = "PictureBoxVoiceIcon";
            this.PictureBoxVoiceIcon.Size = new System.Drawing.Size(100, 100);
            this.PictureBoxVoiceIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.PictureBoxVoiceIcon.TabIndex = 20;
            this.PictureBoxVoiceIcon.TabStop = false;
            // 
            // FormDoubleFlatSettings
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(577, 488);
            this.Controls.Add(this.ProgressBarPlay);
            this.Controls.Add(this.ButtonPlay);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.LabelAbout);
            this.Controls.Add(this.PictureBoxIcon);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.LabelNumThreads);
            this.Controls.Add(this.ComboBoxThreadType);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.LabelDoubleFlatSettings);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.PictureBoxVoiceIcon);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ComboBoxHighToneOctave);
            this.Controls.Add(this.ComboBoxHighToneName);
            this.Controls.Add(this.ButtonPiano);
            this.Controls.Add(this.ComboBoxLowToneOctave);
            this.Controls.Add(this.ComboBoxLowToneName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.TextBoxModulation);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.TextBoxResamplerFlag);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.TextBoxResampler);
            this.Controls.Add(this.ButtonBrowseResampler);
            this.Controls.Add(this.ButtonBrowseWavTool);
            this.Controls.Add(this.TextBoxWavTool);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.LabelVoiceName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDoubleFlatSettings";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormDoubleFlatSettings_FormClosed);
            this.Load += new System.EventHandler(this.FormDoubleFlatSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxVoiceIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label LabelVoiceName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox TextBoxWavTool;
        private System.Windows.Forms.Button ButtonBrowseWavTool;
        private System.Windows.Forms.Button ButtonBrowseResampler;
        private System.Windows.Forms.TextBox TextBoxResampler;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox TextBoxResamplerFlag;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox TextBoxModulation;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox ComboBoxLowToneName;
        private System.Windows.Forms.ComboBox ComboBoxLowToneOctave;
        private System.Windows.Forms.Button ButtonPiano;
        private System.Windows.Forms.ComboBox ComboBoxHighToneName;
        private System.Windows.Forms.ComboBox ComboBoxHighToneOctave;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.PictureBox PictureBoxVoiceIcon;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label LabelDoubleFlatSettings;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox ComboBoxThreadType;
        private System.Windows.Forms.Label LabelNumThreads;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.PictureBox PictureBoxIcon;
        private System.Windows.Forms.Label LabelAbout;
        private System.Windows.Forms.Button ButtonOK;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonPlay;
        private System.Windows.Forms.OpenFileDialog OpenFileDialogBrowse;
        private System.Windows.Forms.ProgressBar ProgressBarPlay;
        private System.Windows.Forms.Timer TimerPlay;
    }
}
