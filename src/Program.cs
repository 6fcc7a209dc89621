using System;
using System.Windows.Forms;

namespace ModbusSpecialUtility
{
    internal static class Program
    {
        /// <summary>
        /// Shows the splash until it closes itself, then runs the main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new StartForm());
            Application.Run(new MainForm());
        }
    }
}
