/*
 * Drives the service technician's screens end to end. Each test sets controller state with
 * mApp.Device, opens view models through the shell, executes their commands, and waits with
 * AppFixture.Until until app and controller agree. xUnit builds a new instance for each test, so
 * the fields capture the phone's WLAN, the EAS3 address and the WLAN mode at its start. Dispose
 * restores them, together with the controller's burn, door, heater, hparam.12 and PIN, and pops
 * every shell stack. ServicePin and ServiceLevel set up the precondition most tests need.
 */
using System;
using System.Linq;
using System.Net;
using Velmeto.Apps.EAS3.Resources;
using Xamarin.Forms;
using Xunit;
using XamarinForms.Platform;

namespace Velmeto.Apps.EAS3.Tests
{
    /// <summary>
    /// The service technician's jobs (J10-J16). Each test leaves the PIN level (controller and app), the service
    /// authentication, the phone's WLAN, the EAS3 address and WLAN mode, door, heater and page stacks as it found them.
    /// </summary>
    [Collection("App")]
    public class ServiceTests : IDisposable
    {
        private readonly AppFixture mApp;
        /// <summary>
        /// Dispose uses it to tell whether a test left the phone in another WLAN.
        /// </summary>
        private readonly IWlanHelperService mWlan = Resolver.Resolve<IWlanHelperService>();
        private readonly string mSsid;
        private readonly IPAddress mAddress = Eas3Globals.Eas3Address;
        private readonly WlanMode mWlanMode = Eas3Globals.CurrentWlanMode;

        public ServiceTests(AppFixture app)
        {
            mApp = app;
            // Read in the constructor, before the test can switch networks.
            mSsid = mWlan.GetCurrentWifiNetwork();
        }

        public void Dispose()
        {
            // Puts the controller back to idle, door open, heater 1, hparam.12 0 (calibration
            // possible, see the theory below) and PIN 0.
            mApp.Device("burn stop");
            mApp.Device("door open");
            mApp.Device("set heater 1");
            mApp.Device("set hparam.12 0");
            mApp.Device("set pin 0");
            // Reconnects only when a test changed the network; if there was no network at the
            // start, the home SSID is used.
            if (mWlan.GetCurrentWifiNetwork() != mSsid)
            {
                // back into the WLAN the phone was in (the machine's network: a home WLAN), with it in view
                var ssid = string.IsNullOrEmpty(mSsid) ? StartConnectionTests.HomeSsid : mSsid;
                // Wait blocks until the login finishes, so the later steps see the phone back in
                // its network.
                StartConnectionTests.WithHomeWlanInView(() => mWlan.WlanLogin(ssid, "home-secret").Wait());
            }
            Eas3Globals.Eas3Address = mAddress;
            Eas3Globals.CurrentWlanMode = mWlanMode;
            Eas3Globals.CurrentPinLevel = 0;
            Eas3Globals.ServiceAuthenticated = false;
            // Popping runs on the main thread. The 20 s bound keeps a hanging navigation from
            // blocking Dispose for good.
            Platform.RunOnMainThreadAsync(async () =>
            {
                foreach (var section in Shell.Current.Items.SelectMany(i => i.Items).Where(s => s.Stack.Count > 1))
                {
                    await section.Navigation.PopToRootAsync(false);
                }
            }).Wait(TimeSpan.FromSeconds(20));
            // Ends on the burn-off diagram so the next test starts from a known page.
            mApp.GoTo("//BurnOffDiagramPage");
        }

        /// <summary>The service PIN level as the service login leaves it; the broadcasts show the service items.</summary>
        private void ServicePin()
        {
            mApp.Device("set pin 2");
            // Sets the app's level as well as the controller's, then waits for the menu item that
            // the broadcasts unlock.
            Eas3Globals.CurrentPinLevel = 2;
            AppFixture.Until(() => Shell.Current.Items.Any(i => i.Route == "ServiceSettingsPage" && i.IsVisible), 10, "the service items are shown");
        }

        /// <summary>Service PIN level and authentication, on the service settings menu.</summary>
        private ServiceSettingsViewModel ServiceLevel()
        {
            ServicePin();
            // Authentication is set directly rather than through the login screen that J10 covers.
            Eas3Globals.ServiceAuthenticated = true;
            return mApp.Open<ServiceSettingsViewModel>("//ServiceSettingsPage");
        }

