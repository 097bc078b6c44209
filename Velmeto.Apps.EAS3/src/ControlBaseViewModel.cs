/*
 * Holds the shared state of the Oeko and S+ toggles and the heater temperature for control pages,
 * and keeps it in step with GUI1 bundles, broadcasts and user commands. InitStatusValues may fetch
 * a GUI1 bundle and cache it in Eas3Globals.LastBundle, then hands it to BundleListener.
 * BundleListener copies the active flags, the PIN-based enabled flags and the temperature onto the
 * UI thread. Broadcasts supply the temperature only while the global heater temperature is 0. The
 * toggle commands write parameter 5 or 6 and keep the state the device returns, swapping the
 * button image on each change; PrepareForTheme rebuilds both images for the theme.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public class ControlBaseViewModel : BaseViewModel
    {
        protected IEas3BroadcastService mEas3BroadcastService;

        protected bool mSplusActive;
        protected bool mOekoActive;
        protected bool mOekoEnabled;
        protected bool mSplusEnabled;
        protected string mHeaterTemperature;
        protected bool mHasTemperature;

        #region Images

        /// <summary>
        /// Each button has light and dark variants for its inactive and active state; the
        /// ButtonImage field holds the image ToggleButtonUI currently picks from them.
        /// </summary>
        protected ImageSource mOekoButtonImage;
        protected ImageSource mOekoLight;
        protected ImageSource mOekoDark;
        protected ImageSource mOekoLightActive;
        protected ImageSource mOekoDarkActive;

        protected ImageSource mSplusButtonImage;
        protected ImageSource mSplusLight;
        protected ImageSource mSplusDark;
        protected ImageSource mSplusLightActive;
        protected ImageSource mSplusDarkActive;

        #endregion Images

        public ICommand ToggleOekoCommand { get; set; }
        public ICommand ToggleSplusCommand { get; set; }

        public ImageSource OekoButtonImage
        {
            get => mOekoButtonImage;
            set => SetProperty(ref mOekoButtonImage, value);
        }

        public bool OekoEnabled
        {
            get => mOekoEnabled;
            set => SetProperty(ref mOekoEnabled, value);
        }

        public ImageSource SplusButtonImage
        {
            get => mSplusButtonImage;
            set => SetProperty(ref mSplusButtonImage, value);
        }

        public bool SplusEnabled
        {
            get => mSplusEnabled;
            set => SetProperty(ref mSplusEnabled, value);
        }

        public bool SplusActive
        {
            get => mSplusActive;
            set => SetProperty(ref mSplusActive, value);
        }

        public bool OekoActive
        {
            get => mOekoActive;
            set => SetProperty(ref mOekoActive, value);
        }

        public bool HasTemperature
        {
            get => mHasTemperature;
            set => SetProperty(ref mHasTemperature, value);
        }

        public string HeaterTemperature
        {
            get => mHeaterTemperature;
            set
            {
                SetProperty(ref mHeaterTemperature, value);
                // The flag follows the string, so the " " that FormatTemperature returns for
                // non-positive values also counts as a temperature.
                HasTemperature = !string.IsNullOrEmpty(value);
            }
        }

        public ControlBaseViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService) :
            base(protocolService, eas3ActionService)
        {
            // These service fields are also assigned here, in addition to being passed to the base
            // constructor.
            mEas3ActionService = eas3ActionService;
            mProtocolService = protocolService;
            mEas3BroadcastService = broadcastService;

            OekoActive = false;
            SplusActive = false;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Enables the toggles only at owner PIN level or above, using the global level at the
            // moment the page appears.
            Device.BeginInvokeOnMainThread(() =>
            {
                OekoEnabled = Eas3Globals.CurrentPinLevel >= Eas3Constants.EAS3_PIN_OWNER;
                SplusEnabled = Eas3Globals.CurrentPinLevel >= Eas3Constants.EAS3_PIN_OWNER;
            });

            // The returned task is not awaited, so OnAppearing returns before LoadControls
            // finishes.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                if (CanSelectControl)
                {
                    await LoadControls();
                }
            });
        }

        protected override async Task InitStatusValues()
        {
            try
            {
                await base.InitStatusValues();

                // A bundle is fetched only when none is cached, no burning phase runs and the EAS3
                // is verified; the request goes out at end-user PIN level.
                if (Eas3Globals.LastBundle == null &&
                    !Eas3Globals.BurningPhase &&
                    Eas3Globals.Eas3Verified)
                {
                    var (rc, values) = await mEas3ActionService.GetBundle(Eas3Constants.EAS3_BUNDLE_GUI1, Eas3Constants.EAS3_PIN_ENDUSER);
                    if (rc != Eas3Globals.RC_SUCCESS)
                    {
                        // On a failed request the method returns before anything is cached or
                        // applied.
                        mProtocolService.Add($"InitStatusValues: Error getting UI-1 bundle parameter, return code: '{Eas3Globals.GetTextForRC(rc)}'.", Eas3Globals.PROT_ERR);
                        SetMessage(Resources.AppResource.InternalError);
                        return;
                    }

                    // The cached bundle is stamped with the current PIN level, which
                    // BundleListener later uses to enable the toggles.
                    Eas3Globals.LastBundle = Eas3Gui1BundleData.Create(values, Eas3Globals.CurrentPinLevel);

                    await Task.Delay(750);
                }
                else
                {
                    // This branch also runs when a bundle is already cached; the
                    // ParametersAvailable message below then replaces this one at once.
                    SetMessage(Resources.AppResource.WaitForBundle);
                }

                if (Eas3Globals.LastBundle != null)
                {
                    await BundleListener(Eas3Globals.LastBundle);
                    SetMessage(Resources.AppResource.ParametersAvailable);
                }
            }
            catch (Exception ex)
            {
                SetMessage(Resources.AppResource.InternalError);
                mProtocolService.Add($"InitStatusValues: failed: {ex.Message}", Eas3Globals.PROT_ERR);
            }
        }

        protected override async Task BundleListener(Eas3BundleData data)
        {
            // Only GUI1 bundles update the toggles, but every bundle still reaches the base
            // listener at the end.
            if (data != null && data is Eas3Gui1BundleData)
            {
                var newData = data as Eas3Gui1BundleData;

                // The update is queued to the main thread, so the base listener can run before
                // these properties change.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // the toggles follow the PIN level the bundles carry, not only when a page appears
                    OekoEnabled = newData.PinLevel >= Eas3Constants.EAS3_PIN_OWNER;
                    SplusEnabled = newData.PinLevel >= Eas3Constants.EAS3_PIN_OWNER;

                    // The image is rebuilt only when the state actually changes, which saves
                    // redundant image swaps for repeated bundles.
                    if (SplusActive != newData.SplusActive)
                    {
                        SplusActive = newData.SplusActive;
                        SplusButtonImage = ToggleButtonUI(SplusActive, mSplusLight, mSplusDark, mSplusLightActive, mSplusDarkActive);
                    }

                    if (OekoActive != newData.OekoActive)
                    {
                        OekoActive = newData.OekoActive;
                        OekoButtonImage = ToggleButtonUI(OekoActive, mOekoLight, mOekoDark, mOekoLightActive, mOekoDarkActive);
                    }

                    UpdateHeaterTemperature(newData);
                });
            }

            await base.BundleListener(data);
        }

        protected override async Task BroadcastListener(Eas3BroadcastData data)
        {
            await base.BroadcastListener(data);

            // Broadcast temperatures are used only while the global heater temperature is 0;
            // otherwise bundle data supplies it.
            if (Eas3Globals.Eas3HeaterTemp == 0)
            {
                UpdateHeaterTemperature(data);
            }
        }

        protected virtual async Task<bool> SetParameter(int paramID, bool currentStatus)
        {
            try
            {
                // Asks for the opposite state: "0" when active, "1" when inactive. If
                // currentStatus is true, "0" is sent; a reply of "0" yields false.
                var parameterValue = currentStatus ? "0" : "1";

                // The new state is true only if the string overload returns exactly "1"; any other
                // reply counts as off.
                return await SetParameter(paramID, parameterValue) == "1";
            }
            catch (Exception ex)
            {
                SetMessage(Resources.AppResource.InternalError);
                mProtocolService.Add($"SetParameter: failed: {ex.Message}", Eas3Globals.PROT_ERR);
            }

            // Reached only after an exception, so the toggle keeps its previous state.
            return currentStatus;
        }

        /// <summary>
        /// Clamps values above 999 to 999 and shows them as whole degrees, e.g. 21.6 gives "22°C"
        /// and 1234 gives "999°C".
        /// </summary>
        protected string FormatTemperature(double temperature)
        {
            if (temperature > 999)
            {
                temperature = 999;
            }

            // The negated comparison also catches NaN, which, like zero and negatives, is shown as
            // a single space.
            if (!(temperature > 0))
            {
                return " ";
            }

            return $"{temperature:N0}°C";
        }

        protected void UpdateHeaterTemperature(Eas3Gui1BundleData data)
        {
            // With null data the global heater temperature is used; non-positive values leave
            // HeaterTemperature unchanged.
            var currTemp = data != null
                ? data.Temperature
                : Eas3Globals.Eas3HeaterTemp;

            if (currTemp > 0)
            {
                HeaterTemperature = FormatTemperature(currTemp);
                mProtocolService.Add($"UpdateHeaterTemperature: Sensor value '2' is: '{HeaterTemperature}'.", Eas3Globals.PROT_DBG);
            }
        }

        protected void UpdateHeaterTemperature(Eas3BroadcastData data)
        {
            // Same as the bundle overload, but it reads the temperature carried by the broadcast.
            var currTemp = data != null
                ? data.HeaterTemperature
                : Eas3Globals.Eas3HeaterTemp;

            if (currTemp > 0)
            {
                HeaterTemperature = FormatTemperature(currTemp);
                mProtocolService.Add($"UpdateHeaterTemperature: Sensor value '2' is: '{HeaterTemperature}'.", Eas3Globals.PROT_DBG);
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, bypassing SetProperty, and builds both images in
        /// the inactive state before the base prepares its own.
        /// </summary>
        protected override void PrepareAllButtonImages()
        {
            mOekoLight = GetImageFromResource("brh-oeko-light");
            mOekoDark = GetImageFromResource("brh-oeko-dark");
            mOekoLightActive = null;
            mOekoDarkActive = null;
            mOekoButtonImage = ToggleButtonUI(false, mOekoLight, mOekoDark, mOekoLightActive, mOekoDarkActive);

            mSplusLight = GetImageFromResource("brh-splus-light");
            mSplusDark = GetImageFromResource("brh-splus-dark");
            mSplusLightActive = GetImageFromResource("brh-splus-light");
            mSplusDarkActive = GetImageFromResource("brh-splus-dark");
            mSplusButtonImage = ToggleButtonUI(false, mSplusLight, mSplusDark, mSplusLightActive, mSplusDarkActive);

            base.PrepareAllButtonImages();
        }

        protected override void PrepareForTheme(OSAppTheme theme)
        {
            base.PrepareForTheme(theme);

            // Rebuilds both images for the new theme from their current active states.
            OekoButtonImage = ToggleButtonUI(OekoActive, mOekoLight, mOekoDark, mOekoLightActive, mOekoDarkActive, theme);
            SplusButtonImage = ToggleButtonUI(SplusActive, mSplusLight, mSplusDark, mSplusLightActive, mSplusDarkActive, theme);
        }

        protected override void PrepareCommands()
        {
            // The IDs 6 and 5 below match the OEKO and SPLUS entries of
            // Eas3Constants.AllParameterSettings.
            ToggleOekoCommand = new Command(async () =>
            {
                // Below owner level the toggle only shows a login hint and sends nothing.
                if (!OekoEnabled)
                {
                    SetMessage(Resources.AppResource.PleaseLoginAsOwner);
                    return;
                }

                OekoActive = await SetParameter(6, OekoActive);
                OekoButtonImage = ToggleButtonUI(OekoActive, mOekoLight, mOekoDark, mOekoLightActive, mOekoDarkActive);
            });

            ToggleSplusCommand = new Command(async () =>
            {
                if (!SplusEnabled)
                {
                    SetMessage(Resources.AppResource.PleaseLoginAsOwner);
                    return;
                }

                SplusActive = await SetParameter(5, SplusActive);
                SplusButtonImage = ToggleButtonUI(SplusActive, mSplusLight, mSplusDark, mSplusLightActive, mSplusDarkActive);
            });

            base.PrepareCommands();
        }
    }
}
