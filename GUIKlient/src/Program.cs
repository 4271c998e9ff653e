using System;
using System.Windows.Forms;

namespace GUIKlient
{
    static class Program
    {
        /// <summary>
        /// Spustí klienta s hlavním oknem.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new HlavniOkno());
        }
    }
}
