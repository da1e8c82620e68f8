/*
 * Routes TraceSource events to a size-capped log file. LogWriter builds a source whose only
 * listener is a SimpleTraceListener, which formats each event as one timestamped line and appends
 * it, opening and closing the file on every write. LogMessage swallows logging errors, so callers
 * continue even when the file cannot be written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Elvelio
{
    /// <summary>
    /// ログファイルに 1 行ずつ追記するトレースリスナー。ログが大きくなったら旧ログに移す。
    /// </summary>
    public class SimpleTraceListener : TraceListener
    {
        /// <summary>
        /// This is 1 MiB. The size is checked before each append, so a file can end slightly above
        /// the limit.
        /// </summary>
        private const long LOG_FILE_SIZE_MAX = 1024 * 1024;

        public string LogFileName { get; set; }
        public string OldLogFileName { get; set; }

        public override void TraceEvent(TraceEventCache oEventCache, string oSource, TraceEventType oEventType, int oID, string oMessage)
        {
            // Each line holds the date and time, then the source in brackets, then the event type
            // name and the message.
            this.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " [" + oSource + "] " + oEventType + "：" + oMessage);
        }

        public override void Write(string oMessage)
        {
            // 他のプロセスも同じログに書くので、書くたびに開いて閉じる。
            lock (this)
            {
                FileInfo lLogFile = new FileInfo(this.LogFileName);
                if (lLogFile.Exists && lLogFile.Length > LOG_FILE_SIZE_MAX)
                {
                    // One generation is kept: the old log is deleted, then the current log is
                    // renamed to take its place.
                    File.Delete(this.OldLogFileName);
                    File.Move(this.LogFileName, this.OldLogFileName);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(this.LogFileName));
                using (FileStream lStream = new FileStream(this.LogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                using (StreamWriter lWriter = new StreamWriter(lStream, new UTF8Encoding(false)))
                {
                    lWriter.Write(oMessage);
                }
            }
        }

        public override void WriteLine(string oMessage)
        {
            this.Write(oMessage + Environment.NewLine);
        }
    }

    /// <summary>
    /// コンポーネント名を付けてログを書き出す。
    /// </summary>
    public class LogWriter
    {
        private readonly TraceSource mTraceSource;

        public LogWriter(string oComponentName, string oLogFileName, string oOldLogFileName)
        {
            this.mTraceSource = new TraceSource(oComponentName, SourceLevels.All);
            // Removing the default listener leaves the file listener as the only output.
            this.mTraceSource.Listeners.Remove("Default");
            this.mTraceSource.Listeners.Add(new SimpleTraceListener() { LogFileName = oLogFileName, OldLogFileName = oOldLogFileName });
        }

        public void LogMessage(TraceEventType oType, string oMessage)
        {
            try
            {
                this.mTraceSource.TraceEvent(oType, 0, oMessage);
            }
            catch
            {
                // ログを書けなくても処理は続ける。
            }
        }

        public void ShowLogMessage(TraceEventType oType, string oMessage)
        {
            Common.ShowLogMessage(oType, oMessage, null, this);
        }
    }
}
