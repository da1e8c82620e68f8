/*
 * Runs a settings dialog for a voice: it reads a voice info file named on the command line, shows
 * its wavtool and resampler paths, resampler flags, modulation and tone range in the controls, and
 * writes them back. Load fills mVoiceInfo, sets up logging and the plugin settings from the prefs
 * folder named in that info, builds the combo boxes, then copies the info and settings into the
 * controls. OK validates and writes the controls into mVoiceInfo, saves the file, then stores the
 * thread type and the last tool paths in mSettings. Play sends the same info to a host window with
 * WM_COPYDATA and shows a marquee until TimerPlay ends it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Elvelio;
using Elvelio.LibUtau;
using Elvelio.UtaYomiShared;

namespace DoubleFlatSettings
{
    public partial class FormDoubleFlatSettings : Form
    {
        /// <summary>
        /// The RT: items are read from the info the host supplies and are only displayed or logged,
        /// while the DoubleFlat_ items are the ones this form writes back on OK or Play.
        /// </summary>
        public const string
            //	実行時の音源構成情報に含まれる音源構成項目名。
            RUNTIME_VOICE_ITEM_NAME_PLUGIN_COPYRIGHT = "RT:PluginCopyright",
            RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME      = "RT:PluginName",
            RUNTIME_VOICE_ITEM_NAME_PLUGIN_VER       = "RT:PluginVer",
            //	音源設定の音源構成項目名。
            VOICE_ITEM_NAME_DF_VOICE_VERSION = "DoubleFlat_VoiceVersion",
            VOICE_ITEM_NAME_HIGH_TONE        = "DoubleFlat_HighTone",
            VOICE_ITEM_NAME_LOW_TONE         = "DoubleFlat_LowTone",
            VOICE_ITEM_NAME_MODULATION       = "DoubleFlat_Modulation",
            VOICE_ITEM_NAME_RESAMPLER_FLAG   = "DoubleFlat_ResamplerFlag",
            VOICE_ITEM_NAME_RESAMPLER_PATH   = "DoubleFlat_ResamplerPath",
            VOICE_ITEM_NAME_WAV_TOOL_PATH    = "DoubleFlat_WavToolPath";

        /// <summary>
        /// A combo box index is also the tone's position in the octave, because CompoToVoiceInfo
        /// passes SelectedIndex straight to the tone conversion. THREAD_TYPES entries are likewise
        /// matched by index, since SelectedIndex is cast directly to ThreadTypes, so their order
        /// must follow that enum's values.
        /// </summary>
        private readonly string[]
            TONE_NAMES    = new string[]
            {
                "C（ド）",
                "C（ド）#",
                "D（レ）",
                "D（レ）#",
                "E（ミ）",
                "F（ファ）",
                "F（ファ）#",
                "G（ソ）",
                "G（ソ）#",
                "A（ラ）",
                "A（ラ）#",
                "B（シ）"
            },
            THREAD_TYPES = new string[]
            {
                "高速化しない",
                "半数のスレッドを使用して高速化",
                "全スレッドを使用して高速化"
            };

        //	Const.
        private const string
            FILE_NAME_RESAMPLER     = "resampler.exe",
            FILE_NAME_WAV_TOOL      = "wavtool.exe";

        /// <summary>
        /// The octave boxes get TONE_OCTAVE_MAX entries, indexes 0 to 6, and CheckInput accepts
        /// modulation from -200 to 200 inclusive.
        /// </summary>
        private const int
            TONE_OCTAVE_MAX = 7,
            TONE_OCTAVE_MIN = 1,
            MODULATION_MAX = 200,
            MODULATION_MIN = -200;

        //	試聴用メッセージ
        private const int
            COPY_DATA_ID_PLAY_CHARS = 201;
        /// <summary>
        /// Win32 WM_COPYDATA; COPY_DATA_ID_PLAY_CHARS travels in dwData so the receiving window can
        /// tell this request apart.
        /// </summary>
        private const uint
            WM_COPYDATA = 0x004A;
        
        //	音源構成定数
        private const string
            CURRENT_DF_VOICE_VERSION = "2",
            FILE_NAME_CHARACTER              = "character.txt",
            FILE_NAME_UTAYOMI_LOG            = "Utayomi.log",
            FILE_NAME_DOUBLE_FLAT_PLUGIN_SETTINGS_CONFIG = "DoubleFlat.config",
            KEY_NAME_IMAGE                   = "image";

        //	Member var.
        private TraceSource                 mTraceSource     = new TraceSource(Assembly.GetExecutingAssembly().GetName().Name, SourceLevels.Information);
        /// <summary>
        /// Shared state for the whole form: loaded from the command-line file, filled from the
        /// controls, exported for playback and saved on OK. The piano dialog may replace the whole
        /// object.
        /// </summary>
        private VoiceInfo                   mVoiceInfo       = new VoiceInfo();
        /// <summary>
        /// Holds the thread type and last-used paths; Init points its provider at the prefs folder
        /// before the first Reload.
        /// </summary>
        private DoubleFlatPluginSettings    mSettings        = new DoubleFlatPluginSettings();

        /// <summary>
        /// All loading happens in the Load handler, not here, so the controls exist but hold
        /// nothing until Load runs.
        /// </summary>
        public FormDoubleFlatSettings()
        {
            InitializeComponent();
        }

        //	Methods.
        /// <summary>
        /// プラグイン実行ファイル中にある音声アイコンを返す。
        /// </summary>
        /// <param name="oName">音源名。</param>
        /// <returns>画像（Aero 用、縦 64px。リソース「[音源フォルダ名]アイコン_縮小_縦64」）。</returns>
        public static Bitmap LoadResourceBitmap(string oName)
        {
            // ResourceManager.GetObject returns null for a missing name, so an unknown plugin name
            // gives a null image rather than an exception.
            return (Bitmap)Properties.Resources.ResourceManager.GetObject(oName + "アイコン_縮小_縦64", Properties.Resources.Culture);
        }

        /// <summary>
        /// プラグイン実行ファイル中にある音声アイコンを返す。
        /// </summary>
        /// <param name="oName">音源名。</param>
        /// <returns>アイコン（リソース「[音源フォルダ名]アイコン_1」）。</returns>
        public static Icon LoadResourceIcon(string oName)
        {
            // Same lookup as LoadResourceBitmap with a different suffix; a missing resource yields
            // null.
            return (Icon)Properties.Resources.ResourceManager.GetObject(oName + "アイコン_1", Properties.Resources.Culture);
        }

        /// <summary>
        /// Sends the exported voice info to the window whose handle is stored under RT:PlayHWnd and
        /// throws when that window answers with a nonzero result.
        /// </summary>
        public static void StartPlay(VoiceInfo oVoiceInfo)
        {
            string lSendString;
            // The whole exported text is the message payload.
            oVoiceInfo.Export(out lSendString);

            WindowsApi.COPYDATASTRUCT_String lData = new WindowsApi.COPYDATASTRUCT_String();

            lData.dwData = (IntPtr)COPY_DATA_ID_PLAY_CHARS;
            lData.lpData = lSendString;
            // cbData counts bytes of UTF-16 text plus its terminating null: a 3-character string
            // gives (3 + 1) * 2 = 8.
            lData.cbData = (lSendString.Length + 1) * 2;
            long lHWnd;
            // A missing or non-numeric handle string leaves lHWnd at 0 because TryParse fails.
            Int64.TryParse(oVoiceInfo.Infos["RT:PlayHWnd"], out lHWnd);

            // SendMessage blocks until the target window has handled the copy, so the string only
            // needs to live for this call.
            int lResult = (int)WindowsApi.SendMessage(new IntPtr(lHWnd), WM_COPYDATA, IntPtr.Zero, ref lData);

            // Any nonzero reply is treated as a refusal; ButtonPlay_Click catches the exception
            // and resets the play controls.
            if (lResult != 0)
            {
                throw new Exception("試聴できませんでした。");
            }
        }


        /// <summary>
        /// wavtool と resampler の場所を、もう一方の場所から補完する。
        /// </summary>
        private void AutoComplete()
        {
            // Each half fills only an empty box and only with a file that exists beside the other
            // tool. Example: wavtool set to a folder's wavtool.exe, resampler empty, and
            // resampler.exe present there, so the resampler box gets that path; the second half
            // then sees wavtool already filled and changes nothing.
            if (!String.IsNullOrEmpty(this.TextBoxWavTool.Text))
            {
                // Path is built by plain concatenation with a backslash, so the directory part
                // must be valid for GetDirectoryName.
                string lResamplerPath = Path.GetDirectoryName(TextBoxWavTool.Text) + @"\" + FILE_NAME_RESAMPLER;

                if (String.IsNullOrEmpty(this.TextBoxResampler.Text) && File.Exists(lResamplerPath))
                {
                    this.TextBoxResampler.Text = lResamplerPath;
                }
            }

            if (!String.IsNullOrEmpty(this.TextBoxResampler.Text))
            {
                string lWavToolPath = Path.GetDirectoryName(TextBoxResampler.Text) + @"\" + FILE_NAME_WAV_TOOL;

                if (String.IsNullOrEmpty(this.TextBoxWavTool.Text) && File.Exists(lWavToolPath))
                {
                    this.TextBoxWavTool.Text = lWavToolPath;
                }
            }
        }

        /// <summary>
        /// 入力値をバリデートし、問題あったら例外をスローする。
        /// </summary>
        private void CheckInput()
        {
            //	wavtool
            if (String.IsNullOrEmpty(this.TextBoxWavTool.Text))
            {
                // Each failed check throws with a user-facing message; callers show it and stop
                // before anything is written.
                throw new Exception("wavtool の場所を入力して下さい。");
            }
            if (!File.Exists(this.TextBoxWavTool.Text))
            {
                throw new Exception("指定された wavtool が存在しません。");
            }

            //	resampler
            if (String.IsNullOrEmpty(this.TextBoxResampler.Text))
            {
                throw new Exception("resampler の場所を入力して下さい。");
            }
            if (!File.Exists(this.TextBoxResampler.Text))
            {
                throw new Exception("指定された resampler が存在しません。");
            }

            //	Modulation
            int lModulation;
            // Text that fails to parse leaves 0, which lies inside the range and so passes;
            // CompoToVoiceInfo then stores that 0.
            Int32.TryParse(this.TextBoxModulation.Text, out lModulation);

            // Both limits are inclusive: -200 and 200 pass, 201 fails.
            if ((lModulation < MODULATION_MIN) || (MODULATION_MAX < lModulation))
            {
                throw new Exception("モジュレーションは " + MODULATION_MIN + "～" + MODULATION_MAX + " の間で指定して下さい。");
            }
        }

        /// <summary>
        /// コンポーネンツをプラグイン設定値に入れる。
        /// </summary>
        private void CompoToPrefs()
        {
            // The index is cast straight to the enum, matching the THREAD_TYPES order.
            this.mSettings.ThreadType = (ThreadTypes)this.ComboBoxThreadType.SelectedIndex;
        }

        /// <summary>
        /// コンポーネンツを音源構成情報に入れる。
        /// </summary>
        private void CompoToVoiceInfo()
        {
            // Validation runs first so mVoiceInfo is never partly updated with input that
            // CheckInput rejects.
            CheckInput();

            this.mVoiceInfo.Infos[VOICE_ITEM_NAME_WAV_TOOL_PATH]    = this.TextBoxWavTool.Text;
            this.mVoiceInfo.Infos[VOICE_ITEM_NAME_RESAMPLER_PATH]   = this.TextBoxResampler.Text;
            this.mVoiceInfo.Infos[VOICE_ITEM_NAME_RESAMPLER_FLAG]   = this.TextBoxResamplerFlag.Text;

            Int32 lModulation;
            // Parsed the same way as in CheckInput, so what is stored is the normalized number,
            // e.g. "+05" becomes "5".
            Int32.TryParse(this.TextBoxModulation.Text, out lModulation);

            this.mVoiceInfo.Infos[VOICE_ITEM_NAME_MODULATION] = lModulation.ToString();
            // Name index and octave index are passed separately to the tone conversion;
            // UpdateLowToneCompos and UpdateHighToneCompos do the reverse.
            this.mVoiceInfo.Infos[VOICE_ITEM_NAME_LOW_TONE]  = UtauUtils.ToneNumberToToneName(this.ComboBoxLowToneName.SelectedIndex,  this.ComboBoxLowToneOctave.SelectedIndex);
            this.mVoiceInfo.Infos[VOICE_ITEM_NAME_HIGH_TONE] = UtauUtils.ToneNumberToToneName(this.ComboBoxHighToneName.SelectedIndex, this.ComboBoxHighToneOctave.SelectedIndex);

            // Every save stamps the current format version, whatever version the loaded info
            // carried.
            this.mVoiceInfo.Infos[VOICE_ITEM_NAME_DF_VOICE_VERSION] = CURRENT_DF_VOICE_VERSION;

            // Runs after both tones are written so a reversed selection is stored low-to-high.
            this.SwapTonesIfNeeded(this.mVoiceInfo);
        }

        /// <summary>
        /// Needs mVoiceInfo already loaded, because both the log and the settings file live in the
        /// RT:PrefsFolder it names.
        /// </summary>
        private void Init()
        {
            //	TraceSource の初期化。
            this.mTraceSource.Listeners.Remove("Default");
            // The prefs folder is joined without a separator, so it must already end in one.
            SimpleTraceListener lNewTraceListener  = new SimpleTraceListener();
            lNewTraceListener.LogFileName          = this.mVoiceInfo.Infos["RT:PrefsFolder"] + FILE_NAME_UTAYOMI_LOG;
            // The old log sits beside the current one with "_Old" added: a log named Utayomi.log
            // gives Utayomi_Old.log in the same folder.
            lNewTraceListener.OldLogFileName       = Path.GetDirectoryName(lNewTraceListener.LogFileName) + @"\" + Path.ChangeExtension(Path.GetFileNameWithoutExtension(lNewTraceListener.LogFileName) + "_Old", ".log");
            this.mTraceSource.Listeners.Add(lNewTraceListener);

            //	Settings の設定ファイルの場所の設定と読み込み。
            VariableSettingsProvider lVariableSettingsProvider = (VariableSettingsProvider)this.mSettings.Providers["VariableSettingsProvider"];
            // Must be set before Reload so the values come from this folder's DoubleFlat.config;
            // errors here are not caught locally and reach the Load handler.
            lVariableSettingsProvider.FileName = this.mVoiceInfo.Infos["RT:PrefsFolder"] + FILE_NAME_DOUBLE_FLAT_PLUGIN_SETTINGS_CONFIG;
            this.mSettings.Reload();

            //	画面の初期化。
            try
            {
                // Everything in this block is cosmetic, so the empty catch lets the form open even
                // if a key or resource is missing; a failure on one line leaves the later titles
                // and icons unset.
                this.mTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Init() test");

                this.Text               = this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME] + "の設定";
                this.LabelDoubleFlatSettings.Text = this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME] + "共通の設定";
                this.LabelAbout.Text    = (this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME] 
                                           + "  "
                                           + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_VER] 
                                           + "  "
                                           + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_COPYRIGHT]);
                this.PictureBoxIcon.Image = LoadResourceBitmap(this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME]);
                this.Icon                 = LoadResourceIcon(this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME]);
            }
            catch {
            }
        }

        /// <summary>
        /// 音源情報をロードする。
        /// </summary>
        private void LoadVoiceInfo()
        {
            // Index 0 of the command-line arguments is the program itself, so a length of 1 means
            // no info file was given.
            if (Environment.GetCommandLineArgs().Length == 1)
            {
                throw new Exception("これはプラグインの設定アプリです。\n直接起動しないでください。");
            }
            string  lVoiceInfoFilePath = Environment.GetCommandLineArgs()[1];

            if (!File.Exists(lVoiceInfoFilePath))
            {
                throw new Exception("音源情報が見つかりません。");
            }

            // Read as UTF-8; SaveVoiceInfo writes back to the same path with the same encoding.
            string  lVoiceInfoString = File.ReadAllText(lVoiceInfoFilePath, Encoding.UTF8);
            this.mVoiceInfo.Import(lVoiceInfoString);
        }

        /// <summary>
        /// プラグイン設定値をコンポーネンツに入れる。
        /// </summary>
        private void PluginSettingsToCompos()
        {
            // The stored enum becomes the combo index, the reverse of CompoToPrefs, and the label
            // is refreshed explicitly afterwards.
            this.ComboBoxThreadType.SelectedIndex = (int)this.mSettings.ThreadType;
            this.UpdateLabelNumThreads();
        }
        
        /// <summary>
        /// 音源構成情報を保存する。
        /// </summary>
        private void SaveVoiceInfo()
        {
            string  lVoiceInfoString;
            this.mVoiceInfo.Export(out lVoiceInfoString);
            // Overwrites the file named by the first command-line argument, the one LoadVoiceInfo
            // read.
            File.WriteAllText(Environment.GetCommandLineArgs()[1], lVoiceInfoString, Encoding.UTF8);
        }

        /// <summary>
        /// Must run before VoiceInfoToCompos and PluginSettingsToCompos, because those set
        /// SelectedIndex on items added here.
        /// </summary>
        private void SetupComboBoxes()
        {
            foreach (string lNoteStr in this.TONE_NAMES)
            {
                this.ComboBoxHighToneName.Items.Add(lNoteStr);
                this.ComboBoxLowToneName.Items.Add(lNoteStr);
            }
            // Shows all 12 tone names without scrolling.
            this.ComboBoxHighToneName.MaxDropDownItems = this.TONE_NAMES.Length;
            this.ComboBoxLowToneName.MaxDropDownItems  = this.TONE_NAMES.Length;

            // Adds octaves 1 to 7 as indexes 0 to 6, so octave index n shows "オクターブ n+1".
            for (int i = 1; i <= TONE_OCTAVE_MAX; i++)
            {
                this.ComboBoxHighToneOctave.Items.Add("オクターブ " + i);
                this.ComboBoxLowToneOctave.Items.Add("オクターブ " + i);
            }

            foreach (string lThreadType in THREAD_TYPES)
            {
                this.ComboBoxThreadType.Items.Add(lThreadType);
            }
        }

        /// <summary>
        /// Called both when the timer fires and when starting playback fails.
        /// </summary>
        private void StopPlay()
        {
            this.MakePlayComponentsNormal();
        }

        
        /// <summary>
        /// 高さが逆さまになっていたら、並び替える。
        /// </summary>
        /// <param name="oVoiceInfo"></param>
        private void SwapTonesIfNeeded(VoiceInfo oVoiceInfo)
        {
            // Compares tone numbers, so equal tones are left as they are and only a strictly
            // higher low tone is swapped.
            if (UtauUtils.ToneNameToToneNumber(oVoiceInfo.Infos[VOICE_ITEM_NAME_LOW_TONE]) > UtauUtils.ToneNameToToneNumber(oVoiceInfo.Infos[VOICE_ITEM_NAME_HIGH_TONE]))
            {
                string  lTmp = oVoiceInfo.Infos[VOICE_ITEM_NAME_LOW_TONE];
                oVoiceInfo.Infos[VOICE_ITEM_NAME_LOW_TONE] = oVoiceInfo.Infos[VOICE_ITEM_NAME_HIGH_TONE];
                oVoiceInfo.Infos[VOICE_ITEM_NAME_HIGH_TONE] = lTmp;
            }
        }

        //	UTAU 設定。
        private void TextBoxUtauToolDragDrop(object oSender, DragEventArgs oEvent)
        {
            try
            {
                //	テキストボックスにドロップ内容を設定する。
                TextBox lTextBox = (TextBox)oSender;
                // Only the first dropped file is used; any failure, such as data that is not a
                // path list, is swallowed and the box keeps its text.
                String[] lFilePaths = (String[])oEvent.Data.GetData(DataFormats.FileDrop, false);
                lTextBox.Text = lFilePaths[0];

                this.AutoComplete();
            }
            catch { }
        }

        /// <summary>
        /// Shared by both tool boxes: only file drops show the copy cursor, anything else is
        /// refused.
        /// </summary>
        private void TextBoxUtauToolDragEnter(object oSender, DragEventArgs oEvent)
        {
            if (oEvent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                oEvent.Effect = DragDropEffects.Copy;
            }
            else
            {
                oEvent.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// 高音のコンポーネンツを更新する。
        /// </summary>
        /// <param name="oHighTone"></param>
        private void UpdateHighToneCompos(string oHighTone)
        {
            // The tone number must lie between 24 and 107 so both indexes fall within the 12 names
            // and 7 octaves. Example: 60 gives (60 - 24) % 12 = 0, the first name, and (60 - 24) /
            // 12 = 3, shown as octave 4.
            Int32 lHighTone = UtauUtils.ToneNameToToneNumber(oHighTone);
            
            this.ComboBoxHighToneName.SelectedIndex = (lHighTone - 24) % 12;
            this.ComboBoxHighToneOctave.SelectedIndex = (lHighTone - 24) / 12;
        }

        /// <summary>
        /// コンボボックスの値から、LabelNumThreads の値を作る。
        /// </summary>
        private void UpdateLabelNumThreads()
        {
            // Counts logical processors as reported by the runtime.
            Int32 lNumProcessors = Environment.ProcessorCount;
            Int32 lNumThreads;

            switch ((ThreadTypes)this.ComboBoxThreadType.SelectedIndex)
            {
                case ThreadTypes.Single:
                    lNumThreads = 1;
                    break;
                case ThreadTypes.MultiHalf:
                    // Half rounds down, and a single-processor machine would get 0, so it is
                    // raised to 1: 8 processors give 4, 1 gives 1.
                    lNumThreads = lNumProcessors / 2;

                    if (lNumThreads == 0)
                    {
                        lNumThreads = 1;
                    }
                    break;
                case ThreadTypes.MultiFull:
                    lNumThreads = lNumProcessors;
                    break;
                // Covers an index outside the enum, such as -1 when nothing is selected.
                default:
                    lNumThreads = 1;
                    break;
            }

            this.LabelNumThreads.Text = lNumProcessors.ToString() + " スレッド中 " + lNumThreads.ToString() + " スレッドを使用"; 
        }

        /// <summary>
        /// 低音のコンポーネンツを更新する。
        /// </summary>
        /// <param name="oLowTone"></param>
        private void UpdateLowToneCompos(string oLowTone)
        {
            // Same mapping and range as UpdateHighToneCompos.
            Int32 lLowTone = UtauUtils.ToneNameToToneNumber(oLowTone);

            this.ComboBoxLowToneName.SelectedIndex = (lLowTone - 24) % 12;
            this.ComboBoxLowToneOctave.SelectedIndex = (lLowTone - 24) / 12;
        }

        /// <summary>
        /// 音源アイコンをバインドする。
        /// </summary>
        private void UpdateVoiceIcon()
        {
            // Cleared first, so if the path lookup throws the box stays empty instead of showing
            // the previous voice's image.
            this.PictureBoxVoiceIcon.Image = null;
            try
            {
                this.PictureBoxVoiceIcon.ImageLocation = VoiceIconPath(this.mVoiceInfo.Infos["OtoIniPath"]);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Reads character.txt from the folder holding the given oto.ini path and joins that folder
        /// with the value under "image". SortedDictionary throws KeyNotFoundException if that key
        /// is absent; UpdateVoiceIcon swallows it.
        /// </summary>
        public static string VoiceIconPath(string oOtoIniPath)
        {
            SortedDictionary<string, string> lCharacterTxt = Common.LoadKeyAndValue(Path.GetDirectoryName(oOtoIniPath) + @"\" + FILE_NAME_CHARACTER);
            return Path.GetDirectoryName(oOtoIniPath) + @"\" + lCharacterTxt[KEY_NAME_IMAGE];
        }

        /// <summary>
        /// 音源構成情報をコンポーネンツに入れる。
        /// </summary>
        private void VoiceInfoToCompos()
        {
            // The voice name comes from the host info; this indexer is not guarded, so a missing
            // key throws into the caller.
            this.LabelVoiceName.Text = "音源「" + this.mVoiceInfo.Infos["VoiceName"] + "」の設定";

            string  lValue;

            // Each TryGetValue overwrites lValue before it is used, so one variable serves every
            // field.
            this.mVoiceInfo.Infos.TryGetValue(VOICE_ITEM_NAME_WAV_TOOL_PATH, out lValue);
            this.TextBoxWavTool.Text = lValue;
            
            this.mVoiceInfo.Infos.TryGetValue(VOICE_ITEM_NAME_RESAMPLER_PATH, out lValue);
            this.TextBoxResampler.Text = lValue;

            this.mVoiceInfo.Infos.TryGetValue(VOICE_ITEM_NAME_RESAMPLER_FLAG, out lValue);
            this.TextBoxResamplerFlag.Text = lValue;

            this.mVoiceInfo.Infos.TryGetValue(VOICE_ITEM_NAME_MODULATION, out lValue);
            this.TextBoxModulation.Text = lValue;

            this.mVoiceInfo.Infos.TryGetValue(VOICE_ITEM_NAME_LOW_TONE, out lValue);
            this.UpdateLowToneCompos(lValue);
            this.mVoiceInfo.Infos.TryGetValue(VOICE_ITEM_NAME_HIGH_TONE, out lValue);
            this.UpdateHighToneCompos(lValue);

            // Done last so a failing icon lookup cannot block the text fields.
            this.UpdateVoiceIcon();
       }
        
        //	EventHandler.
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Validation and copying come first; if CheckInput throws, neither the info file
                // nor the settings are written and the dialog stays open.
                this.CompoToVoiceInfo();
                this.SaveVoiceInfo();

                this.CompoToPrefs();

                // Read back from mVoiceInfo after CompoToVoiceInfo, so these are the values just
                // saved.
                this.mSettings.PrevLaunchVer = this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_VER];
                this.mSettings.LastWavTool   = this.mVoiceInfo.Infos[VOICE_ITEM_NAME_WAV_TOOL_PATH];
                this.mSettings.LastResampler = this.mVoiceInfo.Infos[VOICE_ITEM_NAME_RESAMPLER_PATH];

                this.mSettings.Save();
                // Setting the result before Close lets the caller see OK.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception lEx)
            {
                Common.ShowLogMessage(TraceEventType.Error, lEx.Message, this.mTraceSource);
            }
        }

        /// <summary>
        /// Esc also reaches here, since this button is the form's CancelButton and its DialogResult
        /// is Cancel.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
             this.Close();
        }
        
        /// <summary>
        /// Order matters: the info must be loaded before Init reads its prefs folder, and the combo
        /// boxes must exist before values are selected in them. Any failure shows the message and
        /// marks the result Cancel.
        /// </summary>
        private void FormDoubleFlatSettings_Load(object sender, EventArgs e)
        {
            try
            {
                this.LoadVoiceInfo();

                this.Init();
                this.SetupComboBoxes();

                this.VoiceInfoToCompos();
                this.PluginSettingsToCompos();

                this.mTraceSource.TraceEvent(TraceEventType.Information, 0, "起動しました：" + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME] + " " + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_VER]
                                             + " / " + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME] + "設定 ====================");
            }
            catch (Exception lException)
            {
                Common.ShowLogMessage(TraceEventType.Error, lException.Message, this.mTraceSource);
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Logging only; the empty catch keeps a missing key from failing the close.
        /// </summary>
        private void FormDoubleFlatSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                this.mTraceSource.TraceEvent(TraceEventType.Information, 0, "終了しました：" + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME] + " " + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_VER]
                                             + " / " + this.mVoiceInfo.Infos[RUNTIME_VOICE_ITEM_NAME_PLUGIN_NAME] + "設定 --------------------");
            }
            catch { }
        }

        /// <summary>
        /// Plays the current control values without saving them, though mVoiceInfo is updated.
        /// Validation runs before the UI switches, so an input error leaves the play button
        /// enabled.
        /// </summary>
        private void ButtonPlay_Click(object sender, EventArgs e)
        {
            try
            {
                this.CompoToVoiceInfo();
                this.MakePlayComponentsPlay();
                // TimerPlay fires after 2500 ms and restores the controls; there is no other
                // signal that playback ended.
                StartPlay(this.mVoiceInfo);
            }
            catch (Exception lEx)
            {
                this.StopPlay();
                Common.ShowLogMessage(TraceEventType.Error, lEx.Message, this.mTraceSource);
            }
        }

        private void ButtonBrowseWavTool_Click(object sender, EventArgs e)
        {
            // Both browse buttons share one dialog, which has an executable filter and starts from
            // wherever it last pointed.
            if (this.OpenFileDialogBrowse.ShowDialog() != DialogResult.OK) { 
                return;
            }
            this.TextBoxWavTool.Text = this.OpenFileDialogBrowse.FileName;

            this.AutoComplete();
        }

        private void ButtonBrowseResampler_Click(object sender, EventArgs e)
        {
            if (this.OpenFileDialogBrowse.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            this.TextBoxResampler.Text = this.OpenFileDialogBrowse.FileName;

            this.AutoComplete();
        }

        private void TextBoxWavTool_DragEnter(object sender, DragEventArgs e)
        {
            this.TextBoxUtauToolDragEnter(sender, e);
        }

        private void TextBoxWavTool_DragDrop(object sender, DragEventArgs e)
        {
            this.TextBoxUtauToolDragDrop(sender, e);
        }

        private void TextBoxResampler_DragEnter(object sender, DragEventArgs e)
        {
            this.TextBoxUtauToolDragEnter(sender, e);
        }

        private void TextBoxResampler_DragDrop(object sender, DragEventArgs e)
        {
            this.TextBoxUtauToolDragDrop(sender, e);
        }

        /// <summary>
        /// Leaving either box retries completion, so a typed path also fills the other tool.
        /// </summary>
        private void TextBoxWavTool_Leave(object sender, EventArgs e)
        {
            this.AutoComplete();
        }

        private void TextBoxResampler_Leave(object sender, EventArgs e)
        {
            this.AutoComplete();
        }

        /// <summary>
        /// The timer stays enabled until StopPlay disables it, so it fires once per play.
        /// </summary>
        private void TimerPlay_Tick(object sender, EventArgs e)
        {
            this.StopPlay();
        }

        private void ButtonPiano_Click(object sender, EventArgs e)
        {
            try
            {
                // The selector gets a deep clone, so cancelling it leaves mVoiceInfo unchanged; on
                // OK its copy replaces mVoiceInfo, tones are put in order, and the controls are
                // refilled from it.
                using (FormToneSelector lWindow = new FormToneSelector())
                {
                    lWindow.TraceSource = this.mTraceSource;
                    lWindow.VoiceInfo = Common.DeepClone(this.mVoiceInfo);
                    if (lWindow.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    this.mVoiceInfo = lWindow.VoiceInfo;
                    this.SwapTonesIfNeeded(this.mVoiceInfo);
                    // Refilling from the new info also resets text boxes, so unsaved edits typed
                    // before opening the piano are replaced by what mVoiceInfo held.
                    this.VoiceInfoToCompos();
                }
            }
            catch (Exception lEx)
            {
                Common.ShowLogMessage(TraceEventType.Error, lEx.Message, this.mTraceSource);
            }
        }

        /// <summary>
        /// Fires on user selection and also when PluginSettingsToCompos sets the index at load.
        /// </summary>
        private void ComboBoxThreadType_SelectedValueChanged(object sender, EventArgs e)
        {
            this.UpdateLabelNumThreads();
        }

        /// <summary>
        /// 「試聴」用のコンポーネンツを「試聴していない時用」に切り替える。
        /// </summary>
        private void MakePlayComponentsNormal()
        {
            // Restores the idle state; disabling the timer stops further ticks.
            this.ProgressBarPlay.Visible = false;
            this.ButtonPlay.Enabled = true;
            this.TimerPlay.Enabled = false;
        }

        /// <summary>
        /// 「試聴」用のコンポーネンツを「試聴中用」に切り替える。
        /// </summary>
        private void MakePlayComponentsPlay()
        {
            // The disabled button prevents a second play request while the marquee is shown.
            this.ProgressBarPlay.Visible = true;
            this.ButtonPlay.Enabled = false;
            this.TimerPlay.Enabled = true;
        }
    }
}
