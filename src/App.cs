using System;
using System.Windows;

namespace JalteRo
{
    public static class App
    {
        // WPF needs a single-threaded apartment on the thread that owns the window.
        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
