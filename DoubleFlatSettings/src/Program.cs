/*
 * Entry point that shows one FormDoubleFlatSettings dialog, disposes it and turns its result into
 * the exit code. The text-rendering default must be set before any form is created.
 */
using System;
using System.Windows.Forms;

namespace DoubleFlatSettings
{
    static class Program
    {
        /// <summary>
        /// DoubleFlat プラグインが音源情報ファイルを引数にして起動する。
        /// 終了コードは OK なら 0、それ以外は 1。
        /// </summary>
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (FormDoubleFlatSettings lForm = new FormDoubleFlatSettings())
            {
                return (lForm.ShowDialog() == DialogResult.OK) ? 0 : 1;
            }
        }
    }
}
