/*
 * Runs a tray-only client whose hidden form owns the context menu that switches proxy modes, picks
 * nodes and shows account details. The constructor loads the static localConfig, either from a
 * single callback argument or by fetching init data on a worker thread, and the Load handler then
 * applies the stored mode and opens or closes the VPN. Opening the menu queues a background
 * refresh that reloads the config on the UI thread, fetches user and node data, saves the config
 * and posts a redraw; the node list is rebuilt only when its signature changes. Background work is
 * registered in TaskCancelSources so that logout, exit and Dispose can cancel it. Mode changes go
 * through SaveProxyModeSelection, which writes the config and Global.proxyType before any VPN
 * start or restart.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using DalnoVia.Library;
using DalnoVia.Business;
using DalnoVia.Component;
using DalnoVia.App.Library;
using DalnoVia.App.Model;

namespace DalnoVia
{
    /// <summary>
    /// The form itself stays hidden; all user interaction goes through the tray icon and its
    /// context menu.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Set in the constructor so that other code can reach the one running form.
        /// </summary>
        public static MainForm instance = null;
        /// <summary>
        /// Shared by the UI thread and the workers. It is replaced wholesale by ProcessMenuRefresh
        /// and UserLogout, so a reference captured earlier can point to an object that is no longer
        /// saved.
        /// </summary>
        public static LocalConfig localConfig = null;
        public static bool isUpdatingConfig = false; //设置的时候弹出遮罩
        public static string userEmail = "";
        /// <summary>
        /// Set when the constructor receives one argument; Load then skips its "started minimized"
        /// balloon.
        /// </summary>
        private bool isStartFromWeb = false;//是否从浏览器中启动
        /// <summary>
        /// Swapped onto VpnIcon by OpenVpn and CloseVpn to show whether the VPN is running.
        /// </summary>
        private static Icon openIcon = Properties.Resources.open;
        private static Icon closeIcon= Properties.Resources.close;
        /// <summary>
        /// 1 while a ProcessMenuRefresh worker owns the refresh loop, 0 otherwise; claimed and
        /// released only through Interlocked.
        /// </summary>
        private int menuRefreshRunning = 0;
        /// <summary>
        /// Set to 1 by every refresh request and cleared at the start of each pass, so a request
        /// made during a pass triggers one more pass.
        /// </summary>
        private int menuRefreshPending = 0;
        /// <summary>
        /// Set when a node-menu rebuild was skipped because the menu was open;
        /// NodeListDefault_DropDownOpening consumes it.
        /// </summary>
        private int serverMenuRefreshPending = 0;
        /// <summary>
        /// Signature of the node list last drawn. It starts empty and BuildServerMenuSignature
        /// never returns an empty string, so the first rebuild always happens.
        /// </summary>
        private string serverMenuSignature = "";
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Locked on itself by every reader and writer, because sources are added from the UI
        /// thread and removed from task continuations.
        /// </summary>
        List<CancellationTokenSource> TaskCancelSources = new List<CancellationTokenSource>(); //取消任务标识
        /// <summary>
        /// Set only in Dispose, and only when disposing with a non-null components container.
        /// </summary>
        public bool isReleased = false;
        /// <summary>
        /// A single argument is treated as a callback from the browser; any other count loads the
        /// saved config and refreshes init data in the background.
        /// </summary>
        public MainForm(string[] callbackArgs)
        {
            InitializeComponent();
            // Lets the mouse wheel move through the node list, which can be longer than the
            // screen.
            NodeListDefault.DropDown.MouseWheel += new MouseEventHandler(this.DropDown_MouseWheel);
            //界面应用单例实例传递
            instance = this;
            //加载本地配置
            localConfig = ConfigManager.GetConfig();
            if (callbackArgs.Length == 1)
            {

                // The config built from the callback argument replaces the one just loaded.
                localConfig = ConfigManager.InitConfig(callbackArgs);
                //更新 url token 到 用户中心获取信息
                isStartFromWeb = true;
                //加载远程节点和用户余量之后刷新菜单
                RunTaskWithToken(() =>
                {
                    // Passing false skips the remote node fetch but still stamps test_delay_time,
                    // so the next throttled fetch is pushed back by 20.
                    UpdateMenu(false);
                    UpdateUserInfo();
                });
            }
            else
            {
                RunTaskWithToken(() =>
                {
                    // On failure the task returns before the version check and before
                    // UpdateConfig, so nothing from this attempt is saved.
                    if (!InitApi.GetApiData(localConfig))
                    {
                        this.Invoke(new MethodInvoker(delegate ()
                        {
                            VpnIcon.ShowBalloonTip(1000, "", "蓝鲸加速：接口服务器超时，请稍后重试", ToolTipIcon.Warning);
                        }));
                        return;
                    }

                    //检查版本
                    if (Tools.CheckVersion(localConfig))
                    {
                        // The message box blocks only this worker thread, not the UI thread.
                        if (MessageBox.Show("有新版本可用，是否更新？", "蓝鲸加速", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.go_download);
                        }
                    }
                    //将获取到的初始化配置信息更新到本地配置   


                    ConfigManager.UpdateConfig(localConfig);
                });
            }
            // Runs synchronously with whichever localConfig was assigned above; the background
            // tasks may still be running.
            SetNetworkConfig();
            Application.ApplicationExit += new EventHandler((sender, args) =>
            {
                // Stops the VPN processes and cancels the outstanding tasks when the message loop
                // ends.
                StopAllProcess();
            });
        }

        /// <summary>
        /// 初始化本地化的网络相关信息（本地地址，共享，端口）
        /// </summary>
        private void SetNetworkConfig()
        {

            //加载gfwlist内网资源地址
            Global.GFWLIST_URL = localConfig.gfw_list_url.Equals(string.Empty) ? Global.GFWLIST_URL : localConfig.gfw_list_url;
            // When sharing is on, both addresses bind to all interfaces so other machines on the
            // LAN can reach the local proxy; otherwise only loopback is used.
            Global.socks5LocalAddr = localConfig.is_local_share ? "0.0.0.0" : "127.0.0.1";
            Global.Loopback = localConfig.is_local_share ? "0.0.0.0" : "127.0.0.1";
            // A stored port of 0 means "not set" and keeps the existing default.
            Global.socks5LocalPort = localConfig.socks5_local_port == 0 ? Global.socks5LocalPort : localConfig.socks5_local_port;

        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Config config = null;
            Setting.LoadConfig(ref config);

            // When the config says the VPN is open, the icon from the designer stays until OpenVpn
            // swaps in openIcon.
            if (!localConfig.vpnIsOpen)
            {
                VpnIcon.Icon = closeIcon;
            }
            // Called with the default allowVisibleMenuRefresh false. The menu is not open during
            // Load, so the list is built right away.
            RefreshServersMenu();   //启动VPN程序首先加载一次节点信息到托盘
            ShowUserInfo();         //显示用户信息
            // The form is minimized, hidden and left only as the tray icon.
            this.WindowState = FormWindowState.Minimized;
            this.Visible = false;
            this.Hide();
            this.VpnIcon.Visible = true;

            if (!isStartFromWeb)
                VpnIcon.ShowBalloonTip(1000, "蓝鲸加速", "已最小化启动，请点击图标开启VPN", ToolTipIcon.Info);
            // Only the first four characters are shown, for example "2.00" from "2.00.0001".
            CheckUpgradeItem.Text = "检查更新 当前 v" + "2.00.0001".Substring(0, 4);

            // Global VPN mode now means a local TUN route, not the Windows system proxy.
            if (localConfig.proxy_type == ProxyType.GLOBAL)
            {
                localConfig.proxy_type = ProxyType.TUN;
                // Saved immediately so the migration happens once and later loads already read
                // TUN.
                ConfigManager.UpdateConfig(localConfig);
            }
            // Syncs Global.proxyType and the menu checkmarks with the config, and closes the VPN
            // if the mode is DIRECT.
            ApplyProxyModeSelectionFromConfig();

            // Reopens the VPN only when an account is bound, the last session left it open and the
            // mode is not DIRECT. Modes that need the TUN service first offer to install it.
            if (IsAccountBound() && localConfig.vpnIsOpen && localConfig.proxy_type != ProxyType.DIRECT)
            {
                if (!RequiresTunService(localConfig.proxy_type) || TunServiceManager.PromptAndInstall(this))
                {
                    OpenVpn(true);
                }
                else
                {
                    // If the TUN install is declined, the VPN is closed and vpnIsOpen is saved as
                    // false, so the next start does not try again.
                    CloseVpn(true, true);
                }
            }
            else
            {
                // Also saves vpnIsOpen as false through CloseVpn.
                CloseVpn(true);  //关闭VPN方便处理系统代理
            }

            // Runs last, so its possible "rebind" prompt appears after the tray has been set up.
            CheckTokenStatus();
        }
        /// <summary>
        /// messageBox阻挡主UI线程导致定时器任务无法取消，所以使用独立线程
        /// </summary>
        private void RunTaskWithToken(Action action)
        {
            // The token goes to Task.Run, so cancelling it only stops an action that has not
            // started yet; the action itself gets no token.
            var cancelTokenSource = new CancellationTokenSource();
            CancellationToken token = cancelTokenSource.Token;
            // Each source is listed before its task starts, so a cancel-all from UserLogout,
            // StopAllProcess or Dispose can reach it.
            lock (TaskCancelSources) TaskCancelSources.Add(cancelTokenSource);
            // A finished task's source is taken out of the list and released.
            Task.Run(action, token).ContinueWith(task => { lock (TaskCancelSources) { TaskCancelSources.Remove(cancelTokenSource); cancelTokenSource.Dispose(); } });
        }
        /// <summary>
        /// Returns false and starts a silent logout when the user id is nonzero but the token is
        /// marked invalid. With no user (id 0) it returns true without prompting.
        /// </summary>
        private bool CheckTokenStatus()
        {
            string authUrl = localConfig.init.app_h5_pages.go_login_auth;
            if (localConfig.user.user_id != 0 && !localConfig.tokenIsValid)
            {
                // The logout runs on a pool thread, so the message box below is not held up by it.
                // UserLogout marshals its VPN close back to the UI thread.
                Task.Run(() => { UserLogout(false); });
                if (MessageBox.Show("客户端账号已失效，请重新绑定", "蓝鲸加速", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Tools.OpenUrlByExplorer(authUrl);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// 托盘菜单即将打开前执行，打开前获取最新数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainNotifyContextMenuStrip_Opening(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The label is read from the live Global state, not from localConfig, so it shows what
            // is actually running.
            VpnStatusTitleItem.Text = "蓝鲸加速：" + GetCurrentVpnModeName();
            // Falls back to a "loading" text while no node name has been stored yet.
            NodeListDefault.Text = "节点 - " + (localConfig.currentNodeConfig.name ?? "节点加载中...");
            // Enabled only while the service is installed, re-checked each time the menu opens.
            UninstallTunServiceItem.Enabled = TunServiceManager.IsInstalled();
            // The menu first opens with the data it already has; the queued refresh redraws it
            // once the fetches finish.
            OpenMenu();
        }

        /// <summary>
        /// A disabled service reports "closed" whatever the mode is. GLOBAL and TUN share the
        /// "global" label because Load migrates GLOBAL to TUN.
        /// </summary>
        private static string GetCurrentVpnModeName()
        {
            if (!Global.vpnServiceEnabled || Global.proxyType == ProxyType.DIRECT)
            {
                return "已关闭";
            }

            switch (Global.proxyType)
            {
                case ProxyType.RULE:
                    return "规则模式";
                case ProxyType.PAC_SKIP_CN:
                    return "绕过大陆 IP 模式";
                case ProxyType.GLOBAL:
                case ProxyType.TUN:
                    return "全局模式";
                case ProxyType.MANUAL:
                    return "手动模式";
                default:
                    return "已关闭";
            }
        }

        /// <summary>
        /// 渲染时更新初始化内容
        /// </summary>
        private void OpenMenu()
        {
            QueueMenuRefresh();
        }

        private void QueueMenuRefresh()
        {
            // The pending flag is raised before the running flag is tested, so a worker that is
            // already looping sees this request in its while condition.
            Interlocked.Exchange(ref menuRefreshPending, 1);
            // Only the caller that moves menuRefreshRunning from 0 to 1 starts a worker; the
            // others return and rely on the pending flag.
            if (Interlocked.CompareExchange(ref menuRefreshRunning, 1, 0) != 0)
            {
                return;
            }

            RunTaskWithToken(ProcessMenuRefresh);
        }

        /// <summary>
        /// Runs repeated passes until no request arrives during a pass. For example, a menu opened
        /// twice during one pass causes exactly one extra pass.
        /// </summary>
        private void ProcessMenuRefresh()
        {
            try
            {
                do
                {
                    Interlocked.Exchange(ref menuRefreshPending, 0);
                    // Reloaded on the UI thread, between the menu's own changes, so none of them
                    // is made to a copy that this pass then replaces.
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        localConfig = ConfigManager.GetConfig();
                        ApplyProxyModeSelectionFromConfig();
                    }));
                    //加载用户信息
                    UpdateUserInfo();

                    //加载远程节点并刷新菜单
                    UpdateMenu();

                    // Saves the config after both fetches have written into it.
                    ConfigManager.UpdateConfig(localConfig);
                } while (Interlocked.Exchange(ref menuRefreshPending, 0) != 0);
            }
            catch (Exception e)
            {
                // An exception ends the loop; it is logged, and the finally block decides whether
                // to start again.
                Tools.SaveLog("菜单刷新失败", e);
            }
            finally
            {
                // The running flag is released before pending is re-read. A request that arrived
                // after the while check, but was turned away because running was still 1, is
                // picked up here instead of being lost.
                Interlocked.Exchange(ref menuRefreshRunning, 0);
                // CompareExchange with equal values is used only as an atomic read of the flag.
                if (Interlocked.CompareExchange(ref menuRefreshPending, 0, 0) != 0)
                {
                    QueueMenuRefresh();
                }
            }
        }

        /// <summary>
        /// Queues the action on the UI thread without waiting. It is dropped when the form is
        /// disposed or has no handle, and when the handle disappears between the check and
        /// BeginInvoke.
        /// </summary>
        private void PostToUi(MethodInvoker action)
        {
            if (this.IsDisposed || this.Disposing || !this.IsHandleCreated)
            {
                return;
            }

            try
            {
                this.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
            }
        }
        /// <summary>
        /// Looks up an open form by its Name on the UI thread. If one is found it gets the focus
        /// and the method returns true; otherwise, or if Invoke throws, it returns false.
        /// </summary>
        private bool RunFormOnce(string formName)
        {
            var result = false;
            try
            {
                this.Invoke(new MethodInvoker(delegate ()
                {
                    FormCollection fc = Application.OpenForms;
                    if (fc[formName] != null)
                    {
                        fc[formName].Focus();  // 如果该窗体已经打开非模式窗体则激活该窗口
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }));
            }
            catch (Exception)
            {
            }

            return result;
        }
        /// <summary>
        /// 获取用户选择的节点数据流
        /// </summary>
        private void UpdateMenu(bool isUpdateRemoteNode = true)
        {
            // Throttles node fetches to one per 20 units of Tools.GetTimeStamp. For example, with
            // test_delay_time 100, a call at 115 skips the fetch and a call at 121 fetches.
            int currentTime = Tools.GetTimeStamp();
            if (currentTime - localConfig.test_delay_time > 20)
            {
                //更新节点配置(异步)
                if (isUpdateRemoteNode)
                {
                    if (!NodeApi.GetApiData(localConfig))
                    {
                        PostToUi(delegate ()
                        {
                            VpnIcon.ShowBalloonTip(1000, "", "蓝鲸加速：接口服务器超时，请稍后重试", ToolTipIcon.Warning);
                        });
                    }
                }
                // Stamped even when the fetch failed or was skipped, so a failure also waits out
                // the full interval.
                localConfig.test_delay_time = currentTime;
            }
            //动态渲染菜单
            try
            {
                // The redraw is always posted; RefreshServersMenu itself skips it when the
                // signature has not changed.
                PostToUi(delegate ()
                {
                    //在更新服务器的时候已经加载了节点数据
                    //register, login, logout 最后刷新菜单时更新       
                    RefreshServersMenu();
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 用户信息初始化
        /// </summary>
        private void UpdateUserInfo()
        {
            int currentTime = Tools.GetTimeStamp();
            // Throttles user fetches to one per 60 units of Tools.GetTimeStamp. The stamp is set
            // before the call, so a failed fetch also waits the full interval.
            if (currentTime - localConfig.update_user_time > 60)
            {
                localConfig.update_user_time = currentTime;
                if (!UserApi.GetApiData(localConfig))
                {
                    PostToUi(delegate ()
                    {
                        VpnIcon.ShowBalloonTip(1000, "", "蓝鲸加速：接口服务器超时，请稍后重试", ToolTipIcon.Warning);
                    });
                }
                //更新本地使用率，避免点击充值时的延时太大
                try
                {
                    // The init-data fetch runs as a separate task that is not awaited, so this
                    // method continues right away with the UI update.
                    RunTaskWithToken(() =>
                    {
                        if (!InitApi.GetApiData(localConfig))
                        {
                            PostToUi(delegate ()
                            {
                                VpnIcon.ShowBalloonTip(1000, "", "蓝鲸加速：接口服务器超时，请稍后重试", ToolTipIcon.Warning);
                            });
                        }

                    });
                }
                catch (Exception)
                {

                }
            }
            // Runs on the UI thread after the fetches above. An account that is no longer bound
            // has its VPN closed and gets the token check.
            PostToUi(delegate ()
            {
                if (!IsAccountBound())
                {
                    if (Global.vpnServiceEnabled || localConfig.vpnIsOpen)
                    {
                        CloseVpn(true);
                    }
                    CheckTokenStatus();
                }

                ShowUserInfo();
            });
           
            return;
        }

        /// <summary>
        /// 动态渲染菜单
        /// </summary>
        private void RefreshServersMenu(bool allowVisibleMenuRefresh = false)
        {
            // The signature is built on the calling thread, before switching to the UI thread.
            string nextSignature = BuildServerMenuSignature();
            try
            {
                this.Invoke(new MethodInvoker(delegate ()
                {
                    // An unchanged signature means the drawn list already matches the data, so the
                    // menu is left alone.
                    if (string.Equals(serverMenuSignature, nextSignature, StringComparison.Ordinal))
                    {
                        return;
                    }

                    // While the context menu is on screen the rebuild is put off and flagged, and
                    // it is done the next time the node submenu opens.
                    if (MainNotifyContextMenuStrip.Visible && !allowVisibleMenuRefresh)
                    {
                        Interlocked.Exchange(ref serverMenuRefreshPending, 1);
                        return;
                    }

                    NodeListDefault.DropDownItems.Clear();
                    // The header item has Tag -1, which the click handler ignores, and it is
                    // disabled so it cannot be chosen.
                    ToolStripMenuItem node = new ToolStripMenuItem("官方高速节点(同步时间 " + localConfig.lastUpdateTime + ")")
                    {
                        Enabled = false,
                        Tag = -1
                    };
                    NodeListDefault.DropDownItems.Add(node);

                    NodeListDefault.DropDownItems.Add(new ToolStripSeparator());

                    // Appends one item per node after the header and separator added here.
                    SetDefaultNode();

                    // Recorded only after a full rebuild, so a deferred or failed rebuild is
                    // retried on the next call.
                    serverMenuSignature = nextSignature;
                }));
            }
            catch (Exception)
            {
            }
        }

        internal void LocalConfigChanged(System.Object sender, EventArgs e)
        {
            // Other event-argument types skip the field copy, but the config is still saved below.
            var args = e as UserSettingsEventArgs;
            if(args != null)
            {
                //更新pac
                localConfig.gfw_list_url = args.config.gfw_list_url;
                localConfig.is_local_share = args.config.is_local_share;
                localConfig.socks5_local_port = args.config.socks5_local_port;
                localConfig.is_autostart = args.config.is_autostart;
                // Rebinds the Global address and port from the copied fields before any restart
                // uses them.
                SetNetworkConfig();
                //关闭共享，或者修改了端口需要重启服务
                if (localConfig.vpnIsOpen)
                {
                    // Only the sharing flag and the port affect the local listener, so other
                    // setting changes do not restart the VPN.
                    if (args.localShareChanged || args.portChanged)
                    {
                        SetProxyTypeThenRestartVpn(Global.proxyType);
                    }
                }
            }
            ConfigManager.UpdateConfig(localConfig);
        }

        /// <summary>
        /// Captures everything the node menu shows. For example, a logged-in user on node 2 with
        /// two rows starts "1|2|2", followed by six length-prefixed fields per row.
        /// </summary>
        private string BuildServerMenuSignature()
        {
            StringBuilder signature = new StringBuilder();
            signature.Append(localConfig.user.user_id == 0 ? '0' : '1')
                .Append('|')
                .Append(localConfig.currentNodeConfig.index);

            List<Node> rows = localConfig.nodeData.rows;
            // Missing node data gives a distinct "|null" tail, so it never matches a signature
            // from an empty list, which ends "|0".
            if (rows == null)
            {
                return signature.Append("|null").ToString();
            }

            signature.Append('|')
                .Append(rows.Count);

            foreach (var item in rows)
            {
                AppendSignatureValue(signature, item.node_id.ToString());
                AppendSignatureValue(signature, item.name);
                AppendSignatureValue(signature, item.load_state);
                AppendSignatureValue(signature, item.connect_status);
                AppendSignatureValue(signature, item.server);
                AppendSignatureValue(signature, item.server_port.ToString());
            }

            return signature.ToString();
        }

        /// <summary>
        /// Prefixes each value with its length so that field boundaries cannot shift: "ab","c"
        /// gives "|2:ab|1:c" while "a","bc" gives "|1:a|2:bc". Null is written as "|0:".
        /// </summary>
        private static void AppendSignatureValue(StringBuilder signature, string value)
        {
            value = value ?? "";
            signature.Append('|')
                .Append(value.Length)
                .Append(':')
                .Append(value);
        }
        /// <summary>
        /// 设置默认服务器菜单
        /// </summary>
        private void SetDefaultNode()
        {
            try
            {
                this.Invoke(new MethodInvoker(delegate ()
                {
                    List<ToolStripMenuItem> tsmiList = new List<ToolStripMenuItem>();
                    string nodeText = "";

                    // Missing rows are treated as an empty list, so only the header and separator
                    // remain.
                    List<Node> nodes = localConfig.nodeData.rows != null ? localConfig.nodeData.rows : new List<Node>();
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        Node x = nodes[i];
                        var itemText = x.name + " " + ConfigManager.GetLoadStatusByNodeRowIndex(i, localConfig);
                        // Not logged in takes priority; otherwise any status other than "NORMAL"
                        // marks the node as locked. The click handler applies the same two checks.
                        if(localConfig.user.user_id == 0)
                        {
                            itemText = "[未登录] " + itemText;
                        } else if (localConfig.nodeData.rows[i].connect_status != "NORMAL")
                        {
                            itemText = "[未解锁] " + itemText;
                        }
                        ToolStripMenuItem tsmi = new ToolStripMenuItem(itemText)
                        {
                            Tag = i
                        };
                        if (localConfig.currentNodeConfig.index == i)
                        {
                            tsmi.Checked = true;
                            nodeText = x.name;
                        }
                        tsmiList.Add(tsmi);
                    }
                    // The parent label changes only when a row matches the current index;
                    // otherwise it keeps its previous text.
                    if (!nodeText.Equals(""))
                    {
                        NodeListDefault.Text = "节点 - " + nodeText;
                    }
                    NodeListDefault.DropDownItems.AddRange(tsmiList.ToArray());
                }));
            }
            catch (Exception)
            {
            }
        }

        private void NodeListDefault_DropDownOpening(System.Object sender, EventArgs e)
        {
            // Exchange both reads and clears the deferred flag in one step, so each deferral leads
            // to one rebuild.
            if (Interlocked.Exchange(ref serverMenuRefreshPending, 0) != 0)
            {
                // Passing true lets the rebuild go ahead even though the menu is on screen.
                RefreshServersMenu(true);
            }
        }

        private void TimeLeft_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Tags 101 to 104 are set by ShowUserInfo, and the designer's login item has the
            // string "104", which Convert also parses. An item with no tag converts to 0 and falls
            // to default.
            switch (Convert.ToInt32(e.ClickedItem.Tag))
            {
                case 101:
                    Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.go_recharge);
                    break;
                case 102:
                    CopyInviteText(localConfig.init.app_text.invite_text ?? "https://portal.example/i/invite");
                    break;
                case 103:
                    UserLogout(true);
                    break;
                case 104:
                    Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.go_login_auth);
                    break;
                default: break;
            }
        }

        private void UserLogout(bool showNotice = true)
        {
            // The VPN is closed on the UI thread before anything else, while the old account is
            // still in the config.
            CloseVpnForAccountChange();
            //取消所有任务
            lock (TaskCancelSources) foreach (var item in TaskCancelSources)
            {
                // Cancelling only stops tasks that have not started yet; running ones finish on
                // the old config reference.
                item.Cancel();
            }

            // Read before the config is replaced, for the balloon shown later.
            var email = localConfig.user.email;
            //重新初始化用户登录配置
            LocalConfig newLocalConfig = new LocalConfig()
            {
                proxy_type = localConfig.proxy_type,
                gfw_list_url = localConfig.gfw_list_url,
                is_autostart = localConfig.is_autostart,
                is_local_share = localConfig.is_local_share,
                socks5_local_port = localConfig.socks5_local_port,
            };
            localConfig = newLocalConfig;
            ConfigManager.UpdateConfig(newLocalConfig);
            //更改托盘菜单
            //退出异步执行
            RunTaskWithToken(() =>
            {
                if (showNotice)
                {
                    VpnIcon.ShowBalloonTip(1000, "", "已解除绑定: " + email, ToolTipIcon.Info);
                }
                // The init data is fetched off the UI thread into the config in use (not a reloaded
                // copy, so a change made meanwhile is kept), then the menu and user info are
                // redrawn on it.
                InitApi.GetApiData(localConfig);
                // Saved again after InitApi has written into it.
                ConfigManager.UpdateConfig(localConfig);

                try
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        RefreshServersMenu();
                        ShowUserInfo();
                        // updateConfig is false, so vpnIsOpen is not written again here.
                        CloseVpn(true,updateConfig: false);
                    }));
                }
                catch (Exception)
                {
                }
            });
        }

        private void NodeListDefault_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            //判断是否为节点选择列表
            int index = Convert.ToInt32(e.ClickedItem.Tag);
            // -1 is the disabled header item.
            if (index == -1)
            {
                return;
            }
            //索引合法性判断
            if (index < 0 || index >= localConfig.nodeData.rows.Count)
            {
                return;
            }
            // Without a login, clicking a node opens the login page instead of switching.
            if (localConfig.user.user_id == 0)
            {
                Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.go_login_auth);
                return;
            }
            // A node that is not "NORMAL" sends the user to the recharge page.
            if ("NORMAL" != localConfig.nodeData.rows[index].connect_status)
            {
                Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.go_recharge);
                return;
            }
            // Choosing the node that is already in use, matched by address and port, changes
            // nothing.
            if (localConfig.nodeData.rows[index].server_ip.Equals(localConfig.currentNodeConfig.socks5RemoteAddr)
                && localConfig.nodeData.rows[index].server_port == localConfig.currentNodeConfig.socks5RemotePort)
            {
                return;
            }
            foreach (var item in NodeListDefault.DropDownItems)
            {
                ToolStripMenuItem i = item as ToolStripMenuItem;
                if (i != null)
                {
                    // Moves the checkmark by comparing tags; the header (-1) never matches a valid
                    // index.
                    i.Checked = Convert.ToInt32(i.Tag) == index;
                }
            }

            // Stores the selected node in the config before any restart, so the restart uses it.
            ConfigManager.UpdateCurrentNode(localConfig, index);
            try
            {
                if (localConfig.vpnIsOpen && IsAccountBound())
                {
                    // On this thread, so a failed restart reaches the catch instead of the balloon.
                    VpnService.Restart();
                    VpnIcon.ShowBalloonTip(500, "", "节点成功切换至: \n" + e.ClickedItem.Text, ToolTipIcon.Info);
                }

            }
            catch (Exception ex)
            {
                // The restart error is shown, but the label update and the OpenVpn below still
                // run.
                MessageBox.Show(ex.Message, "蓝鲸加速");
            }

            NodeListDefault.Text = localConfig.nodeData.rows[index].name;
            // In any mode other than DIRECT, OpenVpn runs on a worker; it marshals its TUN prompt
            // to the UI thread.
            if (Global.proxyType != ProxyType.DIRECT)
            {
                RunTaskWithToken(() =>
                {
                    OpenVpn(true);
                });
            }
        }
        private void ShowUserInfo()
        {
            try
            {
                // Rebuilds the account submenu each time. The tags 101 to 104 added here are the
                // cases handled in TimeLeft_DropDownItemClicked.
                this.Invoke(new MethodInvoker(delegate ()
                {
                    // A positive user id shows the account's time, traffic and actions; otherwise
                    // a zeroed view with only the login entry is shown.
                    if (localConfig.user.user_id > 0)
                    {
                        TimeLeft.Text = "剩余时长: " + localConfig.user.vip_time_text;
                        VolumeLeft.Text = "剩余流量: " + localConfig.user.flow_cycle_left_text;
                        VolumeLeft.Tag = 101;  //锚点
                        TimeLeft.DropDownItems.Clear();
                        TimeLeft.DropDownItems.Add(new ToolStripMenuItem(localConfig.user.email) { Enabled = false });
                        TimeLeft.DropDownItems.Add(new ToolStripSeparator());
                        TimeLeft.DropDownItems.Add(new ToolStripMenuItem("剩余时长: " + localConfig.user.vip_time_text) { Tag = 101 });
                        TimeLeft.DropDownItems.Add(new ToolStripMenuItem("免费获取时长 (复制邀请链接)") { Tag = 102 });
                        TimeLeft.DropDownItems.Add(new ToolStripSeparator());
                        TimeLeft.DropDownItems.Add(new ToolStripMenuItem("解除绑定") { Tag = 103 });
                    }
                    else
                    {
                        TimeLeft.Text = "剩余时长: 0分钟";
                        TimeLeft.DropDownItems.Clear();
                        TimeLeft.DropDownItems.Add(new ToolStripMenuItem("注册/登录账号") { Tag = 104 });
                        VolumeLeft.Text = "剩余流量: 0M";
                        VolumeLeft.Tag = 101;
                    }
                }));
            }
            catch (Exception)
            {

            }
        }

        private void VolumeLeft_Click(object sender, EventArgs e)
        {
            Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.go_recharge);
        }

        /// <summary>
        /// 打开服务
        /// </summary>
        private void OpenVpn(bool hideTip)
        {
            // Without a bound account the VPN is kept closed, and a tip is shown only when asked
            // for.
            if (!IsAccountBound())
            {
                CloseVpn(true);
                if (!hideTip)
                    VpnIcon.ShowBalloonTip(1000, "", "模式已选择，请先绑定账号后再启动 VPN。", ToolTipIcon.Info);
                return;
            }

            // Stops here when a TUN-based mode is selected and the service is missing and not
            // installed.
            if (!EnsureTunServiceForSelectedMode())
            {
                CloseVpn(true);
                return;
            }

            // If the service is already enabled, only the icon, the tip and the saved status are
            // updated.
            if (!Global.vpnServiceEnabled)
            {
                try
                {
                    VpnService.Restart();
                    Global.vpnServiceEnabled = true;
                }
                catch (Exception exc)
                {
                    Tools.SaveLog(exc.Message, exc);
                    // On a start failure the mode becomes DIRECT, so the menu and the config no
                    // longer claim a VPN mode.
                    SwitchToVpnOff(true);
                    MessageBox.Show("代理启动失败，已切换为“关闭 VPN”。\n\n" + exc.Message, "蓝鲸加速", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            VpnIcon.Icon = openIcon;
            if (!hideTip)
                VpnIcon.ShowBalloonTip(1000, "", "蓝鲸加速：已开启", ToolTipIcon.Info);

            // Saves vpnIsOpen = true, which Load reads on the next start.
            UpdateConfigVpnStatus(true);
        }
        /// <summary>
        /// 关闭服务
        /// </summary>
        private void CloseVpn(bool firstStart, bool updateConfig = true)
        {
            // The flag is cleared before the processes stop, so the status label reads "closed" at
            // once.
            Global.vpnServiceEnabled = false;
            VpnService.StopAll();

            VpnIcon.Icon = closeIcon;
            // Despite its name, firstStart only suppresses the "closed" balloon.
            if (!firstStart)
                VpnIcon.ShowBalloonTip(1000, "", "蓝鲸加速：已关闭", ToolTipIcon.Warning);

            // When true, the whole localConfig is saved, including any proxy_type set just before.
            if (updateConfig)
            {
                UpdateConfigVpnStatus(false);
            }
        }

        /// <summary>
        /// 更新本地配置模板中的VPN服务状态
        /// </summary>
        /// <param name="status"></param>
        private void UpdateConfigVpnStatus(bool status)
        {
            localConfig.vpnIsOpen = status;
            ConfigManager.UpdateConfig(localConfig);
        }

        private bool IsAccountBound()
        {
            return IsAccountBound(localConfig);
        }

        private static bool IsAccountBound(LocalConfig config)
        {
            // All three must hold: a config exists, the user id is positive and the token is
            // valid.
            return config != null && config.user.user_id > 0 && config.tokenIsValid;
        }

        private static bool RequiresTunService(ProxyType type)
        {
            // RULE, TUN and PAC_SKIP_CN need the TUN service; DIRECT, MANUAL and GLOBAL do not.
            return type == ProxyType.RULE || type == ProxyType.TUN || type == ProxyType.PAC_SKIP_CN;
        }

        private bool EnsureTunServiceForSelectedMode()
        {
            if (!RequiresTunService(localConfig.proxy_type))
            {
                return true;
            }

            // From a worker thread the install prompt is run on the UI thread, and the call waits
            // for its answer.
            if (this.InvokeRequired)
            {
                bool isReady = false;
                this.Invoke(new MethodInvoker(delegate ()
                {
                    isReady = TunServiceManager.PromptAndInstall(this);
                }));
                return isReady;
            }

            return TunServiceManager.PromptAndInstall(this);
        }
        private void CloseVpnForAccountChange()
        {
            // UserLogout can run on a pool thread (see CheckTokenStatus), and CloseVpn updates
            // tray controls, so it is marshalled when needed.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate ()
                {
                    CloseVpn(true);
                }));
            }
            else
            {
                CloseVpn(true);
            }
        }
        private void StopAllProcess()
        {
            //让客户端更快退出
            List<Task> tasks = new List<Task>();
            //关闭vpn服务线程
            tasks.Add(Task.Run(() => 
            {
                // Stopping the VPN runs on a pool thread while the cancels below happen; WaitAll
                // then blocks until the stop finishes.
                VpnService.StopAll();
            }));

            //取消所有任务
            lock (TaskCancelSources) foreach (var item in TaskCancelSources)
            {
                item.Cancel();
            }

            Task.WaitAll(tasks.ToArray());
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close only hides the form, so the tray keeps running; other close reasons
            // proceed normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
                this.VpnIcon.Visible = true;
                this.Hide();
            }
        }

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("确认退出 蓝鲸加速 吗？", "蓝鲸加速", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Processes are stopped and the icon hidden before the forced exit, so no stale
                // tray icon remains.
                StopAllProcess();
                VpnIcon.Visible = false;
                Close();
                Dispose();
                Environment.Exit(Environment.ExitCode);
            }
        }

        private void UninstallTunServiceItem_Click(object sender, EventArgs e)
        {
            if (!TunServiceManager.IsInstalled())
            {
                MessageBox.Show("TUN 服务尚未安装。", "蓝鲸加速", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show("卸载 TUN 服务会关闭当前 VPN 连接，并需要管理员权限。\n\n确认卸载吗？", "蓝鲸加速", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            // Switching to DIRECT first stops the VPN and saves the mode, and it stays DIRECT even
            // if the uninstall prompt then fails.
            SwitchToVpnOff(true);
            if (TunServiceManager.PromptAndUninstall(this))
            {
                // Also re-checked in the menu's Opening handler.
                UninstallTunServiceItem.Enabled = false;
                MessageBox.Show("TUN 服务已成功卸载。", "蓝鲸加速", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void EditRulesItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Creates the rules file if it is missing, so the editor never opens a nonexistent
                // path.
                TunServiceManager.EnsureRulesFile();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "notepad.exe";
                // Quoted so that a path with spaces stays one argument.
                startInfo.Arguments = "\"" + TunServiceManager.RulesPath + "\"";
                startInfo.UseShellExecute = true;
                // The Process handle is released at once; the editor is not waited for.
                using (Process p = Process.Start(startInfo))
                {
                }
            }
            catch (Exception ex)
            {
                Tools.SaveLog("打开 rules.yaml 失败", ex);
                MessageBox.Show("无法打开规则文件：\n" + ex.Message, "蓝鲸加速", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// 点击打开界面化配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainNotifyIcon_Click(object sender, EventArgs e)
        {
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }
        private void MainNotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            //采用自定义托盘菜单
            if (e.Button == MouseButtons.Left)
            {
                //使用托盘菜单代替
                MainView.ShowMenu(this);
            }
        }

        private void ProxyModeDirectItem_Click(object sender, EventArgs e)
        {
            SwitchToVpnOff(false);
        }

        private void SwitchToVpnOff(bool hideTip)
        {
            // Sets the DIRECT checkmark by hand, because CloseVpn does not touch the mode items.
            UncheckAllProxyMode();
            ProxyModeDirectItem.Checked = true;
            localConfig.proxy_type = ProxyType.DIRECT;
            Global.proxyType = ProxyType.DIRECT;
            // CloseVpn saves the whole config, which also persists the DIRECT proxy_type set
            // above.
            CloseVpn(hideTip);
        }
        /// <summary>
        /// 以规则模式启动xray终端普通模式是全局模式，重启服务注入pac生成规则代理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProxyModeRuleItem_Click(object sender, EventArgs e)
        {
            UncheckAllProxyMode();
            ProxyModeRuleItem.Checked = true;
            TryActivateProxyMode(ProxyType.RULE);
        }

        /// <summary>
        /// 以规则模式启动xray终端普通模式是全局模式，重启服务注入pac生成规则代理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProxyModeSkipCnItem_Click(object sender, EventArgs e)
        {
            UncheckAllProxyMode();
            ProxyModeSkipCnItem.Checked = true;
            TryActivateProxyMode(ProxyType.PAC_SKIP_CN);
        }
        private void ProxyModeGlobalItem_Click(object sender, EventArgs e)
        {
            UncheckAllProxyMode();
            ProxyModeGlobalItem.Checked = true;
            // The "global" item maps to TUN, the same mapping Load applies to old GLOBAL configs.
            TryActivateProxyMode(ProxyType.TUN);
        }

        private void ProxyModeManualItem_Click(object sender, EventArgs e)
        {
            UncheckAllProxyMode();
            ProxyModeManualItem.Checked = true;
            TryActivateProxyMode(ProxyType.MANUAL);
        }

        private void TryActivateProxyMode(ProxyType type)
        {
            // Saved before the checks, so the chosen mode is kept even when the VPN cannot start.
            SaveProxyModeSelection(type);
            if (!IsAccountBound())
            {
                CloseVpn(true);
                VpnIcon.ShowBalloonTip(1000, "", "模式已选择，请先绑定账号后再启动 VPN。", ToolTipIcon.Info);
                return;
            }

            if (RequiresTunService(type) && !TunServiceManager.PromptAndInstall(this))
            {
                CloseVpn(true);
                return;
            }

            try
            {
                // A running service is restarted to pick up the new mode; a stopped one goes
                // through OpenVpn, which handles its own errors.
                if (Global.vpnServiceEnabled)
                {
                    VpnService.Restart();
                }
                else
                {
                    OpenVpn(false);
                }
            }
            catch (Exception exc)
            {
                Tools.SaveLog(exc.Message, exc);
                // On a restart failure the VPN is closed, but the chosen mode stays saved.
                CloseVpn(true);
                MessageBox.Show("代理启动失败，VPN 已关闭。\n\n" + exc.Message, "蓝鲸加速", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 设置代理类型并重启VPN
        /// </summary>
        /// <param name="type"></param>
        public void SetProxyTypeThenRestartVpn(ProxyType type)
        {
            // Called from LocalConfigChanged; a stopped service is not started here.
            SaveProxyModeSelection(type);
            if (!IsAccountBound())
            {
                CloseVpn(true);
                return;
            }

            if (Global.vpnServiceEnabled)
            {
                VpnService.Restart();
            }
        }

        private void SaveProxyModeSelection(ProxyType type)
        {
            // The config is saved before Global.proxyType changes, and the restart callers run
            // only after both.
            localConfig.proxy_type = type;
            ConfigManager.UpdateConfig(localConfig);
            Global.proxyType = type;
        }

        private void ApplyProxyModeSelectionFromConfig()
        {
            // A stored value of 0 keeps the current Global.proxyType, and the result is written
            // back to Global.
            ProxyType selectedType = localConfig.proxy_type == 0 ? Global.proxyType : localConfig.proxy_type;
            Global.proxyType = selectedType;
            UncheckAllProxyMode();
            ProxyModeDirectItem.Checked = selectedType == ProxyType.DIRECT;
            ProxyModeRuleItem.Checked = selectedType == ProxyType.RULE;
            ProxyModeGlobalItem.Checked = selectedType == ProxyType.TUN;
            ProxyModeManualItem.Checked = selectedType == ProxyType.MANUAL;
            ProxyModeSkipCnItem.Checked = selectedType == ProxyType.PAC_SKIP_CN;

            // A DIRECT selection closes any VPN still running or still marked open.
            if (selectedType == ProxyType.DIRECT && (Global.vpnServiceEnabled || localConfig.vpnIsOpen))
            {
                CloseVpn(true);
            }
        }

        /// <summary>
        /// 取消代理选中
        /// </summary>
        private void UncheckAllProxyMode()
        {
            ProxyModeDirectItem.Checked = false;
            ProxyModeRuleItem.Checked = false;
            ProxyModeGlobalItem.Checked = false;
            ProxyModeManualItem.Checked = false;
            ProxyModeSkipCnItem.Checked = false;
        }

        private void CopyInviteTextItem_Click(object sender, EventArgs e)
        {
            CopyInviteText(localConfig.init.app_text.invite_text??"https://portal.example/i/invite");
        }

        private void CopyInviteText(string text)
        {
            // The text is copied and then confirmed with a balloon.
            Tools.SetClipboardData(text);
            VpnIcon.ShowBalloonTip(1000, "", "已复制内容到剪切板", ToolTipIcon.Info);
        }

        private void SetTelegramProxyItem_Click(object sender, EventArgs e)
        {
            // Builds a socks link with the loopback address, the current local port and empty
            // credentials, and hands it to the shell.
            Tools.OpenUrlByExplorer("tg://socks?server=127.0.0.1&port=" + Global.socks5LocalPort.ToString() + "&user=&pass=");
        }
        /// <summary>
        /// 设置选项窗口化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemSettingItem_Click(object sender, EventArgs e)
        {
            // Opens a new modal settings form only when none is open; the form is disposed after
            // ShowDialog returns.
            if (!RunFormOnce("UserSettings"))
            {
                UserSettings UserSettingForm = new UserSettings(this);
                UserSettingForm.ShowDialog();
                UserSettingForm.Dispose();
            }
        }

        private void CheckUpgradeItem_Click(object sender, EventArgs e)
        {
            Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.go_download);
        }

        private void VisitWebsiteItem_Click(object sender, EventArgs e)
        {
            Tools.OpenUrlByExplorer(localConfig.init.app_h5_pages.main_site);
        }
        /// <summary>
        /// Starts true and is then kept in step by the node dropdown's Opened and Closed events;
        /// only the wheel handler reads it.
        /// </summary>
        private bool IsServerMenuStripOpen = true;
        private void NodeListDefault_DropDownClosed(object sender, EventArgs e)
        {
            IsServerMenuStripOpen = false;
        }

        private void NodeListDefault_DropDownOpened(object sender, EventArgs e)
        {
            IsServerMenuStripOpen = true;
            // Gives the dropdown focus so that the key moves from the wheel handler act on the
            // node list.
            NodeListDefault.DropDown.Focus();
        }

        private void DropDown_MouseWheel(object sender, MouseEventArgs e)
        {
            if (IsServerMenuStripOpen)
            {
                // A positive Delta (wheel up) calls Keyboard.KeyUp; zero or negative calls
                // Keyboard.KeyDown.
                if (e.Delta > 0)
                    Keyboard.KeyUp();
                else
                    Keyboard.KeyDown();
            }
        }

        /// <summary>
        /// Pending tasks are cancelled on every call, including finalizer-driven ones, before the
        /// components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //取消所有托盘任务
            lock (TaskCancelSources) foreach (var item in TaskCancelSources)
            {
                item.Cancel();
            }
            if (disposing && (components != null))
            {
                isReleased = true;
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// Builds the tray menu in the order it is shown and wires its handlers. The form is
        /// borderless, kept off the taskbar and starts minimized.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            VpnIcon = new System.Windows.Forms.NotifyIcon(components);
            MainNotifyContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            VpnStatusTitleItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparatorStatus = new System.Windows.Forms.ToolStripSeparator();
            ProxyModeDirectItem = new System.Windows.Forms.ToolStripMenuItem();
            ProxyModeRuleItem = new System.Windows.Forms.ToolStripMenuItem();
            ProxyModeSkipCnItem = new System.Windows.Forms.ToolStripMenuItem();
            ProxyModeGlobalItem = new System.Windows.Forms.ToolStripMenuItem();
            ProxyModeManualItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            NodeListDefault = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            TimeLeft = new System.Windows.Forms.ToolStripMenuItem();
            RegOrLoginItem = new System.Windows.Forms.ToolStripMenuItem();
            VolumeLeft = new System.Windows.Forms.ToolStripMenuItem();
            CopyInviteTextItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            SetTelegramProxyItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            EditRulesItem = new System.Windows.Forms.ToolStripMenuItem();
            SystemSettingItem = new System.Windows.Forms.ToolStripMenuItem();
            CheckUpgradeItem = new System.Windows.Forms.ToolStripMenuItem();
            VisitWebsiteItem = new System.Windows.Forms.ToolStripMenuItem();
            UninstallTunServiceItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparatorMaintenance = new System.Windows.Forms.ToolStripSeparator();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            ExitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            MainNotifyContextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // VpnIcon
            // 
            VpnIcon.ContextMenuStrip = MainNotifyContextMenuStrip;
            VpnIcon.Icon = (System.Drawing.Icon)resources.GetObject("VpnIcon.Icon");
            VpnIcon.Text = "蓝鲸加速";
            VpnIcon.Visible = true;
            VpnIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(MainNotifyIcon_MouseClick);
            // 
            // MainNotifyContextMenuStrip
            // 
            MainNotifyContextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            MainNotifyContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { VpnStatusTitleItem, toolStripSeparatorStatus, ProxyModeDirectItem, ProxyModeRuleItem, ProxyModeSkipCnItem, ProxyModeGlobalItem, ProxyModeManualItem, toolStripSeparator3, NodeListDefault, toolStripSeparator5, TimeLeft, VolumeLeft, CopyInviteTextItem, toolStripSeparator6, SetTelegramProxyItem, toolStripSeparator7, EditRulesItem, UninstallTunServiceItem, toolStripSeparatorMaintenance, SystemSettingItem, CheckUpgradeItem, VisitWebsiteItem, toolStripSeparator1, ExitToolStripMenuItem });
            MainNotifyContextMenuStrip.Name = "MainNotifyContextMenuStrip";
            MainNotifyContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            MainNotifyContextMenuStrip.Size = new System.Drawing.Size(269, 464);
            MainNotifyContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(MainNotifyContextMenuStrip_Opening);
            // 
            // VpnStatusTitleItem
            // 
            VpnStatusTitleItem.Enabled = false;
            VpnStatusTitleItem.Name = "VpnStatusTitleItem";
            VpnStatusTitleItem.Size = new System.Drawing.Size(268, 22);
            VpnStatusTitleItem.Text = "蓝鲸加速：已关闭";
            // 
            // toolStripSeparatorStatus
            // 
            toolStripSeparatorStatus.Name = "toolStripSeparatorStatus";
            toolStripSeparatorStatus.Size = new System.Drawing.Size(265, 6);
            // 
            // ProxyModeDirectItem
            // 
            ProxyModeDirectItem.Name = "ProxyModeDirectItem";
            ProxyModeDirectItem.Size = new System.Drawing.Size(268, 22);
            ProxyModeDirectItem.Text = "关闭 VPN";
            ProxyModeDirectItem.Click += new System.EventHandler(ProxyModeDirectItem_Click);
            // 
            // ProxyModeRuleItem
            // 
            ProxyModeRuleItem.Checked = true;
            ProxyModeRuleItem.CheckState = System.Windows.Forms.CheckState.Checked;
            ProxyModeRuleItem.Name = "ProxyModeRuleItem";
            ProxyModeRuleItem.Size = new System.Drawing.Size(268, 22);
            ProxyModeRuleItem.Text = "规则模式";
            ProxyModeRuleItem.Click += new System.EventHandler(ProxyModeRuleItem_Click);
            // 
            // ProxyModeSkipCnItem
            // 
            ProxyModeSkipCnItem.Name = "ProxyModeSkipCnItem";
            ProxyModeSkipCnItem.Size = new System.Drawing.Size(268, 22);
            ProxyModeSkipCnItem.Text = "绕过大陆IP模式";
            ProxyModeSkipCnItem.Click += new System.EventHandler(ProxyModeSkipCnItem_Click);
            // 
            // ProxyModeGlobalItem
            // 
            ProxyModeGlobalItem.Name = "ProxyModeGlobalItem";
            ProxyModeGlobalItem.Size = new System.Drawing.Size(268, 22);
            ProxyModeGlobalItem.Text = "全局模式";
            ProxyModeGlobalItem.Click += new System.EventHandler(ProxyModeGlobalItem_Click);
            // 
            // ProxyModeManualItem
            // 
            ProxyModeManualItem.Name = "ProxyModeManualItem";
            ProxyModeManualItem.Size = new System.Drawing.Size(268, 22);
            ProxyModeManualItem.Text = "手动模式";
            ProxyModeManualItem.Click += new System.EventHandler(ProxyModeManualItem_Click);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(265, 6);
            // 
            // NodeListDefault
            // 
            NodeListDefault.Name = "NodeListDefault";
            NodeListDefault.DropDownOpening += new System.EventHandler(NodeListDefault_DropDownOpening);
            NodeListDefault.Size = new System.Drawing.Size(268, 22);
            NodeListDefault.Text = "默认节点";
            NodeListDefault.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            NodeListDefault.DropDownClosed += new System.EventHandler(NodeListDefault_DropDownClosed);
            NodeListDefault.DropDownOpened += new System.EventHandler(NodeListDefault_DropDownOpened);
            NodeListDefault.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(NodeListDefault_DropDownItemClicked);
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new System.Drawing.Size(265, 6);
            // 
            // TimeLeft
            // 
            TimeLeft.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { RegOrLoginItem });
            TimeLeft.Name = "TimeLeft";
            TimeLeft.Size = new System.Drawing.Size(268, 22);
            TimeLeft.Text = "剩余：0分钟";
            TimeLeft.DropDownItemClicked += TimeLeft_DropDownItemClicked;
            //
            // RegOrLoginItem
            //
            RegOrLoginItem.Name = "RegOrLoginItem";
            RegOrLoginItem.Size = new System.Drawing.Size(153, 22);
            RegOrLoginItem.Tag = "104";
            RegOrLoginItem.Text = "注册/登录账号";
            // 
            // VolumeLeft
            // 
            VolumeLeft.Name = "VolumeLeft";
            VolumeLeft.Size = new System.Drawing.Size(268, 22);
            VolumeLeft.Text = "剩余流量 : 0M";
            VolumeLeft.Click += new System.EventHandler(VolumeLeft_Click);
            // 
            // CopyInviteTextItem
            // 
            CopyInviteTextItem.Name = "CopyInviteTextItem";
            CopyInviteTextItem.Size = new System.Drawing.Size(268, 22);
            CopyInviteTextItem.Text = "获取免费时长（点击复制邀请链接）";
            CopyInviteTextItem.Click += CopyInviteTextItem_Click;
            // 
            // toolStripSeparator6
            // 
            toolStripSeparator6.Name = "toolStripSeparator6";
            toolStripSeparator6.Size = new System.Drawing.Size(265, 6);
            // 
            // SetTelegramProxyItem
            // 
            SetTelegramProxyItem.Name = "SetTelegramProxyItem";
            SetTelegramProxyItem.Size = new System.Drawing.Size(268, 22);
            SetTelegramProxyItem.Text = "设置代理到Telegram";
            SetTelegramProxyItem.Click += new System.EventHandler(SetTelegramProxyItem_Click);
            // 
            // toolStripSeparator7
            // 
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new System.Drawing.Size(265, 6);
            // 
            // EditRulesItem
            // 
            EditRulesItem.Name = "EditRulesItem";
            EditRulesItem.Size = new System.Drawing.Size(268, 22);
            EditRulesItem.Text = "编辑分流规则";
            EditRulesItem.Click += new System.EventHandler(EditRulesItem_Click);
            // 
            // SystemSettingItem
            // 
            SystemSettingItem.Name = "SystemSettingItem";
            SystemSettingItem.Size = new System.Drawing.Size(268, 22);
            SystemSettingItem.Text = "系统设置";
            SystemSettingItem.Click += SystemSettingItem_Click;
            // 
            // CheckUpgradeItem
            // 
            CheckUpgradeItem.Name = "CheckUpgradeItem";
            CheckUpgradeItem.Size = new System.Drawing.Size(268, 22);
            CheckUpgradeItem.Text = "检查更新";
            CheckUpgradeItem.Click += new System.EventHandler(CheckUpgradeItem_Click);
            // 
            // VisitWebsiteItem
            // 
            VisitWebsiteItem.Name = "VisitWebsiteItem";
            VisitWebsiteItem.Size = new System.Drawing.Size(268, 22);
            VisitWebsiteItem.Text = "访问官网";
            VisitWebsiteItem.Click += new System.EventHandler(VisitWebsiteItem_Click);
            // 
            // UninstallTunServiceItem
            // 
            UninstallTunServiceItem.Name = "UninstallTunServiceItem";
            UninstallTunServiceItem.Size = new System.Drawing.Size(268, 22);
            UninstallTunServiceItem.Text = "卸载 TUN 服务";
            UninstallTunServiceItem.Click += new System.EventHandler(UninstallTunServiceItem_Click);
            // 
            // toolStripSeparatorMaintenance
            // 
            toolStripSeparatorMaintenance.Name = "toolStripSeparatorMaintenance";
            toolStripSeparatorMaintenance.Size = new System.Drawing.Size(265, 6);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(265, 6);
            // 
            // ExitToolStripMenuItem
            // 
            ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
            ExitToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            ExitToolStripMenuItem.Text = "退出";
            ExitToolStripMenuItem.Click += new System.EventHandler(ExitToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(375, 600);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MainForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "MainForm";
            WindowState = System.Windows.Forms.FormWindowState.Minimized;
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(MainForm_FormClosing);
            Load += new System.EventHandler(MainForm_Load);
            MainNotifyContextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }
        private System.Windows.Forms.ToolStripMenuItem ExitToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip MainNotifyContextMenuStrip;
        /// <summary>
        /// Public so that code outside the form can show balloons on the tray icon.
        /// </summary>
        public System.Windows.Forms.NotifyIcon VpnIcon;
        private System.Windows.Forms.ToolStripMenuItem ProxyModeDirectItem;
        private System.Windows.Forms.ToolStripMenuItem ProxyModeManualItem;
        private System.Windows.Forms.ToolStripMenuItem ProxyModeRuleItem;
        private System.Windows.Forms.ToolStripMenuItem ProxyModeGlobalItem;
        private System.Windows.Forms.ToolStripMenuItem CheckUpgradeItem;
        private System.Windows.Forms.ToolStripMenuItem VpnStatusTitleItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorStatus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorMaintenance;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem NodeListDefault;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem TimeLeft;
        private System.Windows.Forms.ToolStripMenuItem VolumeLeft;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem CopyInviteTextItem;
        private System.Windows.Forms.ToolStripMenuItem ProxyModeSkipCnItem;
        private System.Windows.Forms.ToolStripMenuItem RegOrLoginItem;
        private System.Windows.Forms.ToolStripMenuItem SetTelegramProxyItem;
        private System.Windows.Forms.ToolStripMenuItem EditRulesItem;
        private System.Windows.Forms.ToolStripMenuItem SystemSettingItem;
        private System.Windows.Forms.ToolStripMenuItem VisitWebsiteItem;
        private System.Windows.Forms.ToolStripMenuItem UninstallTunServiceItem;
        #endregion


    }
}
