using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// ServiceAuthViewModel.
    /// </summary>
    public class ServiceAuthViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the login command.
        /// </summary>
        /// <value>The login command.</value>
        public Command LoginCommand { get; }

        /// <summary>
        /// Gets or sets the service pin.
        /// </summary>
        /// <value>The service pin.</value>
        public string ServicePin
        {
            get => mServicePin;
            set => SetProperty(ref mServicePin, value);
        }
        protected string mServicePin = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is login running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is login running; otherwise, <c>false</c>.
        /// </value>
        public bool LoginRunning
        {
            get => mLoginRunning;
            set
            {
                SetProperty(ref mLoginRunning, value);
                EntryMode = !value;
            }
        }
        protected bool mLoginRunning;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is entry mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is entry mode; otherwise, <c>false</c>.
        /// </value>
        public bool EntryMode
        {
            get => mEntryMode;
            set => SetProperty(ref mEntryMode, value);
        }
        protected bool mEntryMode = true;

        #endregion
 
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceAuthViewModel"/> class.
        /// </summary>
        public ServiceAuthViewModel(IEas3ActionService eas3ActionService, IProtocolService protocolService) : base(protocolService, eas3ActionService)
        {
            LoginCommand = new Command(OnLoginClicked);

            if (Eas3Globals.BurningPhase)
            {
                SetMessage(Resources.AppResource.BurnupActive);
            }
        }

        /// <summary>
        /// Initializes the status values.
        /// </summary>
        protected override async Task InitStatusValues()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoorHintOpen = Preferences.Get("DoorOpenHint", true);
                });

                await base.InitStatusValues();
            }
            catch (Exception e)
            {
                SetMessage(Resources.AppResource.InternalError);
                mProtocolService.Add("InitStatusValues: initialization failed: " + e.Message + ".", Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Raises the login clicked event.
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void OnLoginClicked(object obj)
		{
			mProtocolService.Add("Start allow service level.", Eas3Globals.PROT_INF);
			try
			{
                if (Eas3Globals.BurningPhase)
                {
                    SetMessage(Resources.AppResource.BurnupActive);
                }
                else if (ServicePin != 84307.ToString())
                {
                    SetMessage(Resources.AppResource.InvalidPin);
                }
                else
                {
                    Eas3Globals.ServiceAuthenticated = true;
                    Eas3Globals.Eas3Verified = true;

                    SetMessage(Resources.AppResource.LoginSuccessful);

                    RouteToPage("ServiceSettingsPage", true);
                }

                await Task.Delay(0);
            }
			catch (Exception ex)
			{
				mProtocolService.Add("OnLoginClicked: failed: " + ex.Message + ".", Eas3Globals.PROT_ERR);
				SetMessage(Resources.AppResource.InternalError);
                LoginRunning = false;
			}
		}
	}
}
