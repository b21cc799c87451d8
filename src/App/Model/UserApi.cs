/*
 * Loads the account's user data into LocalConfig.user through one GET request, using the same
 * status-code handling and return rule as the init and node calls. UserApiData and UserData mirror
 * the JSON reply field by field.
 */
using Newtonsoft.Json;
using DalnoVia.Library;
using DalnoVia.App.Library;
using System.Timers;
using DalnoVia.App;

namespace DalnoVia.App.Model
{
    /// <summary>
    /// Fetches the bound account's user info.
    /// </summary>
    public class UserApi
    {
        public static string ApiPath = "/user/info/get";
        public static string Method = "GET";

        /// <summary>
        /// Returns true for any JSON response; code 0 replaces config.user and 30001 clears
        /// tokenIsValid.
        /// </summary>
        public static bool GetApiData(LocalConfig config)
        {
            var response = Api.Get(ApiPath, config, 3);
            if (response.IsSuccess && response.IsJson)
            {
                UserApiData userApiData = JsonConvert.DeserializeObject<UserApiData>(response.Body);
                if (userApiData.code == 0)
                {
                    // The whole UserData is replaced, so fields missing from the reply become 0 or
                    // null instead of keeping earlier values.
                    config.user = userApiData.data;
                }
                else if (userApiData.code == 30001)
                {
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

    /// <summary>
    /// Unlike the other reply types this is a class, so its default value is null rather than a
    /// zeroed struct.
    /// </summary>
    public class UserApiData
    {
        public int code { get; set; }
        public string message { get; set; }
        public UserData data { get; set; }
    }

    public struct UserData
    {
        public int user_id { get; set; }
        public string email { get; set; }
        public int email_verified { get; set; }
        public string token { get; set; }
        public int vip_time { get; set; }
        public string vip_time_text { get; set; }
        public string vip_level { get; set; }
        public string vip_level_node { get; set; }
        public int is_guest { get; set; }
        /// <summary>
        /// flow_cycle_used and flow_cycle_total are long, allowing values above int's 2,147,483,647
        /// limit.
        /// </summary>
        public long flow_cycle_used { get; set; }
        public long flow_cycle_total { get; set; }
        public int flow_cycle_reset_day { get; set; }
        public string flow_cycle_left_text { get; set; }
    }
}
