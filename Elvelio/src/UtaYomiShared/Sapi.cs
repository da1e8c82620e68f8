/*
 * Creates a SAPI object token under a category and fills in its name, CLSID and language
 * attribute.
 */
using System;
using SpeechLib;

namespace Elvelio.UtaYomiShared
{
    /// <summary>
    /// SAPI の sphelper.h にある補助関数。
    /// </summary>
    public static class Sapi
    {
        /// <summary>
        /// カテゴリの Tokens の下にトークンを作り、既定値（言語に依存しない名前）、言語別の名前、CLSID と、
        /// Language を持つ Attributes キーを書く。
        /// </summary>
        public static void SpCreateNewTokenEx(string oCategoryId, string oTokenKeyName, Guid oClsid, string oLangIndependentName, ushort oLangId, string oLangDependentName, out ISpObjectToken oToken, out ISpDataKey oAttributes)
        {
            // Hex without a prefix, so 0x0411 becomes "411"; the same text names the localized
            // value and fills the Language attribute.
            string lLangId = oLangId.ToString("x");

            SpObjectToken lToken = new SpObjectToken();
            // The last argument creates the key if it does not exist yet.
            lToken.SetId(oCategoryId + @"\Tokens\" + oTokenKeyName, oCategoryId, true);
            oToken = (ISpObjectToken)lToken;

            // A null value name writes the key's default value.
            oToken.SetStringValue(null, oLangIndependentName);
            oToken.SetStringValue(lLangId, oLangDependentName);
            oToken.SetStringValue("CLSID", oClsid.ToString("B"));
            oToken.CreateKey("Attributes", out oAttributes);
            oAttributes.SetStringValue("Language", lLangId);
        }
    }
}
