using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FluentAssertions;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// ServiceEngineCalibrationViewModel.
    /// </summary>
    public class ServiceEngineCalibrationViewModel : ControlBaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the parameters command.
        /// </summary>
        /// <value>The parameters command.</value>
        public ICommand ParametersCommand { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Velmeto.Apps.EAS3.ServiceEngineCalibrationViewModel"/> calibration possible.
        /// </summary>
        /// <value><c>true</c> if calibration possible; otherwise, <c>false</c>.</value>
        public bool CalibrationPossible
        {
            get => mCalibrationPossible;
            set => SetProperty(ref mCalibrationPossible, value);
        }
        protected bool mCalibrationPossible = true;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Velmeto.Apps.EAS3.ServiceEngineCalibrationViewModel"/> class.
        /// </summary>
        /// <param name="protocolService">Protocol service.</param>
        /// <param name="eas3ActionService">Eas3 action service.</param>
        /// <param name="broadcastService">Broadcast service.</param>
        public ServiceEngineCalibrationViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService) :
            base(protocolService, eas3ActionService, broadcastService)
        {
            ParametersCommand = new Command<int>((bundle) =>
            {
                RouteToPage("CalibrationParametersPage", false, $"name=k{bundle}");
            });

            var message = Eas3Globals.CurrentPinLevel >= Eas3Constants.EAS3_PIN_SERVICE ? Resources.AppResource.SettingsEnabled : Resources.AppResource.SettingsDisabled;
            SetMessage(message);
        }

        /// <summary>
        /// Initializes the status values.
        /// </summary>
		protected override async Task InitStatusValues()
		{
			try
			{
                await base.InitStatusValues();
                await Task.Delay(750);

                CalibrationPossible = await IsCalibrationPossible();
                HasThrottle = HasThrottle && CalibrationPossible;
            }
			catch (Exception e)
			{
                SetMessage(Resources.AppResource.InternalError);
                mProtocolService.Add("InitStatusValues: initialization failed: " + e.Message + ".", Eas3Globals.PROT_ERR);
            }
		}

        public override void OnAppearing()
        {
            base.OnAppearing();

            Task.Run(() =>
            {
                return InitStatusValues();
            });
        }

        /// <summary>
        /// Bundles the listener.
        /// </summary>
        /// <returns>The listener.</returns>
        /// <param name="data">Data.</param>
        protected override Task BundleListener(Eas3BundleData data)
        {
            return base.BundleListener(data);
        }

        /// <summary>
        /// Checks if calibration is possible.
        /// </summary>
        /// <returns><c>true</c> if this instance is calibration possible; otherwise, <c>false</c>.</returns>
        protected async Task<bool> IsCalibrationPossible()
        {
            Eas3Globals.CurrentPinLevel.Should().BeGreaterOrEqualTo(Eas3Constants.EAS3_PIN_ENDUSER);

            var (rc, values) = await mEas3ActionService.GetBundle(Eas3Constants.EAS3_BUNDLE_HEATER);

            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"GetAllParameters: Error getting HE bundle parameter, return code: '{rc}'.", Eas3Globals.PROT_WARN);
                SetMessage(Resources.AppResource.InternalError);
                return false;
            }

            return values.Count() <= 11 || values.ElementAt(11) == 0;
        }
    }
}
