/*
 * A settings dialog loads values from the shared MainForm.localConfig into its controls on Load
 * and keeps the HTTP port shown as one above the SOCKS5 port. On save it validates the port,
 * applies the startup setting and writes the values back into that same config object. It then
 * notifies the main form through MainFormEvent on a background task. The main form is held in a
 * static field, and its LocalConfigChanged handler is wired in the constructor.
 */
using System;
using System.Windows.Forms;
using DalnoVia.Library;
using DalnoVia.Component;
using DalnoVia.App.Model;

namespace DalnoVia
{
    public partial class UserSettings : Form
    {
        public event EventHandler MainFormEvent;
        /// <summary>
        /// Static, so each new dialog overwrites the reference kept by the previous one.
        /// </summary>
        static MainForm mainForm;
        public UserSettings(MainForm mForm)
        {
            mainForm = mForm;
            MainFormEvent += mainForm.LocalConfigChanged;
            InitializeComponent();
        }

        private void UserSettings_Load(object sender, EventArgs e)
        {
            Settings.SelectedIndex = 0;
            IsStartup.Checked = MainForm.localConfig.is_autostart;
            LocalShare.Checked = MainForm.localConfig.is_local_share;//是否开启局域网共享
            SetListenAddr();


            // A stored port of 0 means use Global.socks5LocalPort. For a stored 1080 the boxes
            // show 1080 and 1081.
            int port = MainForm.localConfig.socks5_local_port == 0 ? Global.socks5LocalPort : MainForm.localConfig.socks5_local_port;
            Socks5Port.Text = port.ToString();
            HttpPort.Text = (port + 1).ToString();
        }

        private void Settings_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Text that Convert.ToInt32 rejects, including an empty box, is replaced by the stored or
        /// default port, so the box always holds digits. The HTTP box follows as port + 1.
        /// </summary>
        private void Socks5Port_TextChanged(object sender, EventArgs e)
        {
            int port = MainForm.localConfig.socks5_local_port == 0 ? Global.socks5LocalPort : MainForm.localConfig.socks5_local_port;
            try
            {
                port = Convert.ToInt32(Socks5Port.Text);
            }
            catch { }
            Socks5Port.Text = port.ToString();
            HttpPort.Text = (port + 1).ToString();
        }

        private void Save_Click(object sender, EventArgs e)
        {
            int port = MainForm.localConfig.socks5_local_port == 0 ? Global.socks5LocalPort : MainForm.localConfig.socks5_local_port;
            try
            {
                port = Convert.ToInt32(Socks5Port.Text);
            }
            catch (Exception)
            { }
            // Out-of-range input is reset to 1000 in the box, and the HTTP box then shows 1001.
            // The method returns with the dialog still open and nothing saved. For example, 70000
            // and 999 are both rejected.
            if (port > 65532 || port < 1000)
            {
                MessageBox.Show("Socks5端口应在1000~65532之间", "西部世界VPN");
                port = 1000;
                Socks5Port.Text = port.ToString();
                HttpPort.Text = (port + 1).ToString();
                return;
            }

            bool autostart = true;//设置开机启动
            // The registry is touched only when the checkbox differs from the current state. On
            // failure the checkbox is reverted, the dialog stays open and nothing below is saved.
            if (IsStartup.Checked && !Tools.IsAutoRun())
            {
                if (!Tools.SetAutoRun(true))
                {
                    autostart = false;
                    IsStartup.Checked = false;
                }
            }
            else if (!IsStartup.Checked && Tools.IsAutoRun())
            {
                if (!Tools.SetAutoRun(false))
                {
                    autostart = false;
                    IsStartup.Checked = true;
                }
            }
            if (!autostart)//开机启动设置失败
                return;

            // The dialog closes and the balloon shows before the config is updated.
            Close();

            mainForm.VpnIcon.ShowBalloonTip(1000, "", "系统设置已保存", ToolTipIcon.Info);

            // Both flags compare against the stored values (a stored port of 0 is the default
            // port), so they must be computed before those values are overwritten below.
            bool localPortChanged = (MainForm.localConfig.socks5_local_port == 0 ? Global.socks5LocalPort : MainForm.localConfig.socks5_local_port) != Convert.ToInt32(Socks5Port.Text.TrimEx());
            bool localShareChanged = MainForm.localConfig.is_local_share != LocalShare.Checked;

            MainForm.localConfig.socks5_local_port = Convert.ToInt32(Socks5Port.Text.TrimEx());
            MainForm.localConfig.is_autostart = IsStartup.Checked;
            MainForm.localConfig.is_local_share = LocalShare.Checked;


            // Handlers run on a thread-pool thread, so they receive the shared config object
            // together with the two change flags.
            System.Threading.Tasks.Task.Run(() => //异步执行
            {
                MainFormEvent.Invoke(this, new UserSettingsEventArgs() { config = MainForm.localConfig, portChanged = localPortChanged, localShareChanged = localShareChanged });
            });
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LocalShare_CheckStateChanged(object sender, EventArgs e)
        {
            SetListenAddr();
        }

        private void SetListenAddr()
        {
            if (LocalShare.Checked)
            {
                ListenAddr.Text = "0.0.0.0";
            }
            else
            {
                ListenAddr.Text = "127.0.0.1";
            }
        }
    }
}
