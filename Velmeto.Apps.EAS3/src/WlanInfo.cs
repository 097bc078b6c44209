namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// A WLAN access point found by a network scan.
    /// </summary>
    public class WlanInfo
    {
        public string Ssid { get; set; }
    }
}
