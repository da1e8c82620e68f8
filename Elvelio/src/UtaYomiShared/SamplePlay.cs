/*
 * Registers the given voice under the sample ID through the helper, then selects the fixed sample
 * token and speaks a sample sentence asynchronously.
 */
using System;
using SpeechLib;

namespace Elvelio.UtaYomiShared
{
    /// <summary>
    /// 音源を試聴用音源として登録し、SAPI で見本の文章を読ませる。
    /// </summary>
    public class SamplePlay
    {
        private const string
            SAMPLE_TEXT     = "こんにちは。唄詠の試聴です。",
            TOKEN_ID_SAMPLE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech\Voices\Tokens\UtaYomiVoice_Sample";

        private SpVoice mVoice = new SpVoice();

        /// <summary>
        /// oVoiceInfo の VoiceID は試聴用（-1）に書き換わる。
        /// </summary>
        public void Play(VoiceInfo oVoiceInfo)
        {
            oVoiceInfo.Infos["VoiceID"] = "-1";
            UtaYomiCommon.RegistVoice(UtaYomiCommon.LaunchHelperIfNeeded(), oVoiceInfo);

            SpObjectToken lToken = new SpObjectToken();
            lToken.SetId(TOKEN_ID_SAMPLE, "", false);
            this.mVoice.Voice = lToken;
            // Async makes the call return at once, and purge cuts off speech still playing on this
            // instance, so repeated presses restart the sample.
            this.mVoice.Speak(SAMPLE_TEXT, SpeechVoiceSpeakFlags.SVSFlagsAsync | SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);
        }
    }
}