        /// <summary>Waits until the shell shows the page of the view model and returns it.</summary>
        private static T Shown<T>(int seconds = 20)
        {
            // The BindingContext is checked by type, so a page that is still leaving is not taken
            // for the target.
            AppFixture.Until(() => Shell.Current.CurrentPage?.BindingContext is T, seconds, typeof(T).Name + " is shown");
            return (T)Shell.Current.CurrentPage.BindingContext;
        }

        [Fact]
        public void J10_ServicePasswordOpensTheServiceSettingsAndAWrongOneIsRefused()
        {
            ServicePin();
            var vm = mApp.Open<ServiceAuthViewModel>("//ServiceAuthPage");
            // The wrong password must show InvalidPin and leave the app unauthenticated.
            vm.ServicePin = "84308";
            mApp.Execute(vm.LoginCommand);
            AppFixture.Until(() => mApp.Showed(vm, AppResource.InvalidPin), 10, "the wrong password is refused");
            Assert.False(Eas3Globals.ServiceAuthenticated);

            // The correct password navigates to the service settings and sets the flag.
            vm.ServicePin = "84307";
            mApp.Execute(vm.LoginCommand);
            Shown<ServiceSettingsViewModel>();
            Assert.True(Eas3Globals.ServiceAuthenticated);
        }

        [Fact]
        public void J11_ServiceLoginRaisesThePinLevelInTheServiceAccessPoint()
        {
            // The login page is pushed onto the diagram's stack.
            mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
            var vm = mApp.Open<ServiceLoginViewModel>("ServiceLoginPage");
            // While burning, the login must be refused with BurnupActive and leave the controller
            // at PIN 0.
            mApp.Device("burn start");
            AppFixture.Until(() => Eas3Globals.BurningPhase, 10, "the burning phase is broadcast");
            mApp.Execute(vm.LoginCommand);
            AppFixture.Until(() => mApp.Showed(vm, AppResource.BurnupActive), 10, "the login is refused while burning");
            Assert.Equal("0", mApp.Device("get pin"));

            mApp.Device("burn stop");
            // The login is tried again with the burn stopped and the door open.
            mApp.Device("door open");
            AppFixture.Until(() => !Eas3Globals.BurningPhase, 10, "the burning phase ends");
            vm.ServiceWlanPassword = "service-ap";
            mApp.Execute(vm.LoginCommand);
            // Switching the phone into the service access point can take long, hence the 60 s.
            Shown<ServiceSettingsViewModel>(60);
            Assert.Equal("3", mApp.Device("get pin"));
            Assert.Equal("EAS3SERVICE", mWlan.GetCurrentWifiNetwork());
            Assert.Equal(WlanMode.ServiceAP, Eas3Globals.CurrentWlanMode);
            Assert.Equal("127.0.0.1", Eas3Globals.Eas3Address.ToString());
            Assert.True(Eas3Globals.ServiceAuthenticated);
        }

        [Fact]
        public void J12_ServiceMenuOpensBundlesHeaterSelectionAndCalibration()
        {
            var menu = ServiceLevel();
            // OpenCommand takes the bundle type, and the parameters page must show that type.
            mApp.Execute(menu.OpenCommand, 413);
            AppFixture.Until(() => Shown<ServiceParametersViewModel>().BundleType == 413, 10, "the burn-up bundle is opened");

            // ".." pops back to the menu, whose view model is fetched anew each time.
            menu = mApp.Open<ServiceSettingsViewModel>("..");
            mApp.Execute(menu.OpenCommand, 416);
            AppFixture.Until(() => Shown<ServiceParametersViewModel>().BundleType == 416, 10, "the throttle bundle is opened");

            menu = mApp.Open<ServiceSettingsViewModel>("..");
            mApp.Execute(menu.SelectHeaterCommand, 0);
            Shown<SelectHeaterViewModel>();

            menu = mApp.Open<ServiceSettingsViewModel>("..");
            mApp.Execute(menu.EngineCalibrationCommand, 0);
            Shown<ServiceEngineCalibrationViewModel>();
        }

