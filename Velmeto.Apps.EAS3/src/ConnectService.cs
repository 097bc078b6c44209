using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using Velmeto.Apps.EAS3.Resources;

using Xamarin.Essentials;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Finds the EAS3 unit in the WLAN the device is in (broadcast or hotspot gateway), detects the WLAN mode
    /// and keeps the preferences of the known controls.
    /// </summary>
    public class ConnectService : IConnectService
    {
        #region constants

        /// <summary>
        /// SSID of the service access point of an EAS3.
        /// </summary>
        public const string SERVICE_SSID = "EAS3SERVICE";

        /// <summary>
        /// The SSIDs of the access points an EAS3 opens itself start with this text.
        /// </summary>
        public const string HOTSPOT_PREFIX = "EAS3";

        /// <summary>
        /// Number of controls the app can know (UI numbers 1..5).
        /// </summary>
        public const int MAX_CONTROLS = 5;

        /// <summary>
        /// Number of checks a control number stays blocked.
        /// </summary>
        public const int MAX_BLOCK_LEVEL = 10;

        /// <summary>
        /// Time to wait for a broadcast of the EAS3 (ms).
        /// </summary>
        public const int BROADCAST_TIMEOUT = 15000;

        #endregion

        #region fields

        protected IProtocolService mProtocolService;
        protected IEas3BroadcastService mEas3BroadcastService;
        protected IEas3ActionService mEas3ActionService;
        protected IWlanHelperService mWlanHelperService;

        protected Dictionary<int, int> mBlockLevels = new Dictionary<int, int>();

        #endregion

        #region .ctor

        public ConnectService(IProtocolService protocolService, IEas3BroadcastService broadcastService,
            IEas3ActionService actionService, IWlanHelperService wlanHelperService)
        {
            mProtocolService = protocolService;
            mEas3BroadcastService = broadcastService;
            mEas3ActionService = actionService;
            mWlanHelperService = wlanHelperService;
        }

        #endregion

        #region properties

        /// <summary>
        /// Address of the EAS3 in its own access point (setting EAS3_ADDRESS).
        /// </summary>
        public static IPAddress AccessPointAddress => IPAddress.Parse(Environment.GetEnvironmentVariable("EAS3_ADDRESS") ?? "192.168.4.1");

        #endregion

        #region IConnectService implementation

        /// <summary>
        /// Detects the WLAN mode, sets it and the EAS3 address and starts the broadcast receiver.
        /// </summary>
        /// <param name="serviceLost">The service access point was lost.</param>
        /// <param name="wlanMode">The expected WLAN mode.</param>
        /// <returns>Return code, message text, EAS3 address.</returns>
        public async Task<(int error, string Message, IPAddress DeviceAddress)> Connect(bool serviceLost = false, WlanMode wlanMode = WlanMode.Unknown)
        {
            mProtocolService.Add($"Connect: started (service lost: {serviceLost}, expected mode: {Eas3Globals.GetWlanModeText(wlanMode)}).", Eas3Globals.PROT_DBG);

            if (serviceLost)
            {
                Eas3Globals.ServiceAuthenticated = false;
                Eas3Globals.CurrentPinLevel = Eas3Constants.EAS3_PIN_ENDUSER;
            }

            var (_, newMode, address, resetNeeded, resetResult) = await GetPotentialWlanMode(wlanMode, serviceLost);

            Eas3Globals.CurrentWlanMode = newMode;

            if (!Eas3Globals.Eas3WlanAvailable)
            {
                mProtocolService.Add("Connect: no WLAN available.", Eas3Globals.PROT_WARN);

                return (Eas3Globals.RC_NO_WLAN, AppResource.PleaseConnectToEasWlan, null);
            }

            if (newMode == WlanMode.Unknown || address == null)
            {
                mProtocolService.Add($"Connect: no EAS3 found (reset needed: {resetNeeded}, reset result: {resetResult}).", Eas3Globals.PROT_WARN);

                // the login to the last known WLAN failed: the WLAN is to be chosen by hand
                if (resetNeeded == 1 && resetResult == Eas3Globals.RC_CONNECTION_FAILED)
                {
                    return (Eas3Globals.RC_SELECT_WLAN_TYPE, AppResource.PleaseConnectToEasWlan, null);
                }

                return (Eas3Globals.RC_NOT_AVAILABLE, Eas3Globals.GetTextForRC(Eas3Globals.RC_NOT_AVAILABLE), null);
            }

            Eas3Globals.Eas3Address = address;

            if (!mEas3BroadcastService.IsRunning())
            {
                mEas3BroadcastService.Run();
            }

            // the firmware version is known before the start decides on the update
            var (rcBundle, values) = await mEas3ActionService.GetBundle(Eas3Constants.EAS3_BUNDLE_GUI1);
            if (rcBundle == Eas3Globals.RC_SUCCESS)
            {
                Eas3Globals.Eas3FirmwareVersion = Eas3Gui1BundleData.Create(values, Eas3Globals.CurrentPinLevel).Version;
            }

            mProtocolService.Add($"Connect: EAS3 found at {address} in mode '{Eas3Globals.GetWlanModeText(newMode)}'.", Eas3Globals.PROT_INF);

            return (Eas3Globals.RC_SUCCESS, AppResource.ConnectionSuccessful, address);
        }

        /// <summary>
        /// Detects the WLAN mode. If the home WLAN is expected but not current, or the service access point
        /// was lost, the last known home WLAN is logged in first.
        /// </summary>
        /// <param name="currentMode">The current (expected) WLAN mode.</param>
        /// <param name="serviceLost">The service access point was lost.</param>
        /// <returns>Mode differs from current mode, detected mode, EAS3 address, reset needed (1) or not (0),
        /// return code of the reset.</returns>
        public async Task<(bool shouldChange, WlanMode newMode, IPAddress ip, int resetNeeded, int resetResult)> GetPotentialWlanMode(
            WlanMode currentMode,
            bool serviceLost = false)
        {
            var resetNeeded = 0;
            var resetResult = Eas3Globals.RC_SUCCESS;
            var ssid = mWlanHelperService.GetCurrentWifiNetwork();
            var homeSsid = Preferences.Get("HomeWlanActive", "false") == "true" ? Preferences.Get("HomeWlanSsid", string.Empty) : string.Empty;

            // (b) back to the expected home WLAN
            if ((serviceLost && ssid == SERVICE_SSID) ||
                (!string.IsNullOrEmpty(homeSsid) && ssid != homeSsid && ssid != SERVICE_SSID))
            {
                resetNeeded = 1;
                resetResult = await LoginHomeWlan(homeSsid);
                ssid = mWlanHelperService.GetCurrentWifiNetwork();
            }

            Eas3Globals.LocalDeviceIP = mWlanHelperService.GetDeviceIP();
            Eas3Globals.Eas3WlanAvailable = Eas3Globals.LocalDeviceIP != null;

            var newMode = WlanMode.Unknown;
            IPAddress address = null;

            if (!Eas3Globals.Eas3WlanAvailable)
            {
                mProtocolService.Add("GetPotentialWlanMode: device has no WLAN address.", Eas3Globals.PROT_DBG);
            }
            else if (ssid == SERVICE_SSID)
            {
                newMode = WlanMode.ServiceAP;
                address = AccessPointAddress;
            }
            else
            {
                address = await FindBroadcastSource();

                if (address != null)
                {
                    newMode = IsHotspot(ssid) ? WlanMode.UserAP : WlanMode.UserStation;
                }
                else
                {
                    // (a) in the hotspot of an EAS3: adopt its gateway
                    var gateway = mWlanHelperService.GetWlanGateway();

                    if (IsHotspot(ssid) && AccessPointAddress.Equals(gateway))
                    {
                        newMode = WlanMode.UserAP;
                        address = gateway;
                    }
                    // (c) the final fall back: the hotspot's gateway address, where an EAS3 answers
                    else if ((await mEas3ActionService.CallAction((int)ActionCodeExt.GET_USER_LEVEL, address: AccessPointAddress)).RC == Eas3Globals.RC_SUCCESS)
                    {
                        newMode = WlanMode.UserAP;
                        address = AccessPointAddress;
                    }
                }
            }

            mProtocolService.Add($"GetPotentialWlanMode: SSID '{ssid}', mode '{Eas3Globals.GetWlanModeText(newMode)}', address {address}.", Eas3Globals.PROT_DBG);

            return (newMode != currentMode, newMode, address, resetNeeded, resetResult);
        }

        /// <summary>
        /// Restarts the EAS3 (WLAN restart action).
        /// </summary>
        /// <returns>Message text.</returns>
        public async Task<string> RestartEas3()
        {
            if (Eas3Globals.Eas3Address == null)
            {
                return AppResource.PleaseConnectToEasWlan;
            }

            mProtocolService.Add("RestartEas3: restart EAS3.", Eas3Globals.PROT_INF);

            var (rc, _, pinLevel) = await mEas3ActionService.CallAction((int)ActionCodeExt.WLAN_RESTART);

            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"RestartEas3: restart failed (rc: {rc}).", Eas3Globals.PROT_WARN);

                return $"{AppResource.Error}: {Eas3Globals.GetTextForRC(rc)}";
            }

            Eas3Globals.CurrentPinLevel = pinLevel;

            return AppResource.ConnectionWithEasWillBeEstablished;
        }

        /// <summary>
        /// Connects again in the current WLAN mode.
        /// </summary>
        /// <returns>Return code of <see cref="Connect"/>.</returns>
        public async Task<int> Reset()
        {
            mProtocolService.Add($"Reset: reconnect in mode '{Eas3Globals.GetWlanModeText(Eas3Globals.CurrentWlanMode)}'.", Eas3Globals.PROT_INF);

            var (rc, _, _) = await Connect(false, Eas3Globals.CurrentWlanMode);

            return rc;
        }

        /// <summary>
        /// Removes number, name and address of the control with the given UI number (1..5).
        /// </summary>
        public void RemoveControlPreferences(int uiNO)
        {
            Preferences.Remove("PrefControlNO" + uiNO);
            Preferences.Remove("PrefControlName" + uiNO);
            Preferences.Remove("PrefControlAddress" + uiNO);
            mBlockLevels.Remove(uiNO);
            Eas3Globals.ControlsChanged = true;
        }

        /// <summary>
        /// Removes the preferences of all controls.
        /// </summary>
        public void RemoveAllControlPreferences()
        {
            for (int uiNO = 1; uiNO <= MAX_CONTROLS; uiNO++)
            {
                RemoveControlPreferences(uiNO);
            }
        }

        /// <summary>
        /// Stores the control with the given EAS3 number (0..4) under UI number eas3NO + 1: its number, the
        /// address (if given) and the name (if given, else a default name if none is stored), and blocks the
        /// UI number.
        /// </summary>
        public void UpdateControlPreferences(int eas3NO, IPAddress address, string name = null)
        {
            var uiNO = eas3NO + 1;

            Preferences.Set("PrefControlNO" + uiNO, uiNO);

            if (address != null)
            {
                Preferences.Set("PrefControlAddress" + uiNO, address.ToString());
            }

            if (!string.IsNullOrEmpty(name))
            {
                Preferences.Set("PrefControlName" + uiNO, name);
            }
            else if (!Preferences.ContainsKey("PrefControlName" + uiNO))
            {
                Preferences.Set("PrefControlName" + uiNO, $"EAS3 {uiNO}");
            }

            mBlockLevels[uiNO] = MAX_BLOCK_LEVEL;
            Eas3Globals.ControlsChanged = true;

            mProtocolService.Add($"UpdateControlPreferences: control {uiNO} stored (address: {address}, name: '{name}').", Eas3Globals.PROT_DBG);
        }

        /// <summary>
        /// Counts the stored controls.
        /// </summary>
        public int ControlCount()
        {
            var count = 0;

            for (int uiNO = 1; uiNO <= MAX_CONTROLS; uiNO++)
            {
                if (Preferences.ContainsKey("PrefControlNO" + uiNO))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// A UI number is blocked while a control is stored under it and its block level is above 0. Each check
        /// decreases the block level, so the block fades out.
        /// </summary>
        public bool IsUiNoBlocked(int uiNO)
        {
            if (!Preferences.ContainsKey("PrefControlNO" + uiNO))
            {
                mBlockLevels.Remove(uiNO);

                return false;
            }

            if (!mBlockLevels.TryGetValue(uiNO, out var level))
            {
                level = MAX_BLOCK_LEVEL;
            }

            if (level <= 0)
            {
                mBlockLevels[uiNO] = 0;

                return false;
            }

            mBlockLevels[uiNO] = level - 1;

            return true;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Logs in to the last known home WLAN.
        /// </summary>
        /// <returns>Return code.</returns>
        protected async Task<int> LoginHomeWlan(string ssid)
        {
            var password = await SecureStorage.GetAsync("HomeWlanPassword") ?? Preferences.Get("HomeWlanPassword", string.Empty);

            if (string.IsNullOrEmpty(ssid) || string.IsNullOrEmpty(password))
            {
                mProtocolService.Add("LoginHomeWlan: no home WLAN known.", Eas3Globals.PROT_DBG);

                return Eas3Globals.RC_CREDENTIALS_MISSING;
            }

            if (!await mWlanHelperService.IsWlanAvailable(ssid) || !await mWlanHelperService.WlanLogin(ssid, password))
            {
                mProtocolService.Add($"LoginHomeWlan: login to home WLAN '{ssid}' failed.", Eas3Globals.PROT_WARN);

                return Eas3Globals.RC_CONNECTION_FAILED;
            }

            mProtocolService.Add($"LoginHomeWlan: logged in to home WLAN '{ssid}'.", Eas3Globals.PROT_INF);

            return Eas3Globals.RC_SUCCESS;
        }

        /// <summary>
        /// Waits for a broadcast of the EAS3: from the running receiver, else by listening once.
        /// </summary>
        /// <returns>The source address of the broadcast or null.</returns>
        protected async Task<IPAddress> FindBroadcastSource()
        {
            if (!mEas3BroadcastService.IsRunning())
            {
                // listening blocks, so it runs off the caller's (main) thread
                var (rc, available, address, _, _) = await Task.Run(() => mEas3BroadcastService.IsBroadcastAvailable(BROADCAST_TIMEOUT));

                return rc == Eas3Globals.RC_SUCCESS && available ? address : null;
            }

            for (int waited = 0; waited < BROADCAST_TIMEOUT; waited += 500)
            {
                var broadcast = Eas3Globals.LastBroadcast;
                if (broadcast != null && !broadcast.IsExpired)
                {
                    return broadcast.IpAddress;
                }

                var bundle = Eas3Globals.LastBundle;
                if (bundle != null && !bundle.IsExpired)
                {
                    return bundle.IpAddress;
                }

                await Task.Delay(500);
            }

            return null;
        }

        /// <summary>
        /// Tells if the SSID is an access point of an EAS3 itself (not the service access point).
        /// </summary>
        protected bool IsHotspot(string ssid)
        {
            return !string.IsNullOrEmpty(ssid) && ssid != SERVICE_SSID && ssid.StartsWith(HOTSPOT_PREFIX);
        }

        #endregion
    }
}
