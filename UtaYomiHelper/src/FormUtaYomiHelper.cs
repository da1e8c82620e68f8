/*
 * Runs as a hidden helper window (zero opacity, not shown in the taskbar) that takes numbered
 * commands from the main program through WM_COPYDATA and does machine-wide setup work. It
 * registers the engine COM server with regsvr32, creates speech voice tokens under
 * HKEY_LOCAL_MACHINE, and deletes them in both the native and the Wow6432Node registry views by
 * importing a generated .reg file with Reg.exe. Voice commands pass the path of a temporary XML
 * file, which is read into a VoiceInfo and then deleted. Each command's status is sent back to the
 * caller through ReplyMessage. Every event goes to a log file and is also posted to the main
 * window. Load must run Init before any TraceEvent call, and Shown closes the form unless it was
 * started with "/Stay".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Elvelio;
using Elvelio.UtaYomiShared;
using SpeechLib;

namespace UtaYomiHelper
{
    public partial class FormUtaYomiHelper : Form
    {
        // ************************************************************
        // フィールド

        private const string BOOL_STRING_YES = "Yes";
        /// <summary>
        /// Component name passed to CreateLogWriter to identify this process's log.
        /// </summary>
        private const string COMPONENT_NAME_HELPER = "Helper";
        private const string DEFAULT_VOICE_ITEM_NAME_LANGUAGE = "Language";
        private const string DEFAULT_VOICE_ITEM_NAME_NAME = "Name";
        private const string DEFAULT_VOICE_ITEM_NAME_USE_AQUES_TALK_FORMAT = "UseAquesTalkFormat";
        private const string DEFAULT_VOICE_ITEM_NAME_VENDOR = "Vendor";
        private const string FILE_NAME_REG = "Reg.exe";
        private const string FILE_NAME_REG_SERVER = "regsvr32.exe";
        /// <summary>
        /// The Wow path is built by inserting NODE_NAME_WOW6432NODE just before the first
        /// occurrence of this segment.
        /// </summary>
        private const string NODE_NAME_MICROSOFT = @"Microsoft\";
        private const string NODE_NAME_WOW6432NODE = @"Wow6432Node\";
        /// <summary>
        /// Any voice info key containing this text anywhere, not only at its start, is left out of
        /// the registry attributes.
        /// </summary>
        private const string RUNTIME_VOICE_ITEM_NAME_PREFIX = "RT:";
        private const string VENDOR_NAME_ELVELIO = "ELVELIO";
        /// <summary>
        /// Combined by MakeLangID into 0x0411, the Japanese (Japan) language ID.
        /// </summary>
        private const ushort LANG_JAPANESE = 0x0011;
        private const ushort SUBLANG_JAPANESE_JAPAN = 0x01;
        private const string VOICE_DISPLAY_NAME_SAMPLE = "試聴用";

        /// <summary>
        /// Class ID written into each voice token, so the speech runtime loads this engine for the
        /// voice.
        /// </summary>
        private readonly Guid CLSID_UtaYomiTTSEngine = new Guid("D5AB6A94-F6F4-40FB-AA82-C376877EB636");
        private IpcMessenger mIpcSender = new IpcMessenger("HelperToUtaYomi", 0u);
        /// <summary>
        /// Created in Init; TraceEvent uses it, so it must be set before any event is traced.
        /// </summary>
        private LogWriter mLogWriter;


        // ================================================================================
        // 事前に定義した Window メッセージを受け取ったときのメソッドをオーバーライドします。

        protected override void WndProc(ref Message oMsg)
        {
            // 他のプロセスから送られてきたメッセージを処理します。
            if (oMsg.Msg == WindowsApi.WM_COPYDATA)
            {
                // Handled before base.WndProc so the command runs and replies while the sender is
                // still waiting on the message.
                WMCopyData(ref oMsg);
            }

            // ベースクラスのメソッドを呼び出します。
            base.WndProc(ref oMsg);
        }


        // ================================================================================
        // 各コマンド処理

        private StatusT HelperCommandClose()
        {
            // The status is returned after Close is requested and is replied to the sender like
            // any other command.
            Close();
            return StatusT.Ok;
        }

        private StatusT HelperCommandDeleteVoice(WindowsApi.COPYDATASTRUCT_String oCopyData)
        {
            try
            {
                // lpData holds the temp file path; the file is fully read and its reader closed
                // before the delete below.
                VoiceInfo lVoiceInfo = LoadVoiceInfoFromTempFile(oCopyData.lpData);
                try
                {
                    File.Delete(oCopyData.lpData);
                }
                catch
                {
                    // A leftover temp file is only warned about; the voice is still deleted.
                    TraceEvent(TraceEventType.Warning, "音源の抹消：音源設定用一時ファイルを削除できませんでした。");
                }

                DeleteVoice(lVoiceInfo);

            }
            catch (Exception oException)
            {
                TraceEvent(TraceEventType.Error, "音源の抹消：" + oException.Message);
                // Unlike the other commands, the stack trace is also logged, at verbose level.
                TraceEvent(TraceEventType.Verbose, oException.StackTrace);
                return StatusT.Error;
            }

            return StatusT.Ok;
        }

        private StatusT HelperCommandRegistEngine(WindowsApi.COPYDATASTRUCT_String oCopyData)
        {
            try
            {
                // エンジンは、このプログラムのフォルダの中にあるものだけを登録します。
                if (oCopyData.lpData == null || oCopyData.lpData.IndexOf('"') >= 0
                    || !Path.GetFullPath(oCopyData.lpData).StartsWith(Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("エンジンのパスが不正です。");
                }

                ProcessStartInfo lStartInfo = new ProcessStartInfo();
                // regsvr32 is taken from the System folder rather than found through the search
                // path.
                lStartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\" + FILE_NAME_REG_SERVER;
                // /s stops regsvr32 from showing message boxes, so its exit code is the only
                // result.
                lStartInfo.Arguments = @"/s """ + oCopyData.lpData + @"""";
                lStartInfo.CreateNoWindow = true;
                lStartInfo.UseShellExecute = false;

                TraceEvent(TraceEventType.Verbose, "HelperCommandRegistEngine(): Arg: " + lStartInfo.Arguments);

                using (Process lProcess = Process.Start(lStartInfo))
                {
                    // Waits for regsvr32 to finish, so the reply tells the sender whether
                    // registration succeeded.
                    lProcess.WaitForExit();

                    if (lProcess.ExitCode != 0)
                    {
                        throw new Exception(FILE_NAME_REG_SERVER + " が異常終了しました：" + lProcess.ExitCode);
                    }
                }

            }
            catch (Exception oException)
            {
                TraceEvent(TraceEventType.Error, "エンジンの登録：" + oException.Message);
                return StatusT.Error;
            }

            return StatusT.Ok;
        }

        private StatusT HelperCommandRegistVoice(WindowsApi.COPYDATASTRUCT_String oCopyData)
        {
            try
            {
                VoiceInfo lVoiceInfo = LoadVoiceInfoFromTempFile(oCopyData.lpData);
                try
                {
                    File.Delete(oCopyData.lpData);
                }
                catch
                {
                    TraceEvent(TraceEventType.Warning, "音源の登録：音源設定用一時ファイルを削除できませんでした。");
                }

                // Runs after the temp file is deleted, so a failed registration cannot be retried
                // from the same file.
                RegistVoice(lVoiceInfo);

            }
            catch (Exception oException)
            {
                TraceEvent(TraceEventType.Error, "音源の登録：" + oException.Message);
                return StatusT.Error;
            }

            return StatusT.Ok;
        }


        // ================================================================================
        // 音源情報の処理

        private void CheckVoiceID(VoiceInfo oVoiceInfo, out string oDisplayName, out string oRegistName)
        {
            // ID の確認
            int lVoiceID = int.Parse(oVoiceInfo.Infos["VoiceID"]);
            // Valid IDs are positive or -1 (the sample voice); 0 and other negatives throw. A
            // non-numeric ID makes int.Parse throw.
            if (lVoiceID <= 0 && lVoiceID != -1)
            {
                throw new Exception("音源 ID が不正です。");
            }

            // 試聴用の場合
            if (lVoiceID == -1)
            {
                oDisplayName = "唄詠：" + VOICE_DISPLAY_NAME_SAMPLE;
                oRegistName = "UtaYomiVoice_Sample";
            }

            // 試聴用ではない場合
            else
            {
                oDisplayName = "唄詠：" + oVoiceInfo.Infos["VoiceName"];
                // For example, ID 5 gives the token name "UtaYomiVoice_5" and the display name
                // with the voice's own name.
                oRegistName = "UtaYomiVoice_" + lVoiceID.ToString();
            }
        }

        private void DeleteVoice(VoiceInfo oVoiceInfo)
        {
            string lDisplayName, lRegistName;
            CheckVoiceID(oVoiceInfo, out lDisplayName, out lRegistName);

            // DeleteVoice uses the same token name that RegistVoice creates under the Voices
            // category.
            string lTokenID = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech\Voices\Tokens\" + lRegistName;

            // 通常プロセスで、音源の登録情報を削除します。
            ImportDeletingRegistry(lTokenID, false);

            // Wow プロセスで、音源の登録情報を削除します。
            ImportDeletingRegistry(lTokenID, true);
        }

        /// <summary>
        /// Reads the XML written by the sender with DataContractSerializer; malformed content
        /// throws, and the caller turns that into an Error status.
        /// </summary>
        private VoiceInfo LoadVoiceInfoFromTempFile(string oTempFileName)
        {
            VoiceInfo lVoiceInfo;

            DataContractSerializer lVoiceInfoSerializer = new DataContractSerializer(typeof(VoiceInfo));
            using (XmlReader lReader = XmlReader.Create(oTempFileName))
            {
                lVoiceInfo = (VoiceInfo)lVoiceInfoSerializer.ReadObject(lReader);
            }

            return lVoiceInfo;
        }

        private ushort MakeLangID(ushort oLang, ushort oSubLang)
        {
            // The sublanguage goes in the upper bits: 0x01 << 10 = 0x0400, OR 0x0011 gives 0x0411.
            return (ushort)((oSubLang << 10) | oLang);
        }

        private void RegistVoice(VoiceInfo oVoiceInfo)
        {
            string lDisplayName, lRegistName;
            CheckVoiceID(oVoiceInfo, out lDisplayName, out lRegistName);

            // With these constants the ID is 0x0411, written to the Language attribute as "411" by
            // ToString("x").
            ushort lLangID = MakeLangID(LANG_JAPANESE, SUBLANG_JAPANESE_JAPAN);

            // 新規の TTS エンジンの登録データを作成します。
            ISpObjectToken lObjectToken;
            // Receives the token's attribute key; every value from Infos is written there.
            ISpDataKey lAttributes;
            Sapi.SpCreateNewTokenEx(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech\Voices",
                lRegistName,
                CLSID_UtaYomiTTSEngine,
                lDisplayName,
                lLangID,
                lDisplayName,
                out lObjectToken,
                out lAttributes
                );


            // 固定データを新規登録します。

            lObjectToken.SetDWORD("VoiceVersion", 6u);

            // These fixed entries are written into the caller's Infos, replacing any values it
            // sent under the same keys.
            oVoiceInfo.Infos["EngineType"] = "UtaYomi";
            oVoiceInfo.Infos[DEFAULT_VOICE_ITEM_NAME_LANGUAGE] = lLangID.ToString("x");
            oVoiceInfo.Infos[DEFAULT_VOICE_ITEM_NAME_NAME] = lDisplayName;
            oVoiceInfo.Infos[DEFAULT_VOICE_ITEM_NAME_USE_AQUES_TALK_FORMAT] = BOOL_STRING_YES;
            oVoiceInfo.Infos[DEFAULT_VOICE_ITEM_NAME_VENDOR] = VENDOR_NAME_ELVELIO;
            // VoiceID has already passed CheckVoiceID, so this parse succeeds; -1 additionally
            // marks the voice as the sample voice.
            if (int.Parse(oVoiceInfo.Infos["VoiceID"]) == -1)
            {
                oVoiceInfo.Infos["SampleVoice"] = BOOL_STRING_YES;
            }


            // 音源情報による登録データを新規登録します。

            foreach (KeyValuePair<string, string> lInfo in oVoiceInfo.Infos)
            {
                // Runtime items and the ID, name and version keys are skipped; the display name is
                // already stored through the Name key.
                if (lInfo.Key.IndexOf(RUNTIME_VOICE_ITEM_NAME_PREFIX) >= 0
                    || lInfo.Key == "VoiceID"
                    || lInfo.Key == "VoiceName"
                    || lInfo.Key == "VoiceVersion"
                )
                {
                    continue;
                }

                // An empty value removes the attribute instead of storing an empty string; a
                // failed delete, such as for a value that is absent, is ignored.
                if (string.IsNullOrEmpty(lInfo.Value))
                {
                    try { lAttributes.DeleteValue(lInfo.Key); } catch { }
                }
                else
                {
                    lAttributes.SetStringValue(lInfo.Key, lInfo.Value);
                }
            }
        }


        // ================================================================================
        // レジストリの処理

        private void ImportDeletingRegistry(string oTokenID, bool oWow)
        {
            // Each call gets its own temp path, so the native and Wow calls from DeleteVoice do
            // not share a file.
            string lRegPath = UtaYomiCommon.TempFilePath() + ".reg";
            string lTokenID;

            // レジストリ削除用の .reg ファイルを作成します。
            using (StreamWriter lWriter = new StreamWriter(lRegPath, false, Encoding.Unicode))
            {
                // Reg.exe import needs this header, and the file is written as UTF-16
                // (Encoding.Unicode) to match it.
                lWriter.WriteLine("Windows Registry Editor Version 5.00");
                lWriter.WriteLine(string.Empty);

                // 指定のプロセスに関する削除用の情報を作成します。
                if (oWow)
                {
                    int lPos;
                    if ((lPos = oTokenID.IndexOf(NODE_NAME_MICROSOFT)) >= 0)
                    {
                        // For example, HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech\... becomes
                        // HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Speech\....
                        lTokenID = oTokenID.Substring(0, lPos) + NODE_NAME_WOW6432NODE + oTokenID.Substring(lPos);
                    }
                    else
                    {
                        lTokenID = oTokenID;
                    }
                }
                else
                {
                    lTokenID = oTokenID;
                }

                // A key name in brackets prefixed with "-" tells the import to delete that key and
                // its subkeys.
                lWriter.WriteLine("[-" + lTokenID + "]");
            }

            try
            {
                // Reg.exe を使ってレジストリファイルをインポートします。
                using (Process lProcess = Process.Start(new ProcessStartInfo()
                {
                    FileName = FILE_NAME_REG,
                    Arguments = @"import """ + lRegPath + @"""",
                    CreateNoWindow = true,
                    UseShellExecute = false
                }))
                {
                    lProcess.WaitForExit();

                    // A non-zero exit from Reg.exe counts as failure; the temp file is still
                    // removed in finally.
                    if (lProcess.ExitCode != 0)
                    {
                        throw new Exception(FILE_NAME_REG + " が異常終了しました：" + lProcess.ExitCode);
                    }
                }

                // 削除されたかどうかを確認します。

                object lResult = null;
                try
                {
                    // GetValue returns null when the key is gone; it reads the key's default
                    // value, and the null default passed in is also returned when that value is
                    // absent.
                    lResult = Registry.GetValue(lTokenID, string.Empty, null);
                }
                catch (Exception oException)
                {
                    // A failed check is only warned about; lResult stays null, so the deletion is
                    // treated as done.
                    TraceEvent(TraceEventType.Warning, "レジストリ削除：削除の確認ができませんでした："
                        + oException.Message);
                }

                // A non-null result means the default value can still be read, so the key still
                // exists and the command fails.
                if (lResult != null)
                {
                    throw new Exception("レジストリを削除できませんでした。");
                }
            }
            finally
            {
                // インポートしたレジストリ削除用ファイルを削除します。
                try
                {
                    // Runs on success and on failure, so the generated .reg file is not left
                    // behind.
                    File.Delete(lRegPath);
                }
                catch (Exception oException)
                {
                    TraceEvent(TraceEventType.Warning, "レジストリ削除：一時ファイルを削除できませんでした："
                        + oException.Message);
                }
            }
        }


        // ================================================================================
        // そのほかの関数

        private StatusT Init()
        {
            // ログ出力オブジェクトを作成します。
            mLogWriter = UtaYomiCommon.CreateLogWriter(COMPONENT_NAME_HELPER);

            // Win7, 8 (UAC あり) 環境で UAC 認定以外のプロセスからのメッセージを受信できるようにします。
            SetMessageFilter();

            // Sets the window caption of this hidden form.
            this.Text = "UtaYomiGUIHelper";

            return StatusT.Ok;
        }


        /// <summary>
        /// Always returns Ok; failure to set the filter is not reported.
        /// </summary>
        private StatusT SetMessageFilter()
        {
            // Win7, 8 (UAC あり) 環境で UAC 認定以外のプロセスからのメッセージを受信できるようにします。
            // 認定されていないプロセスからの WM_COPYDATA を受信できるようにします。
            try
            {
                // Lets WM_COPYDATA from lower-integrity processes through the UAC message filter;
                // if the call throws, for example when the function is missing, the form still
                // starts.
                WindowsApi.ChangeWindowMessageFilter((uint)WindowsApi.WM_COPYDATA, WindowsApi.MSGFLT_ADD);
            }
            catch
            {
                // メソッドが見つからず使用できない場合は、やることがありません。
            }

            return StatusT.Ok;
        }


        /// <summary>
        /// Returns Error only when the main window is not found; the file log is written first in
        /// every case.
        /// </summary>
        private StatusT TraceEvent(TraceEventType oType, string oMsg)
        {
            // ログ用テキストファイルにメッセージを送信します。
            mLogWriter.LogMessage(oType, oMsg);

            // 本体ウィンドウのハンドルを検索します。
            string lWindowText = "唄詠";
            // The main window is located by its exact title; with no match, messages reach only
            // the log file.
            IntPtr lWindowHWND = WindowsApi.FindWindow(null, lWindowText);
            if (lWindowHWND == IntPtr.Zero)
            {
                mLogWriter.LogMessage(TraceEventType.Verbose, "TraceEvent() 唄詠本体が見つからない：" + lWindowText);
                return StatusT.Error;
            }
            mLogWriter.LogMessage(TraceEventType.Verbose, "TraceEvent() 唄詠本体が見つかった：" + lWindowText);

            // メッセージの種別に対応する番号を決定します。
            uint lMsgTypeCode;
            // Maps each event type to the numeric code sent to the main window; any type not
            // listed here, such as Critical, gets the information code.
            switch (oType)
            {
                case TraceEventType.Error:
                    lMsgTypeCode = 32769u;          // エラー
                    break;

                case TraceEventType.Information:
                    lMsgTypeCode = 32770u;    // 通知
                    break;

                case TraceEventType.Verbose:
                    lMsgTypeCode = 32771u;        // 詳細
                    break;

                case TraceEventType.Warning:
                    lMsgTypeCode = 32772u;        // 警告
                    break;

                default:
                    lMsgTypeCode = 32770u;    // 通知
                    break;
            }

            // 本体ウィンドウにメッセージを送信します。
            mIpcSender.PostData(lWindowHWND, oMsg, lMsgTypeCode);

            return StatusT.Ok;
        }


        // ================================================================================
        // コンストラクタ

        public FormUtaYomiHelper()
        {
            // The designer sets Opacity to 0 and hides the form from the taskbar, so it never
            // shows.
            InitializeComponent();
        }


        // ================================================================================
        // イベントハンドラ
        #region イベントハンドラ

        private void FormUtaYomiHelper_Load(object sender, EventArgs e)
        {
            // Must come first, because TraceEvent below needs the log writer that Init creates.
            Init();

            TraceEvent(TraceEventType.Information, "起動しました：唄詠 Ver 7.62 / Helper ====================");

            TraceEvent(TraceEventType.Information, UtaYomiCommon.AuthInfo());
        }

        private void FormUtaYomiHelper_Shown(object sender, EventArgs e)
        {
            // 各種処理コマンドの有無を確認します。
            string[] lArgs = Environment.GetCommandLineArgs();

            // 誤起動された場合
            if (lArgs.Length <= 1 || lArgs[1] != "/Stay")
            {
                TraceEvent(TraceEventType.Information, "誤起動：終了し、GUI を起動します。");

                // GUI 唄詠を起動します。
                try
                {
                    Process.Start(Path.GetDirectoryName(Application.ExecutablePath) + @"\UtaYomi.exe");
                }
                catch
                {
                    TraceEvent(TraceEventType.Error, "GUI を起動できませんでした。");
                }

                // Closing here still raises FormClosed, which logs the exit.
                Close();
            }
        }

        private void FormUtaYomiHelper_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Logs the exit on every close, whether started by a command or by an unexpected
            // launch.
            TraceEvent(TraceEventType.Information, "終了しました：唄詠 Ver 7.62 / Helper --------------------");
        }

        private void FormUtaYomiHelper_Click(object sender, EventArgs e)
        {

        }
        #endregion // イベントハンドラ
        // ================================================================================
        // ユーザ定義メソッド

        #region ユーザ定義メソッド

        private void WMCopyData(ref Message oMsg)
        {
            try
            {
                // Copies the COPYDATASTRUCT pointed to by lParam; lpData carries the string
                // argument, such as a file path.
                WindowsApi.COPYDATASTRUCT_String lCopyData =
                    (WindowsApi.COPYDATASTRUCT_String)oMsg.GetLParam(typeof(WindowsApi.COPYDATASTRUCT_String));

                // コマンドを実行し、実行の結果を取得します。
                StatusT lStatus = StatusT.Error;
                // dwData carries the command number; an unknown number matches no case, and
                // lStatus stays Error.
                switch ((HelperCommand)(int)lCopyData.dwData)
                {
                    case HelperCommand.Close:
                        lStatus = HelperCommandClose();
                        break;

                    case HelperCommand.DeleteVoice:
                        lStatus = HelperCommandDeleteVoice(lCopyData);
                        break;

                    case HelperCommand.RegistEngine:
                        lStatus = HelperCommandRegistEngine(lCopyData);
                        break;

                    case HelperCommand.RegistVoice:
                        lStatus = HelperCommandRegistVoice(lCopyData);
                        break;
                }

                // コマンドの実行の結果を返信します。
                WindowsApi.ReplyMessage((IntPtr)(int)lStatus);
            }
            catch (Exception lException)
            {
                // Exceptions from the command methods are caught inside them; this catch mainly
                // sees failures while reading the message.
                TraceEvent(TraceEventType.Error, "本体からのコマンドを処理する際のエラー：" + lException.Message);
            }
        }

        #endregion // ユーザ定義メソッド
    }
}
