/*
 * Shows seven rows of twelve semitone keys and writes a clicked key's tone name into the caller's
 * VoiceInfo as the low or high tone, depending on which radio button is checked. VoiceInfo must be
 * set before the form is shown, because Load reads it. The tone label is rebuilt from VoiceInfo
 * after load and after every key press.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Elvelio;
using Elvelio.LibUtau;
using Elvelio.UtaYomiShared;

namespace DoubleFlatSettings
{
    /// <summary>
    /// 鍵盤で低音と高音を選ぶ「ピアノ」ダイアログ。選んだ音は VoiceInfo に入る。
    /// </summary>
    public class FormToneSelector : Form
    {
        private const int
            TONE_NUMBER_MIN = 24,
            NUM_OCTAVES     = 7,
            NUM_TONE_NAMES  = 12,
            KEY_WIDTH       = 40,
            KEY_HEIGHT      = 28;

        private RadioButton RadioButtonLow;
        private RadioButton RadioButtonHigh;
        private Label LabelTones;
        private Button ButtonPlay;
        private Button ButtonOK;
        private Button ButtonCancel;

        public TraceSource TraceSource { get; set; }
        public VoiceInfo VoiceInfo { get; set; }

        public FormToneSelector()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Rows go bottom-up: octave index 0 sits at y = 16 + 6 × 28 = 184 and index 6 at y = 16.
        /// Each key's Tag is 24 + octave × 12 + name index; for example, octave 3 with name 1 gives
        /// 61, which is C#4.
        /// </summary>
        private void InitializeComponent()
        {
            int lKeysLeft = 96;
            int lKeysBottom = 16 + NUM_OCTAVES * KEY_HEIGHT;

            //	鍵盤。高いオクターブを上に並べる。
            for (int lOctave = 0; lOctave < NUM_OCTAVES; lOctave++)
            {
                int lTop = 16 + (NUM_OCTAVES - 1 - lOctave) * KEY_HEIGHT;
                Label lOctaveLabel = new Label();
                lOctaveLabel.Text = "オクターブ " + (lOctave + 1);
                lOctaveLabel.Location = new Point(16, lTop);
                lOctaveLabel.Size = new Size(lKeysLeft - 16, KEY_HEIGHT);
                lOctaveLabel.TextAlign = ContentAlignment.MiddleLeft;
                this.Controls.Add(lOctaveLabel);

                for (int lName = 0; lName < NUM_TONE_NAMES; lName++)
                {
                    string lToneName = UtauUtils.ToneNumberToToneName(lName, lOctave);
                    Button lKey = new Button();
                    lKey.Name = "ButtonKey" + lToneName;
                    lKey.Text = lToneName;
                    lKey.Tag = TONE_NUMBER_MIN + lOctave * NUM_TONE_NAMES + lName;
                    lKey.Location = new Point(lKeysLeft + lName * KEY_WIDTH, lTop);
                    lKey.Size = new Size(KEY_WIDTH, KEY_HEIGHT);
                    if (lToneName.Contains("#"))
                    {
                        lKey.BackColor = Color.Black;
                        lKey.ForeColor = Color.White;
                    }
                    lKey.Click += new EventHandler(this.ButtonKey_Click);
                    this.Controls.Add(lKey);
                }
            }

            this.RadioButtonLow = new RadioButton();
            this.RadioButtonLow.Text = "低音を選ぶ (&L)";
            this.RadioButtonLow.Location = new Point(16, lKeysBottom + 12);
            this.RadioButtonLow.Size = new Size(128, 20);
            this.RadioButtonLow.Checked = true;

            this.RadioButtonHigh = new RadioButton();
            this.RadioButtonHigh.Text = "高音を選ぶ (&H)";
            this.RadioButtonHigh.Location = new Point(152, lKeysBottom + 12);
            this.RadioButtonHigh.Size = new Size(128, 20);

            this.LabelTones = new Label();
            this.LabelTones.Location = new Point(296, lKeysBottom + 12);
            this.LabelTones.Size = new Size(272, 20);

            this.ButtonPlay = new Button();
            this.ButtonPlay.Text = "試聴 (&P)";
            this.ButtonPlay.Location = new Point(16, lKeysBottom + 44);
            this.ButtonPlay.Size = new Size(96, 28);
            this.ButtonPlay.Click += new EventHandler(this.ButtonPlay_Click);

            this.ButtonOK = new Button();
            this.ButtonOK.Text = "OK";
            this.ButtonOK.DialogResult = DialogResult.OK;
            this.ButtonOK.Location = new Point(lKeysLeft + NUM_TONE_NAMES * KEY_WIDTH - 208, lKeysBottom + 44);
            this.ButtonOK.Size = new Size(96, 28);

            this.ButtonCancel = new Button();
            this.ButtonCancel.Text = "キャンセル";
            this.ButtonCancel.DialogResult = DialogResult.Cancel;
            this.ButtonCancel.Location = new Point(lKeysLeft + NUM_TONE_NAMES * KEY_WIDTH - 96, lKeysBottom + 44);
            this.ButtonCancel.Size = new Size(96, 28);

            this.Controls.AddRange(new Control[] { this.RadioButtonLow, this.RadioButtonHigh, this.LabelTones, this.ButtonPlay, this.ButtonOK, this.ButtonCancel });
            this.AcceptButton = this.ButtonOK;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new Size(lKeysLeft + NUM_TONE_NAMES * KEY_WIDTH + 16, lKeysBottom + 88);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ピアノ";
            this.Load += new EventHandler(this.FormToneSelector_Load);
        }

        private void UpdateLabelTones()
        {
            string lLowTone, lHighTone;
            // For a missing entry the out string is null, and the concatenation prints it as
            // nothing, so an unset tone shows blank.
            this.VoiceInfo.Infos.TryGetValue(FormDoubleFlatSettings.VOICE_ITEM_NAME_LOW_TONE, out lLowTone);
            this.VoiceInfo.Infos.TryGetValue(FormDoubleFlatSettings.VOICE_ITEM_NAME_HIGH_TONE, out lHighTone);
            this.LabelTones.Text = "低音：" + lLowTone + "　高音：" + lHighTone;
        }

        private void FormToneSelector_Load(object sender, EventArgs e)
        {
            try
            {
                this.Icon = FormDoubleFlatSettings.LoadResourceIcon(this.VoiceInfo.Infos[FormDoubleFlatSettings.RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME]);
            }
            catch
            {
            }
            this.UpdateLabelTones();
        }

        /// <summary>
        /// 押された鍵盤の音を、選んでいる方（低音か高音）に入れる。低音を選んだら次は高音を選ぶ。
        /// </summary>
        private void ButtonKey_Click(object sender, EventArgs e)
        {
            int lTone = (int)((Button)sender).Tag;
            // This decodes the Tag back into its indexes: 61 gives (61 − 24) % 12 = 1 and 37 / 12
            // = 3, so the name is C#4.
            string lToneName = UtauUtils.ToneNumberToToneName((lTone - TONE_NUMBER_MIN) % NUM_TONE_NAMES, (lTone - TONE_NUMBER_MIN) / NUM_TONE_NAMES);

            if (this.RadioButtonLow.Checked)
            {
                this.VoiceInfo.Infos[FormDoubleFlatSettings.VOICE_ITEM_NAME_LOW_TONE] = lToneName;
                // Selection moves to high, so the next key press fills the high tone, and it stays
                // there until the user switches back.
                this.RadioButtonHigh.Checked = true;
            }
            else
            {
                this.VoiceInfo.Infos[FormDoubleFlatSettings.VOICE_ITEM_NAME_HIGH_TONE] = lToneName;
            }
            this.UpdateLabelTones();
        }

        private void ButtonPlay_Click(object sender, EventArgs e)
        {
            try
            {
                FormDoubleFlatSettings.StartPlay(this.VoiceInfo);
            }
            catch (Exception lEx)
            {
                // Play failures go to TraceSource when one is set, and are also shown in an error
                // box.
                Common.ShowLogMessage(TraceEventType.Error, lEx.Message, this.TraceSource);
            }
        }
    }
}
