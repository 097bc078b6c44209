/*
 * Gives derived network services one-line interface descriptions, joined with commas, e.g. "Name:
 * wlan0 - Type: Wireless80211, Name: lo - Type: Loopback".
 */
namespace Velmeto.Apps.EAS3
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Net.NetworkInformation;

    public abstract class BaseNetworkService
    {
        protected string GetNetworkInfo(NetworkInterface network)
        {
            return $"Name: {network.Name} - Type: {network.NetworkInterfaceType}";
        }

        protected string GetNetworksInfo(IEnumerable<NetworkInterface> networks)
        {
            return string.Join(", ", networks.Select(n => this.GetNetworkInfo(n)));
        }
    }
}
