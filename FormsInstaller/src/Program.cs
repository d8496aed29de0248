/*
 * Starts the installer by turning on visual styles and running the Wizard form until it closes.
 */
using System;
using System.Windows.Forms;

namespace FormsInstaller
{
    static class Program
    {
        /// <summary>
        /// Runs the installer's wizard.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Wizard());
        }
    }
}
