using System;
using System.Threading;

namespace DalnoVia.Library
{
    /// <summary>
    /// Process-wide settings of the running client.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The service's web API; DALNOVIA_API_ROOT points it elsewhere (a local stand-in).
        /// </summary>
        public static string ApiRootUrl = Environment.GetEnvironmentVariable("DALNOVIA_API_ROOT") ?? "https://api.dalnovia.example";
        public static string GFWLIST_URL = "https://raw.githubusercontent.com/gfwlist/gfwlist/master/gfwlist.txt";
        public static int socks5LocalPort = 1080;
        public static string socks5LocalAddr = "127.0.0.1";
        public static string Loopback = "127.0.0.1";
        public static ProxyType proxyType = ProxyType.DIRECT;
        public static bool vpnServiceEnabled = false;
        public static Mutex mutexObj;
    }
}
