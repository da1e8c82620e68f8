/*
 * Implements the settings dialog: when shown it copies UtaYomiSettings into the radio buttons and
 * checkbox, and on OK copies them back, deleting the RSS ini file when checking is turned off. The
 * update check and reinstall hand work to UtaYomiCommon.LaunchUpdater and keep the buttons
 * disabled until window message 0x9000 arrives, while the compatibility check runs synchronously.
 * Export writes every registered voice's key/value info as XML. Import reads such a file back,
 * registers only voices whose names are new and gives each a fresh VoiceID from NextVoiceID.
 * UtaYomiSettings and LogWriter must be assigned before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Elvelio;
using Elvelio.UtaYomiShared;

namespace UtaYomi
{
    public partial class FormSettingsEditor : Form
    {
        /// <summary>
        /// Read on Shown and written on OK; NextVoiceID in it is also advanced by Import, so the
        /// caller's instance sees new IDs even if the dialog is cancelled.
        /// </summary>
        public UtaYomiSettings UtaYomiSettings { get; set; }
        /// <summary>
        /// Used by every handler to log and show messages, so it must not be null once the form is
        /// displayed.
        /// </summary>
        public LogWriter LogWriter { get; set; }

        private const string FOLDER_NAME_EXPORT = "Export\\";
        private const string FOLDER_NAME_IMPORT = "Import\\";

        /// <summary>
        /// Display name for the .uvix entry in the import and export file filters.
        /// </summary>
        private const string UVIX_NAME = "唄詠音源情報ファイル";
        /// <summary>
        /// Appended by Export when the chosen path has no extension, e.g. "voices" becomes
        /// "voices.uvix".
        /// </summary>
        private const string FILE_EXT_UVIX = ".uvix";

        public FormSettingsEditor()
        {
            InitializeComponent();
        }

        #region override

        /// <summary>
        /// Intercepts message 0x9000 before default processing so the busy state set by the update
        /// and reinstall buttons can be cleared.
        /// </summary>
        protected override void WndProc(ref Message oMsg)
        {
            if (oMsg.Msg == 0x9000)
            {
                WMUpdaterUIDisplayed();
            }

            // 親クラスの処理（重要）
            base.WndProc(ref oMsg);
        }

        #endregion

        private void CheckInput()
        {
        }

        /// <summary>
        /// Runs from Shown, not from the constructor, so UtaYomiSettings has to be set by then.
        /// Checking one radio button clears the other because they share the form as container. The
        /// checkbox starts unchecked, so loading a false CheckRss raises no change event and no
        /// warning.
        /// </summary>
        private void SettingsToCompo()
        {
            if (UtaYomiSettings.StepOutput) {
                RadioButtonStep.Checked = true;
            } else {
                RadioButtonLump.Checked = true;
            }
            CheckBoxCheckRss.Checked = UtaYomiSettings.CheckRss;
        }

        private void CompoToSettings()
        {
            CheckInput();
            UtaYomiSettings.StepOutput = RadioButtonStep.Checked;
            UtaYomiSettings.CheckRss = CheckBoxCheckRss.Checked;
        }

        /// <summary>
        /// Restores the idle state: hides all three marquee bars and re-enables all three action
        /// buttons.
        /// </summary>
        private void MakeAllComposNormal()
        {
            ProgressBarCheckRss.Visible = false;
            ButtonCheckRss.Enabled = true;
            ProgressBarCheckCompati.Visible = false;
            ButtonCheckCompati.Enabled = true;
            ProgressBarInstall.Visible = false;
            ButtonInstall.Enabled = true;
        }

        /// <summary>
        /// Shows only the update-check bar but disables all three buttons, so no second updater
        /// launch or compatibility check can start meanwhile.
        /// </summary>
        private void MakeLatestComposRunning()
        {
            ProgressBarCheckRss.Visible = true;
            ButtonCheckRss.Enabled = false;
            ButtonCheckCompati.Enabled = false;
            ButtonInstall.Enabled = false;
        }

        /// <summary>
        /// The explicit Update calls repaint these controls now, because CheckCompati then runs on
        /// the UI thread and no paint messages are handled until it returns.
        /// </summary>
        private void MakeCompatiComposRunning()
        {
            ProgressBarCheckCompati.Visible = true;
            ButtonCheckRss.Enabled = false;
            ButtonCheckCompati.Enabled = false;
            ButtonInstall.Enabled = false;
            ProgressBarCheckCompati.Update();
            ButtonCheckRss.Update();
            ButtonCheckCompati.Update();
            ButtonInstall.Update();
        }

        private void MakeInstallComposRunning()
        {
            ProgressBarInstall.Visible = true;
            ButtonCheckRss.Enabled = false;
            ButtonCheckCompati.Enabled = false;
            ButtonInstall.Enabled = false;
        }

        /// <summary>
        /// Called from WndProc when message 0x9000 arrives; this is the only path that ends the
        /// busy state after a successful updater launch.
        /// </summary>
        private void WMUpdaterUIDisplayed()
        {
            MakeAllComposNormal();
        }

        private void FormSettingsEditor_Load(object sender, EventArgs e)
        {
            this.Text = "唄詠の設定";
            string oFilter = UVIX_NAME + "|*" + FILE_EXT_UVIX + "|すべてのファイル|*.*";
            OpenFileDialogImport.Filter = oFilter;
            SaveFileDialogExport.Filter = oFilter;
        }

        private void FormSettingsEditor_Shown(object sender, EventArgs e)
        {
            SettingsToCompo();
        }

        /// <summary>
        /// The button's DialogResult is OK, so the dialog closes even when an error is caught and
        /// logged here.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            try {
                CompoToSettings();
                if (!UtaYomiSettings.CheckRss) {
                    try {
                        // Failure to delete is ignored; the settings are already stored in
                        // UtaYomiSettings at this point.
                        File.Delete(UtaYomiCommon.RssIniPath());
                    } catch {
                    }
                }
            } catch (Exception exp) {
                LogWriter.ShowLogMessage(TraceEventType.Error,
                    "設定保存エラー：\n" + exp.Message);
            }
        }

        /// <summary>
        /// Only unchecking asks for confirmation. Answering No re-checks the box, which raises this
        /// event again and returns at the first test.
        /// </summary>
        private void CheckBoxCheckRss_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckBoxCheckRss.Checked)
                return;
            if (MessageBox.Show(
                    "最新情報・更新版の確認を無効にすると、唄詠の新版がリリースされても自動的にインストールされず、古いバージョンを使い続けることになります。" +
                    "\n本当に無効にしてもよろしいですか？",
                    "警告", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) {
                CheckBoxCheckRss.Checked = true;
            }

        }

        private void ButtonCheckRss_Click(object sender, EventArgs e)
        {
            MakeLatestComposRunning();
            // On Ok the controls stay busy until message 0x9000 reaches this window, whose handle
            // is passed to the updater; on any other status they are restored at once.
            if (UtaYomiCommon.LaunchUpdater(true, true, this.Handle, true, false, LogWriter) != StatusT.Ok) {
                MakeAllComposNormal();
            }
        }

        private void ButtonCheckCompati_Click(object sender, EventArgs e)
        {
            MakeCompatiComposRunning();
            TraceEventType eTraceEventType;
            string oMessage;
            // Both out values are produced by CheckCompati and shown after the controls are
            // restored.
            UtaYomiCommon.CheckCompati(out eTraceEventType, out oMessage);
            MakeAllComposNormal();
            LogWriter.ShowLogMessage(eTraceEventType, oMessage);
        }

        private void ButtonInstall_Click(object sender, EventArgs e)
        {
            if (
                MessageBox.Show(
                    "コンポーネントの互換性が不整合になった場合や、自動更新が中断した場合に、再インストールすると動作が改善する場合があります。" +
                    "\n逆に、現在問題なく動作しているのであれば、再インストールしないで下さい。" +
                    "\n再インストールしますか？",
                    "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) {
                return;
            }
            MakeInstallComposRunning();
            // Same hand-off as the update check, with different updater flags.
            if (UtaYomiCommon.LaunchUpdater(false, true, this.Handle, false, true, LogWriter) != StatusT.Ok) {
                MakeAllComposNormal();
            }
        }

        /// <summary>
        /// Moves NextVoiceID past any ID already used. Example: existing IDs 3, 4, 7 and
        /// NextVoiceID 3: 3 matches, then 4 matches, then 5 matches nothing and the loop stops at
        /// 5. int.Parse throws on a non-numeric VoiceID, which ends up in Import's caller's catch.
        /// </summary>
        private void AdjustNextVoiceID(List<VoiceInfo> oExistVoiceInfos)
        {
            bool bAdjusted;
            do {
                bAdjusted = false;
                foreach (VoiceInfo oVoiceInfo in oExistVoiceInfos) {
                    if (UtaYomiSettings.NextVoiceID == int.Parse(oVoiceInfo.Infos["VoiceID"])) {
                        bAdjusted = true;
                        break;
                    }
                }
                if (bAdjusted) {
                    UtaYomiSettings.NextVoiceID++;
                }
            } while (bAdjusted);
        }

        /// <summary>
        /// Exact, case-sensitive string comparison of VoiceName values.
        /// </summary>
        private bool VoiceExists(List<VoiceInfo> oExistVoiceInfos, string oVoiceName)
        {
            foreach (VoiceInfo oVoiceInfo in oExistVoiceInfos) {
                if (oVoiceInfo.Infos["VoiceName"] == oVoiceName) {
                    return true;
                }
            }
            return false;
        }

        private void Export()
        {
            string oExportPath = SaveFileDialogExport.FileName;
            // Only an empty extension is completed; a path with any other extension is used as
            // given.
            if (string.IsNullOrEmpty(Path.GetExtension(oExportPath))) {
                oExportPath += FILE_EXT_UVIX;
            }
            try {
                File.Delete(oExportPath);
            } catch {
            }
            // The delete above swallows errors, so this check is what reports a file that could
            // not be removed.
            if (File.Exists(oExportPath)) {
                throw new Exception("既存のファイルを上書きできませんでした。");
            }

            List<VoiceInfo> oExistVoiceInfos = UtaYomiCommon.EnumVoices();
            if (oExistVoiceInfos.Count == 0) {
                throw new Exception("音源が登録されていません。");
            }

            // Copies each voice's pairs into SerializableKeyValuePair lists so XmlSerializer can
            // write them; the voices' own Infos are left untouched.
            List<List<SerializableKeyValuePair<string,string>>> oVoiceInfos =
                new List<List<SerializableKeyValuePair<string, string>>>();
            foreach (VoiceInfo oVoiceInfo in oExistVoiceInfos) {
                List<SerializableKeyValuePair<string, string>> oNewList =
                    new List<SerializableKeyValuePair<string, string>>();
                foreach (var oPair in oVoiceInfo.Infos) {
                    oNewList.Add(new SerializableKeyValuePair<string, string>(oPair.Key, oPair.Value));
                }
                oVoiceInfos.Add(oNewList);
            }

            ExportInfo oExportInfo = new ExportInfo();
            oExportInfo.VoiceInfos = oVoiceInfos;

            XmlSerializer oXmlSerializer = new XmlSerializer(oExportInfo.GetType());
            // Written as UTF-8 without a byte order mark, the same encoding Import reads with.
            using (StreamWriter oStreamWriter =
                    new StreamWriter(oExportPath, false, new UTF8Encoding(false))) {
                oXmlSerializer.Serialize(oStreamWriter, oExportInfo);
            }
        }

        private void Import(out int oNumTotalVoices, out int oNumRegistVoices)
        {
            List<VoiceInfo> oExistVoiceInfos = UtaYomiCommon.EnumVoices();

            ExportInfo oExportInfo = new ExportInfo();
            XmlSerializer oXmlSerializer = new XmlSerializer(oExportInfo.GetType());
            using (StreamReader oStreamReader =
                    new StreamReader(OpenFileDialogImport.FileName, new UTF8Encoding(false))) {
                // DTDs make the read throw and no external resources are resolved while parsing.
                XmlReaderSettings oXmlReaderSettings = new XmlReaderSettings();
                oXmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                oXmlReaderSettings.XmlResolver = null;
                using (XmlReader oXmlReader = XmlReader.Create(oStreamReader, oXmlReaderSettings)) {
                    oExportInfo = (ExportInfo)oXmlSerializer.Deserialize(oXmlReader);
                }
            }
            // Any file whose Format is not 2 is rejected before anything is registered.
            if (oExportInfo.Format != 2) {
                throw new Exception("ファイル形式が不正です。");
            }

            oNumTotalVoices = oExportInfo.VoiceInfos.Count;
            // One helper handle is obtained and reused for every registration in the loop below.
            IntPtr hHelper = UtaYomiCommon.LaunchHelperIfNeeded();
            oNumRegistVoices = 0;
            foreach (List<SerializableKeyValuePair<string, string>> oVoiceInfoPairs in oExportInfo.VoiceInfos) {
                VoiceInfo oNewVoiceInfo = new VoiceInfo();
                foreach (var oPair in oVoiceInfoPairs) {
                    oNewVoiceInfo.Infos[oPair.Key] = oPair.Value;
                }
                // Names are compared only with voices present before the import, so two entries
                // with the same name in one file are both registered.
                if (!VoiceExists(oExistVoiceInfos, oNewVoiceInfo.Infos["VoiceName"])) {
                    // The existing list is not updated during the loop; new IDs stay distinct
                    // because NextVoiceID is incremented after each registration.
                    AdjustNextVoiceID(oExistVoiceInfos);
                    oNewVoiceInfo.Infos["VoiceID"] = UtaYomiSettings.NextVoiceID.ToString();
                    UtaYomiCommon.RegistVoice(hHelper, oNewVoiceInfo);
                    LogWriter.ShowLogMessage(TraceEventType.Verbose,
                        "インポート VoiceID: " + UtaYomiSettings.NextVoiceID);
                    UtaYomiSettings.NextVoiceID++;
                    oNumRegistVoices++;
                }
            }

            // Throwing here means the caller's summary is shown only when at least one voice was
            // registered.
            if (oNumRegistVoices == 0) {
                throw new Exception("音源を登録できませんでした。" + 
                    "同名の音源が既に存在する場合はインポートできません。");
            }
        }

        private void ButtonExport_Click(object sender, EventArgs e)
        {
            if (SaveFileDialogExport.ShowDialog() != DialogResult.OK) {
                return;
            }
            // Logged without a dialog; the outcome message below is the one shown to the user.
            LogWriter.LogMessage(TraceEventType.Information, "エクスポート中...");
            try {
                Export();
                LogWriter.ShowLogMessage(TraceEventType.Information, "音源設定をエクスポートしました。");
            } catch (Exception exp) {
                LogWriter.ShowLogMessage(TraceEventType.Error, "エクスポートエラー：\n" + exp.Message);
            }
        }

        private void ButtonImport_Click(object sender, EventArgs e)
        {
            if (OpenFileDialogImport.ShowDialog() != DialogResult.OK) {
                return;
            }
            LogWriter.LogMessage(TraceEventType.Information, "インポート中...");
            try {
                int nNumTotalVoices, nNumRegistVoices;
                Import(out nNumTotalVoices, out nNumRegistVoices);
                // Example: a file with 5 voices, 2 of whose names already exist, gives "5 個中 3 個"
                // plus the note about skipped duplicates.
                string oResultStr = nNumTotalVoices.ToString() + " 個中 " + 
                                    nNumRegistVoices.ToString() + " 個の音源設定をインポートしました。";
                if (nNumTotalVoices != nNumRegistVoices) {
                    oResultStr += "\n同名の音源が存在しているものはインポートしませんでした。";
                }
                oResultStr += "\nインポートした音源の情報は再確認して下さい。";
                LogWriter.ShowLogMessage(TraceEventType.Information, oResultStr);
            } catch (Exception exp) {
                LogWriter.ShowLogMessage(TraceEventType.Error, "インポートエラー：\n" + exp.Message);
            }
        }

        private void ButtonLog_Click(object sender, EventArgs e)
        {
            try {
                if (SaveFileDialogLog.ShowDialog() != DialogResult.OK) {
                    return;
                }
                // Environment and voice details go into the log first, then the settings folder is
                // archived.
                UtaYomiCommon.LogEnvironmentInfo(LogWriter);
                List<VoiceInfo> oExistVoiceInfos = UtaYomiCommon.EnumVoices();
                LogWriter.LogMessage(TraceEventType.Information,
                    oExistVoiceInfos.Count.ToString() + " 個の音源が登録されています。");
                foreach (VoiceInfo oVoiceInfo in oExistVoiceInfos) {
                    UtaYomiCommon.LogVoiceInfo(LogWriter, null, oVoiceInfo);
                }
                // CreateFromDirectory throws IOException if the target file already exists, so the
                // file whose overwrite the dialog confirmed is deleted first. With true, entries are
                // stored under the folder's own name.
                File.Delete(SaveFileDialogLog.FileName);
                ZipFile.CreateFromDirectory(UtaYomiCommon.SettingsPath(), SaveFileDialogLog.FileName,
                    CompressionLevel.Optimal, true);
                LogWriter.ShowLogMessage(TraceEventType.Information,
                    "ログ保存完了：\n" + SaveFileDialogLog.FileName);
            } catch (Exception exp) {
                LogWriter.ShowLogMessage(TraceEventType.Error, "ログ保存エラー：\n" + exp.Message);
            }
        }

        /// <summary>
        /// Closes the modal dialog with Cancel; the settings object keeps its values because
        /// CompoToSettings runs only on OK.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

    }
}
