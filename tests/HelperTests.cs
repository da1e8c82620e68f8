/*
 * Drives the helper program as a separate process through window messages, and checks what it
 * refuses by reading Utayomi.log in the settings folder. The first test gets the helper window
 * from LaunchHelperIfNeeded. It sends a voice with ID "0" and two WM_COPYDATA engine
 * registrations, then sends Close and waits until the helper window is gone. The second test saves
 * settings so that no first-start message appears. It then starts UtaYomiHelper.exe under mono
 * with no arguments and expects the helper to exit, start the main window and log both events. The
 * constructor's Ui.Reset empties the settings folder and voice tokens before each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvelio;
using Elvelio.UtaYomiShared;
using Xunit;

namespace UtaYomi.Tests
{
    /// <summary>
    /// UtaYomiHelper.exe を本体と同じく別プロセスで起動して使う。
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// The directory of the assembly that holds UtaYomiCommon. The helper executable and the
        /// in-folder engine path are both built from it.
        /// </summary>
        private static readonly string PROGRAM_FOLDER = Path.GetDirectoryName(typeof(UtaYomiCommon).Assembly.Location);

        public HelperTests()
        {
            Ui.Reset();
        }

        [Fact]
        public void HelperRefusesVoiceIDZeroAndEngineOutsideItsFolderAndClosesOnCommand()
        {
            IntPtr lHelper = UtaYomiCommon.LaunchHelperIfNeeded();
            VoiceInfo lVoice = new VoiceInfo();
            lVoice.Infos["VoiceID"] = "0";
            lVoice.Infos["VoiceName"] = "あ";
            Exception lError = Assert.Throws<Exception>(() => UtaYomiCommon.RegistVoice(lHelper, lVoice));
            Assert.Equal("音源を登録できませんでした。", lError.Message);
            Assert.Contains("[Helper] Error：音源の登録：音源 ID が不正です。", File.ReadAllText(Ui.SettingsFolder + "Utayomi.log"));

            // エンジンは、プログラムのフォルダの中のものだけを登録する。
            foreach (string lEnginePath in new string[] { Path.Combine(Ui.TempFolder("engine"), "UtaYomiEngine.dll"), Path.Combine(PROGRAM_FOLDER, "UtaYomiEngine.dll") })
            {
                // cbData counts UTF-16 bytes including the terminating null, so a 20-character
                // path gives (20 + 1) * 2 = 42 bytes.
                WindowsApi.COPYDATASTRUCT_String lEngine = new WindowsApi.COPYDATASTRUCT_String() { dwData = (IntPtr)(int)HelperCommand.RegistEngine, cbData = (lEnginePath.Length + 1) * 2, lpData = lEnginePath };
                Assert.Equal((IntPtr)(int)StatusT.Error, WindowsApi.SendMessage(lHelper, WindowsApi.WM_COPYDATA, IntPtr.Zero, ref lEngine));
            }
            // Both paths are answered with StatusT.Error and each leaves one error line. Only the
            // path outside the program folder is logged as an invalid path, so the in-folder
            // engine fails for some other reason.
            string[] lEngineErrors = File.ReadAllLines(Ui.SettingsFolder + "Utayomi.log").Where(l => l.Contains("[Helper] Error：エンジンの登録：")).ToArray();
            Assert.Equal(2, lEngineErrors.Length);
            Assert.EndsWith("エンジンの登録：エンジンのパスが不正です。", lEngineErrors[0]);
            Assert.DoesNotContain("エンジンのパスが不正です。", lEngineErrors[1]);

            WindowsApi.COPYDATASTRUCT_String lClose = new WindowsApi.COPYDATASTRUCT_String() { dwData = (IntPtr)(int)HelperCommand.Close };
            WindowsApi.SendMessage(lHelper, WindowsApi.WM_COPYDATA, IntPtr.Zero, ref lClose);
            // Polls until no window titled UtaYomiGUIHelper remains.
            Ui.WaitForHelperClosed();
        }

        [Fact]
        public void HelperStartedWithoutStayStartsMainWindowAndCloses()
        {
            // 初回起動のメッセージを出さないよう、前回と同じ版とパスで起動したことにする。
            UtaYomiSettings lSettings = new UtaYomiSettings();
            UtaYomiCommon.ReloadSettings(lSettings);
            // The version must match the one the GUI writes into its exit line, which is asserted
            // at the end.
            lSettings.PrevLaunchVer = "Ver 7.62";
            lSettings.PrevLaunchPath = Path.Combine(PROGRAM_FOLDER, "UtaYomi.exe");
            lSettings.CheckRss = false;
            lSettings.Save();

            Process lHelper = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(PROGRAM_FOLDER, "UtaYomiHelper.exe") + "\"") { UseShellExecute = false });
            // Started without any argument, the helper is expected to exit on its own within 30
            // seconds, after starting the main window.
            Assert.True(lHelper.WaitForExit(30000), "ヘルパーが閉じない");
            Ui.WaitFor(() => WindowsApi.FindWindow(null, "唄詠") != IntPtr.Zero, "本体が起動しない");

            // Posted rather than sent, so the test thread does not block while the main window
            // runs its closing code.
            WindowsApi.PostMessage(WindowsApi.FindWindow(null, "唄詠"), 0x0010 /* WM_CLOSE */, IntPtr.Zero, IntPtr.Zero);
            Ui.WaitFor(() => WindowsApi.FindWindow(null, "唄詠") == IntPtr.Zero, "本体が閉じない");
            string lLog = File.ReadAllText(Ui.SettingsFolder + "Utayomi.log");
            Assert.Contains("[Helper] Information：誤起動：終了し、GUI を起動します。", lLog);
            Assert.Contains("[GUI] 1001：終了しました：唄詠 Ver 7.62 / GUI", lLog);
        }
    }
}
