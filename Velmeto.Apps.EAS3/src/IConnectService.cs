using System.Net;
using System.Threading.Tasks;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Provides connection management for one or more EAS3 based devices.
    /// <para>This service will try to establish a WLAN connection to or between the EAS3 units and also to cloud
    /// services. It will also track a number of controlling apps for a controlled device.</para>
    /// <para>
    /// <list type="table">
    /// <item><term>Controlled</term><description>EAS3 logged in to an external WAN (internet) or HomeWLAN.</description></item>
    /// <item><term>Controlling</term><description>EAS3 set as HotSpot to control another EAS3.</description></item>
    /// <item><term>Broadcast</term><description>EAS3 providing info to all controlling apps in the home network.</description></item>
    /// </list>
    /// </para>
    /// </summary>
    public interface IConnectService
    {
        /// <summary>
        /// Run the device setup procedure and establish a WLAN connection.
        /// </summary>
        Task<(int error, string Message, IPAddress DeviceAddress)> Connect(bool serviceLost = false, WlanMode wlanMode = WlanMode.Unknown);

        /// <summary>
        /// Find out if we expect to be part of the home network or reverted to own hotspot. If the current
        /// situation is differing from the expectation, try to connect to the expected situation.
        /// <para>If the HomeWLAN is not found (a) the app checks if it is connected to another FLAMEMASTER EAS3 hotspot and 
        /// adopts the SSID and reads the IP4 gatway address for further communication. </para>
        /// <para>If is not connected to a FLAMEMASTER hotspot or the IP4 address is not 192.168.4.1, it will try (b) to
        /// connect to the last known hotspot SSID/PW. </para>
        /// <para>If the home network is not found in (a) and the SSID/PW does not work in (b), (c) the hotspot creation is tried
        /// as the final implicit fall back and the IP4 gateway address becomes 192.168.4.1.</para>
        /// <para>If the WiFi is switched off it cannot be switched on automatically due to system restrictions, but the user
        /// will be asked via splash screen to switch on the WiFi again.</para>
        /// </summary>
        /// <returns>success, WLAN mode, IP address</returns>
        Task<(bool shouldChange, WlanMode newMode, IPAddress ip, int resetNeeded, int resetResult)> GetPotentialWlanMode(
            WlanMode currentMode,
            bool serviceLost = false);

        /// <summary>
        /// Restart EAS3 via JSON call.
        /// </summary>
        Task<string> RestartEas3();

        /// <summary>
        /// Reset the connection to expected WLAN mode.
        /// </summary>
        Task<int> Reset();

        /// <summary>
        /// Reset stored control preferences.
        /// </summary>
        void RemoveControlPreferences(int uiNO);

        /// <summary>
        /// Reset all stored control preferences.
        /// </summary>
        void RemoveAllControlPreferences();

        /// <summary>
        /// Provide access to IP4, SSID and PW values to connect to known EAS3 units.
        /// </summary>
        void UpdateControlPreferences(int eas3NO, IPAddress address, string name = null);

        /// <summary>
        /// Return number of known EAS3 unit preferences.
        /// </summary>
        int ControlCount();

        /// <summary>
        /// Try to avoid a config conflict of control and HomeWLAN configuration by handling the given SSID as blocked. 
        /// With time the blocking will fade out to avoid masked permanently being masked out when something was wrong.
        /// This check method will report the masked status and decrease the block level.
        /// In parallel a new service set ID (SSID) is searched.
        /// </summary>
        /// <returns>True if given SSID is blocked, false otherwise.</returns>
        bool IsUiNoBlocked(int uiNO);
    }
}
