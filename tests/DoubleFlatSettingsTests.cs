/*
 * xUnit tests that open the DoubleFlat settings form with a temporary voice-info file given as its
 * command-line argument, as the plugin does. The constructor builds a fresh folder containing
 * empty wavtool.exe and resampler.exe files and a VoiceInfo.txt with the entries the form loads.
 * The tests check start-up messages, how loaded values are shown, path completion between the two
 * tools and the piano tone picker. They also check that OK writes both the info file and a config
 * in the prefs folder, while Cancel or bad input writes neither.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DoubleFlatSettings;
using Xunit;

namespace UtaYomi.Tests
{
    /// <summary>
    /// DoubleFlatSettings.exe を、プラグインと同じく音源情報ファイルを引数にして動かす。
    /// </summary>
    public class DoubleFlatSettingsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and an
        /// unchanged VoiceInfo.txt.
        /// </summary>
        private readonly string mFolder = Ui.TempFolder("DoubleFlat");
        private readonly string mInfoPath;

        public DoubleFlatSettingsTests()
        {
            Directory.CreateDirectory(Path.Combine(this.mFolder, "UTAU"));
            // Both tools sit in one UTAU folder, which the path-completion test relies on when it
            // expects the other tool to appear beside the chosen one.
            File.WriteAllText(Path.Combine(this.mFolder, "UTAU", "wavtool.exe"), "");
            File.WriteAllText(Path.Combine(this.mFolder, "UTAU", "resampler.exe"), "");
            this.mInfoPath = Path.Combine(this.mFolder, "VoiceInfo.txt");
            // PrefsFolder points into the test folder, where ConfigPath and the log are looked for
            // later. LowTone C5 is deliberately higher than HighTone G3, and saving swaps them
            // back into order.
            File.WriteAllText(this.mInfoPath,
                "VoiceName=見本\r\nRT:PrefsFolder=" + this.mFolder + "/prefs/\r\nRT:PluginName=DoubleFlat\r\nRT:PluginVer=Ver 1.00\r\n"
                + "RT:PluginCopyright=ELVELIO\r\nDoubleFlat_WavToolPath=" + this.Tool("wavtool.exe") + "\r\nDoubleFlat_ResamplerPath=" + this.Tool("resampler.exe")
                + "\r\nDoubleFlat_ResamplerFlag=g-5\r\nDoubleFlat_Modulation=+05\r\nDoubleFlat_LowTone=C5\r\nDoubleFlat_HighTone=G3\r\n", Encoding.UTF8);
            Ui.SetCommandLine(this.mInfoPath);
        }

        private string Tool(string oName)
        {
            return Path.Combine(this.mFolder, "UTAU", oName);
        }

        private string ConfigPath
        {
            get { return Path.Combine(this.mFolder, "prefs", "DoubleFlat.config"); }
        }

        [Fact]
        public void StartedWithoutFileOrWithMissingFileShowsMessageAndCloses()
        {
            // Runs twice, once with no argument and once with a file that does not exist. Each run
            // must cancel the form with exactly one message.
            foreach (string[] lArgs in new[] { new string[0], new[] { Path.Combine(this.mFolder, "none.txt") } })
            {
                Ui.SetCommandLine(lArgs);
                Ui.Run(lAnswerer =>
                {
                    using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
                    {
                        Assert.Equal(DialogResult.Cancel, lForm.ShowDialog());
                    }
                    Assert.Equal(lArgs.Length == 0 ? "これはプラグインの設定アプリです。\n直接起動しないでください。" : "音源情報が見つかりません。", lAnswerer.Messages.Single());
                });
            }
        }

        [Fact]
        public void ShowsVoiceAndPluginSettingsWithThreadLabel()
        {
            Ui.Run(lAnswerer =>
            {
                using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
                {
                    Ui.Show(lForm, () =>
                    {
                        Assert.Equal("DoubleFlatの設定", lForm.Text);
                        Assert.Equal("音源「見本」の設定", Ui.Get<Label>(lForm, "LabelVoiceName").Text);
                        Assert.Equal(this.Tool("wavtool.exe"), Ui.Get<TextBox>(lForm, "TextBoxWavTool").Text);
                        Assert.Equal("g-5", Ui.Get<TextBox>(lForm, "TextBoxResamplerFlag").Text);
                        Assert.Equal("+05", Ui.Get<TextBox>(lForm, "TextBoxModulation").Text);
                        // C5 は C（ド）のオクターブ 5、G3 は G（ソ）のオクターブ 3。
                        Assert.Equal(0, Ui.Get<ComboBox>(lForm, "ComboBoxLowToneName").SelectedIndex);
                        Assert.Equal(4, Ui.Get<ComboBox>(lForm, "ComboBoxLowToneOctave").SelectedIndex);
                        // The indexes show the layout of the lists: names step by semitone from C
                        // (C=0, G=7), and the octave list starts at 1 (octave 5 is index 4, octave
                        // 3 is index 2).
                        Assert.Equal(7, Ui.Get<ComboBox>(lForm, "ComboBoxHighToneName").SelectedIndex);
                        Assert.Equal(2, Ui.Get<ComboBox>(lForm, "ComboBoxHighToneOctave").SelectedIndex);
                        Assert.Equal("DoubleFlat  Ver 1.00  ELVELIO", Ui.Get<Label>(lForm, "LabelAbout").Text);

                        ComboBox lThreadType = Ui.Get<ComboBox>(lForm, "ComboBoxThreadType");
                        Label lNumThreads = Ui.Get<Label>(lForm, "LabelNumThreads");
                        Assert.Equal("高速化しない", lThreadType.Text);
                        // The default is the single-thread entry, which the label reports as 1 of
                        // Environment.ProcessorCount threads.
                        Assert.Equal(Environment.ProcessorCount + " スレッド中 1 スレッドを使用", lNumThreads.Text);
                        // Combo indexes follow the ThreadTypes order. Index 2 is the full setting,
                        // reported as using every processor, and index 1 is saved as MultiHalf in
                        // the last test.
                        lThreadType.SelectedIndex = 2;
                        Assert.Equal(Environment.ProcessorCount + " スレッド中 " + Environment.ProcessorCount + " スレッドを使用", lNumThreads.Text);
                    });
                }
                // Showing valid settings must not raise any message box.
                Assert.Empty(lAnswerer.Messages);
            });
        }

        [Fact]
        public void BrowsedResamplerCompletesWavToolAndTypedWavToolCompletesResampler()
        {
            Ui.Run(lAnswerer =>
            {
                using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
                {
                    Ui.Show(lForm, () =>
                    {
                        TextBox lWavTool = Ui.Get<TextBox>(lForm, "TextBoxWavTool");
                        TextBox lResampler = Ui.Get<TextBox>(lForm, "TextBoxResampler");

                        // Both boxes are cleared first, so the completed value can come only from
                        // the browse or leave handler.
                        lWavTool.Text = lResampler.Text = "";
                        // The answer for the form's OpenFileDialog is preset, so clicking Browse
                        // picks resampler.exe.
                        lAnswerer.FileNames[Ui.Get<OpenFileDialog>(lForm, "OpenFileDialogBrowse")] = this.Tool("resampler.exe");
                        Ui.Click(lForm, "ButtonBrowseResampler");
                        Assert.Equal(this.Tool("resampler.exe"), lResampler.Text);
                        // Tool("x") is only used to get the UTAU folder. The expected wavtool.exe
                        // is in the same folder as the chosen resampler, joined with a backslash.
                        Assert.Equal(Path.GetDirectoryName(this.Tool("x")) + @"\wavtool.exe", lWavTool.Text);

                        lResampler.Text = "";
                        lWavTool.Text = this.Tool("wavtool.exe");
                        // The handler is called directly because setting Text does not move focus
                        // and so never raises Leave.
                        Ui.Call(lForm, "TextBoxWavTool_Leave", lWavTool, EventArgs.Empty);
                        Assert.Equal(Path.GetDirectoryName(this.Tool("x")) + @"\resampler.exe", lResampler.Text);
                    });
                }
            });
        }

        [Fact]
        public void PianoSetsLowAndHighTones()
        {
            Ui.Run(lAnswerer =>
            {
                using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
                {
                    // Registered before the piano opens. When FormToneSelector is shown, this
                    // clicks two keys and then accepts.
                    lAnswerer.Forms["FormToneSelector"] = lSelector =>
                    {
                        // 低音を選ぶと次は高音になる。並びが逆でも低い方が低音になる。
                        ((Button)lSelector.Controls.Find("ButtonKeyA4", false)[0]).PerformClick();
                        ((Button)lSelector.Controls.Find("ButtonKeyD3", false)[0]).PerformClick();
                        lSelector.AcceptButton.PerformClick();
                    };
                    Ui.Show(lForm, () =>
                    {
                        Ui.Click(lForm, "ButtonPiano");
                        // A4 clicked before D3 still gives low D3 (name 2, octave index 2) and
                        // high A4 (name 9, octave index 3).
                        Assert.Equal(2, Ui.Get<ComboBox>(lForm, "ComboBoxLowToneName").SelectedIndex);
                        Assert.Equal(2, Ui.Get<ComboBox>(lForm, "ComboBoxLowToneOctave").SelectedIndex);
                        Assert.Equal(9, Ui.Get<ComboBox>(lForm, "ComboBoxHighToneName").SelectedIndex);
                        Assert.Equal(3, Ui.Get<ComboBox>(lForm, "ComboBoxHighToneOctave").SelectedIndex);
                    });
                }
            });
        }

        [Fact]
        public void OkSavesCheckedSettingsAndCancelOrBadInputSavesNothing()
        {
            // Kept so the test can later prove that Cancel and the rejected inputs left the info
            // file's text unchanged.
            string lOriginal = File.ReadAllText(this.mInfoPath);
            // 入力の誤りごとに、出るメッセージ。どれも何も保存しない。
            var lBadInputs = new[]
            {
                Tuple.Create("TextBoxWavTool", "", "wavtool の場所を入力して下さい。"),
                Tuple.Create("TextBoxResampler", this.Tool("none.exe"), "指定された resampler が存在しません。"),
                Tuple.Create("TextBoxModulation", "300", "モジュレーションは -200～200 の間で指定して下さい。"),
            };
            foreach (var lBad in lBadInputs)
            {
                Ui.Run(lAnswerer =>
                {
                    using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
                    {
                        Ui.Show(lForm, () =>
                        {
                            // Each form starts from the valid file, so only this one field is
                            // wrong.
                            Ui.Get<TextBox>(lForm, lBad.Item1).Text = lBad.Item2;
                            Ui.Click(lForm, "ButtonOK");
                        });
                    }
                    // The form must show exactly this message and nothing else. The check that
                    // nothing was saved follows the Cancel run.
                    Assert.Equal(lBad.Item3, lAnswerer.Messages.Single());
                });
            }
            Ui.Run(lAnswerer =>
            {
                using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
                {
                    Ui.Show(lForm, () => Ui.Click(lForm, "ButtonCancel"));
                }
            });
            // Checked once after all the bad inputs and Cancel, so a write by any of those runs
            // fails here.
            Assert.Equal(lOriginal, File.ReadAllText(this.mInfoPath));
            Assert.False(File.Exists(this.ConfigPath));

            Ui.Run(lAnswerer =>
            {
                using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
                {
                    Ui.Show(lForm, () =>
                    {
                        Ui.Get<ComboBox>(lForm, "ComboBoxThreadType").SelectedIndex = 1;
                        Ui.Click(lForm, "ButtonOK");
                        Assert.Equal(DialogResult.OK, lForm.DialogResult);
                    });
                }
                Assert.Empty(lAnswerer.Messages);
            });
            string lSaved = File.ReadAllText(this.mInfoPath, Encoding.UTF8);
            // Saving swaps the loaded C5 and G3 so that the lower note becomes LowTone, and the
            // modulation '+05' is written as 5.
            Assert.Contains("DoubleFlat_LowTone=G3\r\n", lSaved);
            Assert.Contains("DoubleFlat_HighTone=C5\r\n", lSaved);
            Assert.Contains("DoubleFlat_Modulation=5\r\n", lSaved);
            // VoiceVersion was not in the original file, so saving adds it.
            Assert.Contains("DoubleFlat_VoiceVersion=2\r\n", lSaved);
            string lConfig = File.ReadAllText(this.ConfigPath);
            // The config uses the Setting Name format that VariableSettingsProvider writes, in the
            // PrefsFolder taken from the info file.
            Assert.Contains("<Setting Name=\"ThreadType\">MultiHalf</Setting>", lConfig);
            Assert.Contains("<Setting Name=\"PrevLaunchVer\">Ver 1.00</Setting>", lConfig);
            Assert.Contains("<Setting Name=\"LastWavTool\">" + this.Tool("wavtool.exe") + "</Setting>", lConfig);
            // A successful OK also leaves a log file in the same prefs folder.
            Assert.True(File.Exists(Path.Combine(this.mFolder, "prefs", "Utayomi.log")));
        }
    }
}
