/*
 * Holds a network interface and a gateway address collection as two plain settable properties.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;


namespace Velmeto.Apps {
    public class NetworkInfo {
        public NetworkInterface Network { get; set; }
        public GatewayIPAddressInformationCollection Gateways { get; set; }
    }
}
