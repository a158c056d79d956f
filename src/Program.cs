/*
 * Starts the application on an STA thread with visual styles and runs MainForm until it closes.
 * Any exception that escapes is shown in an error box. That box is wrapped in its own catch so
 * that a failure to show it does not crash the process.
 */
using System;
using System.Windows.Forms;

namespace NorteZo
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(
                        "Ein unerwarteter Fehler ist aufgetreten:\n" + ex.Message,
                        "downloadportal.example-Checker",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                catch { /* noop */ }
            }
        }
    }
}
