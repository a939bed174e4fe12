using System;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The program's entry point: the intro, then the dashboard.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The intro variant is kept per workstation in dashboard-w5201.ini: 0 is the classic
            // intro, every other value the intro with the target. Each intro closes itself when
            // its animation has run, which ends its message loop.
            using (Form intro = W1131StartupOptions.ReadVariant(W1131StartupOptions.DefaultSettingsPath) == 0
                ? (Form)new W400SplashForm() : new W1131CombinedSplashForm())
                Application.Run(intro);
            // The program ends when the dashboard closes.
            Application.Run(new W400DashboardForm());
        }
    }
}
