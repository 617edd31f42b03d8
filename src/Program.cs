using System;
using System.Windows.Forms;
using MetroLightKit.ConvertSvg.Properties;

namespace MetroLightKit.ConvertSvg
{
    internal static class Program
    {
        /// <summary>
        /// Entry point: runs the main window, then saves the settings it changed for the next start.
        /// </summary>
        [STAThread]
        internal static void Main()
        {
            Application.Run(new Main());
            Settings.Default.Save();
        }
    }
}
