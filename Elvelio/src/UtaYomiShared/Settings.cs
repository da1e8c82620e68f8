/*
 * Declares two user-scoped settings classes whose values are read and written through the base
 * indexer and stored by VariableSettingsProvider. Each default is given as text and converted to
 * the property type when no stored value exists. UtaYomiCommon.ReloadSettings points the
 * UtaYomiSettings provider at UtaYomi.config in the settings folder and reloads, so it must run
 * before values are read from that file.
 */
using System;
using System.Configuration;
using System.Drawing;
using Elvelio;

namespace Elvelio.UtaYomiShared
{
    /// <summary>
    /// DoubleFlat プラグイン共通の設定（DoubleFlat.config）。
    /// </summary>
    [SettingsProvider(typeof(VariableSettingsProvider))]
    public class DoubleFlatPluginSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// The default text must match a ThreadTypes member name for the conversion to succeed.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Single")]
        public ThreadTypes ThreadType
        {
            get { return (ThreadTypes)this["ThreadType"]; }
            set { this["ThreadType"] = value; }
        }

        /// <summary>
        /// Shares its name with UtaYomiSettings.PrevLaunchVer, but the two are independent
        /// properties of different settings classes.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PrevLaunchVer
        {
            get { return (string)this["PrevLaunchVer"]; }
            set { this["PrevLaunchVer"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastWavTool
        {
            get { return (string)this["LastWavTool"]; }
            set { this["LastWavTool"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastResampler
        {
            get { return (string)this["LastResampler"]; }
            set { this["LastResampler"] = value; }
        }
    }

    /// <summary>
    /// 唄詠の設定（設定フォルダの UtaYomi.config）。
    /// </summary>
    [SettingsProvider(typeof(VariableSettingsProvider))]
    public class UtaYomiSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Checks for the latest information are on by default; IsCheckRssNeeded reads this flag.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CheckRss
        {
            get { return (bool)this["CheckRss"]; }
            set { this["CheckRss"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool StepOutput
        {
            get { return (bool)this["StepOutput"]; }
            set { this["StepOutput"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Female")]
        public string LastGender
        {
            get { return (string)this["LastGender"]; }
            set { this["LastGender"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Adult")]
        public string LastAge
        {
            get { return (string)this["LastAge"]; }
            set { this["LastAge"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Default.dll")]
        public string LastPlugin
        {
            get { return (string)this["LastPlugin"]; }
            set { this["LastPlugin"] = value; }
        }

        /// <summary>
        /// 次に登録する音源の ID。ヘルパーは 0 以下を受け付けないので 1 から始める。
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int NextVoiceID
        {
            get { return (int)this["NextVoiceID"]; }
            set { this["NextVoiceID"] = value; }
        }

        /// <summary>
        /// The default search page for voice banks, stored as text.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("https://www.nicovideo.jp/tag/UTAU音源配布所リンク")]
        public string VoiceSearchUrl
        {
            get { return (string)this["VoiceSearchUrl"]; }
            set { this["VoiceSearchUrl"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0, 0, 0, 0")]
        public Rectangle DesktopBounds
        {
            get { return (Rectangle)this["DesktopBounds"]; }
            set { this["DesktopBounds"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PrevLaunchPath
        {
            get { return (string)this["PrevLaunchPath"]; }
            set { this["PrevLaunchPath"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PrevLaunchVer
        {
            get { return (string)this["PrevLaunchVer"]; }
            set { this["PrevLaunchVer"] = value; }
        }

        /// <summary>
        /// The default lies well in the past, so the first IsCheckRssNeeded call returns true when
        /// CheckRss is on.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2000-01-01")]
        public DateTime RssCheckDate
        {
            get { return (DateTime)this["RssCheckDate"]; }
            set { this["RssCheckDate"] = value; }
        }

        /// <summary>
        /// 最新情報の確認が有効で、今日まだ確認していなければ true。
        /// </summary>
        public bool IsCheckRssNeeded()
        {
            // Compares against midnight today: a stored date of yesterday gives true, while any
            // time today gives false until the date changes.
            return this.CheckRss && this.RssCheckDate < DateTime.Now.Date;
        }
    }
}
