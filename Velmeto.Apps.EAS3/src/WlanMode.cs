namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// <para>These values represent the various statuses the WLAN mode can be in on the device.</para>
    /// </summary>
    public enum WlanMode : int
    {
        /// <summary>
        /// <para>Mode is not clear. (Possibly in a transition state)</para>
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// <para>In AP mode, currently serving the service AP</para>
        /// </summary>
        ServiceAP = 1,

        /// <summary>
        /// <para>In AP mode, currently serving a user AP</para>
        /// </summary>
        UserAP = 2,

        /// <summary>
        /// <para>In ST mode, currently connected to a user AP</para>
        /// </summary>
        UserStation = 3,
    }
}
