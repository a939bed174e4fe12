using System;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The program's entry point.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
