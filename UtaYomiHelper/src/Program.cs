/*
 * Starts the helper form and runs its message loop. The form is hidden as soon as it is first
 * shown, so it keeps running without a visible window.
 */
using System;
using System.Windows.Forms;

namespace UtaYomiHelper
{
    static class Program
    {
        /// <summary>
        /// 唄詠本体から /Stay を付けて起動される。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            FormUtaYomiHelper lForm = new FormUtaYomiHelper();
            // Windows では Opacity 0 の窓は透明だが、Mono（X11）では本体の窓を覆う四角として残るため、表示された後に隠す。
            lForm.Shown += delegate { lForm.Hide(); };
            Application.Run(lForm);
        }
    }
}
