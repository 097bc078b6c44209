/*
 * Backs a technical information page that shows connection and heater status and offers
 * maintenance actions. Most displayed values are text copies of the shared static state in
 * Eas3Globals. OnAppearing takes a full snapshot, while the broadcast and bundle listener
 * overrides refresh the parts each message affects, so the page stays current while the receiver
 * delivers data. Bound properties are written inside Device.BeginInvokeOnMainThread so their
 * change notifications reach the UI on its thread. The commands wired in the constructor call the
 * action, connect and broadcast services and report results through SetMessage.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Velmeto.Apps.EAS3.Resources;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Lets Shell navigation set InitRequired from a query key named init, the same key the restart
    /// command passes when it routes to the start page.
    /// </summary>
    [QueryProperty("InitRequired", "init")]
    public class InfoViewModel : BaseViewModel
    {
        protected IEas3BroadcastService mEas3BroadcastService;
        protected IConnectService mConnectService;
        protected IWlanHelperService mWlanHelperService;
        protected IVersionService mVersionService;

        protected bool mLoginToEas3Network = true;
        protected bool mBroadcastAvailable;
        protected bool mReceiverRunning;

        public ICommand ShowProtocolCommand { get; }
        public ICommand SendTestRequestCommand { get; }
        public ICommand DetectWlanModeCommand { get; }
        public ICommand StartReceiverCommand { get; }
        public ICommand WlanLoginCommand { get; }
        public ICommand RestartCommand { get; }
        public ICommand TestAudioCommand { get; }
        public ICommand ClearPreferencesCommand { get; }
        public ICommand ClearControlPreferencesCommand { get; }

        /// <summary>
        /// Takes the global ActiveEas3NO once, when the view model is built; after that only a
        /// received broadcast updates it.
        /// </summary>
        protected int mEas3NO = Eas3Globals.ActiveEas3NO;
        protected string mFirmwareVersion = string.Empty;
        protected string mPinLevel = string.Empty;
        protected string mEas3Address = string.Empty;
        protected string mWlanSsid = string.Empty;
        protected string mDeviceAddress = string.Empty;
        protected string mIsBurningPhase = string.Empty;
        protected string mBroadcastIndicator = string.Empty;
        protected string mFormattedBroadcastAvailable = string.Empty;
        protected bool mEas3NotAvailable = true;
        protected string mFormattedReceiverRunning = string.Empty;
        protected bool mReceiverNotRunning = true;
        protected string mBundleCounter = string.Empty;
        protected string mBroadcastCounter = string.Empty;
        protected string mWlanResetCounter = string.Empty;
        protected string mLastUpdate = string.Empty;
        protected string mAppVersion = string.Empty;
        protected string mParamVersion = string.Empty;
        protected string mDoorOpen = string.Empty;
        protected string mHeaterNO = string.Empty;

        public bool BroadcastAvailable
        {
            get => mBroadcastAvailable;
            set => SetProperty(ref mBroadcastAvailable, value);
        }

        public string FormattedBroadcastAvailable
        {
            get => mFormattedBroadcastAvailable;
            set => SetProperty(ref mFormattedBroadcastAvailable, value);
        }

        public bool ReceiverRunning
        {
            get => mReceiverRunning;
            // Each write also sets ReceiverNotRunning to the negation, so the two flags cannot
            // drift apart.
            set
            {
                SetProperty(ref mReceiverRunning, value);
                ReceiverNotRunning = !value;
            }
        }

        public bool ReceiverNotRunning
        {
            get => mReceiverNotRunning;
            set => SetProperty(ref mReceiverNotRunning, value);
        }

        public string FormattedReceiverRunning
        {
            get => mFormattedReceiverRunning;
            set => SetProperty(ref mFormattedReceiverRunning, value);
        }

        public bool Eas3NotAvailable
        {
            get => mEas3NotAvailable;
            set => SetProperty(ref mEas3NotAvailable, value);
        }

        public string FirmwareVersion
        {
            get => mFirmwareVersion;
            set => SetProperty(ref mFirmwareVersion, value);
        }

        public string IsBurningPhase
        {
            get => mIsBurningPhase;
            set => SetProperty(ref mIsBurningPhase, value);
        }

        public string BroadcastIndicator
        {
            get => mBroadcastIndicator;
            set => SetProperty(ref mBroadcastIndicator, value);
        }

        public string PinLevel
        {
            get => mPinLevel;
            set => SetProperty(ref mPinLevel, value);
        }

        public string Eas3Address
        {
            get => mEas3Address;
            set => SetProperty(ref mEas3Address, value);
        }

        public string WlanSsid
        {
            get => mWlanSsid;
            set => SetProperty(ref mWlanSsid, value);
        }

        public string DeviceAddress
        {
            get => mDeviceAddress;
            set => SetProperty(ref mDeviceAddress, value);
        }

        public int Eas3NO
        {
            get => mEas3NO;
            set => SetProperty(ref mEas3NO, value);
        }

        public string BundleCounter
        {
            get => mBundleCounter;
            set => SetProperty(ref mBundleCounter, value);
        }

        public string BroadcastCounter
        {
            get => mBroadcastCounter;
            set => SetProperty(ref mBroadcastCounter, value);
        }

        public string WlanResetCounter
        {
            get => mWlanResetCounter;
            set => SetProperty(ref mWlanResetCounter, value);
        }

        public string LastUpdate
        {
            get => mLastUpdate;
            set => SetProperty(ref mLastUpdate, value);
        }

        public string AppVersion
        {
            get => mAppVersion;
            set => SetProperty(ref mAppVersion, value);
        }

        public string ParamVersion
        {
            get => mParamVersion;
            set => SetProperty(ref mParamVersion, value);
        }

        public string HeaterNO
        {
            get => mHeaterNO;
            set => SetProperty(ref mHeaterNO, value);
        }

        public string DoorOpen
        {
            get => mDoorOpen;
            set => SetProperty(ref mDoorOpen, value);
        }

        public InfoViewModel(IEas3ActionService actionService, IEas3BroadcastService broadcastService, IConnectService connectService, IProtocolService protocolService,
            IUdpListenerService udpListenerService, IVersionService versionService, IWlanHelperService wlanHelperService) : 
            base(protocolService, actionService)
        {
            mEas3ActionService = actionService;
            mEas3BroadcastService = broadcastService;
            mConnectService = connectService;
            mWlanHelperService = wlanHelperService;
            mVersionService = versionService;

            Title = AppResource.TechnicalInformation;

            ShowProtocolCommand = new Command(() =>
            {
                RouteToPage("ProtocolPage", true);
            });

            WlanLoginCommand = new Command(() =>
            {
                RouteToPage("WlanLoginPage", false);
            });

            // Refuses while the door flag is false or a burning phase is active, showing
            // BurnupActive in both cases. Otherwise it calls action 101 and reports success or the
            // returned error text.
            SendTestRequestCommand = new Command(async () => 
            {
                if (!Eas3Globals.Eas3DoorOpen)
                {
                    SetMessage(Resources.AppResource.BurnupActive);
                    return;
                }

                if (Eas3Globals.BurningPhase)
                {
                    SetMessage(Resources.AppResource.BurnupActive);
                    return;
                }

                var (rc, rcText, pinLevel) = await mEas3ActionService.CallAction(101);
                // Stores the returned pin level globally before rc is checked, so it changes even
                // when the call reports an error.
                Eas3Globals.CurrentPinLevel = pinLevel;

                if (rc == Eas3Globals.RC_SUCCESS)
                {
                    SetMessage(Resources.AppResource.TcpSuccessfullyTested);
                }
                else
                {
                    SetMessage($"{Resources.AppResource.Error}: {rcText}.");
                }
            });

            DetectWlanModeCommand = new Command(async () =>
            {
                // Only the detected mode and the shouldChange flag are used; the address and reset
                // results in the tuple are discarded.
                var (shouldChange, mode, ipAddress, resetNeeded, resetResult) = await mConnectService.GetPotentialWlanMode(WlanMode.Unknown, false);
                var message = $"{Resources.AppResource.DetectedMode}: {Eas3Globals.GetWlanModeText(mode)}.";
                SetMessage(message);

                // Here BroadcastAvailable follows the connect service's suggestion, not received
                // data; the next broadcast or bundle sets it to true again.
                BroadcastAvailable = shouldChange;
            });

            StartReceiverCommand = new Command(async () => 
            { 
                if (mEas3BroadcastService.IsRunning())
                {
                    SetMessage(Resources.AppResource.Restart);

                    // Cancel only asks the receiver to stop; the loop below polls IsRunning every
                    // 100 ms, without a time limit.
                    mEas3BroadcastService.Cancel();
                    // a new receiver starts only when the old one has ended
                    while (mEas3BroadcastService.IsRunning())
                    {
                        await Task.Delay(100);
                    }
                }
                else
                {
                    SetMessage(Resources.AppResource.Start);
                }
                
                // Reached from both branches, so the command always ends by starting a receiver.
                mEas3BroadcastService.Run();
            });

            // Applies the same door and burning phase checks as the test request. It then shows
            // the text RestartEas3 returns, waits 20 seconds and routes to StartPage with
            // init=true.
            RestartCommand = new Command(async () =>
            {
                if (!Eas3Globals.Eas3DoorOpen)
                {
                    SetMessage(Resources.AppResource.BurnupActive);
                    return;
                }

                if (Eas3Globals.BurningPhase)
                {
                    SetMessage(Resources.AppResource.BurnupActive);
                    return;
                }

                SetMessage(await mConnectService.RestartEas3());
                await Task.Delay(20000); // Let's wait for connection lost
                RouteToPage("StartPage", true, "init=true");
            });

            TestAudioCommand = new Command(() =>
            {
                AudioService.Beep();
            });

            ClearPreferencesCommand = new Command(() =>
            {
                // Clears every preference in the default store, including the LastUpdate value
                // OnAppearing reads. The control preferences command below instead leaves the
                // removal to the connect service.
                Preferences.Clear();
                SetMessage(AppResource.PreferencesCleared);
            });

            ClearControlPreferencesCommand = new Command(() =>
            {
                mConnectService.RemoveAllControlPreferences();
                SetMessage(AppResource.PreferencesCleared);
            });
        }

        public override void OnAppearing()
        {
            try
            {
                // The WLAN helper is queried only while no address is cached, and the result is
                // stored globally for later appearances and the listeners. If GetDeviceIP returns
                // null, the next appearance asks again.
                Eas3Globals.LocalDeviceIP ??= mWlanHelperService.GetDeviceIP();

                // Only queues the update; an exception thrown inside the lambda surfaces on the
                // main thread, not in this try block.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Eas3Address = Eas3Globals.Eas3Address != null ? Eas3Globals.Eas3Address.ToString() : AppResource.PleaseConnectToEasWlan;
                    PinLevel = Eas3Globals.CurrentPinLevelText;

                    DeviceAddress = Eas3Globals.LocalDeviceIP != null ? Eas3Globals.LocalDeviceIP.ToString() : AppResource.GetDeviceAddress;
                    WlanSsid = mWlanHelperService.GetCurrentWifiNetwork();

                    IsBurningPhase = Eas3Globals.BurningPhaseText;
                    BroadcastIndicator = string.Empty;

                    // Receiver state is read live from the service. BroadcastAvailable, by
                    // contrast, starts inactive on every appearance until a broadcast, a bundle or
                    // the WLAN detection sets it.
                    ReceiverRunning = mEas3BroadcastService.IsRunning();
                    FormattedReceiverRunning = ReceiverRunning ? AppResource.Active : AppResource.InActive;

                    BroadcastAvailable = false;
                    FormattedBroadcastAvailable = AppResource.InActive;

                    // Puts the reset counter first and the total second; for example,
                    // Eas3ResetBundleCounter 2 and Eas3BundleCounter 57 show as "2/57".
                    BundleCounter = $"{Eas3Globals.Eas3ResetBundleCounter}/{Eas3Globals.Eas3BundleCounter}";
                    BroadcastCounter = $"{Eas3Globals.Eas3ResetBroadcastCounter}/{Eas3Globals.Eas3BroadcastCounter}";
                    WlanResetCounter = Eas3Globals.Eas3WlanResetCounter.ToString();

                    // Defaults to an empty string, so the field is blank after the preferences are
                    // cleared.
                    LastUpdate = Preferences.Get("LastUpdate", string.Empty);
                    // For example, version 1.4 with build 27 shows as "1.4 (27)".
                    AppVersion = $"{mVersionService.GetVersionNumber()} ({mVersionService.GetBuildNumber()})";
                    ParamVersion = $"{Eas3Globals.Eas3ParamVersion}";
                    HeaterNO = $"{Eas3Globals.CurrentHeaterNO}";

                    DoorOpen = Eas3Globals.Eas3DoorOpen ? AppResource.Yes : AppResource.No;
                });
            }
            catch (Exception ex)
            {
                SetMessage(AppResource.InternalError);
                mProtocolService.Add($"OnAppearing: failed: {ex.Message}", Eas3Globals.PROT_ERR);
            }
        }

        public override void OnDisappearing()
        {
        }

        /// <summary>
        /// The base listener is awaited before the globals are read, then the display is refreshed
        /// from them on the main thread.
        /// </summary>
        protected override async Task BroadcastListener(Eas3BroadcastData data)
        {
            await base.BroadcastListener(data);

            Device.BeginInvokeOnMainThread(() =>
            {
                IsBurningPhase = Eas3Globals.BurningPhaseText;
                PinLevel = Eas3Globals.CurrentPinLevelText;
                // Unlike OnAppearing, a missing address sets null here rather than the hint to
                // connect.
                Eas3Address = Eas3Globals.Eas3Address?.ToString();
                Eas3NO = Eas3Globals.ActiveEas3NO;

                // Receiving any broadcast marks both the receiver and the broadcast as active.
                ReceiverRunning = true;
                FormattedReceiverRunning = AppResource.Active;

                BroadcastAvailable = true;
                FormattedBroadcastAvailable = AppResource.Active;

                // Falls back to asking the WLAN helper without storing the result, unlike
                // OnAppearing, so each broadcast repeats the query while no address is cached.
                DeviceAddress = Eas3Globals.LocalDeviceIP != null ? Eas3Globals.LocalDeviceIP.ToString() : mWlanHelperService.GetDeviceIP()?.ToString();

                BroadcastCounter = $"{Eas3Globals.Eas3ResetBroadcastCounter}/{Eas3Globals.Eas3BroadcastCounter}";
                WlanResetCounter = Eas3Globals.Eas3WlanResetCounter.ToString();

                DoorOpen = Eas3Globals.Eas3DoorOpen ? AppResource.Yes : AppResource.No;
            });

            // Queued as a separate main thread call after the update above and appends "o", the
            // broadcast marker.
            Device.BeginInvokeOnMainThread(() => UpdateBroadcastIndicator(false));
        }

        /// <summary>
        /// The display update is only queued before the base listener is awaited, so it may not
        /// have run yet when the base listener starts.
        /// </summary>
        protected override async Task BundleListener(Eas3BundleData data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                BroadcastAvailable = true;
                FormattedBroadcastAvailable = AppResource.Active;

                ReceiverRunning = true;
                FormattedReceiverRunning = AppResource.Active;

                BundleCounter = $"{Eas3Globals.Eas3ResetBundleCounter}/{Eas3Globals.Eas3BundleCounter}";
                WlanResetCounter = Eas3Globals.Eas3WlanResetCounter.ToString();

                // Appends "x", the bundle marker, inside the same queued update that refreshes the
                // counters.
                UpdateBroadcastIndicator(true);

                if (data != null)
                {
                    // LastBundle is set only for non-null data, and only when this queued lambda
                    // actually runs.
                    Eas3Globals.LastBundle = data;

                    // Only an Eas3Gui1BundleData carries firmware, parameter version and heater
                    // number. Other bundle types update just the counters, the indicator and
                    // LastBundle.
                    if (data is Eas3Gui1BundleData)
                    {
                        var gui1BundleData = data as Eas3Gui1BundleData;
                        // Writes the firmware version to the global as well as to the bound
                        // property, so other code reading Eas3Globals sees it.
                        Eas3Globals.Eas3FirmwareVersion = gui1BundleData.Version;

                        FirmwareVersion = gui1BundleData.Version;
                        ParamVersion = $"{gui1BundleData.ParamVersion}";
                        HeaterNO = $"{gui1BundleData.HeaterNO}";
                    }
                }
            });

            await base.BundleListener(data);
        }

        /// <summary>
        /// Keeps a short running tape of received messages, one character each. After the tenth
        /// character the next call clears the tape before appending. For example, "oxoxoxoxox" has
        /// length 10, so the next broadcast clears it and leaves "o".
        /// </summary>
        protected void UpdateBroadcastIndicator(bool isBundle)
        {
            if (!string.IsNullOrEmpty(BroadcastIndicator) && BroadcastIndicator.Length > 9)
            {
                BroadcastIndicator = string.Empty;
            }

            BroadcastIndicator += isBundle ? "x" : "o";
        }
    }
}
