/*
 * Drives a MainForm's tray menu by calling PerformClick on its non-public items, and checks the
 * effects through what Harness records: texts of boxes and balloons, lines written by the
 * recording scripts, config files, requests to the Python server and VpnService's core process.
 * Most tests bind the "free-token" account before starting the form so it loads the account and
 * node list. Clicks run their handlers synchronously, so many asserts follow a click directly;
 * work that finishes later is awaited with WaitFor.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalnoVia.App.Model;
using DalnoVia.Business;
using DalnoVia.Component;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    public class MenuTests : AppTest
    {
        /// <summary>
        /// Binding first matters: the form reads the stored account and nodes when it is built.
        /// </summary>
        private MainForm StartBound()
        {
            Harness.Bind("free-token");
            return Start();
        }

        private static ToolStripItem Entry(ToolStripMenuItem menu, string text)
        {
            // First item whose text contains the fragment; throws if there is none.
            return menu.DropDownItems.Cast<ToolStripItem>().First(i => i.Text.Contains(text));
        }

        private static Process Core()
        {
            // VpnService's static core field, or null when no core has been started since the last
            // stop.
            return Harness.Field<Process>(typeof(VpnService), "core");
        }

        private static void AssertShownAndSaved(MainForm form, string icon, bool open, ProxyType mode)
        {
            // Compares by reference with MainForm's static icon field, then reads the config back
            // from disk so what was saved is checked, not only the form's state.
            Assert.Same(Harness.Field<Icon>(typeof(MainForm), icon), form.VpnIcon.Icon);
            LocalConfig stored = ConfigManager.GetConfig();
            Assert.Equal(open, stored.vpnIsOpen);
            Assert.Equal(mode, stored.proxy_type);
        }

        [Fact]
        public void ManualModeRunsTheCoreOnTheSettingsPort()
        {
            MainForm form = StartBound();

            Item(form, "ProxyModeManualItem").PerformClick();

            Assert.False(Core().HasExited);
            // 1080 is the socks port Reset sets; 1081 is one above it, the same socks+1 rule
            // SettingsTests shows for the HTTP port; loopback because local sharing is off.
            Assert.Contains("listen '127.0.0.1' mixed-port 1080 port 1081, tun off, proxy 127.0.0.1:20001", Harness.Config("ww_mihomo.log"));
            AssertShownAndSaved(form, "openIcon", true, ProxyType.MANUAL);
        }

        [Fact]
        public void CloseVpnStopsTheCoreAndIsSaved()
        {
            MainForm form = StartBound();
            Item(form, "ProxyModeManualItem").PerformClick();
            // Kept so the test can check this very process after the switch to direct.
            Process core = Core();

            Item(form, "ProxyModeDirectItem").PerformClick();

            Assert.True(core.HasExited);
            // Leaving the VPN rewrites tun-service.state to start with "disabled ".
            Assert.StartsWith("disabled ", Harness.Config("tun-service.state"));
            AssertShownAndSaved(form, "closeIcon", false, ProxyType.DIRECT);
        }

        [Fact]
        public void TitleNamesTheRunningMode()
        {
            MainForm form = StartBound();
            Item(form, "ProxyModeManualItem").PerformClick();
            // The title item's text is checked after OpenMenu, since opening the menu runs the
            // refresh.
            OpenMenu(form);
            Assert.Equal("蓝鲸加速：手动模式", Item(form, "VpnStatusTitleItem").Text);

            Item(form, "ProxyModeDirectItem").PerformClick();
            OpenMenu(form);
            Assert.Equal("蓝鲸加速：已关闭", Item(form, "VpnStatusTitleItem").Text);
        }

        [Fact]
        public void TunModeNeedsABoundAccountAndTheService()
        {
            // Started with no account bound, so the rule mode item stops at the bind prompt.
            MainForm form = Start();
            Item(form, "ProxyModeRuleItem").PerformClick();
            Assert.True(Harness.WaitFor(() => Harness.Seen("请先绑定账号")));

            Harness.Bind("free-token");
            // The form loaded its config before Bind, so the stored one is copied into
            // MainForm.localConfig for the next click to see the account.
            MainForm.localConfig = ConfigManager.GetConfig();
            // No declines the install question, so nothing starts, the VPN stays closed and
            // mihomo-tun.yaml is never written (Config returns "" for a missing file).
            Harness.Answer = DialogResult.No;
            Item(form, "ProxyModeRuleItem").PerformClick();
            Assert.True(Harness.Seen("是否现在安装？"));
            Assert.False(ConfigManager.GetConfig().vpnIsOpen);
            Assert.Equal("", Harness.Config("mihomo-tun.yaml"));
        }

        [Fact]
        public void NodeListBeforeLoginIsTaggedAndOpensTheLoginPage()
        {
            // A node list fetched with no login, so the nodes come back tagged as needing one.
            LocalConfig config = ConfigManager.InitConfig(null);
            NodeApi.GetApiData(config);
            ConfigManager.UpdateConfig(config);
            MainForm form = Start();
            ToolStripMenuItem nodes = Item(form, "NodeListDefault");

            Assert.StartsWith("官方高速节点(同步时间 ", nodes.DropDownItems[0].Text);
            Assert.Equal("[未登录] 东京 01 空闲", nodes.DropDownItems[2].Text);
            // Clicking a node before login opens the login page rather than selecting it.
            nodes.DropDownItems[2].PerformClick();
            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("/login/auth")));
        }

        [Fact]
        public void NodeListUnlocksFreeNodesAndChoosingOneRestartsOnlyAnOpenVpn()
        {
            MainForm form = StartBound();
            ToolStripMenuItem nodes = Item(form, "NodeListDefault");
            // With the VPN off, choosing a node only saves it: no core, the closed icon, and
            // nothing saved as open.
            Entry(nodes, "新加坡 02 拥挤").PerformClick();
            Harness.Pump(500);
            Assert.False(Harness.Config("tun-service.state").StartsWith("enabled"));
            Assert.Null(Core());
            AssertShownAndSaved(form, "closeIcon", false, 0);

            Item(form, "ProxyModeManualItem").PerformClick();
            // A locked node opens the recharge page instead of switching.
            Entry(nodes, "[未解锁] 洛杉矶 VIP 正常").PerformClick();
            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("/recharge")));
            Process core = Core();
            // The node chosen earlier is chosen again: the same core process stays, so reselecting
            // the current node does not restart.
            Entry(nodes, "新加坡 02 拥挤").PerformClick();
            Harness.Pump(500);
            Assert.Same(core, Core());

            // A different node while the VPN is open restarts the core on it, saves its index and
            // puts its name on the submenu.
            Entry(nodes, "东京 01 空闲").PerformClick();
            Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("proxy 127.0.0.1:20001")));
            Assert.Equal(0, ConfigManager.GetConfig().currentNodeConfig.index);
            Assert.Equal("东京 01", nodes.Text);
        }

        [Fact]
        public void AccountSubmenuOpensRechargeCopiesInviteAndUnbinds()
        {
            MainForm form = StartBound();
            ToolStripMenuItem account = Item(form, "TimeLeft");
            // Once bound, the account submenu's first entry shows the account email.
            Assert.Equal("free@dalnovia.example", account.DropDownItems[0].Text);

            Entry(account, "剩余时长: 1天2小时").PerformClick();
            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("/recharge")));
            Entry(account, "免费获取时长").PerformClick();
            // The invite link is built on Harness.Root, the address the program's API calls go to.
            Assert.Equal("Join DalnoVia with my invite: " + Harness.Root + "/invite?code=A1B2", Clipboard.GetText());

            Entry(account, "解除绑定").PerformClick();
            // Unbinding shows a message, turns the first entry back into the login entry and
            // clears the stored user id to 0.
            Assert.True(Harness.WaitFor(() => Harness.Seen("已解除绑定: free@dalnovia.example") && account.DropDownItems[0].Text == "注册/登录账号"));
            Assert.Equal(0, ConfigManager.GetConfig().user.user_id);
            account.DropDownItems[0].PerformClick();
            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("/login/auth")));
        }

        [Theory]
        [InlineData("VolumeLeft", "/recharge")]
        [InlineData("SetTelegramProxyItem", "tg://socks?server=127.0.0.1&port=1080")]
        [InlineData("CheckUpgradeItem", "/download")]
        [InlineData("VisitWebsiteItem", "ROOT/\n")]
        public void MenuLinksOpenTheirPages(string item, string url)
        {
            MainForm form = StartBound();

            Item(form, item).PerformClick();

            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains(url.Replace("ROOT", Harness.Root))));
        }

        [Fact]
        public void FreeTimeItemCopiesTheInviteText()
        {
            MainForm form = StartBound();

            Item(form, "CopyInviteTextItem").PerformClick();

            Assert.Equal("Join DalnoVia with my invite: " + Harness.Root + "/invite?code=A1B2", Clipboard.GetText());
            Assert.True(Harness.WaitFor(() => Harness.Seen("已复制内容到剪切板")));
        }

        [Fact]
        public void EditRulesCreatesRulesYamlAndOpensItInNotepad()
        {
            // Deleted first so the click has to create the rules file itself.
            File.Delete(TunServiceManager.RulesPath);
            MainForm form = Start();

            Item(form, "EditRulesItem").PerformClick();

            Assert.Contains("MATCH,PROXY", File.ReadAllText(TunServiceManager.RulesPath));
            // The path is recorded by the notepad.exe script Harness put ahead on PATH.
            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("notepad.exe " + TunServiceManager.RulesPath)));
        }

        [Fact]
        public void UninstallWithoutServiceOnlySaysSo()
        {
            MainForm form = Start();

            Item(form, "UninstallTunServiceItem").PerformClick();

            // With no service installed, uninstalling only shows this message.
            Assert.True(Harness.Seen("TUN 服务尚未安装。"));
        }

        [Fact]
        public void MenuRefreshFetchesAccountAndNodesOnlyAfterTheirIntervals()
        {
            MainForm form = StartBound();
            LocalConfig config = ConfigManager.GetConfig();
            // 59 and 19 seconds old: neither refresh may run. After subtracting 2 more below (61
            // and 21 s), each runs once, so the account threshold lies between 59 and 61 seconds
            // and the node threshold between 19 and 21.
            config.update_user_time = Tools.GetTimeStamp() - 59;
            config.test_delay_time = Tools.GetTimeStamp() - 19;
            ConfigManager.UpdateConfig(config);
            // Counts before the menu opens, since Bind and startup have already made requests.
            int users = Harness.Requests(UserApi.ApiPath), nodes = Harness.Requests("/user/node/get-list");

            OpenMenu(form);
            Assert.Equal(users, Harness.Requests(UserApi.ApiPath));
            Assert.Equal(nodes, Harness.Requests("/user/node/get-list"));

            config.update_user_time -= 2;
            config.test_delay_time -= 2;
            ConfigManager.UpdateConfig(config);
            OpenMenu(form);
            Assert.True(Harness.WaitFor(() => Harness.Requests(UserApi.ApiPath) == users + 1 && Harness.Requests("/user/node/get-list") == nodes + 1));
        }

        [Fact]
        public void RejectedTokenOnRefreshUnbindsAndAsksToBindAgain()
        {
            LocalConfig config = Harness.Bind("free-token");
            UserData user = config.user;
            user.token = "revoked-token";
            config.user = user;
            // Replaced token and a zero account stamp force an account refresh on the first menu
            // open, which the server rejects, leading to the unbind and the login page.
            config.update_user_time = 0;
            ConfigManager.UpdateConfig(config);
            MainForm form = Start();

            OpenMenu(form);

            Assert.True(Harness.WaitFor(() => Harness.Seen("客户端账号已失效，请重新绑定") && ConfigManager.GetConfig().user.user_id == 0));
            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("/login/auth")));
        }
    }
}
