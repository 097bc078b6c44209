using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FluentAssertions;

namespace Velmeto.Apps.EAS3
{
    public class TcpHelperService : BaseNetworkService, ITcpHelperService
    {
        protected IProtocolService mProtocolService;
        protected TcpClient mTcpClient;

        #region HELPER_FUNCTIONS

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="protocolService">From autofac created protocol service.</param>
        public TcpHelperService(IProtocolService protocolService)
        {
            mProtocolService = protocolService;
        }

        /// <summary>
        /// Gets the default interface gateway.
        /// </summary>
        /// <returns>Default gateway or null.</returns>
        public IPAddress GetDefaultGateway()
        {
            try
            {
                mProtocolService.Add("Try to get default network interface.", Eas3Globals.PROT_DBG);

                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).Where(
                        n => n.NetworkInterfaceType                 != NetworkInterfaceType.Loopback);  // Alle Loopbacks entfernen

                mProtocolService.Add("Found networks: " + GetNetworksInfo(networkInterfaces) + ".", Eas3Globals.PROT_DBG);

                IPAddress address = networkInterfaces.SelectMany(
                    n => n.GetIPProperties()?.GatewayAddresses).Select(g => g?.Address).Where(a => a != null).FirstOrDefault();

                mProtocolService.Add($"Got default interface: {address}.", Eas3Globals.PROT_DBG);

                return address;
            }
            catch (Exception ex)
            {
                mProtocolService.Add("GetDefaultGateway failed: " + ex.Message, Eas3Globals.PROT_ERR);
            }

            return null;
        }

