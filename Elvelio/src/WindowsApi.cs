/*
 * Declares the user32 calls used for window messages between processes, plus a messenger that
 * sends strings alongside posted messages. PostData writes the text as UTF-8 to a temp file named
 * from the messenger name, the sender's process ID and a counter. It then posts oMessage plus the
 * offset, with the process ID in wParam and the counter in lParam. ReceiveData builds the same
 * path from those two parameters, reads the file and deletes it, so both sides must use the same
 * name and offset.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Elvelio
{
    /// <summary>
    /// プロセス間のウィンドウメッセージに使う user32.dll の関数。
    /// </summary>
    public static class WindowsApi
    {
        public const int WM_COPYDATA = 0x004A;
        public const uint MSGFLT_ADD = 1;

        /// <summary>
        /// 文字列を運ぶ WM_COPYDATA の構造体。
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct COPYDATASTRUCT_String
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT_String lParam);

        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReplyMessage(IntPtr lResult);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeWindowMessageFilter(uint message, uint dwFlag);
    }

    /// <summary>
    /// ポストしたウィンドウメッセージで文字列を送る。メッセージは整数 2 つしか運べないので、
    /// 文字列は一時フォルダのファイルに置き、その番号（プロセス ID と通し番号）をメッセージで送る。
    /// </summary>
    public class IpcMessenger
    {
        /// <summary>
        /// Static, so all messengers in a process share it and never reuse a serial. Interlocked
        /// keeps increments from different threads distinct.
        /// </summary>
        private static int sSerial = 0;
        private readonly string mName;
        private readonly uint mMessageOffset;

        public IpcMessenger(string oName, uint oMessageOffset)
        {
            this.mName = oName;
            this.mMessageOffset = oMessageOffset;
        }

        private string DataFilePath(long oProcessID, long oSerial)
        {
            // For example, name N, process 1234 and serial 5 give N_1234_5.txt in the temp folder.
            // The receiver also calls Path.GetTempPath, so both processes must see the same temp
            // folder.
            return Path.Combine(Path.GetTempPath(), this.mName + "_" + oProcessID + "_" + oSerial + ".txt");
        }

        public StatusT PostData(IntPtr oHWnd, string oText, uint oMessage)
        {
            int lProcessID = Process.GetCurrentProcess().Id;
            int lSerial = Interlocked.Increment(ref sSerial);
            string lPath = this.DataFilePath(lProcessID, lSerial);

            File.WriteAllText(lPath, oText, Encoding.UTF8);
            if (!WindowsApi.PostMessage(oHWnd, oMessage + this.mMessageOffset, (IntPtr)lProcessID, (IntPtr)lSerial))
            {
                // If the post fails, no receiver will ever read the file, so it is deleted here.
                File.Delete(lPath);
                return StatusT.Error;
            }
            return StatusT.Ok;
        }

        public StatusT ReceiveData(ref Message oMsg, out string oText)
        {
            oText = null;
            try
            {
                string lPath = this.DataFilePath(oMsg.WParam.ToInt64(), oMsg.LParam.ToInt64());
                oText = File.ReadAllText(lPath, Encoding.UTF8);
                File.Delete(lPath);
            }
            catch
            {
                return StatusT.Error;
            }
            return StatusT.Ok;
        }
    }
}
