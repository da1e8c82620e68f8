/*
 * Exercises the settings dialog opened by the main window's ButtonSettings. Each call to
 * InSettings runs one full main-window session on the UI thread and returns the message boxes
 * shown after the window appeared. Saved choices are checked across two sessions. The update-check
 * and reinstall buttons are checked by the command line the updater process prints to stdout.
 * Export, import and log saving go through file dialogs that the Answerer fills in. The
 * constructor clears the settings folder and voice tokens, and Dispose waits for the helper to
 * close.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Elvelio;
using Elvelio.UtaYomiShared;
using Microsoft.Win32;
using Xunit;

namespace UtaYomi.Tests
{
    /// <summary>
    /// 本体の「設定」ボタンで開く唄詠の設定ダイアログ。
    /// </summary>
    public class SettingsEditorTests : IDisposable
    {
        public SettingsEditorTests()
        {
            Ui.Reset();
        }

        public void Dispose()
        {
            // Closing the main window ends the helper; this waits until its window is gone before
            // the next test resets shared state.
            Ui.WaitForHelperClosed();
        }

        /// <summary>
        /// 本体を開き、設定ダイアログで oAction を行う。返り値は表示されたメッセージ。
        /// </summary>
        private static string[] InSettings(Action<Form, Answerer> oAction)
        {
            // Assigned on the UI thread. Run joins that thread and throws on any failure, so the
            // value is set whenever it is returned.
            string[] lMessages = null;
            Ui.Run(lAnswerer =>
            {
                FormUtaYomi lForm = new FormUtaYomi();
                // Registered before the form is shown, so the Answerer runs the action once when
                // the dialog becomes visible. Clearing Messages after the main window appears
                // drops the first-start message that an empty settings folder produces.
                lAnswerer.Forms["FormSettingsEditor"] = lEditor => oAction(lEditor, lAnswerer);
                Ui.Show(lForm, () =>
                {
                    lAnswerer.Messages.Clear();
                    Ui.Click(lForm, "ButtonSettings");
                });
                // Taken after ShowDialog has returned, so it holds every message from the click
                // until the main window closed.
                lMessages = lAnswerer.Messages.ToArray();
            });
            return lMessages;
        }

        [Fact]
        public void ChoicesAreKeptAfterOkAndRestart()
        {
            string[] lMessages = InSettings((lEditor, lAnswerer) =>
            {
                Assert.True(Ui.Get<RadioButton>(lEditor, "RadioButtonStep").Checked);
                Ui.Get<RadioButton>(lEditor, "RadioButtonLump").Checked = true;
                Ui.Get<CheckBox>(lEditor, "CheckBoxCheckRss").Checked = false;
                Ui.Click(lEditor, "ButtonOK");
            });
            // Turning off the RSS check shows exactly one warning on OK. The second session then
            // proves that both choices were saved and reloaded.
            Assert.StartsWith("最新情報・更新版の確認を無効にすると", lMessages.Single());

            InSettings((lEditor, lAnswerer) =>
            {
                Assert.True(Ui.Get<RadioButton>(lEditor, "RadioButtonLump").Checked);
                Assert.False(Ui.Get<CheckBox>(lEditor, "CheckBoxCheckRss").Checked);
                Ui.Click(lEditor, "ButtonCancel");
            });
        }

        [Fact]
        public void CheckNowAndReinstallStartUpdaterWhoseNoticeBringsButtonsBack()
        {
            string lCheck = null, lInstall = null;
            InSettings((lEditor, lAnswerer) =>
            {
                Button lCheckRss = Ui.Get<Button>(lEditor, "ButtonCheckRss");
                // The button must be disabled right after the click. CaptureOutput then waits for
                // "UtaYomiUpdater" on stdout, and the button returns only when the updater
                // notifies the dialog.
                lCheck = Ui.CaptureOutput(() =>
                {
                    Ui.Click(lEditor, "ButtonCheckRss");
                    Assert.False(lCheckRss.Enabled);
                }, "UtaYomiUpdater");
                Ui.WaitFor(() => lCheckRss.Enabled, "アップデーターの通知でボタンが戻らない");
                lInstall = Ui.CaptureOutput(() =>
                {
                    Ui.Click(lEditor, "ButtonInstall");
                    Assert.False(lCheckRss.Enabled);
                }, "UtaYomiUpdater");
                Ui.WaitFor(() => lCheckRss.Enabled, "アップデーターの通知でボタンが戻らない");
                Ui.Click(lEditor, "ButtonCancel");
            });
            // NotifyWnd carries a number that changes from run to run, hence \d+. Check now adds
            // /CheckRss and /ReportUpToDate, while reinstall adds /Reinstall.
            Assert.Matches(@"UtaYomiUpdater（代役）： /CheckRss /Interactive /NotifyWnd=\d+ /ReportUpToDate\n", lCheck);
            Assert.Matches(@"UtaYomiUpdater（代役）： /Interactive /NotifyWnd=\d+ /Reinstall\n", lInstall);
        }

        [Fact]
        public void CompatibilityCheckReports()
        {
            string[] lMessages = InSettings((lEditor, lAnswerer) =>
            {
                Ui.Click(lEditor, "ButtonCheckCompati");
                Ui.Click(lEditor, "ButtonCancel");
            });
            // With the shipped components in place, the check ends with a single message box
            // saying nothing is incompatible.
            Assert.Equal("唄詠コンポーネントの互換性に問題はありません。", lMessages.Single());
        }

        [Fact]
        public void ExportedVoicesImportUnderNewIDsSkippingSameNames()
        {
            // Voice 2 carries an OtoIniPath attribute so that the import can be shown to restore
            // attributes as well as names.
            UtaYomiTests.PutVoice(1, "あ", 6, "Gender", "Male");
            UtaYomiTests.PutVoice(2, "か", 6, "Gender", "Female", "OtoIniPath", "/voices/か/oto.ini");
            string lPath = Path.Combine(Ui.TempFolder("export"), "voices");

            string[] lMessages = InSettings((lEditor, lAnswerer) =>
            {
                lAnswerer.FileNames[Ui.Get<SaveFileDialog>(lEditor, "SaveFileDialogExport")] = lPath;
                Ui.Click(lEditor, "ButtonExport");
                Ui.Click(lEditor, "ButtonCancel");
            });
            Assert.Equal("音源設定をエクスポートしました。", lMessages.Single());
            ExportInfo lExport;
            // The export appends ".uvix" to the chosen file name and writes UTF-8 XML with Format
            // 2, each voice stored as key/value pairs.
            using (StreamReader lReader = new StreamReader(lPath + ".uvix", Encoding.UTF8))
            {
                lExport = (ExportInfo)new XmlSerializer(typeof(ExportInfo)).Deserialize(lReader);
            }
            Assert.Equal(2, lExport.Format);
            Assert.Equal(new[] { "あ", "か" }, lExport.VoiceInfos.Select(v => v.Single(p => p.Key == "VoiceName").Value).OrderBy(n => n));

            // 「か」を消してからインポートすると、「あ」は同名なので飛ばし、「か」は空いている ID で登録する。
            Registry.LocalMachine.DeleteSubKeyTree(UtaYomiTests.TOKENS + @"\UtaYomiVoice_2");
            // With IDs 1 and 3 in use, the imported voice must land on the free ID 2.
            UtaYomiTests.PutVoice(3, "さ", 6);
            lMessages = InSettings((lEditor, lAnswerer) =>
            {
                lAnswerer.FileNames[Ui.Get<OpenFileDialog>(lEditor, "OpenFileDialogImport")] = lPath + ".uvix";
                Ui.Click(lEditor, "ButtonImport");
                Ui.Click(lEditor, "ButtonOK");
            });
            // Last() is used because the dialog may show other messages before the summary; 1 of 2
            // was imported and the skip is explained.
            Assert.Equal("2 個中 1 個の音源設定をインポートしました。\n同名の音源が存在しているものはインポートしませんでした。\nインポートした音源の情報は再確認して下さい。", lMessages.Last());
            Assert.Equal("唄詠：か", UtaYomiTests.Value(@"\UtaYomiVoice_2", ""));
            // The imported voice keeps its exported OtoIniPath, and the skipped voice keeps its
            // own Male gender.
            Assert.Equal("/voices/か/oto.ini", UtaYomiTests.Attribute(2, "OtoIniPath"));
            Assert.Equal("Male", UtaYomiTests.Attribute(1, "Gender"));
        }

        [Fact]
        public void SaveLogZipsSettingsFolder()
        {
            string lZip = Path.Combine(Ui.TempFolder("log"), "log.zip");
            string[] lMessages = InSettings((lEditor, lAnswerer) =>
            {
                lAnswerer.FileNames[Ui.Get<SaveFileDialog>(lEditor, "SaveFileDialogLog")] = lZip;
                Ui.Click(lEditor, "ButtonLog");
                Ui.Click(lEditor, "ButtonCancel");
            });
            // The zip holds the settings folder's files under a UtaYomi/ entry prefix with forward
            // slashes.
            Assert.Equal("ログ保存完了：\n" + lZip, lMessages.Single());
            using (ZipArchive lArchive = ZipFile.OpenRead(lZip))
            {
                Assert.Contains("UtaYomi/Utayomi.log", lArchive.Entries.Select(e => e.FullName));
            }
        }
    }
}
