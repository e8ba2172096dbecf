/*
 * Starts the WinForms application on an STA thread, sets visual styles, text rendering and
 * system-aware DPI, then runs Form1 until it closes.
 */
using System;
using System.Windows.Forms;

namespace HoureiDeck
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new Form1());
        }
    }

    static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
        }
    }
}
