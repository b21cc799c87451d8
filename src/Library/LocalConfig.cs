using DalnoVia.App.Model;

namespace DalnoVia.Library
{
    /// <summary>
    /// The client's stored state, kept as JSON by ConfigManager.
    /// </summary>
    public class LocalConfig
    {
        public InitData init;
        public string api_root_url2;
        public bool tokenIsValid;
        public NodeData nodeData;
        public string lastUpdateTime = "";
        public NodeConfig currentNodeConfig = new NodeConfig();
        public UserData user;
        public int test_delay_time;
        public int update_user_time;
        public bool vpnIsOpen;
        public ProxyType proxy_type;
        public string gfw_list_url = "";
        public bool is_autostart;
        public bool is_local_share;
        public int socks5_local_port;
    }

    /// <summary>
    /// The node in use: its row index in nodeData and the Trojan server it names.
    /// </summary>
    public class NodeConfig
    {
        public int index;
        public string name;
        public string socks5RemoteAddr;
        public int socks5RemotePort;
        public string socks5Password;
    }
}
