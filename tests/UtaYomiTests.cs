/*
 * Runs the main window FormUtaYomi end to end, with the real helper and the child processes it
 * starts. Voices are seeded into the registry under the Speech Tokens key in the same layout the
 * helper writes. Each test shows the form through Ui.Run and Ui.Show and handles the voice editor
 * or the About box via Answerer.Forms. It then checks registry values, UtaYomi.config,
 * Utayomi.log, or stdout captured from child processes. The constructor resets the settings folder
 * and tokens, and Dispose waits until the helper window is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Elvelio;
using Elvelio.UtaYomiShared;
using Microsoft.Win32;
using Xunit;

namespace UtaYomi.Tests
{
    /// <summary>
    /// 唄詠本体（FormUtaYomi）を、ヘルパーと代役を実際に使って動かす。
    /// </summary>
    public class UtaYomiTests : IDisposable
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE that holds every voice token; other test classes build
        /// their paths from it too.
        /// </summary>
        public const string TOKENS = @"SOFTWARE\Microsoft\Speech\Voices\Tokens";

        public UtaYomiTests()
        {
            Ui.Reset();
        }

        public void Dispose()
        {
            // 本体を閉じればヘルパーも閉じる。閉じ終わるまで待つ。
            Ui.WaitForHelperClosed();
        }

        /// <summary>
        /// ヘルパーと同じ形でレジストリに音源を置く。
        /// </summary>
        internal static void PutVoice(int oID, string oName, int oVersion, params string[] oAttributes)
        {
            // The key is named UtaYomiVoice_ plus the ID, and its default value is "唄詠：" plus the
            // name. VoiceVersion is a DWord, and each attribute is a string under Attributes.
            using (RegistryKey lToken = Registry.LocalMachine.CreateSubKey(TOKENS + @"\UtaYomiVoice_" + oID))
            using (RegistryKey lAttributes = lToken.CreateSubKey("Attributes"))
            {
                lToken.SetValue("", "唄詠：" + oName);
                lToken.SetValue("VoiceVersion", oVersion, RegistryValueKind.DWord);
                // Names and values alternate, so ("Gender", "Male", "Age", "Teen") writes two
                // attributes.
                for (int i = 0; i < oAttributes.Length; i += 2)
                {
                    lAttributes.SetValue(oAttributes[i], oAttributes[i + 1]);
                }
            }
        }

        internal static string Attribute(int oID, string oName)
        {
            return Value(@"\UtaYomiVoice_" + oID + @"\Attributes", oName);
        }

        /// <summary>
        /// Tokens の下のキーの値。Mono の Registry.GetValue は開いたキーを閉じず、後の変更が見えなくなるので使わない。
        /// </summary>
        internal static string Value(string oKey, string oName)
        {
            using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(TOKENS + oKey))
            {
                // Returns null when the key is missing, which tests use to check deletion; the
                // value is cast to string.
                return (lKey == null) ? null : (string)lKey.GetValue(oName);
            }
        }

        /// <summary>
        /// 連続音の UTAU 音源フォルダ（oto.ini、character.txt、アイコン）を作る。
        /// </summary>
        internal static string VoiceFolder(string oCharacterTxt)
        {
            string lFolder = Ui.TempFolder("voice");
            Encoding lSjis = Encoding.GetEncoding("Shift_JIS");
            // Two aliases, "- あ" and "a あ", taken from one wav make the editor classify the folder
            // as a continuous-sound voice.
            File.WriteAllText(Path.Combine(lFolder, "oto.ini"), "_ああいあうえあ.wav=- あ,100,200,-300,50,20\r\n_ああいあうえあ.wav=a あ,400,200,-300,50,20\r\n", lSjis);
            File.WriteAllText(Path.Combine(lFolder, "character.txt"), "name=見本音源\r\nimage=icon.bmp\r\n", lSjis);
            // A blank 4×4 bitmap, so that the image named in character.txt exists.
            new System.Drawing.Bitmap(4, 4).Save(Path.Combine(lFolder, "icon.bmp"));
            return Path.Combine(lFolder, "oto.ini");
        }

        private static T Editor<T>(Form oEditor, string oName)
        {
            return Ui.Get<T>(oEditor, oName);
        }

        private static void SelectPlugin(Form oEditor, string oFileName)
        {
            ComboBox lPlugins = Editor<ComboBox>(oEditor, "ComboBoxPlugin");
            // Plugin items pair a display text with the DLL file name as Value, and selection goes
            // by that file name.
            lPlugins.SelectedIndex = lPlugins.Items.Cast<KeyValuePair<string, string>>().ToList().FindIndex(p => p.Value == oFileName);
        }

        private static ListBox VoiceList(FormUtaYomi oForm)
        {
            return Ui.Get<ListBox>(oForm, "ListBoxVoices");
        }

        private static void SelectVoice(FormUtaYomi oForm, string oName)
        {
            ListBox lList = VoiceList(oForm);
            lList.SelectedIndex = lList.Items.Cast<KeyValuePair<string, VoiceInfo>>().ToList().FindIndex(p => p.Key == oName);
        }

        [Fact]
        public void StartListsVoicesShowsFirstStartMessageAndSavesStateOnClose()
        {
            // A version 6 voice, a version 5 voice and the sample token. Only the first two are
            // listed, and the V5 voice is marked.
            PutVoice(2, "あ", 6);
            PutVoice(5, "い", 5);
            using (RegistryKey lSample = Registry.LocalMachine.CreateSubKey(TOKENS + @"\UtaYomiVoice_Sample"))
            {
                lSample.SetValue("", "唄詠：試聴用");
            }
            Ui.Run(lAnswerer =>
            {
                FormUtaYomi lForm = new FormUtaYomi();
                Ui.Show(lForm, () =>
                {
                    Assert.Equal("唄詠", lForm.Text);
                    Assert.Equal(new[] { "あ", "い　※旧唄詠仕様（V5）" }, VoiceList(lForm).Items.Cast<KeyValuePair<string, VoiceInfo>>().Select(p => p.Key));
                    Assert.Equal("2 個の音源が登録されています。", Ui.Get<Label>(lForm, "LabelNumVoices").Text);
                });
                // The settings folder is empty, so the first message box is the first-start
                // notice; Messages is not cleared in this test.
                Assert.StartsWith("【初回起動】", lAnswerer.Messages[0]);
            });
            string lConfig = File.ReadAllText(Ui.SettingsFolder + "UtaYomi.config");
            Assert.Contains("<Setting Name=\"PrevLaunchVer\">Ver 7.62</Setting>", lConfig);
            // The window bounds are saved on close and must not be the all-zero default.
            Assert.DoesNotContain("<Setting Name=\"DesktopBounds\">0, 0, 0, 0</Setting>", lConfig);
            // 毎日の最新情報の確認でアップデーターを起動した。
            Assert.Contains("<Setting Name=\"RssCheckDate\">" + DateTime.Now.Date.ToString("yyyy-MM-dd"), lConfig);
            string lLog = File.ReadAllText(Ui.SettingsFolder + "Utayomi.log");
            Assert.Contains("アップデーター起動：/CheckRss", lLog);
            Assert.Contains("終了しました：唄詠 Ver 7.62 / GUI", lLog);
        }

        [Fact]
        public void NewVoiceIsRegisteredThroughHelperAndSelected()
        {
            PutVoice(1, "あ", 6);
            PutVoice(2, "い", 6);
            string lOtoIni = VoiceFolder("");
            Ui.Run(lAnswerer =>
            {
                FormUtaYomi lForm = new FormUtaYomi();
                lAnswerer.Forms["FormVoiceEditor"] = lEditor =>
                {
                    TextBox lName = Editor<TextBox>(lEditor, "TextBoxVoiceName");
                    // The private drag-drop handler is called directly with a FileDrop holding the
                    // oto.ini path. The editor then fills the name from character.txt, the kind
                    // label and the icon.
                    Ui.Call(lEditor, "TextBoxOtoIni_DragDrop", null, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { lOtoIni }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                    Assert.Equal("見本音源", lName.Text);
                    Assert.Equal("○ 指定された oto.ini は連続音音源です。（連：有、CVVC：無、単：無）", Editor<Label>(lEditor, "LabelToneKind").Text);
                    Assert.EndsWith("icon.bmp", Editor<PictureBox>(lEditor, "PictureBoxVoiceIcon").ImageLocation);

                    // An empty name and an already registered name each give one error box and
                    // leave the editor open.
                    foreach (string lBadName in new[] { "", "い" })
                    {
                        lName.Text = lBadName;
                        Ui.Click(lEditor, "ButtonOK");
                    }
                    lName.Text = "う";
                    // Gender index 0 is stored as "Male", as asserted after the session.
                    Editor<ComboBox>(lEditor, "ComboBoxGender").SelectedIndex = 0;
                    Ui.Click(lEditor, "ButtonOK");
                };
                Ui.Show(lForm, () =>
                {
                    lAnswerer.Messages.Clear();
                    Ui.Click(lForm, "ButtonNew");
                    // After the editor closes through the helper, the new voice is the selected
                    // list item.
                    Assert.Equal("う", ((KeyValuePair<string, VoiceInfo>)VoiceList(lForm).SelectedItem).Key);
                });
                Assert.Equal(new[] { "設定時エラー：\n音源名を入力して下さい。", "設定時エラー：\n音源名はすでに登録されています。別の名前にして下さい。", "唄詠音源をシステムに登録しました：う" }, lAnswerer.Messages);
            });
            // 使われている ID 1、2 を飛ばして 3 になる。
            Assert.Equal("唄詠：う", Value(@"\UtaYomiVoice_3", ""));
            // Gender, OtoIniPath and Language "411" are written, although the test sets no
            // language. An absent RT:PrefsFolder reads as null.
            Assert.Equal("Male", Attribute(3, "Gender"));
            Assert.Equal(lOtoIni, Attribute(3, "OtoIniPath"));
            Assert.Equal("411", Attribute(3, "Language"));
            Assert.Null(Attribute(3, "RT:PrefsFolder"));
            // The next free ID moves past the 3 just used.
            Assert.Contains("<Setting Name=\"NextVoiceID\">4</Setting>", File.ReadAllText(Ui.SettingsFolder + "UtaYomi.config"));
            // ヘルパーのログが本体のログに届く。
            Assert.Contains("（代理ログ）起動しました：唄詠 Ver 7.62 / Helper", File.ReadAllText(Ui.SettingsFolder + "Utayomi.log"));
        }

        [Fact]
        public void ModifyKeepsIDAndDeleteRemovesVoice()
        {
            // A real voice folder as OtoIniPath, so the editor opens with a valid oto.ini.
            PutVoice(7, "あ", 6, "Gender", "Female", "Age", "Adult", "OtoIniPath", VoiceFolder(""), "RenderPlugin", "Default.dll");
            Ui.Run(lAnswerer =>
            {
                FormUtaYomi lForm = new FormUtaYomi();
                lAnswerer.Forms["FormVoiceEditor"] = lEditor =>
                {
                    Assert.Equal("あ", Editor<TextBox>(lEditor, "TextBoxVoiceName").Text);
                    Assert.Equal("女声", Editor<ComboBox>(lEditor, "ComboBoxGender").Text);
                    // Age index 0 is stored as "Child"; the modification keeps the ID and the
                    // unchanged gender.
                    Editor<ComboBox>(lEditor, "ComboBoxAge").SelectedIndex = 0;
                    Ui.Click(lEditor, "ButtonOK");
                };
                Ui.Show(lForm, () =>
                {
                    SelectVoice(lForm, "あ");
                    Ui.Click(lForm, "ButtonModify");
                    Assert.Equal("Child", Attribute(7, "Age"));
                    Assert.Equal("Female", Attribute(7, "Gender"));

                    // Answering No to the confirmation leaves the voice in place; Yes removes its
                    // token and empties the list.
                    lAnswerer.YesNo = DialogResult.No;
                    Ui.Click(lForm, "ButtonDelete");
                    Assert.NotNull(Attribute(7, "Age"));
                    lAnswerer.YesNo = DialogResult.Yes;
                    Ui.Click(lForm, "ButtonDelete");
                    Assert.Null(Value(@"\UtaYomiVoice_7", ""));
                    Assert.Empty(VoiceList(lForm).Items);
                });
                Assert.Contains("唄詠音源情報を修正しました：あ", lAnswerer.Messages);
                Assert.Contains("唄詠音源をシステムから抹消しました：あ", lAnswerer.Messages);
            });
        }

        [Fact]
        public void PluginSettingsWindowPlaysAndItsResultMakesThePluginValid()
        {
            string lTools = Ui.TempFolder("UTAU");
            File.WriteAllText(Path.Combine(lTools, "wavtool.exe"), "");
            File.WriteAllText(Path.Combine(lTools, "resampler.exe"), "");
            // The tool paths point at empty files that exist, but DoubleFlat_VoiceVersion is not
            // set. The editor rejects OK until the settings window writes it as "2".
            PutVoice(1, "あ", 6, "Gender", "Female", "Age", "Adult", "OtoIniPath", VoiceFolder(""), "RenderPlugin", "DoubleFlat.dll",
                "DoubleFlat_WavToolPath", Path.Combine(lTools, "wavtool.exe"), "DoubleFlat_ResamplerPath", Path.Combine(lTools, "resampler.exe"),
                "DoubleFlat_Modulation", "0", "DoubleFlat_LowTone", "C4", "DoubleFlat_HighTone", "C5");
            string lOutput = null;
            Ui.Run(lAnswerer =>
            {
                FormUtaYomi lForm = new FormUtaYomi();
                lAnswerer.Forms["FormVoiceEditor"] = lEditor =>
                {
                    Assert.True(Editor<Button>(lEditor, "ButtonSettings").Enabled);
                    // 設定していないプラグインでは OK できない。
                    Ui.Click(lEditor, "ButtonOK");
                    Assert.Equal("設定時エラー：\n調声プラグインの設定を行って下さい。", lAnswerer.Messages.Last());

                    // DoubleFlatSettings（別プロセス）の「試聴」を押し、試聴が終わったら OK を押す人の代わり。
                    Thread lPerson = new Thread(() =>
                    {
                        IntPtr lWindow = IntPtr.Zero;
                        // Waits up to 30 seconds for the window, then one more second, and sends
                        // 'p' as a system character, an Alt+P keystroke.
                        for (int i = 0; i < 300 && (lWindow = WindowsApi.FindWindow(null, "DoubleFlatの設定")) == IntPtr.Zero; i++) Thread.Sleep(100);
                        Thread.Sleep(1000);
                        WindowsApi.PostMessage(lWindow, 0x0106 /* WM_SYSCHAR */, (IntPtr)'p', IntPtr.Zero);
                        // The sample token appears once the preview has registered its voice;
                        // Enter then accepts the window.
                        for (int i = 0; i < 300 && Value(@"\UtaYomiVoice_Sample", "") == null; i++) Thread.Sleep(100);
                        WindowsApi.PostMessage(lWindow, 0x0100 /* WM_KEYDOWN */, (IntPtr)0x0D /* VK_RETURN */, IntPtr.Zero);
                    });
                    lPerson.Start();
                    // CaptureOutput waits for "SAPI" on stdout, which the speaking process prints
                    // during the preview.
                    lOutput = Ui.CaptureOutput(() => Ui.Click(lEditor, "ButtonSettings"), "SAPI");
                    lPerson.Join();
                    Ui.Click(lEditor, "ButtonOK");
                };
                Ui.Show(lForm, () =>
                {
                    SelectVoice(lForm, "あ");
                    Ui.Click(lForm, "ButtonModify");
                });
            });
            Assert.Contains("SAPI（代役）：「唄詠：試聴用」が読み上げ：", lOutput);
            Assert.Equal("2", Attribute(1, "DoubleFlat_VoiceVersion"));
            Assert.Equal("DoubleFlat.dll", Attribute(1, "RenderPlugin"));
        }

        [Fact]
        public void PreviewRegistersSampleVoiceAndSpeaks()
        {
            string lOtoIni = VoiceFolder("");
            string lOutput = null;
            Ui.Run(lAnswerer =>
            {
                FormUtaYomi lForm = new FormUtaYomi();
                lAnswerer.Forms["FormVoiceEditor"] = lEditor =>
                {
                    Editor<TextBox>(lEditor, "TextBoxOtoIni").Text = lOtoIni;
                    Editor<TextBox>(lEditor, "TextBoxVoiceName").Text = "え";
                    SelectPlugin(lEditor, "Default.dll");
                    lOutput = Ui.CaptureOutput(() => Ui.Click(lEditor, "ButtonPlay"), "SAPI");
                    // The preview leaves VoiceID "0" in the editor's VoiceInfo, so the new voice
                    // is not registered; only the sample token gets the settings.
                    Assert.Equal("0", ((VoiceInfo)lEditor.GetType().GetProperty("VoiceInfo").GetValue(lEditor)).Infos["VoiceID"]);
                    Ui.Click(lEditor, "ButtonCancel");
                };
                Ui.Show(lForm, () => Ui.Click(lForm, "ButtonNew"));
            });
            Assert.Contains("SAPI（代役）：「唄詠：試聴用」が読み上げ：こんにちは。唄詠の試聴です。", lOutput);
            // The sample token carries the chosen oto.ini and SampleVoice=Yes.
            Assert.Equal(lOtoIni, Value(@"\UtaYomiVoice_Sample\Attributes", "OtoIniPath"));
            Assert.Equal("Yes", Value(@"\UtaYomiVoice_Sample\Attributes", "SampleVoice"));
        }

        [Fact]
        public void VersionDialogOpensFromHelpMenu()
        {
            Ui.Run(lAnswerer =>
            {
                FormUtaYomi lForm = new FormUtaYomi();
                string lText = null;
                lAnswerer.Forms["FormAbout"] = lAbout =>
                {
                    // Controls[...] matches by the control's Name among the form's direct
                    // children.
                    lText = lAbout.Controls["LabelVersion"].Text;
                    lAbout.Close();
                };
                // The menu item is reached through its private field, whose name is Japanese.
                Ui.Show(lForm, () => Ui.Get<ToolStripMenuItem>(lForm, "バージョン情報ToolStripMenuItem").PerformClick());
                Assert.StartsWith("唄詠 Ver 7.62", lText);
            });
        }
    }
}
