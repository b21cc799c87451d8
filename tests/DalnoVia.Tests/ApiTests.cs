/*
 * xUnit tests of the API wrappers against replies served by Harness. They cover when init data is
 * replaced, how the current node survives a new node list, how a refused token is noticed, and how
 * HTML, unknown-path or unreachable replies count as failures.
 */
using System.Collections.Generic;
using DalnoVia.App.Library;
using DalnoVia.App.Model;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    public class ApiTests : AppTest
    {
        [Fact]
        public void InitDataIsReplacedOnlyWhenTheServerHasANewerConfigVersion()
        {
            LocalConfig config = new LocalConfig();
            // The local version "3" equals the server's, so nothing is replaced: api_root_url2
            // stays null and the login page stays empty.
            config.init = new InitData { config_version = "3" };

            Assert.True(InitApi.GetApiData(config));
            Assert.Null(config.api_root_url2);
            Assert.Null(config.init.app_h5_pages.go_login_auth);

            // With the older local version "2", the server's init data is taken and the root
            // Harness serves from is saved as api_root_url2.
            config.init = new InitData { config_version = "2" };
            Assert.True(InitApi.GetApiData(config));
            Assert.Equal(Harness.Root, config.api_root_url2);
            Assert.Equal("3", config.init.config_version);
            Assert.Equal(Harness.Root + "/login/auth", config.init.app_h5_pages.go_login_auth);
        }

        [Fact]
        public void NodeListKeepsTheCurrentNodeOrFallsBackToTheFirstNormalRow()
        {
            LocalConfig config = Harness.Bind("free-token");
            // Row 1 is chosen and saved; after the list is fetched again it is still current, with
            // port 20002.
            ConfigManager.UpdateCurrentNode(config, 1);

            Assert.True(NodeApi.GetApiData(config));
            Assert.Equal(1, config.currentNodeConfig.index);
            Assert.Equal(20002, config.currentNodeConfig.socks5RemotePort);

            // A current node at index 2 with its own server values ends up at row 0. That choice
            // is written to disk, as the password read back through GetConfig shows.
            config.currentNodeConfig = new NodeConfig { index = 2, socks5RemoteAddr = "127.0.0.1", socks5RemotePort = 20003, socks5Password = "la-pass" };
            NodeApi.GetApiData(config);
            Assert.Equal(0, config.currentNodeConfig.index);
            Assert.Equal("tokyo-pass", ConfigManager.GetConfig().currentNodeConfig.socks5Password);
        }

        [Fact]
        public void NodeListWithoutNormalRowTakesRowZero()
        {
            // Both rows are NEED_VIP, so no row qualifies and row 0 replaces the stored index 1.
            LocalConfig config = new LocalConfig { api_root_url2 = Harness.Serve("{\"code\":0,\"data\":{\"total\":2,\"rows\":["
                + "{\"name\":\"a\",\"server_ip\":\"a.example\",\"server_port\":1,\"password\":\"p\",\"connect_status\":\"NEED_VIP\"},"
                + "{\"name\":\"b\",\"server_ip\":\"b.example\",\"server_port\":2,\"password\":\"q\",\"connect_status\":\"NEED_VIP\"}]}}") };
            config.currentNodeConfig.index = 1;

            Assert.True(NodeApi.GetApiData(config));
            Assert.Equal(0, config.currentNodeConfig.index);
            Assert.Equal("a.example", config.currentNodeConfig.socks5RemoteAddr);
        }

        [Fact]
        public void RejectedTokenClearsTokenIsValid()
        {
            LocalConfig config = Harness.Bind("free-token");
            Assert.True(config.tokenIsValid);
            Assert.Equal("free@dalnovia.example", config.user.email);

            UserData user = config.user;
            user.token = "revoked-token";
            config.user = user;
            // The call itself returns true while the server refuses the token. tokenIsValid turns
            // false, and user_id keeps 101 from the earlier bind.
            Assert.True(UserApi.GetApiData(config));
            Assert.False(config.tokenIsValid);
            Assert.Equal(101, config.user.user_id);

            // The node list call notices the refused token as well and clears the flag again.
            config.tokenIsValid = true;
            Assert.True(NodeApi.GetApiData(config));
            Assert.False(config.tokenIsValid);
        }

        [Fact]
        public void ReplyThatIsNotJsonOrNoReplyIsAFailure()
        {
            LocalConfig config = new LocalConfig { api_root_url2 = Harness.Serve("<html>maintenance</html>") };
            // An HTML reply with status 200 succeeds at the HTTP level but is not JSON.
            ApiResponse response = Api.Get(NodeApi.ApiPath, config, 1);
            Assert.True(response.IsSuccess);
            Assert.False(response.IsJson);

            // With api_root_url2 null, the request goes to Global.ApiRootUrl; an unknown path
            // gives neither success nor JSON.
            config.api_root_url2 = null;
            response = Api.Get("/no/such/path", config, 1);
            Assert.False(response.IsSuccess);
            Assert.False(response.IsJson);

            // Nothing listens on a free port, so both wrappers return false and no node rows are
            // stored.
            config.api_root_url2 = "http://127.0.0.1:" + Harness.FreePort();
            Assert.False(UserApi.GetApiData(config));
            Assert.False(NodeApi.GetApiData(config));
            Assert.Null(config.nodeData.rows);
        }
    }
}
