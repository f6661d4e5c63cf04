/*
 * Starts the Windows Forms app on an STA thread and keeps the main window in a static field that
 * other code can reach.
 */
using System;
using System.Windows.Forms;

namespace Meltalor.Extractor
{
    static class Program
    {
        public static MainFormWeb mainForm;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            mainForm = new MainFormWeb();
            Application.Run(mainForm);
        }
    }
}
