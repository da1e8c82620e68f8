// 代役（スタブ）：SAPI 5（Windows の音声合成 API）の COM 相互運用アセンブリ SpeechLib。
// 唄詠が呼ぶメンバーだけを持ち、トークンは本物と同じく Microsoft.Win32.Registry に置く。
// 音声合成はせず、読み上げる文章と音声の名前を標準出力に書く。
using System;
using Microsoft.Win32;

namespace SpeechLib
{
    [Flags]
    public enum SpeechVoiceSpeakFlags
    {
        SVSFDefault = 0,
        SVSFlagsAsync = 1,
        SVSFPurgeBeforeSpeak = 2
    }

    public interface ISpDataKey
    {
        void SetStringValue(string pszValueName, string pszValue);
        void SetDWORD(string pszValueName, uint dwValue);
        void CreateKey(string pszSubKeyName, out ISpDataKey ppSubKey);
        void DeleteValue(string pszValueName);
    }

    public interface ISpObjectToken : ISpDataKey
    {
    }

    /// <summary>
    /// レジストリキー 1 つ。書くたびにキーを開いて閉じる。
    /// </summary>
    public class SpDataKey : ISpDataKey
    {
        protected string mKeyPath;

        protected RegistryKey OpenKey(bool oCreate = true)
        {
            int lPos = this.mKeyPath.IndexOf('\\');
            RegistryKey lHive = this.mKeyPath.StartsWith("HKEY_LOCAL_MACHINE\\") ? Registry.LocalMachine : Registry.CurrentUser;
            return oCreate ? lHive.CreateSubKey(this.mKeyPath.Substring(lPos + 1)) : lHive.OpenSubKey(this.mKeyPath.Substring(lPos + 1));
        }

        public void SetStringValue(string pszValueName, string pszValue)
        {
            using (RegistryKey lKey = this.OpenKey())
            {
                lKey.SetValue(pszValueName ?? string.Empty, pszValue);
            }
        }

        public void SetDWORD(string pszValueName, uint dwValue)
        {
            using (RegistryKey lKey = this.OpenKey())
            {
                lKey.SetValue(pszValueName, unchecked((int)dwValue), RegistryValueKind.DWord);
            }
        }

        public void CreateKey(string pszSubKeyName, out ISpDataKey ppSubKey)
        {
            SpDataKey lSubKey = new SpDataKey();
            lSubKey.mKeyPath = this.mKeyPath + "\\" + pszSubKeyName;
            lSubKey.OpenKey().Close();
            ppSubKey = lSubKey;
        }

        public void DeleteValue(string pszValueName)
        {
            using (RegistryKey lKey = this.OpenKey())
            {
                lKey.DeleteValue(pszValueName);
            }
        }

        /// <summary>
        /// トークンの既定値（音声の名前）。
        /// </summary>
        public string GetDescription(int Locale = 0)
        {
            // Mono の Registry.GetValue は開いたキーを閉じず、別のプロセスの変更が見えなくなるので使わない。
            using (RegistryKey lKey = this.OpenKey(false))
            {
                return (lKey == null) ? null : Convert.ToString(lKey.GetValue(string.Empty));
            }
        }
    }

    public class SpObjectToken : SpDataKey, ISpObjectToken
    {
        public void SetId(string Id, string CategoryID = "", bool CreateIfNotExist = false)
        {
            this.mKeyPath = Id;
            using (RegistryKey lKey = this.OpenKey(CreateIfNotExist))
            {
                if (lKey == null)
                {
                    throw new ArgumentException("トークンがありません：" + Id);
                }
            }
        }
    }

    public class SpVoice
    {
        /// <summary>
        /// Voice starts as null here, whereas SAPI's SpVoice reports the default voice token until
        /// one is set.
        /// </summary>
        public SpObjectToken Voice { get; set; }

        /// <summary>
        /// Flags is ignored and a fixed 1 is returned, unlike SAPI, which honours asynchronous and
        /// purge requests and returns a stream number.
        /// </summary>
        public int Speak(string Text, SpeechVoiceSpeakFlags Flags = SpeechVoiceSpeakFlags.SVSFDefault)
        {
            string lVoiceName = this.Voice == null ? "既定の音声" : this.Voice.GetDescription();
            Console.WriteLine("SAPI（代役）：「" + lVoiceName + "」が読み上げ：" + Text);
            return 1;
        }
    }
}
