/*
 * Drives the service-WLAN login screen. The constructor wires LoginCommand to OnLoginClicked and
 * shows a burn-up notice if Eas3Globals.BurningPhase is set. OnLoginClicked refuses to run during
 * that phase; otherwise it asks the action service to change the PIN level with the entered
 * ServiceWlanPassword. On success it records the returned level, the ServiceAP mode and the
 * authenticated flag in Eas3Globals, then routes to StartPage with initService=true. LoginRunning
 * and EntryMode are kept as opposites so the view can block input while a request is pending, and
 * InitStatusValues sets the door hint on the main thread before deferring to the base class.
 */
using FluentAssertions;
using Xamarin.Forms;
using Xamarin.Essentials;
using Velmeto.Apps.EAS3.Resources;


namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Login view model
    /// </summary>
    public class ServiceLoginViewModel : BaseViewModel
    {
        #region Public properties

        /// <summary>
        /// Bound to the login button; it is created once in the constructor and never replaced, so
        /// it has no setter.
        /// </summary>
        public Command LoginCommand { get; }

        /// <summary>
        /// ServiceWlanPassword property
        /// </summary>
        public string ServiceWlanPassword
        {
            get
            {
                return mServiceWlanPassword;
            }
            set
            {
                SetProperty(ref mServiceWlanPassword, value);
            }
        }

        /// <summary>
        /// LoginRunning property
        /// </summary>
        public bool LoginRunning
        {
            get
            {
                return mLoginRunning;
            }
            set
            {
                SetProperty(ref mLoginRunning, value);
                // Keeps EntryMode the inverse of LoginRunning: true turns entry off and false
                // turns it back on, so no other code has to toggle EntryMode.
                EntryMode = !value;
            }
        }      
        
        /// <summary>
        /// EntryMode property
        /// </summary>
        public bool EntryMode
        {
            get
            {
                return mEntryMode;
            }
            set
            {
                SetProperty(ref mEntryMode, value);
            }
        }

        #endregion


        #region Protected fields

        protected bool mLoginRunning;
        protected string mServiceWlanPassword = string.Empty;
        /// <summary>
        /// Starts true because no login is running at construction, matching the default false of
        /// mLoginRunning.
        /// </summary>
        protected bool mEntryMode = true;
        #endregion


        #region Services
        /// <summary>
        /// The WLAN helper service interface
        /// </summary>
        protected IWlanHelperService mWlanHelperService;
        protected IEas3BroadcastService mEas3BroadcastService;
        #endregion


        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eas3ActionService">Injected IEas3Actionservice</param>
        /// <param name="broadcastService">Injected IEas3BroadcastService</param>
        /// <param name="protocolService">Injected IProtocolService</param>
        public ServiceLoginViewModel(IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService, IProtocolService protocolService, IWlanHelperService wlanHelperService) : base(protocolService, eas3ActionService)
        {
            mWlanHelperService = wlanHelperService;
            mEas3BroadcastService = broadcastService;
            LoginCommand = new Command(OnLoginClicked);
            // Shows the burn-up notice as soon as the page model is built; OnLoginClicked checks
            // the same flag again at click time.
            if (Eas3Globals.BurningPhase)
            {
                SetMessage(AppResource.BurnupActive);
            }

        }

        #endregion

        #region Protected methods

        protected async override System.Threading.Tasks.Task InitStatusValues()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The hint shows only when the stored DoorOpenHint preference (true if never
                    // saved) is set and Eas3Globals.DoorHintClosed is false.
                    DoorHintOpen = Preferences.Get("DoorOpenHint", true) && !Eas3Globals.DoorHintClosed;
                });
                await base.InitStatusValues();
            }
            catch (System.Exception ex)
            {
                // Failures here, including those from the base initialization, are logged at error
                // level and shown as an internal error instead of propagating.
                SetMessage(AppResource.InternalError);
                mProtocolService.Add(string.Format("InitStatusValues: initialization failed: {0}.", ex.Message), Eas3Globals.PROT_ERR);
            }
        }
        #endregion

        /// <summary>
        /// async void because it is the Command callback; the try/catch below keeps exceptions from
        /// the login call from escaping.
        /// </summary>
        private async void OnLoginClicked(object obj)
        {
            mProtocolService.Add("Start service WLAN login (change PIN level to handicraft)..", Eas3Globals.PROT_INF);
            if (Eas3Globals.BurningPhase)
            {
                SetMessage(AppResource.BurnupActive);
                return;
            }
            SetMessage(AppResource.DoLogin);
            // Set before the await so the view leaves entry mode while ChangePinLevel is pending;
            // every path after this line sets it back to false.
            LoginRunning = true;

            try
            {
                // PIN login -> Level: handicraft
                var (rc, pinLevel) = await mEas3ActionService.ChangePinLevel(3, ServiceWlanPassword, null);
                if (rc == Eas3Globals.RC_SUCCESS)
                {
                    mProtocolService.Add("Service WLAN login successful..", Eas3Globals.PROT_INF);
                    SetMessage(AppResource.LoginSuccessful);
                    // The stored level is the one returned by the device, not the one requested.
                    Eas3Globals.CurrentPinLevel = pinLevel;
                    Eas3Globals.CurrentWlanMode = WlanMode.ServiceAP;
                    Eas3Globals.ServiceAuthenticated = true;
                    // Cleared before navigating so the page is back in entry mode when routing
                    // happens.
                    LoginRunning = false;
                    RouteToPage("StartPage", true, "initService=true");
                }
                else 
                { 
                    mProtocolService.Add($"Service WLAN login not successful (rc: '{Eas3Globals.GetTextForRC(rc)}')!", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.LoginError);
                    // On a non-success code only a warning is logged and the user may retry; no
                    // global state has been changed.
                    LoginRunning = false;
                }
            }
            catch (System.Exception ex)
            {
                mProtocolService.Add(string.Format("OnLoginClicked: failed: {0}.", ex.Message), Eas3Globals.PROT_ERR);
                SetMessage(AppResource.InternalError);
                LoginRunning = false;
            }

        }
    }
}
