/*
 * Static helpers for the tray icon's context menu and for modal message boxes. The message boxes
 * share one fixed caption and differ only in icon and buttons. Only ShowYesNo returns the user's
 * choice.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Media;
using System.ServiceProcess;

namespace DalnoVia.Business
{
    /// <summary>
    /// Holds no state, and every member is static, so callers never create an instance.
    /// </summary>
    public class MainView
    {
        /// <summary>
        /// Uses reflection to call NotifyIcon's non-public ShowContextMenu instance method, with no
        /// arguments, on mainForm.VpnIcon. mainForm and its VpnIcon must already be set.
        /// </summary>
        public static void ShowMenu(MainForm mainForm)
        {
            //自定义托盘图标的右键菜单弹出方法
            typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mainForm.VpnIcon, null);
        }

        //弹出信息   
        public static void Show(string msg)
        {
            //MessageBoxIcon.Asterisk 信息图标。 此图标与 Information 值相同
            MessageBox.Show(msg, "示例VPN", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        //弹出警告   
        public static void ShowWarning(string msg)
        {
            //MessageBoxIcon.Exclamation  警告图标。 此图标与 Warning 值相同
            MessageBox.Show(msg, "示例VPN", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        //弹出报错   
        public static void ShowError(string msg)
        {
            //MessageBoxIcon.Hand  错误图标。 此图标与 Error 值相同
            MessageBox.Show(msg, "示例VPN", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        //弹出确认   
        public static DialogResult ShowYesNo(string msg)
        {
            //MessageBoxIcon.Question 问号图标
            return MessageBox.Show(msg, "示例VPN", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
