/*
 * Refreshes the app's startup configuration from the server's init endpoint and stores it in the
 * shared LocalConfig. GetApiData sends the locally known config_version as a query value and
 * deserializes the reply into InitApiData. On code 0 it copies the returned InitData into
 * config.init and its api_root_url into config.api_root_url2. The structs below mirror the JSON
 * reply, and Newtonsoft fills their properties by matching them to the JSON keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalnoVia.Library;
using DalnoVia.App.Library;

namespace DalnoVia.App.Model
{
    public class InitApi
    {
        public static string ApiPath = "/system/default/init?";
        public static string Method = "GET";
       
        public static bool GetApiData(LocalConfig config)
        {
            // If config.init.config_version is null, string concatenation turns it into an empty
            // value, so the query ends in config_version= with nothing after it.
            var response = Api.Get(ApiPath+"config_version="+ config.init.config_version, config, 3);
            if (response.IsSuccess && response.IsJson)
            {
                InitApiData initApiData = JsonConvert.DeserializeObject<InitApiData>(response.Body);

                // Codes other than 0 and 30001 leave config untouched but still return true, so
                // true means only that a JSON reply arrived.
                if (initApiData.code == 0)
                {
                    // Because data is a struct, a reply without data deserializes to a default
                    // InitData with a null config_version; this check keeps that empty value from
                    // overwriting the stored init.
                    if (initApiData.data.config_version != null)
                    {
                        config.init = initApiData.data;
                        config.api_root_url2 = initApiData.data.api_root_url;
                    }
                }
                else if (initApiData.code == 30001)
                {
                    // Code 30001 only clears the flag here; the rest of the handling goes through
                    // whatever reads config.tokenIsValid afterwards.
                    config.tokenIsValid = false;

                }

                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public struct InitApiData
    {
        public int code { get; set; }
        public string message { get; set; }
        public InitData data { get; set; }
    }

    public struct InitData
    {
        public string api_root_url { get; set; }
        public List<string> server_list { get; set; }
        public PcClient pc_client { get; set; }
        public ContactData contact_data { get; set; }
        public AppH5Pages app_h5_pages { get; set; }
        public DataEnum data_enum { get; set; }
        public string config_version{ get; set; }
        public AppText app_text { get; set; }
    }
    public struct AppText { 
        public string invite_text { get; set; }
    }
    public struct PcClient
    {
        public string mac_version { get; set; }
        public string mac_latest_dowload_url { get; set; }
        public string mac_latest_update_text { get; set; }
        public string windows_version { get; set; }
        public string windows_latest_dowload_url { get; set; }
        public string windows_latest_update_text { get; set; }
    }

    public struct ContactData
    {
        public string telegram { get; set; }
        public string email { get; set; }
        public string website { get; set; }
        public string instagram { get; set; }
    }

    public struct AppH5Pages
    {
        public string main_site { get; set; }
        public string menu_link { get; set; }
        public string menu_link_appstore { get; set; }
        public string connect_faq { get; set; }
        public string regist_or_login { get; set; }
        public string go_recharge { get; set; }
        public string go_login_auth { get; set; }
        public string invite_link { get; set; }
        public string go_download { get; set; }
    }

    public struct DataEnum
    {
        public Dictionary<string, string> node_load_state { get; set; }
        public Dictionary<string, string> node_connect_status { get; set; }
        public Dictionary<string, string> vip_level { get; set; }
        public Dictionary<string, string> country_id_name { get; set; }
        public Dictionary<string, string> iap_subscribe_type { get; set; }
        public Dictionary<string, string> jump_type { get; set; }
    }
}