        [Fact]
        public void J13_ServiceParametersAreListedChangedAndResetToFactoryDefaults()
        {
            ServiceLevel();
            // param.20 and param.21 are the values listed as P403 and P404 in the burn-up bundle
            // 413.
            mApp.Device("set param.20 7");
            mApp.Device("set param.21 9");
            var vm = mApp.Open<ServiceParametersViewModel>("ServiceParametersPage?bundleType=413");
            // Finds a parameter by name; null when it is not listed.
            ParameterSettings P(string name) => vm.Parameters.FirstOrDefault(p => p.Name == name);
            // The bundle lists four parameters, and both controller values must have arrived.
            AppFixture.Until(() => vm.Parameters.Count == 4 && P("P403")?.ParameterValue == 7 && P("P404").ParameterValue == 9, 20, "the burn-up parameters are listed");

            // An unknown name shows InvalidParameter and opens no popup.
            mApp.Execute(vm.OpenSliderCommand, "P999");
            AppFixture.Until(() => mApp.Showed(vm, AppResource.InvalidParameter), 10, "an unknown parameter is refused");
            Assert.False(vm.IsSliderPopupOpen);

            // three values one after another through the popup's slider and its "Set value"
            foreach (var value in new[] { 12, 3, 8 })
            {
                mApp.Execute(vm.OpenSliderCommand, "P403");
                Assert.True(vm.IsSliderPopupOpen);
                // Each value closes the popup and reaches both the listed P403 and the
                // controller's param.20.
                mApp.SetThroughPopup(value);
                AppFixture.Until(() => !vm.IsSliderPopupOpen && P("P403")?.ParameterValue == value, 20, $"{value} is set");
                Assert.Equal(value.ToString(), mApp.Device("get param.20"));
            }
            // None of the three settings may have raised a check error.
            Assert.False(mApp.Showed(vm, AppResource.ErrorWhileCheckingParameter));

            // The bundle's own reset command first opens a confirmation; ResetCommand then sets
            // both values to 0 and closes it.
            mApp.Execute(vm.OpenResetConfirmCommand, vm.BundleSettings.ResetCommand);
            Assert.True(vm.ResetConfirmationOpen);
            mApp.Execute(vm.ResetCommand);
            AppFixture.Until(() => P("P403")?.ParameterValue == 0 && P("P404")?.ParameterValue == 0, 20, "the factory values are shown");
            Assert.False(vm.ResetConfirmationOpen);
            Assert.Equal("0", mApp.Device("get param.20"));
        }

        /// <summary>The heater bundle's and the throttle parameters but P601 are heater parameters.</summary>
        [Theory]
        [InlineData(412, "P302", "hparam.2")]
        [InlineData(416, "P602", "hparam.13")]
        public void AcceptSetsAHeaterOrAPlainParameterByBundle(int bundle, string name, string key)
        {
            ServiceLevel();
            // The current value is read first, so the test can expect one step above it and
            // restore it afterwards.
            var old = int.Parse(mApp.Device("get " + key));
            var vm = mApp.Open<ServiceParametersViewModel>("ServiceParametersPage?bundleType=" + bundle);
            AppFixture.Until(() => vm.Parameters.Count > 0, 20, "the parameters are listed");
            // P302 of bundle 412 lands in hparam.2 and P602 of bundle 416 in hparam.13, so both
            // count as heater parameters.
            mApp.Execute(vm.OpenSliderCommand, name);
            mApp.Execute(vm.IncValueCommand);
            mApp.Execute(vm.AcceptCommand);
            AppFixture.Until(() => !vm.IsSliderPopupOpen, 20, "the value is set");
            Assert.Equal((old + 1).ToString(), mApp.Device("get " + key));
            mApp.Device($"set {key} {old}");
        }

        [Fact]
        public void J14_SelectHeaterSetsTheHeaterOnTheController()
        {
            ServiceLevel();
            // The page must show the controller's heater, not a value the app held before.
            mApp.Device("set heater 2");
            var vm = mApp.Open<SelectHeaterViewModel>("SelectHeaterPage");
            AppFixture.Until(() => vm.CurrentHeater == 2 && vm.DisplayValue == "2", 20, "the controller's heater is shown");

            mApp.Execute(vm.OpenSliderCommand);
            // The slider's maximum is one less than the number of heaters.
            Assert.Equal(Eas3Constants.AllHeaters.Count - 1, vm.Maximum);
            mApp.Execute(vm.DecHeaterCommand);
            mApp.Execute(vm.DecHeaterCommand);
            // Two steps down from 2 end at 1, not 0: the selection stops there.
            Assert.Equal(1, vm.SelectedHeater);
            mApp.Execute(vm.IncHeaterCommand);
            Assert.Equal("2", vm.SelectedValue);

            // three heaters one after another through the popup's slider and its "Set value"
            foreach (var heater in new[] { 4, 1, 3 })
            {
                // The popup is still open only on the first pass; each set closes it.
                if (!vm.IsSliderPopupOpen)
                {
                    mApp.Execute(vm.OpenSliderCommand);
                }
                mApp.SetThroughPopup(heater);
                AppFixture.Until(() => vm.CurrentHeater == heater && !vm.IsSliderPopupOpen, 20, $"heater {heater} is set");
                // Both the controller and the app's CurrentHeaterNO must follow each choice.
                AppFixture.Until(() => mApp.Device("get heater") == heater.ToString() && Eas3Globals.CurrentHeaterNO == heater, 10, "the controller and the app take it");
            }
            Assert.False(mApp.Showed(vm, AppResource.ErrorWhileCheckingParameter));
        }

