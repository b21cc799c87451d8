using System;
using System.Windows.Forms;
using System.Threading;
using DalnoVia.Library;
using DalnoVia.Business;
using DalnoVia.Component;

namespace DalnoVia
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createNew = false;
            // The named mutex is held for the process lifetime; a second launch sees createNew
            // false and only shows a message, so one tray instance runs per product name.
            Mutex mutex = new Mutex(true, Application.ProductName, out createNew);
            if (!createNew)
            {
                Tools.ShowInfoMsg("VPN客户端已在运行中");
            }
            else
            {
                // Visual styles and text rendering must be set before the first form is created.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm(args));
            }
        }
    }
}
