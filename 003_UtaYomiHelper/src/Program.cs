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
            Application.Run(new FormUtaYomiHelper());
        }
    }
}
