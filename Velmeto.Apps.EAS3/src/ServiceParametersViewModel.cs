/*
 * Presents one bundle of device parameters, chosen by the bundleType query value, as an editable
 * list with a slider popup and a reset confirmation. InitStatusValues loads the bundle through
 * GetAllParameters when no cached mBundleData exists or it has expired, and reads the heater
 * number. UpdateUI then copies the values into the shared ParameterSettings store and rebuilds
 * Parameters on the main thread. OpenSliderCommand loads one parameter's limits and value into the
 * popup properties and remembers its button ID, and the step commands move ParameterValue inside
 * Minimum..Maximum. AcceptCommand writes the value through SetHeaterParameter or SetParameter,
 * which check the device's echo and refresh the list, while Reset runs a device command and
 * reloads the whole bundle.
 */
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using System;
using Velmeto.Apps.EAS3.Resources;
using System.Collections.ObjectModel;
using FluentAssertions;
using System.Windows.Input;


namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// ServiceParameters view model
    /// </summary>
    [QueryProperty(nameof(BundleType), "bundleType")]
    public class ServiceParametersViewModel : ControlBaseViewModel
    {
        /// <summary>
        /// These commands are assigned in PrepareCommands rather than in the constructor, which is
        /// why they have private setters.
        /// </summary>
        public ICommand AcceptCommand { get; private set; }
        public ICommand OpenSliderCommand { get; private set; }
        public ICommand OpenResetConfirmCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand DecValueCommand { get; private set; }
        public ICommand IncValueCommand { get; private set; }

        /// <summary>
        /// BundleSettings property
        /// </summary>
        public Eas3BundleSettingsData BundleSettings
        {
            get
            {
                return mBundleSettings;
            }
            set
            {
                // Holds the bundle's display settings, looked up from Eas3Globals by bundle type
                // in InitStatusValues.
                SetProperty(ref mBundleSettings, value);
            }
        }

        /// <summary>
        /// Property BundleType
        /// </summary>
        public int BundleType
        {
            get
            {
                return mBundleType;
            }
            set
            {
                // Set from the bundleType navigation query. InitStatusValues, UpdateUI and
                // GetAllParameters all assert that it is greater than 0, so a missing or zero
                // value makes them throw.
                SetProperty(ref mBundleType, value);
            }
        }

        /// <summary>
        /// Property Minimum
        /// </summary>
        public int Minimum
        {
            get
            {
                return mMinimum;
            }
            set
            {
                SetProperty(ref mMinimum, value);
            }
        }
        
        /// <summary>
        /// Property Maximum
        /// </summary>
        public int Maximum
        {
            get
            {
                return mMaximum;
            }
            set
            {
                SetProperty(ref mMaximum, value);
            }
        }

        /// <summary>
        /// Property ParameterValue
        /// </summary>
        public int ParameterValue
        {
            get
            {
                return mParameterValue;
            }
            set
            {
                // The value edited in the popup; both setter methods send its string form to the
                // device and compare the device's reply against it.
                SetProperty(ref mParameterValue, value);
            }
        }

        /// <summary>
        /// Property DisplayValue
        /// </summary>
        public string DisplayValue
        {
            get
            {
                return mDisplayValue;
            }
            set
            {
                SetProperty(ref mDisplayValue, value);
            }
        }

        /// <summary>
        /// Property MinimumLabel
        /// </summary>
        public string MinimumLabel
        {
            get
            {
                return mMinimumLabel;
            }
            set
            {
                SetProperty(ref mMinimumLabel, value);
            }
        }       
        
        /// <summary>
        /// Property MaximumLabel
        /// </summary>
        public string MaximumLabel
        {
            get
            {
                return mMaximumLabel;
            }
            set
            {
                SetProperty(ref mMaximumLabel, value);
            }
        }

        /// <summary>
        /// Property ShowCurrent
        /// </summary>
        public bool ShowCurrent
        {
            get
            {
                return mShowCurrent;
            }
            set
            {
                SetProperty(ref mShowCurrent, value);
            }
        }

        /// <summary>
        /// Property ButtonTitle
        /// </summary>
        public string ButtonTitle
        {
            get
            {
                return mButtonTitle;
            }
            set
            {
                SetProperty(ref mButtonTitle, value);
            }
        }

        /// <summary>
        /// Property PopupHeader
        /// </summary>
        public string PopupHeader
        {
            get
            {
                return mPopupHeader;
            }
            set
            {
                SetProperty(ref mPopupHeader, value);
            }
        }

        /// <summary>
        /// Property ButtonID
        /// </summary>
        public string ButtonID
        {
            get
            {
                return mButtonID;
            }
            set
            {
                SetProperty(ref mButtonID, value);
            }
        }

        /// <summary>
        /// IsSliderPopupOpen property
        /// </summary>
        public bool IsSliderPopupOpen
        {
            get
            {
                return mIsSliderPopupOpen;
            }
            set
            {
                SetProperty(ref mIsSliderPopupOpen, value);
            }
        }

        /// <summary>
        /// ResetConfirmationOpen property
        /// </summary>
        public bool ResetConfirmationOpen
        {
            get
            {
                return mResetConfirmationOpen;
            }
            set
            {
                SetProperty(ref mResetConfirmationOpen, value);
            }
        }

        /// <summary>
        /// Parameters collection
        /// </summary>
        public ObservableCollection<ParameterSettings> Parameters { get; private set; }

        #region Protected fields
        protected int mBundleType;
        protected int mMinimum;
        protected int mParameterValue;
        protected bool mIsSliderPopupOpen;
        /// <summary>
        /// Cached bundle from the last GetAllParameters call. It is null until loaded or after a
        /// failed fetch, and it is refetched whenever it is null or IsExpired.
        /// </summary>
        protected Eas3SettingsBundleData mBundleData;
        protected Eas3BundleSettingsData mBundleSettings;
        protected bool mResetConfirmationOpen;
        /// <summary>
        /// Command ID stored by OpenResetConfirmCommand until the user confirms; 0 means no reset
        /// is pending.
        /// </summary>
        protected int mResetCommandID;
        /// <summary>
        /// Slider range defaults to 0..100 until GetSliderParameters copies a parameter's own
        /// limits.
        /// </summary>
        protected int mMaximum = 100;
        protected string mDisplayValue = string.Empty;
        protected string mButtonTitle = string.Empty;
        protected string mButtonID = string.Empty;
        /// <summary>
        /// Button ID of the parameter whose popup was last opened; AcceptCommand writes to this
        /// one.
        /// </summary>
        protected string mCurrentButtonID = string.Empty;
        protected bool mEditEnabled = true;
        protected string mMinimumLabel = string.Empty;
        protected string mMaximumLabel = string.Empty;
        protected bool mShowCurrent = true;
        protected string mPopupHeader = string.Empty;
        #endregion
              
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eas3ActionService">Injected IEas3Actionservice</param>
        /// <param name="broadcastService">Injected IEas3BroadcastService</param>
        /// <param name="protocolService">Injected IProtocolService</param>
        public ServiceParametersViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService) : base(protocolService, eas3ActionService, broadcastService)
        {
            // Created once and afterwards only cleared and refilled, so views bound to this
            // instance keep receiving its change events.
            Parameters = new ObservableCollection<ParameterSettings>();

        }
        protected override async Task InitStatusValues()
        {
            // Base initialization runs first and outside the try, so exceptions it raises are not
            // caught here.
            await base.InitStatusValues();
            try
            {
                // A failing FluentAssertions check throws, which lands in the catch below and is
                // reported as an internal error.
                mBundleType.Should().BeGreaterThan(0, "Bundle type must be valid!");
                BundleSettings = Eas3Globals.GetBundleSettings(mBundleType);
                // During the burning phase no bundle is fetched, so UpdateUI gets whatever
                // mBundleData already holds, possibly null.
                if (!Eas3Globals.BurningPhase)
                {
                    // Set UI initial values
                    if (mBundleData == null || mBundleData.IsExpired)
                    {
                        SetMessage(AppResource.Refresh);
                        // Refresh is shown before the fetch and DataAvailable after it.
                        mBundleData = await GetAllParameters();
                        SetMessage(AppResource.DataAvailable);
                    }
                }
                // If the heater number cannot be read, the last known Eas3Globals.CurrentHeaterNO
                // is used instead.
                var (rc, heaterNO) = await mEas3ActionService.GetHeaterNO(true);
                if (rc != Eas3Globals.RC_SUCCESS)
                {
                    heaterNO = Eas3Globals.CurrentHeaterNO;
                }
                // With null bundle data UpdateUI skips copying values and only rebuilds the list
                // from the stored settings.
                UpdateUI(mBundleData, heaterNO);
            }
            catch (Exception ex)
            {
                SetMessage(AppResource.InternalError);
                mProtocolService.Add(string.Format("InitStatusValues: initialization failed: {0}.", ex.Message), Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Asynchronous method to set parameters at Heizung
        /// </summary>
        protected async Task SetHeaterParameter(string buttonID)
        {
            try
            {
                if (string.IsNullOrEmpty(buttonID))
                {
                    mProtocolService.Add("SetHeaterParameter: Empty Button ID.", Eas3Globals.PROT_ERR);
                    SetMessage(AppResource.CannotSetParameter);
                    return;
                }

                ParameterSettings settings = ParameterSettings.Get(buttonID);
                if (settings == null)
                {
                    mProtocolService.Add("SetHeaterParameter: No settings found for button ID: '" + buttonID + "'.", Eas3Globals.PROT_ERR);
                    SetMessage(AppResource.CannotSetParameter);
                    return;
                }

                // Sends ParameterValue as a string on the heater-parameter path; the device's
                // reply carries the resulting value as an int.
                var (rc, paramVal) = await mEas3ActionService.SetHeaterParameter(settings.ParameterID, ParameterValue.ToString());
                if (rc != Eas3Globals.RC_SUCCESS)
                {
                    mProtocolService.Add($"SetHeaterParameter: Error setting parameter '{settings.ParameterID}', return code: '{Eas3Globals.GetTextForRC(rc)}'.", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.ErrorWhileSettingParameter);
                    return;
                }
                // A success code alone is not accepted: the echoed value must equal what was sent.
                // For example, sending 5 and getting 4 back stops here with a check error and
                // leaves the list unchanged.
                if (ParameterValue != paramVal)
                {
                    mProtocolService.Add($"SetHeaterParameter: Error while checking parameter status '{settings.ParameterID}'.", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.ErrorWhileCheckingParameter);
                    return;
                }
                // Reads the parameter back by settings.Name; the returned value is not used, and
                // the call adds a 750 ms pause.
                await GetHeaterParameter(settings.Name);
                // A missing or expired cache triggers a full reload; otherwise only this entry is
                // updated in place.
                if(mBundleData == null || mBundleData.IsExpired)
                {
                    mBundleData = await GetAllParameters();
                    SetMessage(AppResource.DataAvailable);
                }
                else
                {
                    UpdateValue(settings, paramVal);
                }
                // Uses the globally stored heater number rather than reading it again from the
                // device.
                UpdateUI(mBundleData, Eas3Globals.CurrentHeaterNO);
            }
            catch (Exception ex)
            {
                SetMessage(AppResource.InternalError);
                mProtocolService.Add(string.Format("SetHeaterParameter: Failed: {0}.", ex.Message), Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Asynchronous method to set parameters
        /// </summary>
        protected async Task SetParameter(string buttonID)
        {
            try
            {
                if (string.IsNullOrEmpty(buttonID))
                {
                    mProtocolService.Add("SetParameter: Empty Button ID.", Eas3Globals.PROT_ERR);
                    SetMessage(AppResource.CannotSetParameter);
                    return;
                }

                ParameterSettings settings = ParameterSettings.Get(buttonID);
                if (settings == null)
                {
                    mProtocolService.Add("SetParameter: No settings found for button ID: '" + buttonID + "'.", Eas3Globals.PROT_ERR);
                    SetMessage(AppResource.CannotSetParameter);
                    return;
                }

                // Uses the generic CallAction with the set-parameter action. Unlike the heater
                // path, the value comes back as a string, so the check below compares strings.
                var (rc, paramValue, rPinlevel) = await mEas3ActionService.CallAction(Eas3Constants.EAS3_ACTION_SET_PARAMETER, settings.ParameterID, ParameterValue.ToString(), false, null);
                if (rc != Eas3Globals.RC_SUCCESS)
                {
                    mProtocolService.Add($"SetParameter: Error setting parameter '{settings.ParameterID}', return code: '{Eas3Globals.GetTextForRC(rc)}'.", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.ErrorWhileSettingParameter);
                    return;
                }
                if (ParameterValue.ToString() != paramValue)
                {
                    mProtocolService.Add($"SetParameter: Error while checking parameter status '{settings.ParameterID}'.", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.ErrorWhileCheckingParameter);
                    return;
                }
                if(mBundleData == null || mBundleData.IsExpired)
                {
                    // Waits 750 ms before reloading the bundle; GetAllParameters adds its own 750
                    // ms pause after fetching.
                    await Task.Delay(750);
                    mBundleData = await GetAllParameters();
                    SetMessage(AppResource.DataAvailable);
                }
                else
                {
                    UpdateValue(settings, ParameterValue);
                }
                // Writing P601 also drives HasThrottle: value 1 turns it on, 0 turns it off and
                // any other value leaves it as is. UpdateUI then shows or hides the throttle-only
                // entries to match.
                if (buttonID == "P601" && ParameterValue == 1 && !HasThrottle)
                {
                    HasThrottle = true;
                }
                if (buttonID == "P601" && ParameterValue == 0 && HasThrottle)
                {
                    HasThrottle = false;
                }
                UpdateUI(mBundleData, Eas3Globals.CurrentHeaterNO);
            }
            catch (Exception ex)
            {
                SetMessage(AppResource.InternalError);
                mProtocolService.Add("SetParameter: failed for '" + buttonID + "': " + ex.Message, Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Reset parameter
        /// </summary>
        /// <param name="cmdID">The reset command ID</param>
        protected virtual async Task Reset(int cmdID)
        {
            try
            {
                // Must be positive; ResetCommand only calls this with mResetCommandID > 0, so this
                // check matters for direct callers.
                cmdID.Should().BeGreaterThan(0, $"Invalid command ID '{cmdID}'.");
                var (rc, rparams, rPinLevel) = await mEas3ActionService.CallAction(cmdID, null, null, false, null);
                // The returned PIN level is stored even when the reset reports failure.
                Eas3Globals.CurrentPinLevel = rPinLevel;
                if (rc != Eas3Globals.RC_SUCCESS)
                {
                    mProtocolService.Add($"Reset: Error resetting parameters with cmdID '{cmdID}', return code: '{Eas3Globals.GetTextForRC(rc)}'.", Eas3Globals.PROT_WARN);
                    SetMessage(AppResource.ErrorWhileResettingParameter);
                    return;
                }
                mProtocolService.Add($"Reset: Parameters now resetted with command '{cmdID}', result is '{rparams}'.", Eas3Globals.PROT_INF);
                SetMessage(AppResource.ParameterResetted);
                // Reloads the whole bundle instead of patching one entry, after a 750 ms pause
                // plus the one inside GetAllParameters.
                await Task.Delay(750);
                mBundleData = await GetAllParameters();
                UpdateUI(mBundleData, Eas3Globals.CurrentHeaterNO);
            }
            catch (Exception ex)
            {
                SetMessage(AppResource.InternalError);
                mProtocolService.Add("Reset: failed: " + ex.Message, Eas3Globals.PROT_ERR);
            }
        }

        /// <summary>
        /// Update value after setting
        /// </summary>
        /// <param name="settings">The Parametersettings to update</param>
        /// <param name="value">The new value</param>
        protected void UpdateValue(ParameterSettings settings, int value)
        {
            // Throws for a null settings object.
            settings.Should().NotBeNull("");
            // Notify UI of settings change:
            settings.ParameterValue = value;
            // Removing and reinserting at the same index raises collection-change events, so the
            // list redraws this entry. If settings is not in Parameters, IndexOf gives -1, Remove
            // does nothing and Insert throws.
            int index = Parameters.IndexOf(settings);
            Parameters.Remove(settings);
            Parameters.Insert(index, settings);
        }

        /// <summary>
        /// Update UI values
        /// </summary>
        /// <param name="bundleData">The receivd Eas3 bundle data</param>
        protected void UpdateUI(Eas3SettingsBundleData bundleData, int heaterNO)
        {
            mBundleType.Should().BeGreaterThan(0, "Bundle type must be valid!");
            if (bundleData != null && bundleData.Data != null)
            {
                // Update ParameterSettings
                for (int i = 0; i < bundleData.Data.Count(); i++)
                {
                    // Values are copied by position: element i of bundleData.Data goes to slot i
                    // of bundle mBundleType in ParameterSettings, so the device's order must match
                    // the bundle definition.
                    ParameterSettings.SetValue(mBundleType, i, bundleData.Data.ElementAt(i));
                }
            }
            // Rebuilt on the main thread because Parameters is bound to the view.
            Device.BeginInvokeOnMainThread(() =>
            {
                Parameters.Clear();
                foreach (ParameterSettings settings in ParameterSettings.GetBundle(mBundleType))
                {
                    // Throttle-only entries appear only while HasThrottle is true; entries that do
                    // not need a throttle always appear.
                    if (settings.NeedThrottle && HasThrottle || !settings.NeedThrottle)
                    {
                        // Entries with ParameterID 18 or 19 are still listed but are enabled only
                        // when heaterNO equals 45.
                        if(settings.ParameterID == 18 || settings.ParameterID == 19)
                        {
                            settings.IsEnabled = heaterNO == 45;
                        }
                        Parameters.Add(settings);
                    }
                }
            });
        }

        /// <summary>
        /// Get bundle parameters from device
        /// </summary>
        protected async Task<Eas3SettingsBundleData> GetAllParameters()
        {
            // Requires at least end-user PIN level, yet the bundle is requested at EAS3_PIN_OWNER;
            // the resulting data is tagged with the current PIN level.
            Eas3Globals.CurrentPinLevel.Should().BeGreaterOrEqualTo(Eas3Constants.EAS3_PIN_ENDUSER, "");
            mBundleType.Should().BeGreaterThan(0, "Bundle type must be valid!");
            var (rc, values) = await mEas3ActionService.GetBundle(mBundleType, Eas3Constants.EAS3_PIN_OWNER);
            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"GetAllParameters: Error getting bundle '{mBundleType}' parameter, return code: '{rc}'.", Eas3Globals.PROT_WARN);
                SetMessage(AppResource.InternalError);
                // Returns null on failure. Callers store that in mBundleData, so the next
                // initialization or write fetches again.
                return null;
            }
            await Task.Delay(750);
            return Eas3SettingsBundleData.Create(values, Eas3Globals.CurrentPinLevel, mBundleType);
        }
        /// <summary>
        /// Get the parameters for slider popup
        /// </summary>
        /// <param name="name">The name of the parameter to get</param>
        /// <returns>True if parameter exists, otherwise false</returns>
        protected bool GetSliderParameters(string name)
        {
            var settings = ParameterSettings.Get(name);
            if (settings != null)
            {
                Minimum = settings.Minimum;
                Maximum = settings.Maximum;
                // Labels fall back to the numeric limits when no custom label is set; for example,
                // Minimum 0 with no MinimumLabel shows "0".
                MinimumLabel = settings.MinimumLabel ?? settings.Minimum.ToString();
                MaximumLabel = settings.MaximumLabel ?? settings.Maximum.ToString();
                ShowCurrent = settings.ShowCurrent;
                PopupHeader = settings.Title;
                // Seeded from the stored value so the popup opens at the current setting.
                ParameterValue = settings.ParameterValue;
                return true;
            }
            // False means no settings exist under that name, and the popup properties are left
            // unchanged.
            return false;
        }

        /// <summary>
        /// Gets the heater parameter
        /// </summary>
        /// <param name="name">The button ID of the parameter to get</param>
        protected async Task<int> GetHeaterParameter(string name)
        {
            name.Should().NotBeNullOrEmpty("");
            ParameterSettings settings = ParameterSettings.Get(name);
            if (settings == null)
            {
                mProtocolService.Add($"GetHeaterParameter: No settings found for button ID: '{name}'.", Eas3Globals.PROT_ERR);
                SetMessage(AppResource.CannotSetParameter);
                return 0;
            }
            // On a failed read the error is logged, but the value from the reply is still returned
            // after the pause.
            var (rc, value) = await mEas3ActionService.GetHeaterParameter(settings.ParameterID);
            if (rc != Eas3Globals.RC_SUCCESS)
            {
                mProtocolService.Add($"GetHeaterParameter: Error getting '{name}' parameter, return code: '{rc}'.", Eas3Globals.PROT_WARN);
                SetMessage(AppResource.ErrorWhileGettingParameter);
            }
            await Task.Delay(750);
            return value;
        }

        /// <summary>
        /// Prepare commands
        /// </summary>
        protected override void PrepareCommands()
        {
            AcceptCommand = new Command(async () =>
            {
                // Heater bundles, and throttle bundles for every button except P601, use the
                // heater-parameter path. Everything else, including P601, goes through
                // SetParameter, the method that also updates HasThrottle.
                if(mBundleType == Eas3Constants.EAS3_BUNDLE_HEATER || (mBundleType == Eas3Constants.EAS3_BUNDLE_THROTTLE && mCurrentButtonID != "P601"))
                {
                    await SetHeaterParameter(mCurrentButtonID);
                }
                else
                {
                    await SetParameter(mCurrentButtonID);
                }
                // The popup closes after the write whether it worked or not; both setter methods
                // report errors through SetMessage instead of throwing.
                IsSliderPopupOpen = false;
            });

            OpenSliderCommand = new Command<string>((name) =>
            {
                if(GetSliderParameters(name))
                {
                    IsSliderPopupOpen = true;
                    // Stored only when the lookup succeeds, so a failed open keeps the previous
                    // target.
                    mCurrentButtonID = name;
                }
                else
                {
                    SetMessage(AppResource.InvalidParameter);
                }
            });            
            
            ResetCommand = new Command(async () =>
            {
                // Closes the confirmation first and runs the reset only if an ID is pending, then
                // clears the ID so a repeated confirm does nothing.
                ResetConfirmationOpen = false;
                if (mResetCommandID > 0)
                {
                    await Reset(mResetCommandID);
                }
                mResetCommandID = 0;
            });

            OpenResetConfirmCommand = new Command<int>((cmdID) =>
            {
                ResetConfirmationOpen = true;
                // The ID is held until ResetCommand confirms it; opening the dialog again replaces
                // it.
                mResetCommandID = cmdID;
            });

            DecValueCommand = new Command(() =>
            {
                // Steps stay within Minimum..Maximum inclusive; for example, at ParameterValue 0
                // with Minimum 0 the decrement is ignored.
                if(ParameterValue > Minimum)
                {
                    ParameterValue--;
                }
            });

            IncValueCommand = new Command(() =>
            {
                if(ParameterValue < Maximum)
                {
                    ParameterValue++;
                }
            });

            // The base class prepares its own commands after these are set.
            base.PrepareCommands();
        }
    }
}
