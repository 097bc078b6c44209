/*
 * Backs the service settings menu, whose commands route to the parameters page with the chosen
 * bundle number as bundleType, to heater selection, or to engine calibration. InitStatusValues
 * reads a parameter through GetParameter to set HasThrottle, mirrors Eas3Globals.Eas3DoorOpen into
 * DoorOpen and warns when the door is closed. BundleListener refreshes DoorOpen each time a
 * periodic bundle arrives, and the DoorOpen setter keeps DoorClosed as its opposite.
 */
using Velmeto.Apps.EAS3.Resources;
using System.Threading.Tasks;
using System.Windows.Input;
using System;
using Xamarin.Forms;


namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// EAS3 view model
    /// </summary>
    public class ServiceSettingsViewModel : ControlBaseViewModel
    {
        #region Commands
        /// <summary>
        /// Command to open the service parameters page
        /// </summary>
        public ICommand OpenCommand { get; }

        /// <summary>
        /// Command to open the heater selection page
        /// </summary>
        public ICommand SelectHeaterCommand { get; }

        /// <summary>
        /// Command to open the engine calibration page
        /// </summary>
        public ICommand EngineCalibrationCommand { get; }
        #endregion

        #region Properties

        /// <summary>
        /// DoorOpen property
        /// </summary>
        public bool DoorOpen
        {
            get
            {
                return mDoorOpen;
            }
            set
            {
                SetProperty(ref mDoorOpen, value);
                // Writes DoorClosed's backing field directly and raises its change notification
                // under that name, so both bound properties update from one assignment.
                SetProperty(ref mDoorClosed, !value, nameof(DoorClosed));
            }
        }

        /// <summary>
        /// DoorClosed property
        /// </summary>
        public bool DoorClosed
        {
            get
            {
                return mDoorClosed;
            }
            set
            {
                SetProperty(ref mDoorClosed, value);
            }
        }

        #endregion

        #region Protected fields
        protected bool mDoorOpen;
        protected bool mDoorClosed;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eas3ActionService">Injected IEas3Actionservice</param>
        /// <param name="broadcastService">Injected IEas3BroadcastService</param>
        /// <param name="protocolService">Injected IProtocolService</param>
        public ServiceSettingsViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService)
            : base(protocolService, eas3ActionService, broadcastService)
        {
            
            // Push to SerivceParametersViewModel
            OpenCommand = new Command<int>((bundle) =>
            {
                // The int command parameter becomes the bundleType query value, which
                // ServiceParametersViewModel binds to BundleType.
                RouteToPage("ServiceParametersPage", false, $"bundleType={bundle}");
            });

            // Push to SelectHeaterPage
            SelectHeaterCommand = new Command<int>((bundle) =>
            {
                // The bundle parameter is accepted but ignored here, as it is in the engine
                // calibration command.
                RouteToPage("SelectHeaterPage");
            });

            EngineCalibrationCommand = new Command<int>((bundle) =>
            {
                RouteToPage("ServiceEngineCalibrationPage");
            });

            // Picks one of two fixed messages depending on whether CurrentPinLevel reaches
            // EAS3_PIN_SERVICE; the level is read once, at construction.
            string msg = Eas3Globals.CurrentPinLevel >= Eas3Constants.EAS3_PIN_SERVICE ? "Einstellungen möglich." : "Einstellungen deaktiviert (nur Service).";
            SetMessage(msg);
        }
        #endregion

        #region Protected methods

        protected async override Task InitStatusValues()
        {
            int rThrottle;
            try
            {
                // update  HasThorttle status
                if (Int32.TryParse(await GetParameter(33, 400), out rThrottle))
                {
                    // HasThrottle changes only when the reply parses as an integer, and becomes
                    // true only for exactly 1; otherwise it keeps its previous value.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasThrottle = rThrottle == 1;
                    });
                }
                DoorOpen = Eas3Globals.Eas3DoorOpen;
                if(!DoorOpen)
                {
                    // A closed door only shows a message; initialization continues with the base
                    // class.
                    SetMessage(AppResource.DoorClosedInServiceAP);
                }
                await base.InitStatusValues();                
            }
            catch (Exception ex)
            {
                SetMessage(AppResource.InternalError);
                mProtocolService.Add(string.Format("InitStatusValues: initialization failed: {0}.", ex.Message), Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Bundle listener for periodical values from Heizung
        /// </summary>
        protected async override Task BundleListener(Eas3BundleData data)
        {
            await base.BundleListener(data);
            // Base handling runs first, then DoorOpen is refreshed from the global flag, which
            // also updates DoorClosed through its setter.
            DoorOpen = Eas3Globals.Eas3DoorOpen;
        }
        #endregion
    }
}
