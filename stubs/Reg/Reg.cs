// 代役（スタブ）：Windows の Reg.exe のうち、唄詠ヘルパーが使う「Reg.exe import ファイル」。
// .reg ファイルの [-キー] の行ごとに、そのキーを Mono が持つレジストリ（MONO_REGISTRY_PATH）から削除する。
using System;
using System.IO;
using Microsoft.Win32;

namespace Reg
{
    static class Program
    {
        static int Main(string[] oArgs)
        {
            if (oArgs.Length != 2 || !oArgs[0].Equals("import", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("使い方：Reg.exe import ファイル");
                return 1;
            }

            // Unlike Reg.exe, which also adds keys and values, this stub acts only on [-key]
            // deletion lines.
            foreach (string lLine in File.ReadAllLines(oArgs[1]))
            {
                if (!lLine.StartsWith("[-") || !lLine.EndsWith("]"))
                {
                    continue;
                }
                string lKey = lLine.Substring(2, lLine.Length - 3);
                int lPos = lKey.IndexOf('\\');
                RegistryKey lHive = lKey.StartsWith("HKEY_CURRENT_USER\\") ? Registry.CurrentUser : Registry.LocalMachine;
                lHive.DeleteSubKeyTree(lKey.Substring(lPos + 1), false);
                Console.WriteLine("Reg.exe（代役）：削除しました：" + lKey);
            }
            return 0;
        }
    }
}
