/*
 * Sends a GET request to the service's API and classifies the reply. Get retries until one attempt
 * returns 200 or the retry count runs out, and it logs every attempt that throws. It then records
 * separately whether the last stored body parses as JSON, so a reply can be a success without
 * being usable JSON.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using DalnoVia.Library;

namespace DalnoVia.App.Library
{
    /// <summary>
    /// GET requests to the service's web API; a failure shows in the response, never as an
    /// exception.
    /// </summary>
    public class Api
    {
        public static ApiResponse Get(string path, LocalConfig config, int retries)
        {
            string root = string.IsNullOrEmpty(config.api_root_url2) ? Global.ApiRootUrl : config.api_root_url2;
            ApiResponse response = new ApiResponse();
            // With retries at 0 or less, no request is sent and IsSuccess stays false. Retrying
            // stops at the first reply with status 200.
            for (int i = 0; i < retries && !response.IsSuccess; i++)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(root.TrimEnd('/') + path);
                    request.Method = "GET";
                    // Each attempt waits up to 10 seconds, so three retries can take about 30
                    // seconds.
                    request.Timeout = 10000;
                    if (!string.IsNullOrEmpty(config.user.token))
                    {
                        request.Headers[HttpRequestHeader.Authorization] = "Bearer " + config.user.token;
                    }
                    // GetResponse throws for error statuses such as 404 or 500, so those land in
                    // the catch and the loop tries again.
                    using (HttpWebResponse reply = (HttpWebResponse)request.GetResponse())
                    using (StreamReader reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
                    {
                        response.Body = reader.ReadToEnd();
                        response.IsSuccess = reply.StatusCode == HttpStatusCode.OK;
                    }
                }
                catch (Exception ex)
                {
                    Tools.SaveLog("接口请求失败: " + path, ex);
                }
            }
            try
            {
                // Whatever body was last stored is checked, whether or not IsSuccess is true.
                JToken.Parse(response.Body ?? "");
                response.IsJson = true;
            }
            catch (Exception)
            {
            }
            return response;
        }
    }
}
