// Stands in for the phone's WLAN radio service (IWlanHelperService), which on the phone scans, joins access
// points and reads the gateway and device address from the OS. Here "the WLAN" is this machine's loopback
// network: the access points it sees are those the setting EAS3_SSID names (comma-separated, default
// "EAS3-0001") plus the service access point "EAS3SERVICE"; a login to one of them succeeds and makes it the
// current network, a login to any other fails. Gateway (while on one of them) and device address come from the
// setting EAS3_ADDRESS (default 127.0.0.1: the controller stand-in runs on this machine). At start the device
// is on this machine's network, which is none of the access points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Velmeto.Apps.EAS3.Droid
{
    /// <summary>
    /// WLAN service over this machine's loopback network.
    /// </summary>
    public class WlanHelperService : IWlanHelperService
    {
        #region fields

        protected string mCurrentSsid = string.Empty;

        #endregion

        #region properties

        /// <summary>
        /// The SSIDs of the access points in view (setting EAS3_SSID plus the service access point).
        /// </summary>
        public IList<string> AccessPoints
        {
            get
            {
                var ssids = (Environment.GetEnvironmentVariable("EAS3_SSID") ?? "EAS3-0001")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => s.Length > 0)
                    .ToList();
                ssids.Add("EAS3SERVICE");
                return ssids.Distinct().ToList();
            }
        }

        /// <summary>
        /// The address of this machine in the network (setting EAS3_ADDRESS).
        /// </summary>
        public IPAddress Address => IPAddress.Parse(Environment.GetEnvironmentVariable("EAS3_ADDRESS") ?? "127.0.0.1");

        #endregion

        #region IWlanHelperService implementation

        public Task<IEnumerable<WlanInfo>> ScanForNetworks()
        {
            return Task.FromResult<IEnumerable<WlanInfo>>(AccessPoints.Select(ssid => new WlanInfo { Ssid = ssid }).ToList());
        }

        public IPAddress GetWlanGateway()
        {
            return AccessPoints.Contains(mCurrentSsid) ? Address : null;
        }

        public Task<bool> IsWlanAvailable(string ssid, bool available = false)
        {
            return Task.FromResult(AccessPoints.Contains(ssid));
        }

        public Task<bool> WlanLogin(string ssid, string password)
        {
            if (!AccessPoints.Contains(ssid))
            {
                Console.WriteLine($"WLAN: login to '{ssid}' failed (not in view).");
                return Task.FromResult(false);
            }

            mCurrentSsid = ssid;
            Console.WriteLine($"WLAN: logged in to '{ssid}'.");
            return Task.FromResult(true);
        }

        public Task<bool> IsConnectedToAP(string ssid)
        {
            return Task.FromResult(!string.IsNullOrEmpty(ssid) && mCurrentSsid == ssid);
        }

        public IPAddress GetDeviceIP()
        {
            return Address;
        }

        public string GetCurrentWifiNetwork()
        {
            return mCurrentSsid;
        }

        #endregion
    }
}
