/*
 * Edits one voice registration in a modal dialog, and also holds the program's entry point. Every
 * value lives as a string in VoiceInfo.Infos. FormVoiceEditor_Load reads the VoiceID, seeds a new
 * entry from the last-used settings, fills the combo boxes and copies Infos into the controls. OK
 * and preview both run CompoAndPluginToVoiceInfo, which validates the controls, writes them back,
 * lets the selected tuning plugin check and amend the entry through a VoiceStruct, and then writes
 * the controls again. A preview starts SamplePlay plus a 2.5-second timer that restores the
 * controls, and a WM_COPYDATA message carrying a serialized voice starts the same preview and gets
 * a status reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Elvelio;
using Elvelio.UtaYomiShared;

namespace UtaYomi
{
    public class FormVoiceEditor : System.Windows.Forms.Form
    {
        /// <summary>
        /// Key read from character.txt next to oto.ini.
        /// </summary>
        private const string KEY_NAME_NAME = "name";
        /// <summary>
        /// Windows message number of WM_COPYDATA. WndProc routes it to WMCopyData, so a voice sent
        /// to this window's handle is previewed.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// VoiceID of the entry being edited, read once in FormVoiceEditor_Load, where 0 means a
        /// new registration. CheckInput compares against it so the entry may keep its own name, and
        /// CompoToVoiceInfo and ButtonPlay_Click write it back into Infos.
        /// </summary>
        private int mVoiceIDBak = 0;
        /// <summary>
        /// The order must match SapiVoiceAge, because the combo box index is cast straight to that
        /// enum when saving and the enum value is used as the index when loading.
        /// </summary>
        private readonly string[] SAPI_VOICE_AGES = new string[4] { "子供", "青年", "大人", "高齢者" };
        /// <summary>
        /// The order must match SapiVoiceGender for the same reason: index 0 is cast to the enum's
        /// value 0, and so on.
        /// </summary>
        private readonly string[] SAPI_VOICE_GENDERS = new string[2] { "男声", "女声" };
        /// <summary>
        /// Created in FormVoiceEditor_Load once the plugin list is set up, and StartPlay uses it
        /// for every preview.
        /// </summary>
        private SamplePlay mSamplePlay = null;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox TextBoxVoiceName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox TextBoxOtoIni;
        private System.Windows.Forms.Button ButtonBrowse;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label LabelToneKind;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox ComboBoxGender;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox ComboBoxAge;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox ComboBoxPlugin;
        private System.Windows.Forms.Button ButtonSettings;
        private System.Windows.Forms.Button ButtonOK;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonPlay;
        private System.Windows.Forms.ProgressBar ProgressBarPlay;
        private System.Windows.Forms.PictureBox PictureBoxVoiceIcon;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.OpenFileDialog OpenFileDialogBrowse;
        private System.Windows.Forms.Timer TimerPlay;
        private System.Windows.Forms.Button ButtonSearch;

        /// <summary>
        /// UtaYomiの設定を取得／設定します。
        /// </summary>
        public UtaYomiSettings UtaYomiSettings { get; set; }

        /// <summary>
        /// Load reads VoiceInfo and LogWriter, and UtaYomiSettings for a new entry, while
        /// CheckInput reads VoiceList, so these properties have to be set before the form is shown.
        /// </summary>
        public FormVoiceEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// WM_COPYDATA is still passed on to the base handler after it is processed here.
        /// </summary>
        protected override void WndProc(ref Message oMsg)
        {
            if (oMsg.Msg == WM_COPYDATA)
            {
                // Runs while the message is still being handled, so the sender is still waiting
                // when WMCopyData sends its reply.
                this.WMCopyData(ref oMsg);
            }

            base.WndProc(ref oMsg);
        }

        /// <summary>
        /// Fills the voice name only when it is empty and a path is given, so a typed name is never
        /// overwritten.
        /// </summary>
        private void AutoComplete()
        {
            if (!string.IsNullOrEmpty(this.TextBoxOtoIni.Text) && string.IsNullOrEmpty(this.TextBoxVoiceName.Text))
            {
                try
                {
                    // For C:\voices\Foo\oto.ini the directory is C:\voices\Foo, so this reads
                    // C:\voices\Foo\character.txt.
                    string characterTxtPath = Path.GetDirectoryName(this.TextBoxOtoIni.Text) + "\\character.txt";
                    SortedDictionary<string, string> characterTxt = Common.LoadKeyAndValue(characterTxtPath);
                    // A missing file or a missing "name" key both fall through to the folder name.
                    this.TextBoxVoiceName.Text = characterTxt[KEY_NAME_NAME];
                }
                catch
                {
                    // For example, C:\voices\Foo\oto.ini gives "Foo".
                    this.TextBoxVoiceName.Text = Path.GetFileName(Path.GetDirectoryName(this.TextBoxOtoIni.Text));
                }
            }
        }

        /// <summary>
        /// Throws at the first rule that fails, carrying the message that the calling catch block
        /// shows to the user. CompoToVoiceInfo runs it before writing anything, so Infos is left
        /// unchanged when input is rejected.
        /// </summary>
        private void CheckInput()
        {
            if (string.IsNullOrEmpty(this.TextBoxVoiceName.Text))
            {
                throw new Exception("音源名を入力して下さい。");
            }
            // The name match is an exact, case-sensitive string comparison.
            foreach (KeyValuePair<string, VoiceInfo> current in this.VoiceList)
            {
                if (this.TextBoxVoiceName.Text == current.Value.Infos["VoiceName"])
                {
                    int voiceID;
                    // If parsing fails, voiceID stays 0, so the entry compares like a new
                    // registration's ID.
                    int.TryParse(current.Value.Infos["VoiceID"], out voiceID);

                    // A name clash is only allowed with the entry being edited. For a new voice
                    // (ID 0), any entry with a nonzero ID rejects the name.
                    if (voiceID != this.mVoiceIDBak)
                    {
                        throw new Exception("音源名はすでに登録されています。別の名前にして下さい。");
                    }
                }
            }
            if (string.IsNullOrEmpty(this.TextBoxOtoIni.Text))
            {
                throw new Exception("oto.ini の場所を入力して下さい。");
            }
            if (!File.Exists(this.TextBoxOtoIni.Text))
            {
                throw new Exception("指定された oto.ini が存在しません。");
            }
            // With an empty plugin list SelectedIndex is -1. This check stops the SelectedItem
            // unboxing in CompoToVoiceInfo and CompoAndPluginToVoiceInfo from running without a
            // selection.
            if (this.ComboBoxPlugin.SelectedIndex < 0)
            {
                throw new Exception("プラグインが存在しません。");
            }
        }

        /// <summary>
        /// プラグインから得られた Infos と、エディタの Infos をマージします。
        /// </summary>
        private void CompoAndPluginToVoiceInfo()
        {
            //エディタの Infos を VoiceInfo に
            this.CompoToVoiceInfo();

            // Declared outside the try so the finally block can release it on every path.
            VoiceStruct vs = new VoiceStruct();
            try
            {
                // Export fills vs from the Infos just written, so the plugin sees the editor's
                // current values. Import below reads whatever vs holds after the plugin call back
                // into Infos.
                this.VoiceInfo.Export(ref vs);

                //調声プラグインから設定を取得
                if (!UtaYomiCommon.GsAreSettingsValid(((KeyValuePair<string, string>)this.ComboBoxPlugin.SelectedItem).Value, ref vs))
                {
                    // Raised when the plugin reports its settings as not valid. ButtonOK_Click and
                    // ButtonPlay_Click show this text, and in the OK case the dialog stays open.
                    throw new Exception("調声プラグインの設定を行って下さい。");
                }

                //最後に VoiceInfo にマージ
                this.VoiceInfo.Import(ref vs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs whether or not the plugin check passes, so the memory behind the exported
                // infos is released in every case.
                vs.FreeInfos();
            }

            //エディタの Infos を VoiceInfo に
            this.CompoToVoiceInfo();
        }

        /// <summary>
        /// Validates first, then overwrites the keys the editor owns. CompoAndPluginToVoiceInfo
        /// calls it before the plugin export and again after the import, so these keys end up
        /// holding the controls' values even if the plugin's struct carried other values for them.
        /// </summary>
        private void CompoToVoiceInfo()
        {
            this.CheckInput();
            this.VoiceInfo.Infos["VoiceName"] = this.TextBoxVoiceName.Text;
            this.VoiceInfo.Infos["OtoIniPath"] = this.TextBoxOtoIni.Text;
            // The combo index is cast to the enum and stored by member name. For example, index 1
            // becomes the SapiVoiceGender member with value 1, written as its name, which
            // VoiceInfoToCompos parses back to index 1.
            this.VoiceInfo.Infos["Gender"] = ((SapiVoiceGender)this.ComboBoxGender.SelectedIndex).ToString();
            this.VoiceInfo.Infos["Age"] = ((SapiVoiceAge)this.ComboBoxAge.SelectedIndex).ToString();
            // Unboxing the selected item needs a selection. CheckInput above guarantees
            // SelectedIndex is 0 or more.
            this.VoiceInfo.Infos["RenderPlugin"] = ((KeyValuePair<string, string>)this.ComboBoxPlugin.SelectedItem).Value;
            // Stays "0" for a new registration.
            this.VoiceInfo.Infos["VoiceID"] = this.mVoiceIDBak.ToString();
            // Set on every save or preview, so the handle is always the one of this open dialog.
            this.VoiceInfo.Infos["RT:PlayHWnd"] = this.Handle.ToString();   //ReplyMessage 用。再生終了時に UtaYomi.exe に返事を送る際に使います。
        }

        /// <summary>
        /// Finds the item whose file name (the pair's Value) equals oPath, using an ordinal,
        /// case-sensitive match. Returns -1 when nothing matches, which includes a null oPath.
        /// </summary>
        private int FileNameToPluginIndex(string oPath)
        {
            for (int i = 0; i < this.ComboBoxPlugin.Items.Count; ++i)
            {
                if (((KeyValuePair<string, string>)this.ComboBoxPlugin.Items[i]).Value == oPath)
                {
                    return i;
                }
            }
            return -1;
        }

        private void MakePlayComponentsNormal()
        {
            this.ProgressBarPlay.Visible = false;
            this.ButtonPlay.Enabled = true;
        }

        /// <summary>
        /// Disables the play button for the length of a preview, so the button cannot start another
        /// one until TimerPlay fires.
        /// </summary>
        private void MakePlayComponentsPlay()
        {
            this.ProgressBarPlay.Visible = true;
            this.ButtonPlay.Enabled = false;
        }

        /// <summary>
        /// Refreshes the tone-kind label and voice icon from the path in TextBoxOtoIni. Each part
        /// swallows its own errors, so a bad path leaves the label or icon blank and never stops
        /// the caller.
        /// </summary>
        private void OtoIniToCompo()
        {
            // The label and icon are cleared and repainted first, so a failed detection leaves
            // them blank rather than showing the previous file.
            this.LabelToneKind.Text = string.Empty;
            // Update repaints now instead of waiting for the message loop, so the cleared label is
            // visible while detection runs on this thread.
            this.LabelToneKind.Update();

            this.PictureBoxVoiceIcon.Image = null;
            this.PictureBoxVoiceIcon.Update();

            try
            {
                string toneKind;
                bool single, continuous, cvvc;
                // Returns a tone-kind description plus three flags that the label reports as 有 or
                // 無. An exception here skips the label text, leaving it empty.
                UtaYomiCommon.DetectToneKind(this.TextBoxOtoIni.Text, out toneKind, out single, out continuous, out cvvc);
                string text;
                // Continuous gives ○, single or CVVC gives △, and none gives ×.
                if (continuous)
                {
                    text = "○ ";
                }
                else if (single || cvvc)
                {
                    text = "△ ";
                }
                else
                {
                    text = "× ";
                }
                // With toneKind K, continuous false, cvvc true and single false, the label reads
                // "△ 指定された oto.ini はKです。（連：無、CVVC：有、単：無）".
                text = text + "指定された oto.ini は" + toneKind + "です。（連：" + ((continuous) ? "有" : "無") + "、"
                           + "CVVC：" + ((cvvc) ? "有" : "無") + "、"
                           + "単：" + ((single) ? "有" : "無") + "）";
                this.LabelToneKind.Text = text;
            }
            catch
            {

            }
            try
            {
                // If loading fails, the icon is left empty.
                this.PictureBoxVoiceIcon.ImageLocation = DoubleFlatSettings.FormDoubleFlatSettings.VoiceIconPath(this.TextBoxOtoIni.Text);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills ComboBoxPlugin from the pipe-separated list returned by GsGetPlugins, and throws
        /// when that call does not return StatusT.Ok.
        /// </summary>
        private void SetupComboBoxPlugin()
        {
            IntPtr pluginsPtr;
            if (UtaYomiCommon.GsGetPlugins(out pluginsPtr) != StatusT.Ok)
            {
                throw new Exception("有効な調声プラグインが 1 つも見つかりませんでした。");
            }
            // The string is copied out before the buffer is freed. Because the buffer is released
            // with FreeHGlobal, GsGetPlugins has to hand it over to this side.
            string plugins = Marshal.PtrToStringUni(pluginsPtr);
            Marshal.FreeHGlobal(pluginsPtr);
            // The list alternates display name and file name, so "A|a.dll|B|b.dll" gives two
            // pairs. An odd last element is dropped.
            string[] pluginItems = plugins.Split(new char[1] { '|' });

            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            // Integer division sets the pair count: five items give 5 / 2 = 2 pairs.
            for (int index = 0; index < pluginItems.Length / 2; ++index)
            {
                list.Add(new KeyValuePair<string, string>(pluginItems[index * 2], pluginItems[index * 2 + 1]));
            }
            // データソースを持つ ComboBox は並べ替えられないので、表示名の順にリストを並べ替えます。
            list.Sort((a, b) => string.Compare(a.Key, b.Key));

            this.LogWriter.ShowLogMessage(TraceEventType.Verbose, "SetupComboBoxPlugin() c");
            // Binding makes every item a KeyValuePair of display name and file name. That is why
            // Items[i] and SelectedItem are unboxed to this type throughout the form.
            // DisplayMember shows the Key.
            this.ComboBoxPlugin.DataSource = list;
            this.ComboBoxPlugin.DisplayMember = "Key";
            this.LogWriter.ShowLogMessage(TraceEventType.Verbose, "SetupComboBoxPlugin() d");
        }

        /// <summary>
        /// 試聴を開始するメソッド
        /// </summary>
        /// <param name="oPlayVoice"></param>
        private void StartPlay(VoiceInfo oPlayVoice)
        {
            try
            {
                // Switches the controls before Play is called, so the button is already disabled
                // while Play runs.
                this.MakePlayComponentsPlay();
                this.LogWriter.LogMessage(System.Diagnostics.TraceEventType.Information, "試聴時音源名：" + oPlayVoice.Infos["VoiceName"]);
                this.mSamplePlay.Play(oPlayVoice);
                // The timer, not the end of playback, returns the controls to normal. TimerPlay's
                // Interval of 2500 ms means this happens 2.5 seconds after the start.
                this.TimerPlay.Enabled = true;
            }
            catch (Exception ex)
            {
                // Restores the play button before rethrowing, so a failed start does not leave it
                // disabled.
                this.StopPlay();
                // Rethrows for the caller to report: WMCopyData turns it into StatusT.Error, and
                // ButtonPlay_Click shows it as a log message.
                throw ex;
            }
        }

        /// <summary>
        /// 試聴を停止するメソッド
        /// </summary>
        private void StopPlay()
        {
            // Stopping the timer makes each preview produce a single tick. Left enabled, it would
            // fire again every 2.5 seconds.
            this.TimerPlay.Enabled = false;
            this.MakePlayComponentsNormal();
        }

        private void UpdateButtonSettings()
        {
            // Asks the selected plugin file whether it offers a settings window. This runs on
            // every selection change and after loading.
            this.ButtonSettings.Enabled = UtaYomiCommon.GsHasSettingsWindow(((KeyValuePair<string, string>)this.ComboBoxPlugin.SelectedItem).Value);
        }

        private void VoiceInfoToCompos()
        {
            string buf;

            //----------------------------------
            //音源名
            this.VoiceInfo.Infos.TryGetValue("VoiceName", out buf);
            // A missing key leaves buf null, and assigning null to TextBox.Text gives an empty
            // box.
            this.TextBoxVoiceName.Text = buf;

            //----------------------------------
            //oto.ini のパス
            this.VoiceInfo.Infos.TryGetValue("OtoIniPath", out buf);
            this.TextBoxOtoIni.Text = buf;

            //----------------------------------
            //声質
            SapiVoiceGender gender;
            // If parsing fails, gender stays at its default value and the first entry is selected.
            Enum.TryParse(this.VoiceInfo.Infos["Gender"], true, out gender);
            // The enum value is used directly as the combo index, so it has to fall within the
            // entries added in Load. The default value 0 selects the first entry.
            this.ComboBoxGender.SelectedIndex = (int)gender;

            //----------------------------------
            //年代
            SapiVoiceAge age;
            Enum.TryParse(this.VoiceInfo.Infos["Age"], true, out age);
            this.ComboBoxAge.SelectedIndex = (int)age;

            //----------------------------------
            //プラグイン
            this.VoiceInfo.Infos.TryGetValue("RenderPlugin", out buf);
            // Falls back to the saved plugin, then Default.dll, then the first entry in the list.
            int index = this.FileNameToPluginIndex(buf);
            if (index < 0)
            {
                index = this.FileNameToPluginIndex("Default.dll");
            }
            if (index < 0)
            {
                index = 0;
            }
            // SelectedIndexChanged is raised only when the index actually changes, so the settings
            // button is refreshed explicitly below instead of relying on that event.
            this.ComboBoxPlugin.SelectedIndex = index;

            //----------------------------------
            //設定ボタン
            this.UpdateButtonSettings();

            //----------------------------------
            //音源種別、アイコン
            this.OtoIniToCompo();
        }

        /// <summary>
        /// Decodes the voice from the data sent with WM_COPYDATA and starts a preview. Any failure
        /// is logged and turned into StatusT.Error, so the sender always gets a reply.
        /// </summary>
        private void WMCopyData(ref Message oMsg)
        {
            StatusT status = StatusT.Ok;
            // Copies the COPYDATASTRUCT that lParam points to into a managed struct, whose lpData
            // carries the voice as a string.
            WindowsApi.COPYDATASTRUCT_String cds =
               (WindowsApi.COPYDATASTRUCT_String)oMsg.GetLParam(typeof(WindowsApi.COPYDATASTRUCT_String));
            try
            {
                VoiceInfo vi = new VoiceInfo();
                vi.Import(cds.lpData);
                this.StartPlay(vi);
            }
            catch (Exception ex)
            {
                status = StatusT.Error;
                LogWriter.ShowLogMessage(TraceEventType.Error, ex.Message);
            }
            // This releases the sender with the status. Whatever base.WndProc returns afterwards
            // no longer reaches it.
            WindowsApi.ReplyMessage((IntPtr)(int)status);
        }

        /// <summary>
        /// The entry being edited. Load copies it into the controls, and a successful OK leaves the
        /// edited values in it when the dialog returns DialogResult.OK.
        /// </summary>
        public VoiceInfo VoiceInfo { get; set; }
        /// <summary>
        /// Only each value's VoiceName and VoiceID are read, and only by CheckInput.
        /// </summary>
        public List<KeyValuePair<string, VoiceInfo>> VoiceList { get; set; }
        public LogWriter LogWriter { get; set; }

        private void FormVoiceEditor_Load(object sender, EventArgs e)
        {
            try
            {
                //----------------------------------------------------------------------
                //VoiceID を記憶しておきます
                {
                    string buf;
                    // Without a VoiceID key, mVoiceIDBak stays 0 and the dialog treats the entry
                    // as a new registration.
                    if (this.VoiceInfo.Infos.TryGetValue("VoiceID", out buf))
                    {
                        // A non-numeric ID throws here. The catch below then cancels the dialog.
                        this.mVoiceIDBak = int.Parse(buf);
                    }
                }

                //----------------------------------------------------------------------
                //VoiceID が 0（新規登録）の場合は、「性別」と「プラグイン」の初期値を、
                //最後に登録したものにします。
                if (this.mVoiceIDBak == 0)
                {
                    // These overwrite whatever Infos held, so for a new entry VoiceInfoToCompos
                    // shows the last-used gender, age and plugin.
                    this.VoiceInfo.Infos["Gender"] = this.UtaYomiSettings.LastGender;
                    this.VoiceInfo.Infos["Age"] = this.UtaYomiSettings.LastAge;
                    this.VoiceInfo.Infos["RenderPlugin"] = this.UtaYomiSettings.LastPlugin;

                    //新規登録です
                    this.Text = "音源の新規登録";
                }
                else
                {
                    //登録情報の修正です
                    this.Text = "音源登録情報の修正";
                }

                //ComboBox を初期化
                foreach (string gender in this.SAPI_VOICE_GENDERS)
                {
                    // Items are added in array order, so the combo index, the array index and the
                    // enum value stay the same number.
                    ComboBoxGender.Items.Add(gender);
                }
                foreach (string age in this.SAPI_VOICE_AGES)
                {
                    ComboBoxAge.Items.Add(age);
                }

                // The plugin list and the combo items must be filled before VoiceInfoToCompos sets
                // SelectedIndex on them.
                this.SetupComboBoxPlugin();
                this.mSamplePlay = new SamplePlay();
                this.MakePlayComponentsNormal();
                this.VoiceInfoToCompos();
            }
            catch (Exception ex)
            {
                // Once this.Text has been set, it holds the new-registration or edit title, so the
                // message names which dialog failed.
                this.LogWriter.ShowLogMessage(TraceEventType.Error, this.Text + "エラー：\n" + ex.Message);

                // Setting DialogResult while the dialog is shown modally closes it, so a form that
                // failed to load never stays open.
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// DialogResult is set only after validation and the plugin check pass, so any error keeps
        /// the dialog open with the user's input intact.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            try
            {
                this.CompoAndPluginToVoiceInfo();
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                this.LogWriter.ShowLogMessage(TraceEventType.Error, "設定時エラー：\n" + ex.Message);
            }
        }

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            // A cancelled file dialog leaves the path and every control derived from it as they
            // were.
            if (this.OpenFileDialogBrowse.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            this.TextBoxOtoIni.Text = this.OpenFileDialogBrowse.FileName;

            // Runs before OtoIniToCompo, and only fills the name when the name box is empty.
            this.AutoComplete();

            this.OtoIniToCompo();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void TextBoxOtoIni_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Copy shows the copy cursor and lets DragDrop fire. None refuses the drop, so
                // TextBoxOtoIni_DragDrop only receives file lists.
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Does the same as ButtonBrowse_Click, but for a file dropped onto the text box.
        /// </summary>
        private void TextBoxOtoIni_DragDrop(object sender, DragEventArgs e)
        {
            //ドロップされたファイル名
            string[] fileName = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            // Only the first dropped file is used.
            this.TextBoxOtoIni.Text = fileName[0];

            //音声ライブラリ名を自動入力 
            this.AutoComplete();

            //oto.iniに関与したコンポを更新
            this.OtoIniToCompo();
        }

        private void ComboBoxPlugin_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also fires when Load binds and selects plugins, so the settings button follows every
            // selection.
            this.UpdateButtonSettings();
        }

        /// <summary>
        /// Writes the controls into Infos, lets the plugin's settings window edit them through vs,
        /// and keeps the result only when the window returns StatusT.Ok. A validation error from
        /// CompoToVoiceInfo stops it before the window opens.
        /// </summary>
        private void ButtonSettings_Click(object sender, EventArgs e)
        {
            VoiceStruct vs = new VoiceStruct();
            try
            {
                //現在の Infos を準備
                CompoToVoiceInfo();
                VoiceInfo.Export(ref vs);

                //Plugin
                if (UtaYomiCommon.GsShowSettingsWindow(
                    ((KeyValuePair<string, string>)ComboBoxPlugin.SelectedItem).Value, ref vs)
                 == StatusT.Ok)
                {
                    //設定ウィンドウから Ok ⇒ Infos を反映
                    VoiceInfo.Import(ref vs);
                }
            }
            catch (Exception ex)
            {
                LogWriter.ShowLogMessage(TraceEventType.Error, "調声プラグイン設定エラー：\n" + ex.Message);
            }
            finally
            {
                // Runs on every path, including a failed Export and a cancelled window.
                vs.FreeInfos();
            }
        }

        private void ButtonPlay_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs the same validation and plugin check as OK, so a preview plays the values
                // that OK would save.
                this.CompoAndPluginToVoiceInfo();
                this.StartPlay(this.VoiceInfo);
            }
            catch (Exception ex)
            {
                this.LogWriter.ShowLogMessage(TraceEventType.Error, "試聴エラー：\n" + ex.Message);
            }
            // Runs whether or not the preview succeeded, so the stored VoiceID always stays the
            // one loaded for this dialog.
            this.VoiceInfo.Infos["VoiceID"] = this.mVoiceIDBak.ToString();
        }

        /// <summary>
        /// Fires once per preview, 2.5 seconds after StartPlay, and resets the play controls.
        /// </summary>
        private void TimerPlay_Tick(object sender, EventArgs e)
        {
            this.StopPlay();
        }

        /// <summary>
        /// Opens the voice search page through the shell, using the URL from UtaYomiSettings with
        /// an AppVer query. Any failure is reported together with the base URL.
        /// </summary>
        private void ButtonSearch_Click(object sender, EventArgs e)
        {
            try
            {
                // The query string is appended as is, so VoiceSearchUrl is expected to carry none
                // of its own.
                Process.Start(UtaYomiSettings.VoiceSearchUrl + "?AppVer=Ver 7.62");
            }
            catch (Exception)
            {
                Common.ShowLogMessage(TraceEventType.Error, "音源検索ページを表示できませんでした：\n" + UtaYomiSettings.VoiceSearchUrl, null, null);
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // TimerPlay was created with this.components, so disposing the container also releases
            // the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormVoiceEditor));
            this.label1 = new System.Windows.Forms.Label();
            this.TextBoxVoiceName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.TextBoxOtoIni = new System.Windows.Forms.TextBox();
            this.ButtonBrowse = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.LabelToneKind = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ComboBoxGender = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.ComboBoxAge = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.ComboBoxPlugin = new System.Windows.Forms.ComboBox();
            this.ButtonSettings = new System.Windows.Forms.Button();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonPlay = new System.Windows.Forms.Button();
            this.ProgressBarPlay = new System.Windows.Forms.ProgressBar();
            this.PictureBoxVoiceIcon = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.OpenFileDialogBrowse = new System.Windows.Forms.OpenFileDialog();
            this.TimerPlay = new System.Windows.Forms.Timer(this.components);
            this.ButtonSearch = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxVoiceIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 28);
            this.label1.TabIndex = 0;
            this.label1.Text = "音源名（設定名） (&N)：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TextBoxVoiceName
            // 
            this.TextBoxVoiceName.Location = new System.Drawing.Point(144, 20);
            this.TextBoxVoiceName.Name = "TextBoxVoiceName";
            this.TextBoxVoiceName.Size = new System.Drawing.Size(368, 19);
            this.TextBoxVoiceName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 28);
            this.label2.TabIndex = 2;
            this.label2.Text = "oto.ini の場所 (&O)：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TextBoxOtoIni
            // 
            this.TextBoxOtoIni.AllowDrop = true;
            this.TextBoxOtoIni.Location = new System.Drawing.Point(144, 52);
            this.TextBoxOtoIni.Name = "TextBoxOtoIni";
            this.TextBoxOtoIni.Size = new System.Drawing.Size(368, 19);
            this.TextBoxOtoIni.TabIndex = 3;
            this.TextBoxOtoIni.DragDrop += new System.Windows.Forms.DragEventHandler(this.TextBoxOtoIni_DragDrop);
            this.TextBoxOtoIni.DragEnter += new System.Windows.Forms.DragEventHandler(this.TextBoxOtoIni_DragEnter);
            // 
            // ButtonBrowse
            // 
            this.ButtonBrowse.Location = new System.Drawing.Point(528, 48);
            this.ButtonBrowse.Name = "ButtonBrowse";
            this.ButtonBrowse.Size = new System.Drawing.Size(96, 28);
            this.ButtonBrowse.TabIndex = 4;
            this.ButtonBrowse.Text = "参照 (&B)";
            this.ButtonBrowse.UseVisualStyleBackColor = true;
            this.ButtonBrowse.Click += new System.EventHandler(this.ButtonBrowse_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 76);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 16);
            this.label3.TabIndex = 5;
            this.label3.Text = "［連続音音源推奨］";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelToneKind
            // 
            this.LabelToneKind.Location = new System.Drawing.Point(144, 76);
            this.LabelToneKind.Name = "LabelToneKind";
            this.LabelToneKind.Size = new System.Drawing.Size(384, 16);
            this.LabelToneKind.TabIndex = 6;
            this.LabelToneKind.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 104);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(120, 28);
            this.label5.TabIndex = 7;
            this.label5.Text = "声質 (&G)：";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ComboBoxGender
            // 
            this.ComboBoxGender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxGender.FormattingEnabled = true;
            this.ComboBoxGender.Location = new System.Drawing.Point(144, 108);
            this.ComboBoxGender.Name = "ComboBoxGender";
            this.ComboBoxGender.Size = new System.Drawing.Size(144, 20);
            this.ComboBoxGender.TabIndex = 8;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(16, 136);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(120, 28);
            this.label6.TabIndex = 9;
            this.label6.Text = "年代 (&A)：";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ComboBoxAge
            // 
            this.ComboBoxAge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxAge.FormattingEnabled = true;
            this.ComboBoxAge.Location = new System.Drawing.Point(144, 140);
            this.ComboBoxAge.Name = "ComboBoxAge";
            this.ComboBoxAge.Size = new System.Drawing.Size(144, 20);
            this.ComboBoxAge.TabIndex = 10;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(16, 176);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(120, 28);
            this.label7.TabIndex = 11;
            this.label7.Text = "調声プラグイン (&L)：";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ComboBoxPlugin
            // 
            this.ComboBoxPlugin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxPlugin.FormattingEnabled = true;
            this.ComboBoxPlugin.Location = new System.Drawing.Point(144, 180);
            this.ComboBoxPlugin.Name = "ComboBoxPlugin";
            this.ComboBoxPlugin.Size = new System.Drawing.Size(368, 20);
            this.ComboBoxPlugin.Sorted = false;
            this.ComboBoxPlugin.TabIndex = 12;
            this.ComboBoxPlugin.SelectedIndexChanged += new System.EventHandler(this.ComboBoxPlugin_SelectedIndexChanged);
            // 
            // ButtonSettings
            // 
            this.ButtonSettings.Enabled = false;
            this.ButtonSettings.Location = new System.Drawing.Point(528, 176);
            this.ButtonSettings.Name = "ButtonSettings";
            this.ButtonSettings.Size = new System.Drawing.Size(96, 28);
            this.ButtonSettings.TabIndex = 13;
            this.ButtonSettings.Text = "設定 (&S)";
            this.ButtonSettings.UseVisualStyleBackColor = true;
            this.ButtonSettings.Click += new System.EventHandler(this.ButtonSettings_Click);
            // 
            // ButtonOK
            // 
            this.ButtonOK.Location = new System.Drawing.Point(144, 240);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(144, 28);
            this.ButtonOK.TabIndex = 16;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(304, 240);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(96, 28);
            this.ButtonCancel.TabIndex = 17;
            this.ButtonCancel.Text = "キャンセル";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonPlay
            // 
            this.ButtonPlay.Location = new System.Drawing.Point(416, 240);
            this.ButtonPlay.Name = "ButtonPlay";
            this.ButtonPlay.Size = new System.Drawing.Size(96, 28);
            this.ButtonPlay.TabIndex = 18;
            this.ButtonPlay.Text = "試聴 (&P)";
            this.ButtonPlay.UseVisualStyleBackColor = true;
            this.ButtonPlay.Click += new System.EventHandler(this.ButtonPlay_Click);
            // 
            // ProgressBarPlay
            // 
            this.ProgressBarPlay.Location = new System.Drawing.Point(16, 240);
            this.ProgressBarPlay.MarqueeAnimationSpeed = 10;
            this.ProgressBarPlay.Name = "ProgressBarPlay";
            this.ProgressBarPlay.Size = new System.Drawing.Size(112, 28);
            this.ProgressBarPlay.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarPlay.TabIndex = 15;
            this.ProgressBarPlay.Visible = false;
            // 
            // PictureBoxVoiceIcon
            // 
            this.PictureBoxVoiceIcon.Location = new System.Drawing.Point(448, 100);
            this.PictureBoxVoiceIcon.Name = "PictureBoxVoiceIcon";
            this.PictureBoxVoiceIcon.Size = new System.Drawing.Size(64, 64);
            this.PictureBoxVoiceIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.PictureBoxVoiceIcon.TabIndex = 19;
            this.PictureBoxVoiceIcon.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Location = new System.Drawing.Point(0, 220);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(641, 4);
            this.panel1.TabIndex = 14;
            // 
            // OpenFileDialogBrowse
            // 
            this.OpenFileDialogBrowse.Filter = "原音設定ファイル (*.ini)|*.ini|すべてのファイル (*.*)|*.*";
            // 
            // TimerPlay
            // 
            this.TimerPlay.Interval = 2500;
            this.TimerPlay.Tick += new System.EventHandler(this.TimerPlay_Tick);
            // 
            // ButtonSearch
            // 
            this.ButtonSearch.Location = new System.Drawing.Point(528, 240);
            this.ButtonSearch.Name = "ButtonSearch";
            this.ButtonSearch.Size = new System.Drawing.Size(96, 28);
            this.ButtonSearch.TabIndex = 20;
            this.ButtonSearch.Text = "音源検索 (&E)";
            this.ButtonSearch.UseVisualStyleBackColor = true;
            this.ButtonSearch.Click += new System.EventHandler(this.ButtonSearch_Click);
            // 
            // FormVoiceEditor
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(640, 283);
            this.Controls.Add(this.ButtonSearch);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.PictureBoxVoiceIcon);
            this.Controls.Add(this.ProgressBarPlay);
            this.Controls.Add(this.ButtonPlay);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.ButtonSettings);
            this.Controls.Add(this.ComboBoxPlugin);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.ComboBoxAge);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ComboBoxGender);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.LabelToneKind);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.ButtonBrowse);
            this.Controls.Add(this.TextBoxOtoIni);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.TextBoxVoiceName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormVoiceEditor";
            this.Text = "FormVoiceEditor";
            this.Load += new System.EventHandler(this.FormVoiceEditor_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBoxVoiceIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

    /// <summary>
    /// Runs the program with FormUtaYomi as the main window; FormVoiceEditor is not created here.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must come before any window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks in the message loop until FormUtaYomi closes. The [STAThread] attribute above
            // is required for Windows Forms features such as drag and drop.
            Application.Run(new FormUtaYomi());
        }
    }
}
