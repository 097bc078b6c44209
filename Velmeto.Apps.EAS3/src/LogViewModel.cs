using System;
using System.Threading.Tasks;

using FluentAssertions;

using Velmeto.Apps.EAS3.Resources;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// <para>
    /// <value>LogViewModel</value> handles the log representation and 
    /// manages all status messages assiciated with this.
    /// </para>
    /// </summary>
    public class LogViewModel : ControlBaseViewModel
    {
        #region --- members --- 

        protected int mBurnOffCounter;
        protected int mRefillCounter;
        protected int mHeatUpErrorCounter;
        protected int mHeatingErrorCounter;
        protected int mOverallHoursCounter;
        protected int mTooHotErrorCounter;

        #endregion

        #region --- properties ---

        /// <summary>
        /// Burn of Counter
        /// </summary>
        public int BurnOffCounter
        {
            get { return mBurnOffCounter; }
            set { SetProperty(ref mBurnOffCounter, value); }
        }

        /// <summary>
        /// Refill Counter
        /// </summary>
        public int RefillCounter
        {
            get { return mRefillCounter; }
            set { SetProperty(ref mRefillCounter, value); }
        }

        /// <summary>
        /// Heat Up Error Counter
        /// </summary>
        public int HeatUpErrorCounter
        {
            get { return mHeatUpErrorCounter; }
            set { SetProperty(ref mHeatUpErrorCounter, value); }
        }

        /// <summary>
        /// Heating Error Counter
        /// </summary>
        public int HeatingErrorCounter
        {
            get { return mHeatingErrorCounter; }
            set { SetProperty(ref mHeatingErrorCounter, value); }
        }

        /// <summary>
        /// Overall Hours Counter
        /// </summary>
        public int OverallHoursCounter
        {
            get { return mOverallHoursCounter; }
            set { SetProperty(ref mOverallHoursCounter, value); }
        }

        /// <summary>
        /// Too Hot Error Counter
        /// </summary>
        public int TooHotErrorCounter
        {
            get { return mTooHotErrorCounter; }
            set { SetProperty(ref mTooHotErrorCounter, value); }
        }

        #endregion

        #region --- constructor ---

        /// <summary>
        /// Initializes a new instance of <see cref="LogViewModel"/> class.
        /// </summary>
        public LogViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService)
           : base(protocolService, eas3ActionService, broadcastService)
        {

        }

        #endregion

        #region --- methods ---

        /// <inheritdoc/>
        protected async override Task InitStatusValues()
        {
            try
            {
                // While burning is active, no request is sent and the base initialization is
                // skipped, so the counters keep their previous values.
                if (Eas3Globals.BurningPhase)
                {
                    SetMessage(AppResource.BurnupActive);
                    return;
                }

                SetMessage(AppResource.Refresh);
                var data = await GetAllParameters();
                // UpdateUI throws for missing data, so the internal error message is shown and the
                // data is not reported as available.
                UpdateUI(data);
                SetMessage(AppResource.DataAvailable);

                // Runs only when the read and the UI update both succeeded.
                await base.InitStatusValues();
            }
            catch (Exception ex)
            {
                // Every exception from the steps above ends here, including failed assertions. It
                // is logged and not rethrown.
                SetMessage(AppResource.InternalError);
                mProtocolService.Add($"InitStatusValues: failed: {ex.Message}", Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Get all the parameters from the Heater with GUI2 Bundle
        /// </summary>
        protected async Task<Eas3Gui2BundleData> GetAllParameters()
        {
            // A failed assertion throws. InitStatusValues catches it and shows the internal error
            // message.
            Eas3Globals.CurrentPinLevel.Should().BeGreaterOrEqualTo(Eas3Constants.EAS3_PIN_ENDUSER);

            var (returnCode, values) = await mEas3ActionService.GetBundle(Eas3Constants.EAS3_BUNDLE_GUI2);

            // A nonzero return code gives no data: UpdateUI then fails and the caller shows the
            // internal error message, the counters keep their values.
            if (returnCode != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"GetAllParameters: Error getting bundle '{Eas3Constants.EAS3_BUNDLE_GUI2}' parameter, return code: '{returnCode}'.", Eas3Globals.PROT_WARN);
                SetMessage(AppResource.InternalError);
                return null;
            }

            // Waits 750 ms before returning after a successful request.
            await Task.Delay(750);

            return Eas3Gui2BundleData.Create(values);
        }

        /// <summary>
        /// Update status UI with received data.
        /// </summary>
        protected void UpdateUI(Eas3Gui2BundleData data)
        {
            // Null data throws here, and the caller's catch turns it into the internal error
            // message.
            data.Should().NotBeNull("UpdateUI: Bundle data must not be empty!");
            BurnOffCounter = data.BurnOffCounter;
            RefillCounter = data.RefillCounter;
            HeatUpErrorCounter = data.HeatupErrorCounter;
            HeatingErrorCounter = data.HeatingErrorCounter;
            OverallHoursCounter = data.OverallHoursCounter;
            TooHotErrorCounter = data.TooHotErrorCounter;
        }
        #endregion
    }
}
