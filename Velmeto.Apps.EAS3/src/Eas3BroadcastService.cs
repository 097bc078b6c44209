/*
 * Listens for UDP packets on Eas3Globals.BROADCAST_PORT. Each packet is treated as either a bundle
 * or a value broadcast, and packets from the active EAS3 unit are published through
 * MessagingCenter. Run starts RunAsync on a background task with a new token source, and Cancel
 * later cancels that source. RunAsync keeps the port bound and loops receive, then HandlePacket,
 * until it is cancelled. While mDoReceiveBroadcast is set, IsBroadcastAvailable and
 * GetBroadcastSourceAddress do not bind a second client; they answer from Eas3Globals instead.
 * HandlePacket keeps mValues and mBroadcastCounter across packets so it can detect when a burning
 * phase starts and ends.
 */
using FluentAssertions;

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public class Eas3BroadcastService : IEas3BroadcastService
    {
        /// <summary>
        /// Number of value broadcasts handled for the active unit. It is passed to
        /// IsNewBurningPhase and reset to 0 when a new burning phase is detected.
        /// </summary>
        protected int                  mBroadcastCounter;
        /// <summary>
        /// True while RunAsync holds the port. RunAsync uses it to refuse a second start, and the
        /// query methods use it to avoid binding the port again.
        /// </summary>
        protected bool                 mDoReceiveBroadcast;
        /// <summary>
        /// Created by Run and cancelled by Cancel. It stays null until Run is called, so Cancel
        /// before Run does nothing.
        /// </summary>
        protected CancellationTokenSource mBroadcastToken;
        protected IProtocolService     mProtocolService;
        /// <summary>
        /// Value buffer handed to the parser for each value broadcast and kept between packets. It
        /// is replaced by data.Values whenever the parser returns one, so it need not stay at 2000
        /// entries.
        /// </summary>
        protected float[]              mValues = new float[2000];

        public Eas3BroadcastService(IProtocolService protocolService)
        {
            mProtocolService    = protocolService;
        }

        #region IEas3BroadcastService-Implementierung

        /// <summary>
        /// Returns RC_ALREADY_RUNNING if a receiver is active and RC_SUCCESS once cancellation ends
        /// the loop. Returns RC_INITIALIZE_FAILED if binding or anything else throws. The running
        /// flag is cleared on both exits.
        /// </summary>
        public virtual async Task<int> RunAsync(CancellationTokenSource cancellationToken)
        {
            try
            {
                if (mDoReceiveBroadcast)
                {
                    mProtocolService.Add("RunAsync: Broadcast available variable is already set.", Eas3Globals.PROT_DBG);

                    return Eas3Globals.RC_ALREADY_RUNNING;
                }

                // This applies to the thread that runs the method up to its first await;
                // continuations after that await may run on other threads.
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                mProtocolService.Add($"RunAsync: Create UDP Client at port '{Eas3Globals.BROADCAST_PORT}'.", Eas3Globals.PROT_DBG);

                using (UdpClient udpClient = Connect())
                using (cancellationToken.Token.Register(udpClient.Close))              // Cancel beendet auch ein laufendes Receive
                {
                    // Set only after Connect succeeded, so a failed bind leaves the flag false and
                    // a later start is still allowed.
                    mDoReceiveBroadcast = true;

                    // Cancelling closes the socket, so the pending receive fails. WaitForUdpPacket
                    // turns that failure into an empty string, HandlePacket returns at once on
                    // empty data, and this condition then ends the loop.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        (string receivedData, IPAddress ip) = await WaitForUdpPacket(udpClient, true);

                        mProtocolService.Add($"Got broadcast raw data: '{receivedData}'.", Eas3Globals.PROT_TRC);

                        HandlePacket(receivedData, ip);
                    }
                }

                mDoReceiveBroadcast = false;

                return Eas3Globals.RC_SUCCESS;
            }
            catch (Exception ex)
            {
                mProtocolService.Add($"RunAsync: Receiving broadcast from EAS3 could not be initialized: {ex.Message}!", Eas3Globals.PROT_ERR);
                mDoReceiveBroadcast = false;

                return Eas3Globals.RC_INITIALIZE_FAILED;
            }
        }

        /// <summary>
        /// Starts RunAsync without awaiting it, so RC_SUCCESS means only that the task was queued;
        /// RunAsync's own return code is not seen here. Each call replaces mBroadcastToken, so
        /// Cancel reaches only the most recent receiver.
        /// </summary>
        public int Run()
        {
            try
            {
                mBroadcastToken = new CancellationTokenSource();

                Task.Run(() => RunAsync(mBroadcastToken));

                return Eas3Globals.RC_SUCCESS;
            }
            catch (Exception ex)
            {
                mProtocolService.Add($"Run: Receiving broadcast from EAS3 could not be initialized: {ex.Message}!", Eas3Globals.PROT_ERR);

                return Eas3Globals.RC_INITIALIZE_FAILED;
            }
        }

        public void Cancel()
        {
            if (mBroadcastToken != null)
            {
                mBroadcastToken.Cancel();
            }
        }

        public bool IsRunning()
        {
            return mDoReceiveBroadcast;
        }

        /// <summary>
        /// Has three paths. Without WLAN it returns RC_NO_WLAN. With the receiver running it reads
        /// the cached broadcast or bundle. Otherwise it binds the port briefly and blocks up to
        /// timeout milliseconds (default 15000) for one packet. Status and unit number come from
        /// Eas3Globals unless a packet is received here.
        /// </summary>
        public (int RC, bool Available, IPAddress Address, int SystemStatus, int EAS3_NO) IsBroadcastAvailable(int timeout = 15000)
        {
            try
            {
                if (!Eas3Globals.Eas3WlanAvailable)
                {
                    mProtocolService.Add("IsBroadcastAvailable: No WLAN available.", Eas3Globals.PROT_DBG);

                    return (Eas3Globals.RC_NO_WLAN, false, null, Eas3Globals.Eas3Status, Eas3Globals.ActiveEas3NO);
                }

                if (mDoReceiveBroadcast)                                                // Der Empfänger belegt den Port bereits, daher letzten Broadcast verwenden.
                {
                    Eas3BroadcastData broadcast = Eas3Globals.LastBroadcast;                   // Es kann ein msg oder broadcast vorliegen, da die rein_netz_2 über msg geht!
                    // A broadcast counts only if it exists and has not expired. Otherwise the last
                    // bundle is tried, and the address then comes from that bundle, or is null if
                    // there is none.
                    bool validBroadcast = broadcast != null && !broadcast.IsExpired;
                    IPAddress address = broadcast?.IpAddress;

                    if (!validBroadcast)
                    {
                        Eas3BundleData bundle = Eas3Globals.LastBundle;
                        validBroadcast = bundle != null && !bundle.IsExpired;
                        address            = bundle?.IpAddress;
                    }

                    return (Eas3Globals.RC_SUCCESS, validBroadcast, address, Eas3Globals.Eas3Status, Eas3Globals.ActiveEas3NO);
                }

                mProtocolService.Add($"IsBroadcastAvailable: Create UDP Client at port '{Eas3Globals.BROADCAST_PORT}'.", Eas3Globals.PROT_DBG);

                using (UdpClient udpClient = Connect())
                {
                    Task<UdpReceiveResult> receiveTask = udpClient.ReceiveAsync();

                    // Wait blocks the calling thread. When it times out, the using block disposes
                    // the client that the receive was pending on.
                    if (receiveTask.Wait(timeout))
                    {
                        IPAddress ip = receiveTask.Result.RemoteEndPoint?.Address;
                        string receivedData = Encoding.UTF8.GetString(receiveTask.Result.Buffer);
                        var (status, activeEas3_NO) = HandlePacket(receivedData, ip);

                        mProtocolService.Add($"IsBroadcastAvailable: Broadcast with raw data '{receivedData}' received from {ip}.", Eas3Globals.PROT_DBG);

                        // Available is true for any received packet, even one from another unit.
                        // In that case status is 0 and activeEas3_NO is the sender's number.
                        return (Eas3Globals.RC_SUCCESS, true, ip, status, activeEas3_NO);
                    }
                    else
                    {
                        mProtocolService.Add($"IsBroadcastAvailable: No broadcast available at port '{Eas3Globals.BROADCAST_PORT}'.", Eas3Globals.PROT_DBG);

                        return (Eas3Globals.RC_SUCCESS, false, null, Eas3Globals.Eas3Status, Eas3Globals.ActiveEas3NO);
                    }
                }
            }
            catch (Exception ex)
            {
                mProtocolService.Add($"IsBroadcastAvailable: Receiving broadcast from EAS3 could not be initialized: {ex.Message}!", Eas3Globals.PROT_ERR);

                return (Eas3Globals.RC_INITIALIZE_FAILED, false, null, Eas3Globals.Eas3Status, Eas3Globals.ActiveEas3NO);
            }
        }

        /// <summary>
        /// Follows the same pattern with a fixed 15000 ms wait, but returns only the sender address
        /// without parsing the packet. Returns RC_TIMEOUT when nothing arrives. While the receiver
        /// runs, it returns Eas3Globals.Eas3Address instead.
        /// </summary>
        public (int RC, IPAddress Address) GetBroadcastSourceAddress()
        {
            try
            {
                if (mDoReceiveBroadcast)
                {
                    mProtocolService.Add("GetBroadcastSourceAddress: Broadcast available variable is already set.", Eas3Globals.PROT_DBG);

                    return (Eas3Globals.RC_SUCCESS, Eas3Globals.Eas3Address);
                }

                using (UdpClient udpClient = Connect())
                {
                    Task<UdpReceiveResult> receiveTask = udpClient.ReceiveAsync();

                    if (receiveTask.Wait(15000))
                    {
                        IPAddress ip = receiveTask.Result.RemoteEndPoint.Address;

                        return (Eas3Globals.RC_SUCCESS, ip);
                    }
                    else
                    {
                        return (Eas3Globals.RC_TIMEOUT, null);
                    }
                }
            }
            catch (Exception ex)
            {
                mProtocolService.Add($"GetBroadcastSourceAddress: Receiving broadcast from EAS3 could not be initialized: {ex.Message}!", Eas3Globals.PROT_ERR);

                return (Eas3Globals.RC_INITIALIZE_FAILED, null);
            }
        }
        /// <summary>
        /// async true uses ReceiveAsync, false uses the blocking Receive. The null assertion runs
        /// before the try, so a failed assertion propagates to the caller. Receive errors,
        /// including a socket closed by cancellation, are logged and return an empty string with a
        /// null source.
        /// </summary>
        protected async Task<(string data, IPAddress sourceIp)> WaitForUdpPacket(UdpClient udpClient, bool async)
        {
            udpClient.Should().NotBeNull();

            IPAddress source = null;
            string receivedData = string.Empty;
            IPEndPoint ep = null;

            try
            {
                if (async)
                {
                    UdpReceiveResult received = await udpClient.ReceiveAsync();
                    receivedData = Encoding.UTF8.GetString(received.Buffer);
                    source = received.RemoteEndPoint?.Address;
                }
            else
            {
                byte[] receivedBuffer = udpClient.Receive(ref ep);
                receivedData = Encoding.UTF8.GetString(receivedBuffer);
                source = ep?.Address;
            }
        }
        catch (Exception ex)
        {
           mProtocolService.Add($"WaitForUdpPacket: Error while receiving UDP packet: {ex.Message}!", Eas3Globals.PROT_ERR);
        }

        return (receivedData, source);
    }

    /// <summary>
    /// Returns (status, unit number). Empty data or an unparsable packet gives (0, 0). A packet
    /// from another unit gives status 0 with that unit's number. Exceptions are logged and the
    /// values set so far are returned.
    /// </summary>
    protected (int SystemStatus, int EAS3_NO) HandlePacket(string receivedData, IPAddress source)
    {
        int systemStatus = 0;
        int activeEas3_NO = 0;

        if (string.IsNullOrEmpty(receivedData))
        {
            return (systemStatus, 0);
        }

        // Runs outside the try block, so a null source with non-empty data propagates to the
        // caller.
        source.Should().NotBeNull();

        try
        {
            if (IsBundleBroadcast(receivedData))
            {
                Eas3BundleData data = ParseBundleUdpData(receivedData);
                if (data == null)
                {
                    return (systemStatus, activeEas3_NO);
                }
                data.IpAddress      = source;                                                   // Set IP Address
                activeEas3_NO       = data.Eas3NO;

                // Only bundles from Eas3Globals.ActiveEas3NO are published as "bundle", and their
                // BurnOffStep becomes the returned status.
                if (data.Eas3NO == Eas3Globals.ActiveEas3NO)
                {
                    systemStatus = data.BurnOffStep;

                    MessagingCenter.Send(this, "bundle", data);
                }
                else
                {
                    mProtocolService.Add($"Bundle from {data.Eas3NO} ignored.", Eas3Globals.PROT_TRC);
                }
            }
            else
            {
                // mValues is handed in for the parser to fill. The returned data.Values may be
                // null, which the lines below account for.
                Eas3BroadcastData data = ParseUdpDataV2(receivedData, mValues);

                if (data != null)
                {
                    data.IpAddress      = source;                           // Set IP Address
                    activeEas3_NO       = data.Eas3NO;

                    if (data.Eas3NO == Eas3Globals.ActiveEas3NO)
                    {
                        // Evaluated before mValues and the counter are updated, so it compares
                        // this packet against the state left by the previous one.
                        bool newBurningPhase    = data.IsNewBurningPhase(Eas3Globals.BurningPhase, mValues, mBroadcastCounter);
                        mValues  = data.Values != null ? data.Values : mValues;        // Replace passed values with original as data.Values might be null if data is for example "nominal 8-9"
                        systemStatus            = data.SystemStatus;
                        ++mBroadcastCounter;

                        // A phase ends when the global flag was true and this packet reports
                        // false. Eas3Globals.BurningPhase itself is not changed here.
                        if (!data.BurningPhase && Eas3Globals.BurningPhase)
                        {
                            Eas3Globals.BurningPhaseEnd = DateTime.Now;
                            MessagingCenter.Send<Eas3BroadcastService, object>(this, "burning_end", null);
                        }

                        if (newBurningPhase)
                        {
                            // On a new phase the buffer is zeroed and this packet's values are
                            // parsed into it again. The start time is set and the end time reset
                            // to MinValue. The counter goes back to 0, overriding the increment
                            // above.
                            Array.Clear(mValues, 0, mValues.Length);
                            data.Values = Eas3BroadcastData.ParseValues(data, mValues);
                            Eas3Globals.BurningPhaseStart = DateTime.Now;
                            Eas3Globals.BurningPhaseEnd   = DateTime.MinValue;
                            mBroadcastCounter = 0;
                            mValues  = data.Values != null ? data.Values : mValues;        // Replace passed values with original as data.Values might be null if data is for example "nominal 8-9"
                            MessagingCenter.Send<Eas3BroadcastService, object>(this, "burning_start", null);
                        }

                        // Sent for every active-unit broadcast, after any "burning_end" or
                        // "burning_start" message for the same packet.
                        MessagingCenter.Send(this, "broadcast", data);
                    }
                    else
                    {
                        mProtocolService.Add($"Broadcast from {data.Eas3NO} ignored.", Eas3Globals.PROT_TRC);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            mProtocolService.Add($"HandlePacket: Error '{ex.Message}' while handling broadcast data: '{receivedData}'!", Eas3Globals.PROT_ERR);
        }

        return (systemStatus, activeEas3_NO);
    }

    /// <summary>
    /// Accepts only EAS3_BUNDLE_GUI1; any other type is logged as a warning and returns null.
    /// Exceptions from Parse reach HandlePacket's catch.
    /// </summary>
    protected Eas3BundleData ParseBundleUdpData(string data)
        {
            Eas3Gui1BundleData bundleData =  Eas3Gui1BundleData.Parse(data);
            if (bundleData.BundleType == Eas3Constants.EAS3_BUNDLE_GUI1)
            {
                mProtocolService.Add(
                    $"ParseBundleUdpData: Got bundle broadcast with bundle type: {bundleData.BundleType},  data: {string.Join(",", bundleData.Data)}.", Eas3Globals.PROT_TRC);
                return bundleData;
            }

            mProtocolService.Add($"ParseBundleUdpData: Unknown bundle type: '{bundleData.BundleType}'.", Eas3Globals.PROT_WARN);

            return null;
        }

        /// <summary>
        /// The assertions sit inside the try, so null values or empty data are logged and return
        /// null rather than throwing. The trace line joins the whole values array.
        /// </summary>
        protected Eas3BroadcastData ParseUdpDataV2(string data, float[] values)
        {
            try
            {
                values.Should().NotBeNull();
                data.Should().NotBeNullOrEmpty();

                Eas3BroadcastData eas3BroadcastData = Eas3BroadcastData.Parse(data, values);

                mProtocolService.Add($"ParseUdpDataV2: Got broadcast with start index: {eas3BroadcastData.StartIndex},  start value: {eas3BroadcastData.StartValue}, values: {string.Join(",", values)}.", Eas3Globals.PROT_TRC);

                return eas3BroadcastData;
            }
            catch (Exception ex)
            {
                mProtocolService.Add($"ParseUdpDataV2: Error '{ex.Message}' while parsing broadcast data: '{data}'!", Eas3Globals.PROT_ERR);
            }

            return null;
        }

        protected bool IsBundleBroadcast(string data)
        {
            // Any packet whose text contains "bdle" anywhere is treated as a bundle; all others go
            // to the value-broadcast parser.
            return !string.IsNullOrEmpty(data) && data.Contains("bdle");
        }

        protected UdpClient Connect()
        {
            try
            {
                // Binds to all local interfaces. Binding fails while another socket holds this
                // port, which is why callers check mDoReceiveBroadcast first.
                return new UdpClient(new IPEndPoint(IPAddress.Any, Eas3Globals.BROADCAST_PORT)) { Client = { ReceiveBufferSize = 65536 } }; // Receive Buffer wegen #347
            }
            catch (Exception ex)
            {
                mProtocolService.Add($"Connect: connection error on port '{Eas3Globals.BROADCAST_PORT}': {ex.Message}.", Eas3Globals.PROT_INF);
                // Rethrown after logging so each caller's catch returns its own error code.
                throw;
            }
        }
        #endregion
    }
}
