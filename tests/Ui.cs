/*
 * Sets up an isolated environment and helpers for driving Windows Forms from tests. The static
 * constructor points the config home, Mono's registry and the desktop folder at a temp root before
 * SettingsPath is read. Run executes test code on an STA thread with an Answerer, whose timer
 * answers message boxes, file dialogs and registered forms. Show opens a form modally and closes
 * it after a callback. Get, Call and Click reach private members by reflection. CaptureOutput
 * redirects descriptor 1 through libc so child processes write into a file. The assembly attribute
 * stops tests running in parallel, since all share one folder, registry and window titles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtaYomi.Tests
{
    /// <summary>
    /// テスト用の環境（設定フォルダとレジストリを一時フォルダに置く）と、フォームを操作する補助。
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// The process ID keeps separate test runs in separate roots.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "UtaYomiTests_" + System.Diagnostics.Process.GetCurrentProcess().Id);
        public static readonly string SettingsFolder;

        static Ui()
        {
            // Variables set here are inherited by every child process started later, so the helper
            // and other programs use the same config and registry.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // Mono のファイルダイアログが最初に開くデスクトップのフォルダ。
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Root);
            SettingsFolder = Elvelio.UtaYomiShared.UtaYomiCommon.SettingsPath();
        }

        /// <summary>
        /// 設定フォルダと登録済みの音源を消す。
        /// </summary>
        public static void Reset()
        {
            // Recreating the folder leaves it empty. Passing false lets the tokens key be absent
            // without an exception.
            Directory.Delete(SettingsFolder, true);
            Directory.CreateDirectory(SettingsFolder);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Speech\Voices\Tokens", false);
        }

        /// <summary>
        /// 本体を閉じるか Close を送ったヘルパーが、閉じ終わるまで待つ。
        /// </summary>
        public static void WaitForHelperClosed()
        {
            WaitFor(() => Elvelio.WindowsApi.FindWindow(null, "UtaYomiGUIHelper") == IntPtr.Zero, "ヘルパーが閉じない");
        }

        public static string TempFolder(string oName)
        {
            // The GUID suffix gives a new empty folder on every call, so names like "log" can
            // repeat without collisions.
            string lPath = Path.Combine(Root, oName + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lPath);
            return lPath;
        }

        /// <summary>
        /// UI スレッドで oAction を実行する。答える人の代わりに Answerer がダイアログに答える。
        /// </summary>
        public static void Run(Action<Answerer> oAction)
        {
            Exception lError = null;
            string lMessages = null;
            // Forms need an STA thread. An exception from the action, or one recorded by the
            // Answerer (which takes precedence), is carried out of the thread and rethrown with
            // the joined messages.
            Thread lThread = new Thread(() =>
            {
                using (Answerer lAnswerer = new Answerer())
                {
                    try { oAction(lAnswerer); }
                    catch (Exception lEx) { lError = lEx; }
                    lError = lAnswerer.Error ?? lError;
                    lMessages = string.Join(" / ", lAnswerer.Messages);
                }
            });
            lThread.SetApartmentState(ApartmentState.STA);
            lThread.Start();
            // Two minutes at most; a hung dialog fails the test instead of blocking the run.
            Assert.True(lThread.Join(120000), "UI の操作が終わらない");
            if (lError != null)
            {
                throw new Exception("UI の操作が失敗しました。メッセージ：" + lMessages, lError);
            }
        }

        /// <summary>
        /// フォームを表示し、表示されたら oShown を実行して閉じる。
        /// </summary>
        public static DialogResult Show(Form oForm, Action oShown)
        {
            bool lShown = false;
            // Closing in finally makes ShowDialog return even if oShown throws, and lShown proves
            // that the Shown event fired.
            oForm.Shown += (s, e) =>
            {
                lShown = true;
                try { oShown(); }
                finally { if (!oForm.IsDisposed) oForm.Close(); }
            };
            DialogResult lResult = oForm.ShowDialog();
            Assert.True(lShown, "フォームが表示されない");
            return lResult;
        }

        public static T Get<T>(object oObject, string oFieldName)
        {
            // Walks up through base types because GetField on a derived type does not return
            // private fields declared in a base class.
            for (Type lType = oObject.GetType(); ; lType = lType.BaseType)
            {
                FieldInfo lField = lType.GetField(oFieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (lField != null)
                {
                    return (T)lField.GetValue(oObject);
                }
            }
        }

        public static object Call(object oObject, string oMethodName, params object[] oArgs)
        {
            try
            {
                // Only non-public instance methods are searched. Unwrapping
                // TargetInvocationException lets assertions see the invoked method's own
                // exception.
                return oObject.GetType().GetMethod(oMethodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(oObject, oArgs);
            }
            catch (TargetInvocationException lEx)
            {
                throw lEx.InnerException;
            }
        }

        public static void Click(object oForm, string oButtonName)
        {
            Get<Button>(oForm, oButtonName).PerformClick();
        }

        [DllImport("libc")] private static extern int dup(int oFd);
        [DllImport("libc")] private static extern int dup2(int oFd, int oFd2);
        [DllImport("libc")] private static extern int open(string oPath, int oFlags, int oMode);
        [DllImport("libc")] private static extern int close(int oFd);

        /// <summary>
        /// 標準出力（このプロセスと、その間に起動した子プロセスのもの）を集めて返す。
        /// 子プロセスの出力は oExpected が現れるまで（最大 10 秒）待つ。
        /// </summary>
        public static string CaptureOutput(Action oAction, string oExpected)
        {
            string lPath = Path.Combine(TempFolder("out"), "stdout.txt");
            // Flushed first so that output already buffered goes to the real stdout, not the file.
            Console.Out.Flush();
            // dup keeps a copy of the current stdout. The file is opened for appending, so this
            // process and its children all add to its end.
            int lSaved = dup(1), lFd = open(lPath, 0x41 /* O_WRONLY | O_CREAT */ | 0x400 /* O_APPEND */, 0x180);
            // After dup2, descriptor 1 refers to the file, and children started during oAction
            // inherit it. lFd is then closed because descriptor 1 keeps the file open.
            dup2(lFd, 1);
            close(lFd);
            try
            {
                oAction();
                // At most 100 polls of 100 ms (about 10 seconds), pumping messages so the UI keeps
                // responding while the child writes.
                for (int i = 0; i < 100 && !File.ReadAllText(lPath).Contains(oExpected); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // Flushed again so this process's buffered writes reach the file before descriptor
                // 1 is restored from lSaved.
                Console.Out.Flush();
                dup2(lSaved, 1);
                close(lSaved);
            }
            return File.ReadAllText(lPath);
        }

        /// <summary>
        /// oCondition が真になるまで（最大 30 秒）メッセージを処理しながら待つ。
        /// </summary>
        public static void WaitFor(Func<bool> oCondition, string oWhat)
        {
            // 300 polls of 100 ms is 30 seconds. The condition is checked once more for the
            // assert, so success on the last poll still passes.
            for (int i = 0; i < 300 && !oCondition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.True(oCondition(), oWhat);
        }

        [DllImport("__Internal")]
        private static extern void mono_runtime_set_main_args(int argc, string[] argv);

        /// <summary>
        /// このプロセスのコマンドライン（Environment.GetCommandLineArgs）を、プラグインが起動した時と同じにする。
        /// </summary>
        public static void SetCommandLine(params string[] oArgs)
        {
            // The first element fills the executable-name slot, so the arguments appear from index
            // 1 of GetCommandLineArgs.
            List<string> lArgs = new List<string> { "DoubleFlatSettings.exe" };
            lArgs.AddRange(oArgs);
            mono_runtime_set_main_args(lArgs.Count, lArgs.ToArray());
        }
    }

    /// <summary>
    /// 表示されたメッセージボックスの文を記録して答え、ファイルダイアログにファイル名を入れて OK を押す。
    /// </summary>
    class Answerer : IDisposable
    {
        /// <summary>
        /// A Windows Forms timer ticks on the thread that created it, the UI thread from Run, so
        /// Answer can touch forms directly.
        /// </summary>
        private readonly System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer() { Interval = 100 };
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// The answer given to Yes/No message boxes; every other message box gets OK.
        /// </summary>
        public DialogResult YesNo = DialogResult.Yes;
        /// <summary>
        /// The first exception thrown by a form handler; Run rethrows it.
        /// </summary>
        public Exception Error;
        /// <summary>
        /// Blocks a second fill of a file dialog while the previous queued fill has not yet run.
        /// </summary>
        private bool mAnswering;
        public readonly Dictionary<FileDialog, string> FileNames = new Dictionary<FileDialog, string>();
        /// <summary>
        /// 型の名前ごとに、そのフォームが表示されたら一度だけ呼ぶ操作。
        /// </summary>
        public readonly Dictionary<string, Action<Form>> Forms = new Dictionary<string, Action<Form>>();

        public Answerer()
        {
            this.mTimer.Tick += (s, e) => this.Answer();
            this.mTimer.Start();
        }

        private void Answer()
        {
            // A snapshot, because handlers and answers open and close forms during the loop.
            foreach (Form lForm in Application.OpenForms.OfType<Form>().ToList())
            {
                Action<Form> lHandler;
                if (lForm.Visible && this.Forms.TryGetValue(lForm.GetType().Name, out lHandler))
                {
                    // Removed before the call, so the handler runs only once even if the form
                    // stays visible over several ticks.
                    this.Forms.Remove(lForm.GetType().Name);
                    // タイマーの外で動かし、そこで開いたダイアログにも答えられるようにする。
                    lForm.BeginInvoke((Action)(() =>
                    {
                        try { lHandler(lForm); }
                        catch (Exception lEx) { this.Error = this.Error ?? lEx; lForm.Close(); }
                    }));
                }
                // The DialogResult check records each message box once. Setting DialogResult then
                // closes the box.
                if (lForm.GetType().Name == "MessageBoxForm" && lForm.Visible && lForm.DialogResult == DialogResult.None)
                {
                    this.Messages.Add(Ui.Get<string>(lForm, "msgbox_text"));
                    lForm.DialogResult = (Ui.Get<MessageBoxButtons>(lForm, "msgbox_buttons") == MessageBoxButtons.YesNo) ? this.YesNo : DialogResult.OK;
                }
            }
            // Entries are never removed, so a dialog shown again, or left open by an error, is
            // filled again on later ticks.
            foreach (KeyValuePair<FileDialog, string> lPair in this.FileNames.ToList())
            {
                // The dialog's private form; it is null or hidden when the dialog is not showing.
                Form lForm = Ui.Get<Form>(lPair.Key, "form");
                // Mono のファイルダイアログは、最初のフォルダが無いとメッセージを出して残るので、閉じるまで繰り返す。
                if (lForm != null && lForm.Visible && !this.mAnswering)
                {
                    this.mAnswering = true;
                    lForm.BeginInvoke((Action)(() =>
                    {
                        Ui.Get<ComboBox>(lPair.Key, "fileNameComboBox").Text = lPair.Value;
                        Ui.Get<Button>(lPair.Key, "openSaveButton").PerformClick();
                        this.mAnswering = false;
                    }));
                }
            }
        }

        public void Dispose()
        {
            this.mTimer.Dispose();
        }
    }
}
