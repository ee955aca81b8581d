/*
 * Runs the KDE bundling form as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace BundlingExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new KDEBundlingForm());
        }
    }
}
