/*
 * The program's start: turns on visual styles and runs the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace GTAIVModRemover
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
