/*
 * Downloads the node list from the server and keeps the selected node in LocalConfig consistent
 * with it. GetApiData stores the returned list and a refresh time in config. It then picks the
 * current node through ConfigManager.UpdateCurrentNode. The choice prefers the node already in
 * use, then the first row whose connect_status is NORMAL, then row 0. NodeApiData, NodeData and
 * Node mirror the JSON reply, and UserSettingsEventArgs carries a config with change flags.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalnoVia.Library;
using DalnoVia.App.Library;

namespace DalnoVia.App.Model
{
    public class NodeApi
    {
        /// <summary>
        /// The query is fixed, so every call asks for at most 500 TROJAN rows for APP_WINDOWS.
        /// </summary>
        public static string ApiPath = "/user/node/get-list?limit=500&net_type=TROJAN&request_platform=APP_WINDOWS";
        public static string Method = "GET";

        /// <summary>
        /// Maps filter keys to their Chinese display labels.
        /// </summary>
        public static Dictionary<string, string> NodeFilterKey = new Dictionary<string, string>() {
          { "RECOMMEND", "推荐"},
          { "ALL", "全部"},
          { "COLLECTED", "收藏"}
        };

        public static bool GetApiData(LocalConfig config)
        {
            var response = Api.Get(ApiPath, config, 3);
            if (response.IsSuccess && response.IsJson)
            {
                NodeApiData nodeApiData = JsonConvert.DeserializeObject<NodeApiData>(response.Body);

                if (nodeApiData.code == 0)
                {
                    // The whole NodeData is replaced and lastUpdateTime is stamped even when rows
                    // is null, so an empty reply still counts as a refresh.
                    config.nodeData = nodeApiData.data;
                    config.lastUpdateTime = Tools.GetCurrentTime();
                    if (config.nodeData.rows != null)
                    {
                        if (config.nodeData.rows.Count > 0)
                        {

                            // i tracks the position of row and is incremented only after a row
                            // fails to match, so on break it equals the matched row's index.
                            int i = 0;
                            bool isFind = false;
                            foreach (var row in config.nodeData.rows)
                            {
                                // A row counts as the current node only when address, port and
                                // password all equal currentNodeConfig's socks5 values and its
                                // status is NORMAL. If the row matches but has any other status,
                                // selection falls through to the next pass.
                                if (row.server_ip.Equals(config.currentNodeConfig.socks5RemoteAddr))
                                {
                                    if (row.server_port == config.currentNodeConfig.socks5RemotePort)
                                    {
                                        if (row.password.Equals(config.currentNodeConfig.socks5Password))
                                        {
                                            if (row.connect_status == "NORMAL")
                                            {
                                                // UpdateCurrentNode is skipped when the index is
                                                // already right. For example, with current index 0
                                                // and the matching row at position 2, i is 2, so the
                                                // node is re-selected at 2.
                                                if (i != config.currentNodeConfig.index)
                                                {
                                                    ConfigManager.UpdateCurrentNode(config, i);
                                                }
                                                isFind = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                ++i;
                            }
                            if (!isFind)
                            {
                                // This second pass runs when the current node is gone or not
                                // NORMAL. i restarts at 0 and the first NORMAL row wins, so
                                // statuses [other, NORMAL, NORMAL] select index 1.
                                i = 0;
                                foreach (var row in config.nodeData.rows)
                                {
                                    if (row.connect_status == "NORMAL")
                                    {
                                        ConfigManager.UpdateCurrentNode(config, i);
                                        isFind = true;
                                        break;
                                    }
                                    ++i;
                                }
                            }
                            if (!isFind)
                            {
                                // When no row is NORMAL, row 0 is selected anyway, so a non-empty
                                // list always ends with some current node.
                                ConfigManager.UpdateCurrentNode(config, 0);
                            }

                        }
                    }
                }
                else if (nodeApiData.code == 30001)
                {
                    config.tokenIsValid = false;
                }

                // True only signals a JSON reply; code 0, 30001 and other codes are told apart
                // through what changed in config.
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public struct NodeApiData
    {
        public int code { get; set; }
        public string message { get; set; }
        public NodeData data { get; set; }
    }

    public struct NodeData
    {
        public int total { get; set; }
        public List<Node> rows { get; set; }
    }

    public struct Node
    {
        public int node_id { get; set; }
        public string net_type { get; set; }
        public string name { get; set; }
        public string show_name { get; set; }
        public string name_simple { get; set; }
        public List<string> tag_list { get; set; }
        public string server { get; set; }
        public int server_port { get; set; }
        public string server_ip { get; set; }
        public string machine_key { get; set; }
        public string method { get; set; }
        public string password { get; set; }
        public string protocol { get; set; }
        public string protocol_param { get; set; }
        public int timeout { get; set; }
        public string obfs { get; set; }
        public string obfs_param { get; set; }
        public string load_state { get; set; }
        public int bandwidth { get; set; }
        public int country_id { get; set; }
        public string vip_level { get; set; }
        public string quick_url { get; set; }
        public string qrcode_url { get; set; }
        public bool is_collected { get; set; }
        public bool is_dedicated { get; set; }
        public string connect_status { get; set; }
        public string buy_text { get; set; }
        public bool is_tcp_interdict { get; set; }
        public bool time_last_ip_check { get; set; }
        public double flow_surplus_rate { get; set; }
        public float flow_calc_rate { get; set; }
        public bool v2ray_delay_deploy { get; set; }
        public string v2ray_tls_path { get; set; }
        public string ssl_sni { get; set; }


    }


    /// <summary>
    /// Carries the updated LocalConfig plus flags for whether the port or the local share setting
    /// changed.
    /// </summary>
    class UserSettingsEventArgs : EventArgs
    {
        public LocalConfig config { get; set; }
        public bool portChanged { get; set; }
        public bool localShareChanged { get; set; }
    }
}
