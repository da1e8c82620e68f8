/*
 * Settings provider that keeps all settings in one XML file whose path is set at run time through
 * FileName. GetPropertyValues loads that file if it exists and finds each property by its Name
 * attribute, falling back to the property's default value. SetPropertyValues builds a new document
 * from only the values it is given and overwrites the file, so FileName has to be set before
 * saving.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Elvelio
{
    /// <summary>
    /// 実行時に決めたファイル（FileName）に設定値を保存する設定プロバイダー。
    /// 形式は &lt;Settings&gt;&lt;Setting Name="名前"&gt;値&lt;/Setting&gt;...&lt;/Settings&gt;。
    /// </summary>
    public class VariableSettingsProvider : SettingsProvider
    {
        private const string
            ELEMENT_NAME_ROOT    = "Settings",
            ELEMENT_NAME_SETTING = "Setting",
            ATTRIBUTE_NAME_NAME  = "Name";

        public string FileName { get; set; }

        public override string ApplicationName { get; set; }

        public override string Name
        {
            get { return "VariableSettingsProvider"; }
        }

        public override void Initialize(string oName, NameValueCollection oConfig)
        {
            // The fixed Name is passed instead of oName, so the provider is registered as
            // 'VariableSettingsProvider' whatever name the configuration gives.
            base.Initialize(this.Name, oConfig);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext oContext, SettingsPropertyCollection oProperties)
        {
            XmlDocument lDocument = new XmlDocument();
            if (!String.IsNullOrEmpty(this.FileName) && File.Exists(this.FileName))
            {
                lDocument.Load(this.FileName);
            }

            // With no file loaded the document is empty and every lookup returns null, so every
            // property gets its default.
            SettingsPropertyValueCollection lValues = new SettingsPropertyValueCollection();
            foreach (SettingsProperty lProperty in oProperties)
            {
                SettingsPropertyValue lValue = new SettingsPropertyValue(lProperty);
                XmlNode lNode = lDocument.SelectSingleNode("/" + ELEMENT_NAME_ROOT + "/" + ELEMENT_NAME_SETTING + "[@" + ATTRIBUTE_NAME_NAME + "='" + lProperty.Name + "']");
                // 保存されていない設定は既定値。
                lValue.SerializedValue = (lNode != null) ? lNode.InnerText : lProperty.DefaultValue;
                // The values match what is stored, so they start clean until the application
                // changes them.
                lValue.IsDirty = false;
                lValues.Add(lValue);
            }
            return lValues;
        }

        public override void SetPropertyValues(SettingsContext oContext, SettingsPropertyValueCollection oValues)
        {
            // The file is rebuilt from scratch, so a setting missing from oValues is dropped from
            // it.
            XmlDocument lDocument = new XmlDocument();
            XmlElement lRoot = lDocument.CreateElement(ELEMENT_NAME_ROOT);
            lDocument.AppendChild(lDocument.CreateXmlDeclaration("1.0", "utf-8", null));
            lDocument.AppendChild(lRoot);

            foreach (SettingsPropertyValue lValue in oValues)
            {
                XmlElement lElement = lDocument.CreateElement(ELEMENT_NAME_SETTING);
                lElement.SetAttribute(ATTRIBUTE_NAME_NAME, lValue.Name);
                // Convert.ToString turns a null SerializedValue into an empty string, which leaves
                // the element empty.
                string lText = Convert.ToString(lValue.SerializedValue);
                // 空の要素に InnerText を入れると、保存時に改行と字下げが値になってしまう。
                if (!String.IsNullOrEmpty(lText))
                {
                    lElement.InnerText = lText;
                }
                lRoot.AppendChild(lElement);
            }

            // XmlDocument.Save does not create missing folders, so the target folder is created
            // first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.FileName)));
            lDocument.Save(this.FileName);
        }
    }
}
