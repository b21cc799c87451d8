/*
 * xUnit tests of ConfigManager and Tools.CheckVersion. They cover saving and reading back the JSON
 * config, taking the login token from the callback URL, looking up load-state labels, and
 * comparing versions.
 */
using System.Collections.Generic;
using DalnoVia.App.Model;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    public class ConfigTests : AppTest
    {
        [Fact]
        public void ConfigIsSavedAndReadBack()
        {
            // Before anything is stored, GetConfig gives a fresh config whose user_id is 0.
            Assert.Equal(0, ConfigManager.GetConfig().user.user_id);
            LocalConfig config = Harness.Bind("second-token");
            config.proxy_type = ProxyType.MANUAL;
            config.socks5_local_port = 2080;
            // UpdateCurrentNode saves the whole config, so the mode and port set above are stored
            // as well.
            ConfigManager.UpdateCurrentNode(config, 1);

            LocalConfig stored = ConfigManager.GetConfig();
            Assert.Equal(ProxyType.MANUAL, stored.proxy_type);
            Assert.Equal(2080, stored.socks5_local_port);
            Assert.Equal("second@dalnovia.example", stored.user.email);
            Assert.Equal(3, stored.nodeData.rows.Count);
            // Row 1 of the three served rows is the current node, with its name, address, port and
            // password.
            Assert.Equal("新加坡 02", stored.currentNodeConfig.name);
            Assert.Equal("127.0.0.1", stored.currentNodeConfig.socks5RemoteAddr);
            Assert.Equal(20002, stored.currentNodeConfig.socks5RemotePort);
            Assert.Equal("sg-pass", stored.currentNodeConfig.socks5Password);
        }

        [Fact]
        public void CallbackTokenIsTakenFromAnyPlaceInTheQuery()
        {
            // token is the second query pair and %2D is unescaped to '-', showing that the lookup
            // does not depend on order.
            LocalConfig config = ConfigManager.InitConfig(new[] { "dalnovia://login?from=web&token=second%2Dtoken" });

            Assert.Equal("second-token", config.user.token);
            Assert.True(config.tokenIsValid);
            // InitConfig stored the user data fetched with the new token, giving user_id 102.
            Assert.Equal(102, ConfigManager.GetConfig().user.user_id);
        }

        [Fact]
        public void LoadStatusIsTheLabelOrTheRawState()
        {
            LocalConfig config = new LocalConfig();
            config.nodeData = new NodeData { rows = new List<Node> { new Node { load_state = "LOW" }, new Node { load_state = "FULL" } } };

            // With no label map in the init data, the raw state comes back.
            Assert.Equal("LOW", ConfigManager.GetLoadStatusByNodeRowIndex(0, config));
            config.init = new InitData { data_enum = new DataEnum { node_load_state = new Dictionary<string, string> { { "LOW", "空闲" } } } };
            Assert.Equal("空闲", ConfigManager.GetLoadStatusByNodeRowIndex(0, config));
            // A state missing from the map also comes back raw.
            Assert.Equal("FULL", ConfigManager.GetLoadStatusByNodeRowIndex(1, config));
        }

        [Theory]
        [InlineData("2.0.0.2", true)]
        [InlineData("2.0.0.1", false)]
        [InlineData("beta", false)]
        public void CheckVersionIsTrueOnlyForANewerWindowsVersion(string windowsVersion, bool newer)
        {
            LocalConfig config = new LocalConfig();
            config.init = new InitData { pc_client = new PcClient { windows_version = windowsVersion } };

            Assert.Equal(newer, Tools.CheckVersion(config));
        }
    }
}
