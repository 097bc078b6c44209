/*
 * Exercises the start, status and connection screens. It covers how header, footer and menu follow
 * the controller's broadcasts, how the header toggles change controller parameters, and how the
 * phone joins the home WLAN or one of the controller's access points. Tests set controller state
 * with mApp.Device and wait for the app with AppFixture.Until. WLAN joins run inside
 * WithHomeWlanInView, which sets EAS3_SSID and restores it afterwards. HomeSsid and
 * WithHomeWlanInView are internal because ServiceTests' cleanup also uses them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using Velmeto.Apps.EAS3.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Velmeto.Apps.EAS3.Tests
{
    /// <summary>
    /// J2 live status, J3 header toggles, J4 home WLAN setup, J5 joining the controller's WLAN.
    /// </summary>
    [Collection("App")]
    public class StartConnectionTests
    {
        /// <summary>
        /// The home WLAN's SSID. WithHomeWlanInView lists it next to the access point, and
        /// ServiceTests falls back to it.
        /// </summary>
        internal const string HomeSsid = "HomeNet";

        private readonly AppFixture mApp;

        public StartConnectionTests(AppFixture app)
        {
            mApp = app;
        }

        /// <summary>The start page's view model (the start page forwards to the diagram when connected).</summary>
        internal static StartViewModel Start()
        {
            // Reaches the start page through its shell content controller, so the view model is
            // found even while another page is shown.
            return (StartViewModel)((IShellContentController)Item("StartPage").Items[0].Items[0]).Page.BindingContext;
        }

        /// <summary>The start page's button bound to the command.</summary>
        internal static Button StartButton(System.Windows.Input.ICommand command)
        {
            // Single requires that exactly one button on the page is bound to the command.
            return AppFixture.Descendants(((IShellContentController)Item("StartPage").Items[0].Items[0]).Page).OfType<Button>().Single(b => b.Command == command);
        }

        private static ShellItem Item(string route)
        {
            return Shell.Current.Items.First(i => i.Route == route);
        }

        private static int Temperature(ControlBaseViewModel vm)
        {
            // Strips the "°C" unit; a missing or non-numeric temperature counts as 0.
            return int.TryParse(vm.HeaterTemperature?.Replace("°C", string.Empty).Trim(), out var t) ? t : 0;
        }

        /// <summary>Runs the action with the controller's access point and a home WLAN in the phone's view.</summary>
        internal static void WithHomeWlanInView(Action action)
        {
            // The previous value, possibly null, is put back in finally, and setting null removes
            // the variable.
            var ssids = Environment.GetEnvironmentVariable("EAS3_SSID");
            // The access point EAS3-0001 and the home SSID, separated by a comma.
            Environment.SetEnvironmentVariable("EAS3_SSID", "EAS3-0001," + HomeSsid);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("EAS3_SSID", ssids);
            }
        }

        [Fact]
        public void J2_HeaderFooterAndMenuFollowTheBroadcasts()
        {
            // The firmware is saved so it can be restored after the test sets 325 and 300.
            var firmware = mApp.Device("get firmware");
            mApp.Device("set pin 0");
            mApp.Device("set firmware 325");
            mApp.Device("door open");
            var vm = mApp.Open<HelpViewModel>("//HelpPage");
            try
            {
                // A temperature of 400 and error 1 must reach the header (above 300) and the
                // errors text (F01).
                mApp.Device("set temperature 400");
                mApp.Device("error 1");
                AppFixture.Until(() => Temperature(vm) > 300 && vm.Errors.Contains("F01"), 20, "header and footer show temperature and error");
                // the page's footer shows the errors and the message
                var footer = AppFixture.Descendants(Shell.Current.CurrentPage).OfType<FooterView>().Single();
                // The footer's only button shows the errors, and its only label shows the message.
                AppFixture.Until(() => AppFixture.Descendants(footer).OfType<Button>().Single().Text == vm.Errors
                    && AppFixture.Descendants(footer).OfType<Label>().Single().Text == vm.Message, 10, "the footer shows them");
                // At PIN 0 with the door open: owner login offered, owner settings hidden, diagram
                // and log available.
                AppFixture.Until(() => Eas3Globals.Eas3DoorOpen && Item("OwnerLoginPage").IsVisible && !Item("OwnerSettingsPage").IsVisible
                    && Item("BurnOffDiagramPage").IsEnabled && Item("LogPage").IsVisible, 20, "user level menu");

                // PIN 1, firmware 300 (which needs an update), door closed and no error give the
                // owner menu, with diagram and log disabled.
                mApp.Device("set pin 1");
                mApp.Device("set firmware 300");
                mApp.Device("door close");
                mApp.Device("error 0");
                AppFixture.Until(() => !Eas3Globals.Eas3DoorOpen && !Item("OwnerLoginPage").IsVisible && Item("OwnerSettingsPage").IsVisible
                    && !Item("BurnOffDiagramPage").IsEnabled && !Item("LogPage").IsEnabled, 20, "owner level menu, update needed");
                // The temperature falls below 50 within 30 s, and the errors clear to an empty
                // string.
                AppFixture.Until(() => vm.Errors == string.Empty && Temperature(vm) < 50, 30, "error gone, cooled down");

                mApp.Device("burn start");
                // Burning hides the log and owner settings items.
                AppFixture.Until(() => !Item("LogPage").IsVisible && !Item("OwnerSettingsPage").IsVisible, 10, "burning hides the menu items");
            }
            finally
            {
                mApp.Device("burn stop");
                mApp.Device("set firmware " + firmware);
            }
            // After the restore, the items come back once the broadcasts show no burning phase.
            AppFixture.Until(() => !Eas3Globals.BurningPhase && Item("LogPage").IsVisible, 10, "the items come back");
        }

        [Fact]
        public void J3_HeaderTogglesSwitchOekoAndSplusOnTheController()
        {
            // param.6 is Oeko (on) and param.5 is S+ (off), as the header assertions show.
            mApp.Device("set param.6 1");
            mApp.Device("set param.5 0");
            mApp.Device("set pin 0");
            Eas3Globals.CurrentPinLevel = 0;
            try
            {
                mApp.GoTo("//InfoPage");
                var vm = mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
                AppFixture.Until(() => vm.OekoActive && !vm.SplusActive, 10, "the header shows the controller's Oeko and S+");

                // At PIN 0 the toggle asks for the owner login and sends nothing.
                mApp.Execute(vm.ToggleOekoCommand);
                AppFixture.Until(() => mApp.Showed(vm, AppResource.PleaseLoginAsOwner), 10, "the toggle asks for the owner login");
                Assert.Equal("1", mApp.Device("get param.6"));

                // the controller at owner level (the bundles carry it): the open page's toggles follow
                mApp.Device("set pin 1");
                // The toggles become enabled on the open page from the bundles alone, without
                // reopening it.
                AppFixture.Until(() => vm.OekoEnabled && vm.SplusEnabled, 10, "the toggles are enabled for the owner");
                mApp.Execute(vm.ToggleOekoCommand);
                AppFixture.Until(() => mApp.Device("get param.6") == "0", 10, "Oeko switched off");
                mApp.Execute(vm.ToggleSplusCommand);
                AppFixture.Until(() => mApp.Device("get param.5") == "1", 10, "S+ switched on");
                AppFixture.Until(() => !vm.OekoActive && vm.SplusActive, 10, "the header follows");

                // A change made on the controller must reach the header too.
                mApp.Device("set param.6 1");
                AppFixture.Until(() => vm.OekoActive, 10, "the header follows the controller");

                // during a burn no setting is sent: the toggle shows the error, no success
                mApp.GoTo("//BurnOffDiagramPage");      // the messages shown from here on
                mApp.Device("burn start");
                AppFixture.Until(() => Eas3Globals.BurningPhase, 10, "the app sees the burning phase");
                // During a burn the toggle shows InternalError; neither a success message nor a
                // changed param.6 may follow.
                mApp.Execute(vm.ToggleOekoCommand);
                AppFixture.Until(() => mApp.Showed(vm, AppResource.InternalError), 10, "the toggle shows the error");
                XamarinForms.Platform.Platform.InvokeOnMainThread(() => { });     // the messages set after it
                Assert.False(mApp.Showed(vm, "Parameter '6' auf '0' gesetzt."));
                Assert.Equal("1", mApp.Device("get param.6"));
            }
            finally
            {
                // Controller and app are both put back to idle at PIN 0.
                mApp.Device("burn stop");
                mApp.Device("set pin 0");
                Eas3Globals.CurrentPinLevel = 0;
            }
            AppFixture.Until(() => !Eas3Globals.BurningPhase, 10, "the burning phase ends");
        }

        [Fact]
        public void J4_HomeWlanSetupSendsTheWlanAndSetsTheControllerNumber()
        {
            var connect = Resolver.Resolve<IConnectService>();
            mApp.Device("set pin 0");
            mApp.Device("set eas_no 0");
            Eas3Globals.ActiveEas3NO = 0;
            connect.RemoveAllControlPreferences();
            // Control 0 is stored as "Boiler A", so UI number 1 is taken and the page must offer
            // number 2.
            connect.UpdateControlPreferences(0, IPAddress.Loopback, "Boiler A");   // UI number 1 is taken
            Preferences.Set("PrefMultipleControls", true);
            WithHomeWlanInView(() =>
            {
                try
                {
                    mApp.GoTo("//InfoPage");
                    var vm = mApp.Open<LoginViewModel>("LoginPage");
                    AppFixture.Until(() => vm.ControlName == "EAS3 Nr. 2" && vm.UiNoConflict, 10, "the next free control number is offered");

                    // a home WLAN the phone does not see: the login fails with its message, the password is cleared
                    vm.HomeWlanSsid = "NoSuchNet";
                    vm.HomeWlanPassword = "Sun#shine&42";
                    // An SSID the phone does not see fails with LoginError and clears the password
                    // field.
                    mApp.Execute(vm.LoginCommand);
                    AppFixture.Until(() => vm.HasError && !vm.LoginRunning, 30, "the login fails");
                    Assert.Equal(AppResource.LoginError, vm.Message);
                    Assert.Equal(string.Empty, vm.HomeWlanPassword);

                    vm.HomeWlanSsid = HomeSsid;
                    vm.HomeWlanPassword = "Sun#shine&42";
                    vm.ControlName = "Boiler B";
                    mApp.Execute(vm.LoginCommand);
                    // A successful login makes controller number 1 active; the 60 s cover the WLAN
                    // switch.
                    AppFixture.Until(() => Eas3Globals.ActiveEas3NO == 1 && !vm.LoginRunning, 60, "the login ends with the new controller number");

                    Assert.False(vm.HasError);
                    // The controller receives the home SSID, the password, UserStation mode and
                    // number 1.
                    Assert.Equal(HomeSsid, mApp.Device("get home_ssid"));
                    Assert.Equal("Sun#shine&42", mApp.Device("get home_password"));
                    Assert.Equal(((int)WlanMode.UserStation).ToString(), mApp.Device("get active_wlan_mode"));
                    Assert.Equal("1", mApp.Device("get eas_no"));
                    // The app keeps the password in SecureStorage and the SSID in the preferences.
                    Assert.Equal("Sun#shine&42", SecureStorage.GetAsync("HomeWlanPassword").Result);
                    Assert.Equal(HomeSsid, Preferences.Get("HomeWlanSsid", string.Empty));
                    Assert.Equal("Boiler B", Preferences.Get("PrefControlName2", string.Empty));
                    Assert.Equal("127.0.0.1", Preferences.Get("PrefControlAddress2", string.Empty));
                    Assert.Equal("Boiler A", Preferences.Get("PrefControlName1", string.Empty));
                }
                finally
                {
                    // Undoes the controller number, the stored controls and the multiple-controls
                    // setting.
                    mApp.Device("set eas_no 0");
                    Eas3Globals.ActiveEas3NO = 0;
                    connect.RemoveAllControlPreferences();
                    Preferences.Set("PrefMultipleControls", false);
                    mApp.GoTo("//InfoPage");
                }
            });
        }

        [Fact]
        public void J5_JoinTheControllersWlanAndReturnToTheStart()
        {
            mApp.Device("set firmware 325");
            var start = Start();
            var locations = new ConcurrentQueue<string>();
            // Collects every navigation target so the last one can be checked.
            EventHandler<ShellNavigatedEventArgs> navigated = (s, e) => locations.Enqueue(e.Current.Location.OriginalString);
            Shell.Current.Navigated += navigated;
            WithHomeWlanInView(() =>
            {
                try
                {
                    mApp.GoTo("//InfoPage");
                    var vm = mApp.Open<WlanLoginViewModel>("WlanLoginPage");
                    vm.Ssid = "EAS3-0001";
                    vm.WlanType = "UserAP";
                    // The first attempt has no password and must show PasswordMustNotBeEmpty; the
                    // second has no SSID and must show SsidMustNotBeEmpty.
                    mApp.Execute(vm.LoginCommand);
                    AppFixture.Until(() => mApp.Showed(vm, AppResource.PasswordMustNotBeEmpty), 10, "an empty password is refused");
                    vm.Ssid = string.Empty;
                    vm.WlanPassword = "ap-secret";
                    mApp.Execute(vm.LoginCommand);
                    AppFixture.Until(() => mApp.Showed(vm, AppResource.SsidMustNotBeEmpty), 10, "an empty SSID is refused");

                    vm.Ssid = "EAS3-0001";
                    mApp.Execute(vm.LoginCommand);
                    // Joining the access point sets UserAP mode and ends on the start page
                    // offering the home WLAN. It also stores HomeWlanActive as "false" and
                    // addresses the loopback controller.
                    AppFixture.Until(() => Eas3Globals.CurrentWlanMode == WlanMode.UserAP, 30, "the phone is in the controller's access point");
                    AppFixture.Until(() => start.HasUserAP && !start.IsRunning, 30, "the start shows the access point");
                    Assert.StartsWith("//StartPage", locations.Last());
                    Assert.True(StartButton(start.HomeWlanCommand).IsVisible, "the start page offers the home WLAN");
                    Assert.Equal("false", Preferences.Get("HomeWlanActive", string.Empty));
                    Assert.Equal(IPAddress.Loopback, Eas3Globals.Eas3Address);

                    // the service access point: the start page offers the installer authentication
                    mApp.GoTo("//InfoPage");
                    vm = mApp.Open<WlanLoginViewModel>("WlanLoginPage");
                    vm.Ssid = "EAS3SERVICE";
                    vm.WlanPassword = "service-ap";
                    vm.WlanType = "ServiceAP";
                    // In the service access point, the start page offers the installer
                    // authentication.
                    mApp.Execute(vm.LoginCommand);
                    AppFixture.Until(() => start.HasServiceAP && !start.IsRunning, 30, "the start shows the service access point");
                    AppFixture.Until(() => StartButton(start.ServiceAuthCommand).IsVisible, 10, "the installer authentication is offered");

                    // back into the home WLAN through the same page
                    mApp.GoTo("//InfoPage");
                    vm = mApp.Open<WlanLoginViewModel>("WlanLoginPage");
                    vm.Ssid = HomeSsid;
                    vm.WlanPassword = "home-secret";
                    vm.WlanType = "UserStation";
                    // Back in the home WLAN, the start page no longer shows the access point.
                    mApp.Execute(vm.LoginCommand);
                    AppFixture.Until(() => Eas3Globals.CurrentWlanMode == WlanMode.UserStation && !start.IsRunning && !start.HasUserAP, 30, "the phone is back in the home WLAN");
                    Assert.Equal(HomeSsid, Preferences.Get("HomeWlanSsid", string.Empty));
                    Assert.Equal("home-secret", SecureStorage.GetAsync("HomeWlanPassword").Result);
                    // The password lives only in SecureStorage, never in plain preferences.
                    Assert.False(Preferences.ContainsKey("HomeWlanPassword"), "no plain password in the preferences");
                }
                finally
                {
                    // Removing the handler stops later navigations from being queued.
                    Shell.Current.Navigated -= navigated;
                    Eas3Globals.CurrentPinLevel = 0;
                    mApp.GoTo("//InfoPage");
                }
            });
        }
    }
}
