namespace DalnoVia.Library
{
    /// <summary>
    /// VPN modes; none is 0, since a stored 0 means no mode was saved yet.
    /// </summary>
    public enum ProxyType
    {
        DIRECT = 1,
        RULE = 2,
        PAC_SKIP_CN = 3,
        GLOBAL = 4,
        TUN = 5,
        MANUAL = 6
    }
}
