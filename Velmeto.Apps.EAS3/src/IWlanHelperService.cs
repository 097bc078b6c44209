using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// <para>This service encapsulates the WLAN operations.</para>
    /// </summary>
    public interface IWlanHelperService
    {
        /// <summary>
        /// <para>Executes the respective refreshing actions on the device to view the current WLAN environment.</para>
        /// </summary>
        /// <returns>Returns an enumerable of cached APs in view by the device</returns>
        Task<IEnumerable<WlanInfo>> ScanForNetworks();

        /// <summary>
        /// <para>Gets the current Gateway address when on the EAS3 service network, nullable.</para>
        /// </summary>
        /// <returns>Returns Current Gateway Address or null</returns>
        IPAddress GetWlanGateway();

        /// <summary>
        /// <para>Determines whether or not a network is currently in view of the device.</para>
        /// </summary>
        /// <returns><c>true</c>, if wlan is available, <c>false</c> otherwise.</returns>
        /// <param name="ssid">Ssid.</param>
        /// <param name="available">optional 'available' flag will bypass scanning (used for scan-less verification after a short delay)</param>
        Task<bool> IsWlanAvailable(string ssid, bool available = false);

        /// <summary>
        /// <para>Attempts to connect to an AP on the device, but will not scan for available networks</para>
        /// <para>There is a high likelihood that this method will fail as the OS needs time to know this AP is available before connecting</para>
        /// </summary>
        /// <returns><c>true</c>, if login was wlaned, <c>false</c> otherwise.</returns>
        /// <param name="ssid">Ssid.</param>
        /// <param name="password">Password.</param>
        Task<bool> WlanLogin(string ssid, string password);

        /// <summary>
        /// <para>Will return a boolean determination on the entire platform level whether we are connected to a given AP</para>
        /// </summary>
        /// <returns><c>true</c>, if connected to AP was ised, <c>false</c> otherwise.</returns>
        /// <param name="ssid">Ssid.</param>
        Task<bool> IsConnectedToAP(string ssid);
        IPAddress GetDeviceIP();
        string GetCurrentWifiNetwork();
    }
}
