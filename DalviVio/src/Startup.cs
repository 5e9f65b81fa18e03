using System;
using System.Windows.Forms;
using DalviVio.Class;
using DalviVio.Core;

namespace DalviVio
{
    /// <summary>
    /// The program's start.
    /// </summary>
    static class Startup
    {
        /// <summary>
        /// Creates and upgrades the databases, runs the controller's start (single instance,
        /// wizard, updates, SimConnect loop), applies the start options, then runs the window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Database.Init();
            ViewMain view = new ViewMain();
            ApplicationController controller = new ApplicationController(view);
            controller.Init();
            if (controller.Settings.Minimized)
            {
                view.WindowState = FormWindowState.Minimized;
            }
            if (controller.Settings.AutoStartServer)
            {
                controller.ToggleServer();
            }
            Application.Run(view);
        }
    }
}
