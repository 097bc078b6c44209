using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FluentAssertions;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// SelectHeaterViewModel.
    /// </summary>
    public class SelectHeaterViewModel : ControlBaseViewModel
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
        /// Gets the inc heater command.
        /// </summary>
        /// <value>The inc heater command.</value>
        public ICommand IncHeaterCommand { get; }

        /// <summary>
        /// Gets the dec heater command.
        /// </summary>
        /// <value>The dec heater command.</value>
        public ICommand DecHeaterCommand { get; }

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
        /// Gets or sets the current heater.
        /// </summary>
        /// <value>The current heater.</value>
        public int CurrentHeater
        {
            get => mCurrentHeater;
            set
            {
                SetProperty(ref mCurrentHeater, value);

                if (Eas3Constants.AllHeaters.ContainsKey(value))
                {
                    DisplayValue = Eas3Constants.AllHeaters[value];
                }
            }
        }
        protected int mCurrentHeater;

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
        /// Gets or sets the selected heater.
        /// </summary>
        /// <value>The selected heater.</value>
        public int SelectedHeater
        {
            get => mSelectedHeater;
            set
            {
                SetProperty(ref mSelectedHeater, value);

                if (Eas3Constants.AllHeaters.ContainsKey(value))
                {
                    SelectedValue = Eas3Constants.AllHeaters[value];
                }
            }
        }
        protected int mSelectedHeater;

        /// <summary>
        /// Gets or sets the selected value.
        /// </summary>
        /// <value>The selected value.</value>
        public string SelectedValue
        {
            get => mSelectedValue;
            set => SetProperty(ref mSelectedValue, value);
        }
        protected string mSelectedValue = string.Empty;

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
        /// Gets or sets a value indicating whether this <see cref="T:Velmeto.Apps.EAS3.SelectHeaterViewModel"/> hint visible.
        /// </summary>
        /// <value><c>true</c> if hint visible; otherwise, <c>false</c>.</value>
        public bool HintVisible
        {
            get => mHintVisible;
            set => SetProperty(ref mHintVisible, value);
        }
        protected bool mHintVisible;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Velmeto.Apps.EAS3.SelectHeaterViewModel"/> class.
        /// </summary>
        /// <param name="protocolService">Protocol service.</param>
        /// <param name="eas3ActionService">Eas3 action service.</param>
        /// <param name="broadcastService">Broadcast service.</param>
        public SelectHeaterViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService) :
            base(protocolService, eas3ActionService, broadcastService)
        {
            AcceptCommand = new Command(async () =>
            {
                if (SelectedHeater > 0)
                {
                    await SetParameter(Eas3Constants.EAS3_PARAMETER_ANALYSER_SELECT_HEATER, SelectedHeater.ToString());
                    IsSliderPopupOpen = false;
                    CurrentHeater = SelectedHeater;
                    Eas3Globals.CurrentHeaterNO = SelectedHeater;
                }
                else
                {
                    HintVisible = true;
                }
            });

            OpenSliderCommand = new Command(() =>
            {
                Minimum = 1;
                Maximum = Eas3Constants.AllHeaters.Count() - 1;
                
                MinimumLabel = "-";
                MaximumLabel= "+";
                PopupHeader = Resources.AppResource.SelectHeater;

                SelectedHeater = CurrentHeater == Eas3Constants.EAS3_HEATER_DEFAULT ? 1 : CurrentHeater;

                IsSliderPopupOpen = true;
            });

            DecHeaterCommand = new Command(() =>
            {
                if (SelectedHeater > Minimum)
                {
                    SelectedHeater--;
                }
            });

            IncHeaterCommand = new Command(() =>
            {
                if (SelectedHeater < Maximum)
                {
                    SelectedHeater++;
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
                if (int.TryParse(await GetParameter(Eas3Constants.EAS3_PARAMETER_ANALYSER_SELECT_HEATER), out int heaterID))
                {
                    heaterID = heaterID == Eas3Constants.EAS3_HEATER_PLACEHOLDER ? Eas3Constants.EAS3_HEATER_DEFAULT : heaterID;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentHeater = heaterID;
                        HintVisible = heaterID == Eas3Constants.EAS3_HEATER_DEFAULT;
                    });
                }

                await base.InitStatusValues();
            }
            catch (Exception e)
            {
                Message = Resources.AppResource.InternalError;
                mProtocolService.Add("InitStatusValues: initialization failed: " + e.Message + ".", Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Gets the heater parameter.
        /// </summary>
        /// <returns>The heater parameter.</returns>
        /// <param name="name">Name.</param>
        protected async Task<int> GetHeaterParameter(string name)
        {
            name.Should().NotBeNullOrEmpty();

            var settings = ParameterSettings.Get(name);
            if (settings == null)
            {
                mProtocolService.Add($"GetHeaterParameter: No settings found for button ID: '{name}'.", Eas3Globals.PROT_ERR);
                SetMessage(Resources.AppResource.ErrorWhileSettingParameter);
                return 0;
            }

            var (rc, value) = await mEas3ActionService.GetHeaterParameter(settings.ParameterID);

            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"GetHeaterParameter: Error getting '{name}' parameter, return code: '{rc}'.", Eas3Globals.PROT_WARN);
                SetMessage(Resources.AppResource.ErrorWhileCheckingParameter);
            }

            await Task.Delay(750);

            return value;
        }
    }
}
