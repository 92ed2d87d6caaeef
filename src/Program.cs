using System;
using System.Windows.Forms;

namespace FirmadorFacturae
{
    static class Program
    {
        /// <summary>
        ///     The exit code is the result of ProcessadorParametres.Executa.
        /// </summary>
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            return new ProcessadorParametres().Executa();
        }
    }
}