        /// <summary>
        /// Get all possible gateways to use.
        /// </summary>
        /// <returns>Array of possible gateways.</returns>
        public IPAddress[] GetGateways()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).Where(
                        n => n.NetworkInterfaceType                 != NetworkInterfaceType.Loopback)   // alle Loopbacks entfernen
                    .Where(n => HasGateways(n))                                                         // Nur mit Gateways
                    .SelectMany(n => n.GetIPProperties().GatewayAddresses)                              // Alle geeigneten Gateway-Adressen
                    .Select(g => g?.Address).Where(a => a != null).ToArray();
            }
            catch (Exception)
            {
                // Do nothing special
            }

            return new IPAddress[] { };
        }

        /// <summary>
        /// Prüft ob für das Interface ein Gateway vorhanden ist.
        /// </summary>
        /// <param name="networkInterface">Interface dessen Properties ausgelesen werden.</param>
        /// <returns>True, wenn mindestens ein Gateway vorhanden ist.</returns>
        protected bool HasGateways(NetworkInterface networkInterface)
        {
            if (networkInterface != null)
            {
                IPInterfaceProperties interfaceProperties = networkInterface.GetIPProperties();
                if (interfaceProperties != null)
                {
                    GatewayIPAddressInformationCollection gateways = interfaceProperties.GatewayAddresses;
                    if (gateways != null)
                    {
                        return gateways.Count() > 0;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Returns a collection of all networks with gateways that are up (Loopback will not be shown) at this device.
        /// </summary>
        /// <returns>Networks with their gateways.</returns>
        public NetworkInfo[] GetNetworksWithGateways()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).Where(
                    n => n.NetworkInterfaceType                 != NetworkInterfaceType.Loopback)   // Alle Loopbacks entfernen
                .Where(n => HasGateways(n))                                                        // Nur mit Gateways
                .Select(n => new NetworkInfo {
                    Network     = n,
                    Gateways    = n.GetIPProperties()?.GatewayAddresses }).ToArray();
        }
        #endregion

        #region Eas3TcpService-Implementierung

        /// <summary>
        /// Performs network request, only for internal usage.
        /// </summary>
        /// <param name="address">Network address to use.</param>
        /// <param name="query">Http query to use.</param>
        /// <returns>Return code and result as string.</returns>
        public async Task<(int RC, string Result)> HttpCall(IPAddress address, string query, bool asyncCall = true)
        {
            address.Should().NotBeNull();
            mProtocolService.Add($"Start HttpCall for query '{query}' to '{address}' via TCP.", Eas3Globals.PROT_DBG);

            try
            {
                string tcpMessage = string.Empty;

                Eas3Globals.Eas3Calls++;

                using (TcpClient tcpClient = new TcpClient())       // Ein Client pro Request
                {
                    mProtocolService.Add("HttpCall: TCP client created.", Eas3Globals.PROT_TRC);

                    if (asyncCall)
                    {
                        await tcpClient.ConnectAsync(address, 8081);
                    }
                    else
                    {
                        tcpClient.Connect(new IPEndPoint(address, 8081));
                    }

                    tcpClient.SendTimeout = 3000;       // Für Debug auf 30000 gesetzt
                    tcpClient.ReceiveTimeout = 3000;    // Für Debug auf 30000 gesetzt

                    mProtocolService.Add($"HttpCall: TCP client is now connected to '{address}', port: '8081'.", Eas3Globals.PROT_TRC);

                    using (NetworkStream netStream = tcpClient.GetStream())
                    {
                        if (netStream.CanWrite)
                        {
                            string request              = $"GET {query} HTTP/1.1\r\n\n";
                            Byte[] tcpSendBytes         = Encoding.ASCII.GetBytes(request);

                            // Write stream content and return number of bytes written
                            if (asyncCall)
                            {
                                await netStream.WriteAsync(tcpSendBytes, 0, tcpSendBytes.Length);
                            }
                            else
                            {
                                netStream.Write(tcpSendBytes, 0, tcpSendBytes.Length);
                            }

                            mProtocolService.Add($"HttpCall: request '{request}' written to net stream.", Eas3Globals.PROT_TRC);
                        }
                        else
                        {
                            mProtocolService.Add($"HttpCall: net stream cannot be written, exit.", Eas3Globals.PROT_WARN);
                            tcpClient.Close();
                            netStream.Close();

                            return (Eas3Globals.RC_STREAM_NOT_WRITABLE, null);
                        }

                        if (netStream.CanRead)
                        {
                            // TCP Antwort lesen...
                            Byte[] recvData = new Byte[tcpClient.ReceiveBufferSize];
                            bool finished   = true;
                            int received    = 0;
                            int count;

                            mProtocolService.Add($"HttpCall: Try to read response from net stream.", Eas3Globals.PROT_TRC);

                            do      // bis die Verbindung endet oder die Antwort mit </html> vollständig ist
                            {
                                if (asyncCall)
                                {
                                    Task<int> read = netStream.ReadAsync(recvData, received, recvData.Length - received);
                                    finished = read.Wait(TimeSpan.FromSeconds(3)) || received > 0;    // nach einer Teilantwort gilt, was bis dahin kam
                                    count    = read.IsCompleted ? read.Result : 0;
                                }
                                else
                                {
                                    count = netStream.Read(recvData, received, recvData.Length - received);
                                }

                                received += count;
                            }
                            while (count > 0 && received < recvData.Length && !Encoding.UTF8.GetString(recvData, 0, received).Contains("</html>"));

                            if (finished)
                            {
                                // Data to string: UTF-8
                                tcpMessage = Encoding.UTF8.GetString(recvData, 0, received);
                                tcpMessage = ExtractHttpContent(tcpMessage);

                                mProtocolService.Add($"HttpCall: Response data for query '{query}' from net stream: '{tcpMessage}'.", Eas3Globals.PROT_DBG);
                            }
                            else
                            {
                                throw new Exception("Timeout occurred.");
                            }
                        }
                        else
                        {
                            mProtocolService.Add($"HttpCall: net stream cannot be read, exit.", Eas3Globals.PROT_WARN);
                            tcpClient.Close();
                            netStream.Close();

                            return (Eas3Globals.RC_STREAM_NOT_READABLE, null);
                        }

                        netStream.Close();
                    }
                }

                if (IsForbidden(tcpMessage))
                {
                    return (Eas3Globals.RC_FORBIDDEN, tcpMessage);
                }

                return (Eas3Globals.RC_SUCCESS, tcpMessage);
            }
            catch (Exception ex)
            {
                mProtocolService.Add($"HttpCall: Error sending HTTP data ('{query}') via TCP to '{address}': {ex.Message}!", Eas3Globals.PROT_ERR);

                Eas3Globals.Eas3FailedCalls++;

                return (Eas3Globals.RC_HTTP_FAILED, ex.Message);
            }
        }

        /// <summary>
        /// Tests eas3 connection availabilty via TCP request to the current EAS3 address.
        /// </summary>
        /// <returns>Return code and result of the test request.</returns>
        public async Task<(int RC, string Result)> TestRequest()
        {
            try
            {
                mProtocolService.Add("Start TCP Testanfrage", Eas3Globals.PROT_DBG);

                (int RC, string Result) tcpRes = await HttpCall(Eas3Globals.Eas3Address, "/?cmd_id=410");

                mProtocolService.Add("Ende TCP Testanfrage, RC: '" + Eas3Globals.GetTextForRC(tcpRes.RC) + "', result: '" + tcpRes.Result + "'", Eas3Globals.PROT_DBG);

                return tcpRes;
            }
            catch (Exception ex)
            {
                return (Eas3Globals.RC_HTTP_FAILED, ex.Message);
            }
        }

        /// <summary>
        /// Extracts the HTTP response from a full TCP data, that will be the content from first '&lt;html.........' to the first '&lt;/html&gt;'.
        /// </summary>
        /// <param name="tcpResult">Data to extract.</param>
        /// <returns>Html content.</returns>
        protected string ExtractHttpContent(string tcpResult)
        {
            if (string.IsNullOrEmpty(tcpResult))
            {
                return tcpResult;
            }

            // Find "rn" after http content header
            string eol = "\r\n\r\n";
            int startIndex = tcpResult.IndexOf(eol);
            
            // Could be HTML page not starting with html tag
            if (startIndex < 0)
            {
                startIndex = tcpResult.IndexOf("<html>");

                if (startIndex < 0)
                {
                    return tcpResult;
                }
            }
            else
            {
                startIndex += eol.Length;
            }

            // Get the HTML part
            string httpResult = tcpResult.Substring(startIndex);

            // Remove "rn" after HTML part
            eol = "</html>";
            int endIndex = httpResult.IndexOf(eol);
            if (endIndex < 0)
            {
                endIndex = httpResult.IndexOf("\r\n");

                if (endIndex < 0)
                {
                    return httpResult;
                }
            }
            else
            {
                endIndex += eol.Length;
            }

            return httpResult.Substring(0, endIndex);
        }
        /// <summary>
        /// Creates the TCP client, if not connected or throws an exception.
        /// </summary>
        /// <param name="address">IP address as string to use.</param>
        /// <returns>TCP client or null.</returns>
        protected TcpClient CreateTcpClient(string address)
        {
            if (mTcpClient == null || mTcpClient.Connected != true)
            {
                mTcpClient = mTcpClient ?? new TcpClient();
                mTcpClient.Connect(new IPEndPoint(IPAddress.Parse(address), 80));
                mTcpClient.SendTimeout = 3000;      // Für Debug auf 30000 gesetzt
                mTcpClient.ReceiveTimeout = 3000;   // Für Debug auf 30000 gesetzt
            }

            return mTcpClient;
        }

        /// <summary>
        /// Prüft auf Forbidden Meldung im als Parameter übergebenen String.
        /// </summary>
        /// <param name="returnData">Return Data of EAS3.</param>
        /// <returns>True, wenn 'FORBIDDEN:' im Return Data vorhanden ist.</returns>
        protected bool IsForbidden(string returnData)
        {
            if (string.IsNullOrEmpty(returnData))
            {
                return false;
            }

            return returnData.Contains(Eas3Globals.HTTP_FORBIDDEN);
        }
        #endregion
    }
}
