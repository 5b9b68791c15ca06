/*
 * Starts the program by running the main window on a message loop until that window closes.
 */
using System;
using System.Windows.Forms;

namespace OmniCrawler
{
    static class Program
    {
        //--------------------------------------------------------------------------
        // MAIN ENTRY POINT OF OMNI-CRAWLER
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
