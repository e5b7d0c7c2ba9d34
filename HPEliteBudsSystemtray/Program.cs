/*
 * Starts the tray application's message loop with a new SystrayApp.
 */
using System;
using System.Windows.Forms;

namespace HPEliteBudsSystemtray
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new SystrayApp());
        }
    }
}
