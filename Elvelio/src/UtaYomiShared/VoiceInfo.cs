/*
 * Keeps a voice's settings as a string dictionary and converts them to and from key=value text,
 * one CRLF-ended line per item. The same text also travels through VoiceStruct as an unmanaged
 * UTF-16 buffer for the speech engine. Export(ref) frees the struct's old buffer and allocates a
 * new one, and Import(ref) reads that buffer back and merges its items into Infos. The enums and
 * ExportInfo only carry values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Elvelio;

namespace Elvelio.UtaYomiShared
{
    /// <summary>
    /// 音源構成情報。テキストでは 1 項目を 1 行の「キー=値」で表す（最初の = で区切る）。
    /// </summary>
    [DataContract]
    public class VoiceInfo
    {
        [DataMember]
        public Dictionary<string, string> Infos { get; set; }

        public VoiceInfo()
        {
            this.Infos = new Dictionary<string, string>();
        }

        public void Export(out string oText)
        {
            StringBuilder lBuilder = new StringBuilder();
            foreach (KeyValuePair<string, string> lInfo in this.Infos)
            {
                lBuilder.Append(lInfo.Key).Append('=').Append(lInfo.Value).Append("\r\n");
            }
            oText = lBuilder.ToString();
        }

        /// <summary>
        /// テキストの項目を Infos に上書きする（テキストに無い項目はそのまま）。
        /// </summary>
        public void Import(string oText)
        {
            foreach (string lLine in oText.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int lPos = lLine.IndexOf('=');
                // Lines split at the first '=', so 'a=b=c' gives key 'a' and value 'b=c'. lPos > 0
                // skips lines that have no '=' and lines such as '=x' that have an empty key.
                if (lPos > 0)
                {
                    this.Infos[lLine.Substring(0, lPos)] = lLine.Substring(lPos + 1);
                }
            }
        }

        /// <summary>
        /// 音声エンジンに渡す構造体にテキストを入れる。前の内容は解放する。
        /// </summary>
        public void Export(ref VoiceStruct oVoiceStruct)
        {
            string lText;
            this.Export(out lText);
            // The old buffer is freed before the pointer is overwritten, so it is not leaked. The
            // new buffer belongs to the struct until FreeInfos is called.
            oVoiceStruct.FreeInfos();
            oVoiceStruct.Infos = Marshal.StringToHGlobalUni(lText);
        }

        public void Import(ref VoiceStruct oVoiceStruct)
        {
            this.Import(Marshal.PtrToStringUni(oVoiceStruct.Infos));
        }
    }

    /// <summary>
    /// 音声エンジンとやり取りする音源構成情報（UTF-16 の「キー=値」テキスト）。エンジンが差し替えることもある。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VoiceStruct
    {
        public IntPtr Infos;

        public void FreeInfos()
        {
            if (this.Infos != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.Infos);
                // Zeroing the pointer makes a later FreeInfos or Export call skip the free instead
                // of freeing the same block twice.
                this.Infos = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// SAPI の Gender 属性値。コンボボックスの並び順。
    /// </summary>
    public enum SapiVoiceGender
    {
        Male,
        Female
    }

    /// <summary>
    /// SAPI の Age 属性値。コンボボックスの並び順。
    /// </summary>
    public enum SapiVoiceAge
    {
        Child,
        Teen,
        Adult,
        Senior
    }

    /// <summary>
    /// ヘルパーへのコマンド（WM_COPYDATA の dwData）。
    /// </summary>
    public enum HelperCommand
    {
        Close = 1,
        DeleteVoice,
        RegistEngine,
        RegistVoice
    }

    /// <summary>
    /// 音声合成の高速化の種類。THREAD_TYPES の並び順。
    /// </summary>
    public enum ThreadTypes
    {
        Single,
        MultiHalf,
        MultiFull
    }

    /// <summary>
    /// 音源設定のエクスポートファイル（.uvix）の内容。
    /// </summary>
    public class ExportInfo
    {
        public int Format = 2;
        public List<List<SerializableKeyValuePair<string, string>>> VoiceInfos;
    }
}
