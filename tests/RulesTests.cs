/*
 * Pins down conventions that other code relies on, calling each piece directly without opening the
 * main window. It covers tone name and number conversion, VoiceInfo text parsing with its struct
 * round trip, and a settings file redirected to a temp path. It also covers voice enumeration from
 * the registry, oto.ini kind detection, log rotation, and an IPC log message that cannot be read.
 * Most tests work in fresh folders from Ui.TempFolder. The enumeration test calls Ui.Reset first
 * because it reads the shared token key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elvelio;
using Elvelio.LibUtau;
using Elvelio.UtaYomiShared;
using Microsoft.Win32;
using Xunit;

namespace UtaYomi.Tests
{
    /// <summary>
    /// 仕事が頼りにしている決まりごと。
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void ToneNamesAndNumbers()
        {
            // C1 is 24 and each semitone adds one, so C#4 = 24 + 3 * 12 + 1 = 61 and B7 = 24 + 6 *
            // 12 + 11 = 107.
            Assert.Equal(61, UtauUtils.ToneNameToToneNumber("C#4"));
            Assert.Equal(24, UtauUtils.ToneNameToToneNumber("C1"));
            Assert.Equal(107, UtauUtils.ToneNameToToneNumber("B7"));
            // 未設定や読めない音名は最低音。
            Assert.Equal(24, UtauUtils.ToneNameToToneNumber(null));
            // "H4" uses a note letter the parser does not accept, so, like null, it falls back to
            // the lowest tone, 24.
            Assert.Equal(24, UtauUtils.ToneNameToToneNumber("H4"));
            // The arguments are the semitone within the octave and an octave index one below the
            // written octave: (1, 3) gives C#4 and (11, 6) gives B7.
            Assert.Equal("C#4", UtauUtils.ToneNumberToToneName(1, 3));
            Assert.Equal("B7", UtauUtils.ToneNumberToToneName(11, 6));
        }

        [Fact]
        public void VoiceInfoTextSplitsAtFirstEqualsAndMerges()
        {
            VoiceInfo lInfo = new VoiceInfo();
            lInfo.Infos["Kept"] = "1";
            lInfo.Infos["Flag"] = "old";
            // Lines may end in \n or \r\n, and each line is split only at its first '=', so
            // "Flag=g-5=B" keeps "g-5=B" as the value. A line without '=' adds nothing, an
            // existing key is overwritten, and "Kept", which is absent from the text, survives,
            // giving four entries.
            lInfo.Import("Flag=g-5=B\nPath=C:\\a b\\oto.ini\r\nEmpty=\r\nno equals\r\n");
            Assert.Equal("g-5=B", lInfo.Infos["Flag"]);
            Assert.Equal("C:\\a b\\oto.ini", lInfo.Infos["Path"]);
            Assert.Equal("", lInfo.Infos["Empty"]);
            Assert.Equal("1", lInfo.Infos["Kept"]);
            Assert.Equal(4, lInfo.Infos.Count);

            VoiceStruct lStruct = new VoiceStruct();
            // Import from the struct must happen before FreeInfos, which leaves Infos at
            // IntPtr.Zero. Both the copy and a DeepClone must equal the original dictionary.
            lInfo.Export(ref lStruct);
            VoiceInfo lCopy = new VoiceInfo();
            lCopy.Import(ref lStruct);
            lStruct.FreeInfos();
            Assert.Equal(IntPtr.Zero, lStruct.Infos);
            Assert.Equal(lInfo.Infos, lCopy.Infos);
            Assert.Equal(lInfo.Infos, Common.DeepClone(lInfo).Infos);
        }

        [Fact]
        public void SettingsFileKeepsValuesAndDefaults()
        {
            string lPath = Path.Combine(Ui.TempFolder("settings"), "DoubleFlat.config");
            DoubleFlatPluginSettings lSettings = new DoubleFlatPluginSettings();
            ((VariableSettingsProvider)lSettings.Providers["VariableSettingsProvider"]).FileName = lPath;
            lSettings.Reload();
            Assert.Equal(ThreadTypes.Single, lSettings.ThreadType);
            lSettings.ThreadType = ThreadTypes.MultiFull;
            lSettings.LastWavTool = "/utau/wavtool.exe";
            lSettings.Save();

            DoubleFlatPluginSettings lReloaded = new DoubleFlatPluginSettings();
            ((VariableSettingsProvider)lReloaded.Providers["VariableSettingsProvider"]).FileName = lPath;
            lReloaded.Reload();
            Assert.Equal(ThreadTypes.MultiFull, lReloaded.ThreadType);
            Assert.Equal("/utau/wavtool.exe", lReloaded.LastWavTool);
            Assert.Equal("", lReloaded.LastResampler);
        }

        [Fact]
        public void EnumVoicesReadsOnlyUtaYomiTokens()
        {
            Ui.Reset();
            // Only UtaYomiVoice_12 may be returned: OtherVoice lacks the prefix and
            // UtaYomiVoice_Sample is left out, so Single() succeeds. VoiceID comes from the key
            // suffix, VoiceName from the default value after "唄詠：", VoiceVersion from the DWord,
            // and Age from Attributes.
            UtaYomiTests.PutVoice(12, "あ", 5, "Gender", "Male", "Age", "Teen");
            using (RegistryKey lOther = Registry.LocalMachine.CreateSubKey(UtaYomiTests.TOKENS + @"\OtherVoice"))
            using (RegistryKey lSample = Registry.LocalMachine.CreateSubKey(UtaYomiTests.TOKENS + @"\UtaYomiVoice_Sample"))
            {
                lOther.SetValue("", "別の音声");
                lSample.SetValue("", "唄詠：試聴用");
            }
            VoiceInfo lVoice = UtaYomiCommon.EnumVoices().Single();
            Assert.Equal("12", lVoice.Infos["VoiceID"]);
            Assert.Equal("あ", lVoice.Infos["VoiceName"]);
            Assert.Equal("5", lVoice.Infos["VoiceVersion"]);
            Assert.Equal("Teen", lVoice.Infos["Age"]);
        }

        [Fact]
        public void DetectToneKindTellsVoiceKindsApart()
        {
            string lFolder = Ui.TempFolder("oto");
            // Each case holds the oto.ini text, the expected kind label, and the single,
            // continuous and CVVC flags. Aliases "- か" with "a か" give continuous only. Adding "a
            // k" and a plain "か" gives CVVC plus single but not continuous. An alias like "abc"
            // gives the unknown kind with every flag false.
            var lCases = new[]
            {
                Tuple.Create("か.wav=,0,100,-200,50,10\r\nき.wav=き,0,100,-200,50,10\r\n", "単独音音源", true, false, false),
                Tuple.Create("_かかき.wav=- か,0,100,-200,50,10\r\n_かかき.wav=a か,300,100,-200,50,10\r\n", "連続音音源", false, true, false),
                Tuple.Create("_かk.wav=- か,0,100,-200,50,10\r\n_かk.wav=a k,300,100,-200,50,10\r\n_かk.wav=か,0,100,-200,50,10\r\n", "CVVC 音源", true, false, true),
                Tuple.Create("abc.wav=abc,0,100,-200,50,10\r\n", "不明な形式", false, false, false),
            };
            foreach (var lCase in lCases)
            {
                string lPath = Path.Combine(lFolder, "oto.ini");
                // The same path is rewritten in Shift_JIS for each case, so a case never sees
                // lines left over from the previous one.
                File.WriteAllText(lPath, lCase.Item1, Encoding.GetEncoding("Shift_JIS"));
                string lKind;
                bool lSingle, lContinuous, lCvvc;
                UtaYomiCommon.DetectToneKind(lPath, out lKind, out lSingle, out lContinuous, out lCvvc);
                Assert.Equal(Tuple.Create(lCase.Item2, lCase.Item3, lCase.Item4, lCase.Item5), Tuple.Create(lKind, lSingle, lContinuous, lCvvc));
            }
        }

        [Fact]
        public void GrownLogMovesToOldLog()
        {
            string lFolder = Ui.TempFolder("log");
            SimpleTraceListener lListener = new SimpleTraceListener() { LogFileName = Path.Combine(lFolder, "Utayomi.log"), OldLogFileName = Path.Combine(lFolder, "Utayomi_Old.log") };
            // One byte over 1 MiB (1,048,577 bytes) makes the next write rotate the log. The whole
            // old file moves to OldLogFileName unchanged, and the new log holds only the new line,
            // ending " [GUI] Information：新しい行".
            File.WriteAllText(lListener.LogFileName, new string('x', 1024 * 1024 + 1));
            lListener.TraceEvent(null, "GUI", TraceEventType.Information, 0, "新しい行");
            Assert.Equal(1024 * 1024 + 1, new FileInfo(lListener.OldLogFileName).Length);
            Assert.EndsWith(" [GUI] Information：新しい行" + Environment.NewLine, File.ReadAllText(lListener.LogFileName));
        }

        [Fact]
        public void LostHelperLogIsReportedNotRelayed()
        {
            // A log-relay message whose wParam and lParam point at no stored data must make
            // ReceiveData return StatusT.Error instead of producing text.
            Message lMessage = Message.Create(IntPtr.Zero, 32770, (IntPtr)1, (IntPtr)987654);
            string lText;
            Assert.Equal(StatusT.Error, new IpcMessenger("HelperToUtaYomi", 0).ReceiveData(ref lMessage, out lText));
        }
    }
}
