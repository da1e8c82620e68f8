/*
 * Shared plumbing for the UtaYomi components. It resolves the program and settings folders, builds
 * the shared log and settings, declares the engine's native entry points, and reads registered
 * voices straight from the SAPI token registry. Changes go the other way: RegistVoice and
 * DeleteVoice serialize a VoiceInfo to a temporary XML file and pass its path to the helper window
 * by WM_COPYDATA. Callers get that window from LaunchHelperIfNeeded, which starts the helper when
 * no window is found. The class also launches the updater, checks that component assemblies share
 * one version, and classifies an oto.ini by its aliases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Elvelio;

namespace Elvelio.UtaYomiShared
{
    /// <summary>
    /// 唄詠の各コンポーネントが共有する処理。
    /// </summary>
    public static class UtaYomiCommon
    {
        /// <summary>
        /// TOKEN_NAME_SAMPLE is TOKEN_NAME_PREFIX plus "Sample", so EnumVoices must exclude it
        /// explicitly after the prefix test; it also matches the key that SamplePlay selects.
        /// </summary>
        private const string
            ENGINE_DLL_NAME          = "UtaYomiEngine.dll",
            FILE_NAME_HELP           = "UtaYomi_Help_JPN.txt",
            FILE_NAME_HELPER         = "UtaYomiHelper.exe",
            FILE_NAME_LOG            = "Utayomi.log",
            FILE_NAME_OLD_LOG        = "Utayomi_Old.log",
            FILE_NAME_RSS_INI        = "Rss.ini",
            FILE_NAME_SETTINGS       = "UtaYomi.config",
            FILE_NAME_UPDATER        = "UtaYomiUpdater.exe",
            FOLDER_NAME_DOCUMENTS    = "Documents",
            FOLDER_NAME_SETTINGS     = "Elvelio\\UtaYomi",
            HELPER_WINDOW_TEXT       = "UtaYomiGUIHelper",
            REG_KEY_TOKENS           = @"SOFTWARE\Microsoft\Speech\Voices\Tokens",
            REG_KEY_NAME_ATTRIBUTES  = "Attributes",
            TOKEN_NAME_PREFIX        = "UtaYomiVoice_",
            TOKEN_NAME_SAMPLE        = "UtaYomiVoice_Sample",
            VOICE_DISPLAY_NAME_PREFIX = "唄詠：";

        /// <summary>
        /// Polled in 100 ms steps, so the window is looked for at most 200 times before giving up.
        /// </summary>
        private const int HELPER_LAUNCH_TIMEOUT_MS = 20000;

        /// <summary>
        /// 互換性を確認する、同じバージョンでなければならないコンポーネント。
        /// </summary>
        private static readonly string[] COMPONENT_FILE_NAMES = new string[] { "UtaYomi.exe", "UtaYomiHelper.exe", "Elvelio.dll", "DoubleFlatSettings.exe" };

        //	音声エンジンの関数。
        [DllImport(ENGINE_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern StatusT GsGetPlugins(out IntPtr oPlugins);

        /// <summary>
        /// CharSet.Unicode passes plugin file names as UTF-16. Because the engine DLL is resolved
        /// at first use, a missing DLL fails only when one of these functions is called.
        /// </summary>
        [DllImport(ENGINE_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern bool GsHasSettingsWindow(string oPluginFileName);

        [DllImport(ENGINE_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern StatusT GsShowSettingsWindow(string oPluginFileName, ref VoiceStruct oVoiceStruct);

        [DllImport(ENGINE_DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern bool GsAreSettingsValid(string oPluginFileName, ref VoiceStruct oVoiceStruct);

        //	パス。
        /// <summary>
        /// プログラムのフォルダ（末尾に区切り文字付き）。
        /// </summary>
        private static string ProgramPath()
        {
            // Uses the folder of the assembly that holds this class, so the helper, updater and
            // documents are looked up next to it rather than next to the running executable.
            return Path.GetDirectoryName(typeof(UtaYomiCommon).Assembly.Location) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 設定フォルダ（末尾に区切り文字付き）。無ければ作る。
        /// </summary>
        public static string SettingsPath()
        {
            // Built from the roaming application-data folder plus Elvelio and UtaYomi.
            // CreateDirectory does nothing when the folder already exists, so repeated calls have
            // no further effect.
            string lPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FOLDER_NAME_SETTINGS.Replace('\\', Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(lPath);
            return lPath;
        }

        /// <summary>
        /// ヘルパーに渡す一時ファイルのパス。呼ぶたびに別の名前になる。
        /// </summary>
        public static string TempFilePath()
        {
            // A 32-digit GUID gives each call a distinct name.
            return Path.Combine(Path.GetTempPath(), "UtaYomi_" + Guid.NewGuid().ToString("N") + ".tmp");
        }

        public static string RssIniPath()
        {
            return SettingsPath() + FILE_NAME_RSS_INI;
        }

        //	ログと設定。
        public static LogWriter CreateLogWriter(string oComponentName)
        {
            // Every component logs to the same pair of files in the settings folder, which is why
            // the listener reopens the file on each write.
            return new LogWriter(oComponentName, SettingsPath() + FILE_NAME_LOG, SettingsPath() + FILE_NAME_OLD_LOG);
        }

        public static void ReloadSettings(UtaYomiSettings oSettings)
        {
            ((VariableSettingsProvider)oSettings.Providers["VariableSettingsProvider"]).FileName = SettingsPath() + FILE_NAME_SETTINGS;
            // Reload must follow the FileName assignment so that values come from UtaYomi.config
            // in the settings folder.
            oSettings.Reload();
        }

        /// <summary>
        /// プラグインなどに渡す実行時の情報を加える。
        /// </summary>
        public static void AddRuntimeInfo(VoiceInfo oVoiceInfo)
        {
            // The stored folder path ends with a separator.
            oVoiceInfo.Infos["RT:PrefsFolder"] = SettingsPath();
        }

        public static string AuthInfo()
        {
            bool lIsAdmin = false;
            try
            {
                // Any failure leaves the flag false, so the text then reports no administrator
                // rights.
                lIsAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
            }
            return "実行ユーザー：" + Environment.UserName + "（管理者権限：" + (lIsAdmin ? "あり" : "なし") + "）";
        }

        public static void LogEnvironmentInfo(LogWriter oLogWriter)
        {
            // Logged only; no message box is shown.
            oLogWriter.LogMessage(TraceEventType.Information, "環境情報：OS：" + Environment.OSVersion
                + "、CLR：" + Environment.Version
                + "、64 ビットプロセス：" + Environment.Is64BitProcess
                + "、プロセッサ数：" + Environment.ProcessorCount
                + "、プログラム：" + ProgramPath()
                + "、設定：" + SettingsPath());
        }

        public static void LogVoiceInfo(LogWriter oLogWriter, string oAction, VoiceInfo oVoiceInfo)
        {
            string lText;
            oVoiceInfo.Export(out lText);
            // When an action is given, it appears in full-width parentheses before the exported
            // text.
            oLogWriter.LogMessage(TraceEventType.Information, "音源情報" + (String.IsNullOrEmpty(oAction) ? "" : "（" + oAction + "）") + "：\r\n" + lText);
        }

        //	音源の登録情報。
        /// <summary>
        /// レジストリに登録された唄詠音源を列挙する（試聴用は除く）。
        /// </summary>
        public static List<VoiceInfo> EnumVoices()
        {
            List<VoiceInfo> lVoices = new List<VoiceInfo>();

            // Reads HKLM directly; if the Tokens key is absent, the result is an empty list.
            using (RegistryKey lTokens = Registry.LocalMachine.OpenSubKey(REG_KEY_TOKENS))
            {
                if (lTokens == null)
                {
                    return lVoices;
                }
                foreach (string lTokenName in lTokens.GetSubKeyNames())
                {
                    // レジストリのキー名は大文字と小文字を区別しない。
                    if (!lTokenName.StartsWith(TOKEN_NAME_PREFIX, StringComparison.OrdinalIgnoreCase) || String.Equals(lTokenName, TOKEN_NAME_SAMPLE, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    using (RegistryKey lToken = lTokens.OpenSubKey(lTokenName))
                    using (RegistryKey lAttributes = lToken.OpenSubKey(REG_KEY_NAME_ATTRIBUTES))
                    {
                        VoiceInfo lVoiceInfo = new VoiceInfo();
                        if (lAttributes != null)
                        {
                            foreach (string lValueName in lAttributes.GetValueNames())
                            {
                                // Each attribute value is copied as a string, whatever its
                                // registry type.
                                lVoiceInfo.Infos[lValueName] = Convert.ToString(lAttributes.GetValue(lValueName));
                            }
                        }
                        string lDisplayName = Convert.ToString(lToken.GetValue(string.Empty));
                        // These entries overwrite any attributes with the same names.
                        // "UtaYomiVoice_12" gives VoiceID "12", a display name starting with 唄詠：
                        // loses that prefix, and a missing VoiceVersion becomes "0".
                        lVoiceInfo.Infos["VoiceID"] = lTokenName.Substring(TOKEN_NAME_PREFIX.Length);
                        lVoiceInfo.Infos["VoiceName"] = lDisplayName.StartsWith(VOICE_DISPLAY_NAME_PREFIX) ? lDisplayName.Substring(VOICE_DISPLAY_NAME_PREFIX.Length) : lDisplayName;
                        lVoiceInfo.Infos["VoiceVersion"] = Convert.ToString(lToken.GetValue("VoiceVersion", 0));
                        lVoices.Add(lVoiceInfo);
                    }
                }
            }

            return lVoices;
        }

        public static void RegistVoice(IntPtr oHelperWnd, VoiceInfo oVoiceInfo)
        {
            // The two wrappers differ only in their command and error text; failures surface as
            // exceptions.
            SendVoiceInfoToHelper(oHelperWnd, HelperCommand.RegistVoice, oVoiceInfo, "音源を登録できませんでした。");
        }

        public static void DeleteVoice(IntPtr oHelperWnd, VoiceInfo oVoiceInfo)
        {
            SendVoiceInfoToHelper(oHelperWnd, HelperCommand.DeleteVoice, oVoiceInfo, "音源を抹消できませんでした。");
        }

        /// <summary>
        /// 音源情報を一時ファイルに書き、そのパスをコマンドと共にヘルパーへ送る。
        /// </summary>
        private static void SendVoiceInfoToHelper(IntPtr oHelperWnd, HelperCommand oCommand, VoiceInfo oVoiceInfo, string oErrorMessage)
        {
            // The path changes on every call, so concurrent sends do not share a file.
            string lTempPath = TempFilePath();
            DataContractSerializer lSerializer = new DataContractSerializer(typeof(VoiceInfo));
            using (XmlWriter lWriter = XmlWriter.Create(lTempPath))
            {
                lSerializer.WriteObject(lWriter, oVoiceInfo);
            }

            WindowsApi.COPYDATASTRUCT_String lData = new WindowsApi.COPYDATASTRUCT_String();
            lData.dwData = (IntPtr)(int)oCommand;
            lData.lpData = lTempPath;
            // The byte count of the path as two-byte characters plus a terminator: a 40-character
            // path gives (40 + 1) × 2 = 82.
            lData.cbData = (lTempPath.Length + 1) * 2;

            // SendMessage blocks until the helper window returns, and any result other than 0
            // throws with the caller's message.
            if ((int)WindowsApi.SendMessage(oHelperWnd, WindowsApi.WM_COPYDATA, IntPtr.Zero, ref lData) != (int)StatusT.Ok)
            {
                throw new Exception(oErrorMessage);
            }
        }

        /// <summary>
        /// ヘルパーが起動していなければ起動し、そのウィンドウを返す。
        /// </summary>
        public static IntPtr LaunchHelperIfNeeded()
        {
            // The helper is found by its window title, so any window with that exact title counts.
            IntPtr lHelperWnd = WindowsApi.FindWindow(null, HELPER_WINDOW_TEXT);
            if (lHelperWnd != IntPtr.Zero)
            {
                return lHelperWnd;
            }

            // The helper is started with /Stay; a Process.Start failure throws straight to the
            // caller.
            Process.Start(ProgramPath() + FILE_NAME_HELPER, "/Stay");
            for (int lWaited = 0; lWaited < HELPER_LAUNCH_TIMEOUT_MS; lWaited += 100)
            {
                Thread.Sleep(100);
                lHelperWnd = WindowsApi.FindWindow(null, HELPER_WINDOW_TEXT);
                if (lHelperWnd != IntPtr.Zero)
                {
                    return lHelperWnd;
                }
            }
            // Reached after about 20 seconds without the window appearing.
            throw new Exception("ヘルパーを起動できませんでした。");
        }

        /// <summary>
        /// アップデーターを起動する。oNotifyWnd があれば、アップデーターは画面を表示した時にそこへ 0x9000 を送る。
        /// </summary>
        public static StatusT LaunchUpdater(bool oCheckRss, bool oInteractive, IntPtr oNotifyWnd, bool oReportUpToDate, bool oReinstall, LogWriter oLogWriter)
        {
            StringBuilder lArgs = new StringBuilder();
            // Each switch carries a leading space that Trim removes; for example, checking plus
            // interactive gives "/CheckRss /Interactive".
            if (oCheckRss) lArgs.Append(" /CheckRss");
            if (oInteractive) lArgs.Append(" /Interactive");
            // The handle is passed as a decimal 64-bit number.
            if (oNotifyWnd != IntPtr.Zero) lArgs.Append(" /NotifyWnd=" + oNotifyWnd.ToInt64());
            if (oReportUpToDate) lArgs.Append(" /ReportUpToDate");
            if (oReinstall) lArgs.Append(" /Reinstall");

            try
            {
                oLogWriter.LogMessage(TraceEventType.Information, "アップデーター起動：" + lArgs.ToString().Trim());
                // With UseShellExecute false, the file is started directly as a program.
                Process.Start(new ProcessStartInfo(ProgramPath() + FILE_NAME_UPDATER, lArgs.ToString().Trim()) { UseShellExecute = false });
            }
            catch (Exception lException)
            {
                // Failures are logged and shown, then reported as Error rather than thrown.
                oLogWriter.ShowLogMessage(TraceEventType.Error, "アップデーターを起動できませんでした：\n" + lException.Message);
                return StatusT.Error;
            }
            return StatusT.Ok;
        }

        /// <summary>
        /// 唄詠コンポーネントがそろっていて、同じバージョンかどうかを調べる。
        /// </summary>
        public static void CheckCompati(out TraceEventType oEventType, out string oMessage)
        {
            // The reference is this library's own assembly version, and Version compares all of
            // its parts by value.
            Version lVersion = typeof(UtaYomiCommon).Assembly.GetName().Version;
            StringBuilder lProblems = new StringBuilder();

            foreach (string lFileName in COMPONENT_FILE_NAMES)
            {
                try
                {
                    // GetAssemblyName throws for a missing file or for one that is not a .NET
                    // assembly; both cases land in the catch.
                    Version lComponentVersion = AssemblyName.GetAssemblyName(ProgramPath() + lFileName).Version;
                    if (lComponentVersion != lVersion)
                    {
                        lProblems.Append("\n" + lFileName + "：バージョン " + lComponentVersion + "（必要なバージョン " + lVersion + "）");
                    }
                }
                catch (Exception)
                {
                    lProblems.Append("\n" + lFileName + "：見つからないか、読み込めません。");
                }
            }

            // Problems accumulate one per line, so the message lists every failing component, not
            // just the first.
            if (lProblems.Length == 0)
            {
                oEventType = TraceEventType.Information;
                oMessage = "唄詠コンポーネントの互換性に問題はありません。";
            }
            else
            {
                oEventType = TraceEventType.Error;
                oMessage = "唄詠コンポーネントの互換性に問題があります。" + lProblems + "\n唄詠を再インストールして下さい。";
            }
        }

        /// <summary>
        /// oto.ini のエイリアスから音源の種類を調べる。単独音は「か」、連続音は「a か」、
        /// CVVC は「a k」のような VC 部品を持つ。
        /// </summary>
        public static void DetectToneKind(string oOtoIniPath, out string oToneKind, out bool oSingle, out bool oContinuous, out bool oCvvc)
        {
            // The three flags are independent, so one bank can set more than one of them.
            oSingle = oContinuous = oCvvc = false;

            foreach (string lLine in File.ReadAllLines(oOtoIniPath, Encoding.GetEncoding("Shift_JIS")))
            {
                int lPos = lLine.IndexOf('=');
                // Lines without '=', or starting with it, are skipped.
                if (lPos <= 0)
                {
                    continue;
                }
                // エイリアスが空ならファイル名がエイリアスになる。
                string lAlias = lLine.Substring(lPos + 1).Split(',')[0];
                if (lAlias.Length == 0)
                {
                    // For example, "か.wav=,..." has an empty alias and takes "か" from the file
                    // name.
                    lAlias = Path.GetFileNameWithoutExtension(lLine.Substring(0, lPos));
                }

                // The alias is split on single spaces: "か" counts as single, "a か" as continuous
                // and "a k" as CVVC.
                string[] lParts = lAlias.Split(' ');
                if (lParts.Length == 1 && IsKana(lParts[0]))
                {
                    oSingle = true;
                }
                else if (lParts.Length == 2 && lParts[0].Length == 1 && "aiueonN".IndexOf(lParts[0]) >= 0)
                {
                    // 「- か」は連続音にも CVVC にもあるので、母音から始まるものだけで見分ける。
                    if (IsKana(lParts[1]))
                    {
                        oContinuous = true;
                    }
                    else if (lParts[1].Length > 0 && lParts[1].Trim("abcdefghijklmnopqrstuvwxyz".ToCharArray()).Length == 0)
                    {
                        // Reached only when the second part consists solely of lowercase ASCII
                        // letters, since trimming them leaves nothing.
                        oCvvc = true;
                    }
                }
            }

            // Precedence is continuous, then CVVC, then single, so a bank holding both "a か" and
            // "a k" reports continuous.
            oToneKind = oContinuous ? "連続音音源" : (oCvvc ? "CVVC 音源" : (oSingle ? "単独音音源" : "不明な形式"));
        }

        private static bool IsKana(string oText)
        {
            // Empty text is not kana, so an empty alias part never counts.
            if (oText.Length == 0)
            {
                return false;
            }
            foreach (char lChar in oText)
            {
                // Accepts U+3041 through U+30FC, which spans hiragana and katakana up to the
                // long-vowel mark ー.
                if (lChar < '\u3041' || '\u30FC' < lChar)
                {
                    return false;
                }
            }
            return true;
        }

        public static void ShowHelp()
        {
            string lHelpPath = ProgramPath() + FOLDER_NAME_DOCUMENTS + Path.DirectorySeparatorChar + FILE_NAME_HELP;
            try
            {
                // Opens the text file with its associated program.
                Process.Start(lHelpPath);
            }
            catch (Exception)
            {
                // No log writer is passed, so the failure is shown but not logged.
                Common.ShowLogMessage(TraceEventType.Error, "ヘルプを表示できませんでした：\n" + lHelpPath);
            }
        }
    }
}
