/*
 * Shared helpers: a status enum that callers compare against zero, a pair type for XML
 * serialization, and static routines. The routines log and optionally show a message box, parse
 * key=value files, clone objects through DataContract serialization, strip download zone streams,
 * and close a form when .NET 4.5 types are absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;

namespace Elvelio
{
    /// <summary>
    /// 処理結果。呼び出し側は 0 と比較するので、Ok は 0 とする。
    /// </summary>
    public enum StatusT
    {
        Ok = 0,
        /// <summary>
        /// Takes the implicit value 1, so any non-zero result counts as failure.
        /// </summary>
        Error
    }

    /// <summary>
    /// XmlSerializer で書き出せるキーと値の組。
    /// </summary>
    public class SerializableKeyValuePair<K, V>
    {
        public K Key { get; set; }
        public V Value { get; set; }

        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(K oKey, V oValue)
        {
            this.Key = oKey;
            this.Value = oValue;
        }
    }

    public static class Common
    {
        /// <summary>
        /// ログに書き出す独自の種別。メッセージボックスは表示しない。
        /// </summary>
        public const TraceEventType TRACE_EVENT_TYPE_LOG_ONLY = (TraceEventType)1001;

        /// <summary>
        /// ファイルゾーン情報を保持する代替データストリーム名。
        /// </summary>
        private const string STREAM_NAME_ZONE_ID = ":Zone.Identifier";

        /// <summary>
        /// メッセージをログに書き出し、Verbose と独自種別以外はメッセージボックスでも表示する。
        /// </summary>
        public static void ShowLogMessage(TraceEventType oType, string oMessage, TraceSource oTraceSource = null, LogWriter oLogWriter = null)
        {
            // The trace source and the log writer are optional and independent of each other.
            if (oTraceSource != null)
            {
                oTraceSource.TraceEvent(oType, 0, oMessage);
            }
            if (oLogWriter != null)
            {
                oLogWriter.LogMessage(oType, oMessage);
            }

            MessageBoxIcon lIcon;
            switch (oType)
            {
                // Verbose and the log-only type return here, so they never open a box.
                case TraceEventType.Verbose:
                case TRACE_EVENT_TYPE_LOG_ONLY:
                    return;
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    lIcon = MessageBoxIcon.Error;
                    break;
                case TraceEventType.Warning:
                    lIcon = MessageBoxIcon.Warning;
                    break;
                // Every other type, such as Start or Stop, is shown as information.
                default:
                    lIcon = MessageBoxIcon.Information;
                    break;
            }
            // The caption follows the icon: Information gives 情報, Warning gives 警告, and Error,
            // which Critical also uses, gives エラー. The box is modal.
            MessageBox.Show(oMessage, lIcon == MessageBoxIcon.Information ? "情報" : (lIcon == MessageBoxIcon.Warning ? "警告" : "エラー"), MessageBoxButtons.OK, lIcon);
        }

        /// <summary>
        /// 「キー=値」形式の行を読み込む（character.txt と同じ Shift_JIS）。
        /// </summary>
        public static SortedDictionary<string, string> LoadKeyAndValue(string oPath)
        {
            SortedDictionary<string, string> lResult = new SortedDictionary<string, string>();

            foreach (string lLine in File.ReadAllLines(oPath, Encoding.GetEncoding("Shift_JIS")))
            {
                int lPos = lLine.IndexOf('=');
                // Only the first '=' splits the line, so "name = a=b" yields key "name" and value
                // "a=b". Lines without '=', or starting with it, are skipped, and a repeated key
                // keeps its last value.
                if (lPos > 0)
                {
                    lResult[lLine.Substring(0, lPos).Trim()] = lLine.Substring(lPos + 1).Trim();
                }
            }

            return lResult;
        }

        /// <summary>
        /// DataContract を持つオブジェクトの完全なコピーを作る。
        /// </summary>
        public static T DeepClone<T>(T oSource)
        {
            DataContractSerializer lSerializer = new DataContractSerializer(typeof(T));
            using (MemoryStream lStream = new MemoryStream())
            {
                lSerializer.WriteObject(lStream, oSource);
                // The stream must be rewound before reading; otherwise ReadObject would start at
                // the end.
                lStream.Position = 0;
                return (T)lSerializer.ReadObject(lStream);
            }
        }

        /// <summary>
        /// ダウンロードしたファイルに付くゾーン情報を削除する。
        /// </summary>
        public static void DeleteZoneID(string oFolder, SearchOption oSearchOption)
        {
            foreach (string lPath in Directory.GetFiles(oFolder, "*", oSearchOption))
            {
                try
                {
                    // Appending the stream name addresses the file's Zone.Identifier alternate
                    // data stream rather than the file itself. A failure on one file does not stop
                    // the loop, but errors from GetFiles itself propagate to the caller.
                    File.Delete(lPath + STREAM_NAME_ZONE_ID);
                }
                catch
                {
                    // ゾーン情報を持たないファイルは何もしない。
                }
            }
        }

        /// <summary>
        /// .NET Framework 4.5 の型が無い環境では、メッセージを表示してフォームを閉じる。
        /// </summary>
        public static void CloseIfNet45IsnotInstalled(Form oForm, string oAppName, LogWriter oLogWriter)
        {
            // System.Reflection.ReflectionContext は 4.5 で追加された型。
            if (Type.GetType("System.Reflection.ReflectionContext", false) != null)
            {
                // Type.GetType with throwOnError false returns null when the type is missing, so
                // reaching this line means the runtime has the type.
                return;
            }

            ShowLogMessage(TraceEventType.Error, oAppName + " を使用するには .NET Framework 4.5 以上が必要です。\nインストールしてから起動して下さい。", null, oLogWriter);
            // The message is logged through oLogWriter and shown before the form closes.
            oForm.Close();
        }
    }
}
