using System;
using System.Windows.Forms;

namespace CleanupToolbox
{
    internal static class Program
    {
        /// <summary>
        /// With --selftest the feature checks run without a window and their result is the exit
        /// code; otherwise the main window starts.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (Array.Exists(args, arg => string.Equals(arg, "--selftest", StringComparison.OrdinalIgnoreCase)))
                return SelfTest.Run();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            return 0;
        }
    }
}
