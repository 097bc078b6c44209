using System;

using System.Threading.Tasks;
using System.Windows.Input;
using FluentAssertions;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// OwnerSettingsViewModel.
    /// </summary>
    public class OwnerSettingsViewModel : ControlBaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the accept command.
        /// </summary>
        /// <value>The accept command.</value>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Gets the open slider command.
        /// </summary>
        /// <value>The open slider command.</value>
        public ICommand OpenSliderCommand { get; }

        /// <summary>
        /// Gets or sets the dec value command.
        /// </summary>
        /// <value>The dec value command.</value>
        public ICommand DecValueCommand { get; private set; }

        /// <summary>
        /// Gets or sets the inc value command.
        /// </summary>
        /// <value>The inc value command.</value>
        public ICommand IncValueCommand { get; private set; }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public int Minimum
        {
            get => mMinimum;
            set => SetProperty(ref mMinimum, value);
        }
        protected int mMinimum;

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public int Maximum
        {
            get => mMaximum;
            set => SetProperty(ref mMaximum, value);
        }
        protected int mMaximum = 100;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public int ParameterValue
        {
            get => mParameterValue;
            set => SetProperty(ref mParameterValue, value);
        }
        protected int mParameterValue;

        /// <summary>
        /// Gets or sets the display value.
        /// </summary>
        /// <value>The display value.</value>
        public string DisplayValue
        {
            get => mDisplayValue;
            set => SetProperty(ref mDisplayValue, value);
        }
        protected string mDisplayValue = string.Empty;

        /// <summary>
        /// Gets or sets the minimum label.
        /// </summary>
        /// <value>The minimum label.</value>
        public string MinimumLabel
        {
            get => mMinimumLabel;
            set => SetProperty(ref mMinimumLabel, value);
        }
        protected string mMinimumLabel = string.Empty;

        /// <summary>
        /// Gets or sets the maximum label.
        /// </summary>
        /// <value>The maximum label.</value>
        public string MaximumLabel
        {
            get => mMaximumLabel;
            set => SetProperty(ref mMaximumLabel, value);
        }
        protected string mMaximumLabel = string.Empty;

        /// <summary>
        /// Gets or sets the show current.
        /// </summary>
        /// <value>The show current.</value>
        public bool ShowCurrent
        {
            get => mShowCurrent;
            set => SetProperty(ref mShowCurrent, value);
        }
        protected bool mShowCurrent = true;

        /// <summary>
        /// Gets or sets the button title.
        /// </summary>
        /// <value>The button title.</value>
        public string ButtonTitle
        {
            get => mButtonTitle;
            set => SetProperty(ref mButtonTitle, value);
        }
        protected string mButtonTitle = string.Empty;

        /// <summary>
        /// Gets or sets the popup header.
        /// </summary>
        /// <value>The popup header.</value>
        public string PopupHeader
        {
            get => mPopupHeader;
            set => SetProperty(ref mPopupHeader, value);
        }
        protected string mPopupHeader = string.Empty;

        /// <summary>
        /// Gets or sets the button identifier.
        /// </summary>
        /// <value>The button identifier.</value>
        public string ButtonID
        {
            get => mButtonID;
            set => SetProperty(ref mButtonID, value);
        }
        protected string mButtonID = string.Empty;

        /// <summary>
        /// Gets or sets the current button identifier.
        /// </summary>
        /// <value>The current button identifier.</value>
        protected string mCurrentButtonID = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is slider popup open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is slider popup open; otherwise, <c>false</c>.
        /// </value>
        public bool IsSliderPopupOpen
        {
            get => mIsSliderPopupOpen;
            set => SetProperty(ref mIsSliderPopupOpen, value);
        }
        protected bool mIsSliderPopupOpen;

        /// <summary>
        /// Gets or sets the splus.
        /// </summary>
        /// <value>The splus.</value>
        public int Splus
        {
            get => mSplus;
            set => SetProperty(ref mSplus, value);
        }
        protected int mSplus;

        /// <summary>
        /// Gets or sets the formatted splus.
        /// </summary>
        /// <value>The formatted splus.</value>
        public string FormattedSplus
        {
            get => mFormattedSplus;
            set => SetProperty(ref mFormattedSplus, value);
        }
        protected string mFormattedSplus = string.Empty;

        /// <summary>
        /// Gets or sets the oeko.
        /// </summary>
        /// <value>The oeko.</value>
        public int Oeko
        {
            get => mOeko;
            set => SetProperty(ref mOeko, value);
        }
        protected int mOeko;

        /// <summary>
        /// Gets or sets the formatted oeko.
        /// </summary>
        /// <value>The formatted oeko.</value>
        public string FormattedOeko
        {
            get => mFormattedOeko;
            set => SetProperty(ref mFormattedOeko, value);
        }
        protected string mFormattedOeko = string.Empty;

        /// <summary>
        /// Gets or sets the backlight.
        /// </summary>
        /// <value>The backlight.</value>
        public int Backlight
        {
            get => mBacklight;
            set => SetProperty(ref mBacklight, value);
        }
        protected int mBacklight;

        /// <summary>
        /// Gets or sets the formatted backlight.
        /// </summary>
        /// <value>The formatted backlight.</value>
        public string FormattedBacklight
        {
            get => mFormattedBacklight;
            set => SetProperty(ref mFormattedBacklight, value);
        }
        protected string mFormattedBacklight = string.Empty;

        /// <summary>
        /// Gets or sets the buzzer.
        /// </summary>
        /// <value>The buzzer.</value>
        public int Buzzer
        {
            get => mBuzzer;
            set => SetProperty(ref mBuzzer, value);
        }
        protected int mBuzzer;

        /// <summary>
        /// Gets or sets the formatted buzzer.
        /// </summary>
        /// <value>The formatted buzzer.</value>
        public string FormattedBuzzer
        {
            get => mFormattedBuzzer;
            set => SetProperty(ref mFormattedBuzzer, value);
        }
        protected string mFormattedBuzzer = string.Empty;

        /// <summary>
        /// Gets or sets the refill.
        /// </summary>
        /// <value>The refill.</value>
        public int Refill
        {
            get => mRefill;
            set => SetProperty(ref mRefill, value);
        }
        protected int mRefill;

        /// <summary>
        /// Gets or sets the formatted refill.
        /// </summary>
        /// <value>The formatted refill.</value>
        public string FormattedRefill
        {
            get => mFormattedRefill;
            set => SetProperty(ref mFormattedRefill, value);
        }
        protected string mFormattedRefill = string.Empty;

        /// <summary>
        /// Gets or sets the throttle.
        /// </summary>
        /// <value>The throttle.</value>
        public int Throttle
        {
            get => mThrottle;
            set => SetProperty(ref mThrottle, value);
        }
        protected int mThrottle;

        /// <summary>
        /// Gets or sets the formatted throttle.
        /// </summary>
        /// <value>The formatted throttle.</value>
        public string FormattedThrottle
        {
            get => mFormattedThrottle;
            set => SetProperty(ref mFormattedThrottle, value);
        }
        protected string mFormattedThrottle = string.Empty;

        /// <summary>
        /// Gets or sets the edit enabled.
        /// </summary>
        /// <value>The edit enabled.</value>
        public bool EditEnabled
        {
            get => mEditEnabled;
            set => SetProperty(ref mEditEnabled, value);
        }
        protected bool mEditEnabled = true;

        /// <summary>
        /// Gets or sets the last gu i1 bundle.
        /// </summary>
        /// <value>The last gu i1 bundle.</value>
        protected Eas3Gui1BundleData mGui1Bundle;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OwnerSettingsViewModel" /> class.
        /// </summary>
        /// <param name="protocolService">The protocol service.</param>
        /// <param name="eas3ActionService">The eas3 action service.</param>
        /// <param name="broadcastService">The broadcast service.</param>
        public OwnerSettingsViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService) :
            base(protocolService, eas3ActionService, broadcastService)
        {
            AcceptCommand = new Command(async () =>
            {
                if (Eas3Globals.CurrentPinLevel < Eas3Constants.EAS3_PIN_OWNER)
                {
                    SetMessage(Resources.AppResource.PleaseLoginAsOwner);
                    return;
                }

                await SetParameter(mCurrentButtonID);

                IsSliderPopupOpen = false;
            });

            OpenSliderCommand = new Command<string>((name) =>
            {
                if (GetSliderParameters(name))
                {
                    IsSliderPopupOpen = true;
                    mCurrentButtonID = name;
                }
                else
                {
                    SetMessage($"{Resources.AppResource.InvalidParameter}: '{name}'!");
                }
            });

            DecValueCommand = new Command(() =>
            {
                if (ParameterValue > Minimum)
                {
                    ParameterValue--;
                }
            });

            IncValueCommand = new Command(() =>
            {
                if (ParameterValue < Maximum)
                {
                    ParameterValue++;
                }
            });
        }

        /// <summary>
        /// Initializes the status values.
        /// </summary>
        protected override async Task InitStatusValues()
        {
            try
            {
                if (Eas3Globals.BurningPhase)
                {
                    SetMessage(Resources.AppResource.BurnupActive);

                    if (Eas3Globals.LastBundle != null && Eas3Globals.LastBundle is Eas3Gui1BundleData)
                    {
                        mGui1Bundle = (Eas3Globals.LastBundle as Eas3Gui1BundleData);
                    }
                }
                else if (Eas3Globals.LastBundle != null &&
                    Eas3Globals.LastBundle is Eas3Gui1BundleData &&
                    Eas3Globals.LastBundle.IsExpired == false)
                {
                    mGui1Bundle = (Eas3Globals.LastBundle as Eas3Gui1BundleData);
                }
                else
                {
                    SetMessage(Resources.AppResource.Refresh);
                    mGui1Bundle = await GetAllParameters();
                    SetMessage(Resources.AppResource.DataAvailable);
                }

                UpdateUI(mGui1Bundle);
                await base.InitStatusValues();
            }
            catch (Exception e)
            {
                SetMessage(Resources.AppResource.InternalError);
                mProtocolService.Add("InitStatusValues: failed: " + e.Message, Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <returns>The parameter.</returns>
        protected async Task<Eas3Gui1BundleData> GetAllParameters()
        {
            Eas3Globals.CurrentPinLevel.Should().BeGreaterOrEqualTo(Eas3Constants.EAS3_PIN_ENDUSER);

            var (rc, values) = await mEas3ActionService.GetBundle(Eas3Constants.EAS3_BUNDLE_GUI1);

            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"GetAllParameters: Error getting bundle '{Eas3Constants.EAS3_BUNDLE_GUI1}' parameter, return code: '{rc}'.", Eas3Globals.PROT_WARN);
                SetMessage(Resources.AppResource.InternalError);
                return null;
            }

            await Task.Delay(750);

            return Eas3Gui1BundleData.Create(values, Eas3Globals.CurrentPinLevel);
        }

        /// <summary>
        /// Gets the slider parameters.
        /// </summary>
        /// <param name="name">The name.</param>
        protected bool GetSliderParameters(string name)
        {
            var settings = ParameterSettings.Get(name);
            if (settings != null)
            {
                Minimum = settings.Minimum;
                Maximum = settings.Maximum;
                MinimumLabel = settings.MinimumLabel ?? settings.Minimum.ToString();
                MaximumLabel = settings.MaximumLabel ?? settings.Maximum.ToString();
                ShowCurrent = settings.ShowCurrent;
                PopupHeader = settings.Title;
                ParameterValue = GetValue(name);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="buttonID">The button identifier.</param>
        protected async Task SetParameter(string buttonID)
        {
            try
            {
                if (String.IsNullOrEmpty(buttonID))
                {
                    mProtocolService.Add("SetParameter: Empty Button ID.", Eas3Globals.PROT_ERR);
                    SetMessage(Resources.AppResource.CannotSetParameter);
                    return;
                }

                var settings = ParameterSettings.Get(buttonID);
                if (settings == null)
                {
                    mProtocolService.Add($"SetParameter: No settings found for button ID: '{buttonID}'.", Eas3Globals.PROT_ERR);
                    SetMessage(Resources.AppResource.CannotSetParameter);
                    return;
                }

                var (rc, value, len) = await mEas3ActionService.CallAction(Eas3Constants.EAS3_ACTION_SET_PARAMETER, settings.ParameterID, ParameterValue.ToString());

                if (Eas3Globals.RC_SUCCESS != rc)
                {
                    mProtocolService.Add($"SetParameter: Error setting parameter '{settings.ParameterID}', return code: '{Eas3Globals.GetTextForRC(rc)}'.", Eas3Globals.PROT_WARN);
                    SetMessage(Resources.AppResource.ErrorWhileSettingParameter);
                    return;
                }

                if (ParameterValue.ToString() != value)
                {
                    mProtocolService.Add($"SetParameter: Error while checking parameter status '{settings.ParameterID}'.", Eas3Globals.PROT_WARN);
                    SetMessage(Resources.AppResource.ErrorWhileCheckingParameter);
                    return;
                }

                if (mGui1Bundle == null || mGui1Bundle.IsExpired)
                {
                    await Task.Delay(750);
                    mGui1Bundle = await GetAllParameters();
                    SetMessage(Resources.AppResource.DataAvailable);
                }
                else
                {
                    SetValue(buttonID, ParameterValue);
                }

                UpdateUI(mGui1Bundle);
            }
            catch (Exception e)
            {
                Message = Resources.AppResource.InternalError;
                mProtocolService.Add($"SetParameter: failed for '{buttonID}': " + e.Message, Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Updates all UI values.
        /// </summary>
        protected void UpdateUI(Eas3Gui1BundleData data)
        {
            if (data != null)
            {
                Splus = data.Splus;
                FormattedSplus = data.SplusActive ? Resources.AppResource.On : Resources.AppResource.Off;

                Oeko = data.Oeko;
                FormattedOeko = data.OekoActive ? Resources.AppResource.On : Resources.AppResource.Off;

                Backlight = data.Backlight;
                FormattedBacklight = $"{data.Backlight}%";

                Buzzer = data.BuzzerIntensity;
                FormattedBuzzer = data.BuzzerIntensity == 0 ? Resources.AppResource.Quiet : (data.BuzzerIntensity == 1 ? Resources.AppResource.Medium : Resources.AppResource.Loud);

                Refill = data.Refill;
                FormattedRefill = data.RefillActive ? $"{Resources.AppResource.On} ({Refill})" : Resources.AppResource.Off;

                Throttle = data.Throttle;
                FormattedThrottle = data.ThrottleActive ? Resources.AppResource.Summer : Resources.AppResource.Winter;

                EditEnabled = !Eas3Globals.BurningPhase;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="name">Name.</param>
        protected int GetValue(string name)
        {
            switch (name)
            {
                case "SPLUS":
                    return Splus;

                case "OEKO":
                    return Oeko;

                case "BACKLIGHT":
                    return Backlight;

                case "BUZZER":
                    return Buzzer;

                case "REFILL":
                    return Refill;

                case "THROTTLE":
                    return Throttle;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        protected void SetValue(string name, int value)
        {
            switch (name)
            {
                case "SPLUS":
                    mGui1Bundle.Splus = value;
                    break;

                case "OEKO":
                    mGui1Bundle.Oeko = value;
                    break;

                case "BACKLIGHT":
                    mGui1Bundle.Backlight = value;
                    break;

                case "BUZZER":
                    mGui1Bundle.BuzzerIntensity = value;
                    break;

                case "REFILL":
                    mGui1Bundle.Refill = value;
                    break;

                case "THROTTLE":
                    mGui1Bundle.Throttle = value;
                    break;
            }
        }

        /// <summary>
        /// Bundles the listener.
        /// </summary>
        /// <returns>The listener.</returns>
        /// <param name="data">Data.</param>
        protected override Task BundleListener(Eas3BundleData data)
        {
            if (data != null && data is Eas3Gui1BundleData)
            {
                mGui1Bundle = (Eas3Globals.LastBundle as Eas3Gui1BundleData);
                UpdateUI(mGui1Bundle);
            }

            return base.BundleListener(data);
        }
    }
}