        [Fact]
        public void J15_EngineCalibrationOpensTheCalibrationOfEachBundle()
        {
            ServiceLevel();
            var vm = mApp.Open<ServiceEngineCalibrationViewModel>("ServiceEngineCalibrationPage");
            // Calibration 1 starts at P201 (air damper) and 2 at P203 (throttle).
            mApp.Execute(vm.ParametersCommand, 1);
            AppFixture.Until(() => Shown<CalibrationParametersViewModel>().Settings?.StartID == "P201", 20, "the air damper calibration is opened");

            vm = mApp.Open<ServiceEngineCalibrationViewModel>("..");
            mApp.Execute(vm.ParametersCommand, 2);
            AppFixture.Until(() => Shown<CalibrationParametersViewModel>().Settings?.StartID == "P203", 20, "the throttle calibration is opened");
        }

        /// <summary>The heater bundle's index 11 locks the calibration (and the throttle's with it).</summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void CalibrationIsPossibleWhileTheHeaterBundleAllowsIt(int locked, bool possible)
        {
            ServiceLevel();
            // hparam.12 set to 0 allows calibration and the throttle; set to 1 it locks both.
            mApp.Device("set hparam.12 " + locked);
            var vm = mApp.Open<ServiceEngineCalibrationViewModel>("ServiceEngineCalibrationPage");
            AppFixture.Until(() => vm.CalibrationPossible == possible && vm.HasThrottle == possible, 20, "calibration possible: " + possible);
        }

        [Fact]
        public void J16_CalibrationStartsStepsAndEntersOnTheController()
        {
            ServiceLevel();
            // The page for k1 reads cal.501 and shows it as a percentage.
            mApp.Device("set cal.501 40");
            var vm = mApp.Open<CalibrationParametersViewModel>("CalibrationParametersPage?name=k1");
            AppFixture.Until(() => vm.FormattedValue == "40%", 20, "the controller's position is shown");

            // A step before Start is refused with CalibrationNotPossible and leaves the
            // controller's value at 40.
            mApp.Execute(vm.CalibrationCommand, "1");
            AppFixture.Until(() => mApp.Showed(vm, AppResource.CalibrationNotPossible), 10, "a step before the start is refused");
            Assert.Equal("40", mApp.Device("get cal.501"));

            // Start moves the motor to 0 and enables stepping; the steps +1, +1 and -1 then end at
            // 1.
            mApp.Execute(vm.StartCommand);
            AppFixture.Until(() => vm.CalibrationEnabled && vm.PercentValue == 0, 30, "the motor reaches its start position");
            mApp.Execute(vm.CalibrationCommand, "1");
            AppFixture.Until(() => vm.PercentValue == 1 && vm.CalibrationEnabled, 10, "one step up");
            mApp.Execute(vm.CalibrationCommand, "1");
            AppFixture.Until(() => vm.PercentValue == 2 && vm.CalibrationEnabled, 10, "two steps up");
            mApp.Execute(vm.CalibrationCommand, "-1");
            AppFixture.Until(() => vm.PercentValue == 1 && vm.CalibrationEnabled, 10, "one step down");

            // Enter saves, shows 100% and disables stepping until the next Start.
            mApp.Execute(vm.EnterCommand);
            AppFixture.Until(() => mApp.Showed(vm, AppResource.SettingsSaved) && vm.FormattedValue == "100%", 30, "the calibration is saved");
            Assert.False(vm.CalibrationEnabled);

            mApp.Execute(vm.StartCommand);
            AppFixture.Until(() => vm.CalibrationEnabled && vm.PercentValue == 0, 30, "the motor is back at its start position");
            // Reset is tried only after a new Start; it puts 100 in both the app and the
            // controller.
            mApp.Execute(vm.ResetCommand);
            AppFixture.Until(() => mApp.Showed(vm, AppResource.SettingsResetted) && vm.PercentValue == 100, 30, "the calibration is reset");
            Assert.Equal("100", mApp.Device("get cal.501"));
        }
    }
}
