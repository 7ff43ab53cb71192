/*
 * Entry point: enables visual styles, then runs Form1 on an STA thread until the form closes.
 */
using System;
using System.Windows.Forms;

namespace GCSDK {
    static class Program {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
