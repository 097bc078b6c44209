/*
 * Runs the owner-facing pages end to end against a controller driven by text commands sent through
 * the shared fixture: the burn-off diagram, owner login, owner settings and the burn-up memory.
 * Each test first calls Reset to bring the controller and the app's globals to an idle state. It
 * then opens a page by its Shell route, drives the view model or the page's controls, and waits
 * with AppFixture.Until for changes that arrive asynchronously. View model and control state is
 * read on the main thread through Main. Finally blocks put back controller parameters, preferences
 * and globals, because every test in the "App" collection shares one app and one controller.
 */
using System;
using System.Linq;
using System.Threading;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.ProgressBar;
using Velmeto.Apps.EAS3.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using XamarinForms.Platform;

namespace Velmeto.Apps.EAS3.Tests
{
    /// <summary>Owner jobs: burn-off diagram (J6), owner login (J8), owner settings (J9), burn-up memory (J19).</summary>
    [Collection("App")]
    public class OwnerTests
    {
        /// <summary>
        /// One fixture instance serves the whole "App" collection, so controller settings and app
        /// globals changed here carry over to later tests unless they are put back.
        /// </summary>
        private readonly AppFixture mApp;

        /// <summary>
        /// xUnit passes in the collection fixture; the constructor runs again for each test, but
        /// the fixture instance does not change.
        /// </summary>
        public OwnerTests(AppFixture app)
        {
            mApp = app;
        }

        /// <summary>Reads view model state on the main thread, where the app changes it.</summary>
        private static T Main<T>(Func<T> read)
        {
            // The closure writes the read result into this local, which carries it out of the
            // main-thread call.
            var value = default(T);
            Platform.InvokeOnMainThread(() => value = read());
            return value;
        }

        /// <summary>Idle controller number 0 at ambient temperature, door open, no errors, PIN level as given (device and app).</summary>
        private void Reset(int pin = 0)
        {
            // The commands stop a burn, open the door, clear errors and warnings and set the
            // temperature before the PIN level and controller number are set.
            mApp.Device("burn stop");
            mApp.Device("door open");
            mApp.Device("error 0");
            mApp.Device("warning 0");
            mApp.Device("set temperature 20");
            mApp.Device($"set pin {pin}");
            mApp.Device("set eas_no 0");
            // The app-side globals are set directly as well, so the app agrees with the controller
            // before its next broadcast arrives.
            Eas3Globals.ActiveEas3NO = 0;
            Eas3Globals.CurrentPinLevel = pin;
            // LastBroadcast is null until a broadcast arrives, so the null-conditional comparison
            // stays false and the wait continues until the app has seen an idle controller
            // reporting the requested PIN level.
            AppFixture.Until(() => !Eas3Globals.BurningPhase && Eas3Globals.LastBroadcast?.PinLevel == pin, 10, "the app sees the controller idle");
        }

        /// <summary>Opens a flyout item's page once the menu shows it (by the controller's PIN level).</summary>
        private T OpenItem<T>(string route)
        {
            // Flyout items become visible according to the PIN level, so opening the route before
            // the menu lists it could fail; the "//" prefix makes the route absolute.
            AppFixture.Until(() => Main(() => Shell.Current.Items.Any(i => i.Route == route && i.IsVisible)), 10, route + " is in the menu");
            return mApp.Open<T>("//" + route);
        }

        [Fact]
        public void J6_BurnShowsChartPointsBurningStepsAndRefillHints()
        {
            Reset();
            // param.9 is the parameter the owner settings test shows as Refill.
            mApp.Device("set param.9 3");
            try
            {
                var vm = mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
                mApp.Device("burn start");

                // samples every second from 20 °C: +15 °C each; phases of 4 s
                AppFixture.Until(() => Main(() => vm.BurningSteps.Any(s => s.Step == 3)), 20, "burning step 3 is shown");
                // the page's chart: the points, the temperature scale (heating-off temperature + 100), the time interval
                var chart = Main(() => Shell.Current.CurrentPage.FindByName<SfChart>("chart"));
                // The chart has exactly one series; its ChartPoint items are projected to their Y
                // values.
                var ys = Main(() => chart.Series.Single().ItemsSource.Cast<ChartPoint>().Select(p => p.Y).ToArray());
                Assert.True(ys.Length >= 8, $"{ys.Length} chart points");
                // With samples every second from 20 °C, the first four points are 20+15, 20+30,
                // 20+45 and 20+60.
                Assert.Equal(new[] { 35, 50, 65, 80 }, ys.Take(4));
                // The ninth semicolon-separated field (index 8) of the bundle.412 answer is the
                // heating-off temperature, so a field of 400 would expect an axis maximum of 500.
                Assert.Equal(int.Parse(mApp.Device("get bundle.412").Split(';')[8]) + 100, Main(() => ((NumericalAxis)chart.SecondaryAxis).Maximum));
                // The tuple compares the primary axis's interval type and interval value together
                // with the view model's Interval.
                Assert.Equal((DateTimeIntervalType.Minutes, vm.Interval), Main(() => (((DateTimeAxis)chart.PrimaryAxis).IntervalType, ((DateTimeAxis)chart.PrimaryAxis).Interval)));
                var steps = Main(() => vm.BurningSteps.Select(s => (s.Step, s.Status)).ToArray());
                // The expected list has no entry for step 4: steps 0 to 2 are completed, 3 is
                // running and 5 has not started.
                Assert.Equal(new[] { (0, StepStatus.Completed), (1, StepStatus.Completed), (2, StepStatus.Completed),
                    (3, StepStatus.InProgress), (5, StepStatus.NotStarted) }, steps);

                // refill: start bit shows the start time and the arrow, the stop bit the stop time
                mApp.Device("warning 16");
                AppFixture.Until(() => vm.RefillStartVisible && vm.RefillArrow != DateTime.MinValue, 10, "the refill start is shown");
                Assert.False(vm.RefillStopVisible);
                // 48 is 16 + 32, so the start bit stays set while the stop bit is added; that is
                // why the start time must still be visible after the stop appears.
                mApp.Device("warning 48");
                AppFixture.Until(() => vm.RefillStopVisible && vm.RefillArrow == DateTime.MinValue && !vm.RefillArrowVisible, 10, "the refill stop is shown");
                Assert.True(vm.RefillStartVisible);

                // grid lines switched on and off in the options show and hide the chart's grid lines
                foreach (var on in new[] { true, false })
                {
                    // The loop turns grid lines on and then off, so the test ends with them off;
                    // the finally block also removes the saved preference.
                    var options = mApp.GoTo("//OptionsPage");
                    Thread.Sleep(500);      // the page reads the saved options when it appears
                    Platform.InvokeOnMainThread(() =>
                    {
                        // The switch is toggled and the button whose text is AppResource.Ok is
                        // clicked through IButtonController.SendClicked, all in one main-thread
                        // call.
                        options.FindByName<Switch>("gridLines").IsToggled = on;
                        ((IButtonController)AppFixture.Descendants(options).OfType<Button>().Single(b => b.Text == AppResource.Ok)).SendClicked();
                    });
                    AppFixture.Until(() => Eas3Globals.ShowGridLines == on, 10, "the options are applied");
                    // The diagram is opened again so that it applies the changed option; the check
                    // still reads the chart found before the loop.
                    mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
                    AppFixture.Until(() => Main(() => chart.PrimaryAxis.ShowMajorGridLines && chart.SecondaryAxis.ShowMajorGridLines) == on, 10, "grid lines " + on);
                }
            }
            finally
            {
                // Removing the saved GridLines preference lets later tests start from the default
                // option value.
                Preferences.Remove("GridLines");
                mApp.Device("set param.9 0");
                Reset();
            }
        }

        [Theory]
        [InlineData("warningPopup", "warning 1")]   // door open
        [InlineData("warningPopup", "warning 2")]   // too hot
        [InlineData("errorPopup", "error 5")]       // F01 F11
        public void J6_WarningDoorAndErrorPopupsOpenAndCloseThroughThePage(string popupName, string command)
        {
            // The popup is looked up by name on the current page, so the diagram page must be
            // showing before the command is sent.
            Reset();
            try
            {
                var vm = mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
                var popup = Main(() => Shell.Current.CurrentPage.FindByName<SfPopupLayout>(popupName));
                mApp.Device(command);
                AppFixture.Until(() => Main(() => popup.IsOpen), 10, popupName + " opens");
                var header = Main(() => popup.PopupView.HeaderTitle);
                // The switch maps each command to the header expected for it; the error case
                // expects the literal text "F01 F11".
                Assert.Equal(command switch { "warning 1" => AppResource.DoorOpen, "warning 2" => AppResource.TooHotError, _ => "F01 F11" }, header);

                AppFixture.TapAccept(popup);
                AppFixture.Until(() => !vm.WarningOpen && !vm.ErrorOpen && !Main(() => popup.IsOpen), 10, popupName + " closes");
                // Both status answers are joined with a space; "0 0" means the controller has
                // cleared the warning or error after the accept.
                AppFixture.Until(() => mApp.Device("get status1") + " " + mApp.Device("get status2") == "0 0", 10, "the controller clears them");
            }
            finally
            {
                // ClosedErrors is global state shared by all tests; the error text and the empty
                // string are both removed before Reset so later tests start without them.
                Eas3Globals.ClosedErrors.Remove("F01 F11");
                Eas3Globals.ClosedErrors.Remove(string.Empty);
                Reset();
            }
        }

        [Fact]
        public void J6_ResetHintClosesThroughThePage()
        {
            Reset();
            var vm = mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
            var popup = Main(() => Shell.Current.CurrentPage.FindByName<SfPopupLayout>("resetHintPopup"));
            // the app opens it when a reconnect during a burn fails (minutes); here it is opened at once
            Platform.InvokeOnMainThread(() => vm.ResetHintOpen = true);
            // The assertion right after the assignment expects the popup to follow the binding
            // without delay.
            Assert.True(Main(() => popup.IsOpen));

            AppFixture.TapAccept(popup);
            AppFixture.Until(() => !vm.ResetHintOpen && !Main(() => popup.IsOpen), 10, "the reset hint closes");
        }

        [Fact]
        public void J6_AcceptingAnIpChangeSwitchesTheAddress()
        {
            Reset();
            // The key number is ActiveEas3NO plus one, so after Reset (number 0) this is
            // "PrefControlAddress1".
            var key = "PrefControlAddress" + (Eas3Globals.ActiveEas3NO + 1);
            // The stored value, or null when none exists, is kept so the finally block can restore
            // or remove it.
            var stored = Preferences.Get(key, null);
            try
            {
                // Visiting another page first makes opening the diagram a new appearance that
                // reads the stored address.
                mApp.GoTo("//HelpPage");
                Preferences.Set(key, "127.0.0.9");
                var vm = mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
                AppFixture.Until(() => vm.IpChangeOpen, 10, "the IP change popup opens");
                Assert.Equal("127.0.0.9 -> 127.0.0.1", vm.PreviousIP + " -> " + vm.NewIP);

                var popup = Main(() => Shell.Current.CurrentPage.FindByName<SfPopupLayout>("ipChangePopup"));
                AppFixture.TapAccept(popup);
                Assert.False(vm.IpChangeOpen);
                // Accepting the change writes the new address into the same preference key.
                Assert.Equal("127.0.0.1", Preferences.Get(key, null));
            }
            finally
            {
                if (stored == null) { Preferences.Remove(key); } else { Preferences.Set(key, stored); }
            }
        }

        [Fact]
        public void J6_ChoosingAnotherControlFromTheList()
        {
            Reset();
            // The stored array keeps each key's earlier value at the same index, for restoring in
            // the finally block.
            var keys = new[] { "PrefMultipleControls", "PrefControlNO1", "PrefControlName1", "PrefControlAddress1", "PrefControlNO2", "PrefControlName2", "PrefControlAddress2" };
            var stored = keys.Select(k => Preferences.Get(k, null)).ToArray();
            try
            {
                Preferences.Set("PrefMultipleControls", true);
                Preferences.Set("PrefControlNO1", "1");
                Preferences.Set("PrefControlName1", "Kessel A");
                Preferences.Set("PrefControlAddress1", "127.0.0.1");
                Preferences.Set("PrefControlNO2", "2");
                Preferences.Set("PrefControlName2", "Kessel B");
                Preferences.Set("PrefControlAddress2", "127.0.0.1");
                mApp.GoTo("//HelpPage");
                var vm = mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
                AppFixture.Until(() => vm.CanSelectControl, 10, "the control can be chosen");

                mApp.Execute(vm.SelectControlCommand);
                AppFixture.Until(() => vm.SelectControlOpen, 10, "the control list opens");
                // Each list entry is the control number, a dot and the control name.
                Assert.Equal(new[] { "1.Kessel A", "2.Kessel B" }, Main(() => vm.Controls.ToArray()));

                // a label without a number is refused with its message
                mApp.Execute(vm.SetControlCommand, "Kessel B");
                // "Kessel B" has no leading number, so the change is refused and ActiveEas3NO
                // stays at 0.
                AppFixture.Until(() => mApp.Showed(vm, string.Format(AppResource.ErrorWhileChangingControl, "Kessel B")), 10, "the wrong label is refused");
                Assert.Equal(0, Eas3Globals.ActiveEas3NO);

                // Choosing "2.Kessel B" switches ActiveEas3NO to 1 while the view shows 2, so the
                // controller's own number is set to 1 beforehand.
                mApp.Device("set eas_no 1");
                mApp.Execute(vm.SetControlCommand, "2.Kessel B");
                AppFixture.Until(() => Eas3Globals.ActiveEas3NO == 1 && !vm.SelectControlOpen, 10, "control 2 is chosen");
                Assert.Equal(2, vm.UIActiveControlNO);
                AppFixture.Until(() => mApp.Showed(vm, string.Format(AppResource.ChangedToControl, 2)), 10, "the change is reported");
            }
            finally
            {
                Reset();
                // Preferences are restored after Reset, removing keys that had no earlier value.
                for (var i = 0; i < keys.Length; i++)
                {
                    if (stored[i] == null) { Preferences.Remove(keys[i]); } else { Preferences.Set(keys[i], stored[i]); }
                }
            }
        }

        [Fact]
        public void J8_OwnerPinRaisesThePinLevelAndOpensTheDiagram()
        {
            Reset();
            try
            {
                var vm = OpenItem<OwnerLoginViewModel>("OwnerLoginPage");
                vm.OwnerPin = "1234";
                // "1234" is refused and the controller's PIN level stays "0".
                mApp.Execute(vm.LoginCommand);
                AppFixture.Until(() => mApp.Showed(vm, AppResource.InvalidPin), 10, "the wrong PIN is refused");
                Assert.Equal("0", mApp.Device("get pin"));

                // "9999" is accepted and raises the controller and the app to PIN level 1.
                vm.OwnerPin = "9999";
                mApp.Execute(vm.LoginCommand);
                // The wait ends once the login is no longer running and the message has moved on
                // from the DoLogin prompt; the next line checks which message it is.
                AppFixture.Until(() => !vm.LoginRunning && vm.Message != AppResource.DoLogin, 20, "the login ends");
                Assert.Equal(AppResource.LoginSuccessful, vm.Message);
                Assert.Equal("1", mApp.Device("get pin"));
                Assert.Equal(1, Eas3Globals.CurrentPinLevel);
                AppFixture.Until(() => Main(() => Shell.Current.CurrentPage) is BurnOffDiagramPage, 10, "the diagram opens");
                // A successful login navigates to the diagram page, whose view model is taken from
                // the page's BindingContext.
                var diagram = (BurnOffDiagramViewModel)Main(() => Shell.Current.CurrentPage.BindingContext);
                AppFixture.Until(() => diagram.OekoEnabled && diagram.SplusEnabled, 10, "the header toggles are enabled");
                Assert.True(vm.EntryMode);
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void J9_OwnerSettingsShowTheControllerAndSetAValueThroughTheSlider()
        {
            Reset(pin: 1);
            // Judging by the assertions below, param.5 to param.10 show as S-plus, Oeko,
            // Backlight, Buzzer, Refill and Throttle.
            mApp.Device("set param.5 1");
            mApp.Device("set param.6 0");
            mApp.Device("set param.7 60");
            mApp.Device("set param.8 2");
            mApp.Device("set param.9 4");
            mApp.Device("set param.10 1");
            mApp.Device("set param.33 1");
            try
            {
                var vm = OpenItem<OwnerSettingsViewModel>("OwnerSettingsPage");
                // Backlight 60 and Refill 4 both showing means the settings have been read from
                // the controller.
                AppFixture.Until(() => vm.Backlight == 60 && vm.Refill == 4, 10, "the settings are shown");
                Assert.Equal((1, AppResource.On), (vm.Splus, vm.FormattedSplus));
                Assert.Equal((0, AppResource.Off), (vm.Oeko, vm.FormattedOeko));
                Assert.Equal("60%", vm.FormattedBacklight);
                Assert.Equal((2, AppResource.Loud), (vm.Buzzer, vm.FormattedBuzzer));
                // A Refill value of 4 shows as On followed by the value in parentheses.
                Assert.Equal($"{AppResource.On} (4)", vm.FormattedRefill);
                Assert.Equal((1, AppResource.Summer), (vm.Throttle, vm.FormattedThrottle));

                mApp.Execute(vm.OpenSliderCommand, "BACKLIGHT");
                Assert.True(vm.IsSliderPopupOpen);
                // The backlight slider spans 0 to 100 and starts at the controller's current value
                // of 60.
                Assert.Equal((0, 100, 60), (vm.Minimum, vm.Maximum, vm.ParameterValue));

                // three values one after another through the popup's slider and its "Set value"
                foreach (var value in new[] { 28, 95, 61 })
                {
                    // Setting a value closes the popup, so it is opened again when it is closed.
                    if (!vm.IsSliderPopupOpen)
                    {
                        mApp.Execute(vm.OpenSliderCommand, "BACKLIGHT");
                    }
                    mApp.SetThroughPopup(value);
                    AppFixture.Until(() => vm.FormattedBacklight == value + "%" && !vm.IsSliderPopupOpen, 10, $"{value} is set and shown");
                    // Each value is checked on the controller's param.7 as well as in the view
                    // model's formatted text.
                    Assert.Equal(value.ToString(), mApp.Device("get param.7"));
                }
                Assert.False(mApp.Showed(vm, AppResource.ErrorWhileCheckingParameter));
            }
            finally
            {
                // The finally block sets the parameters back to their values for other tests
                // before Reset.
                mApp.Device("set param.5 0");
                mApp.Device("set param.6 1");
                mApp.Device("set param.7 80");
                mApp.Device("set param.8 1");
                mApp.Device("set param.9 0");
                Reset();
            }
        }

        [Theory]
        [InlineData("BUZZER", true, 2)]     // at its maximum 2: held
        [InlineData("SPLUS", false, 0)]     // at its minimum 0: held
        public void J9_SliderHoldsValuesAtTheLimits(string name, bool increase, int held)
        {
            Reset(pin: 1);
            mApp.Device("set param.8 2");
            try
            {
                var vm = OpenItem<OwnerSettingsViewModel>("OwnerSettingsPage");
                // Buzzer 2 comes from this test's param.8 command; S-plus 0 comes from the
                // controller's current param.5.
                AppFixture.Until(() => vm.Buzzer == 2 && vm.Splus == 0, 10, "the settings are shown");
                mApp.Execute(vm.OpenSliderCommand, name);
                // Increasing at the maximum or decreasing at the minimum must leave ParameterValue
                // unchanged.
                mApp.Execute(increase ? vm.IncValueCommand : vm.DecValueCommand);
                Assert.Equal(held, vm.ParameterValue);
                mApp.Execute(vm.AcceptCommand);
                AppFixture.Until(() => !vm.IsSliderPopupOpen, 10, "the slider popup closes");
                // The name selects the controller parameter to check: BUZZER is param.8 and SPLUS
                // is param.5.
                Assert.Equal(held.ToString(), mApp.Device(name == "BUZZER" ? "get param.8" : "get param.5"));
            }
            finally
            {
                mApp.Device("set param.8 1");
                Reset();
            }
        }

        [Fact]
        public void J9_UnknownParameterAndSettingWithoutOwnerLevelAreRefused()
        {
            Reset(pin: 1);
            var vm = OpenItem<OwnerSettingsViewModel>("OwnerSettingsPage");
            mApp.Execute(vm.OpenSliderCommand, "NOPE");
            // The refusal message is InvalidParameter followed by the name in quotes and an
            // exclamation mark.
            AppFixture.Until(() => mApp.Showed(vm, $"{AppResource.InvalidParameter}: 'NOPE'!"), 10, "the unknown parameter is refused");
            Assert.False(vm.IsSliderPopupOpen);

            // the controller still at owner level (menu shown), the app not logged in
            Eas3Globals.CurrentPinLevel = 0;
            mApp.Execute(vm.OpenSliderCommand, "BACKLIGHT");
            mApp.Execute(vm.IncValueCommand);
            mApp.Execute(vm.AcceptCommand);
            AppFixture.Until(() => mApp.Showed(vm, AppResource.PleaseLoginAsOwner), 10, "setting without owner level is refused");
            // With the setting refused, param.7 keeps 80, the backlight value the settings test
            // sets back.
            Assert.Equal("80", mApp.Device("get param.7"));
            // The popup stays open after the refused accept, so it is closed by hand before Reset.
            Platform.InvokeOnMainThread(() => vm.IsSliderPopupOpen = false);
            Reset();
        }

        [Fact]
        public void J19_BurnUpMemoryShowsAndRefreshesTheCounters()
        {
            Reset();
            // Index i goes to counter.i; the order matches the view model properties compared
            // below.
            var counters = new[] { 1234, 56, 7, 8, 2001, 3 };
            try
            {
                for (var i = 0; i < counters.Length; i++)
                {
                    mApp.Device($"set counter.{i} {counters[i]}");
                }
                // Leaving the log page and opening it again makes it read the counters afresh.
                mApp.GoTo("//HelpPage");
                var vm = mApp.Open<LogViewModel>("//LogPage");
                AppFixture.Until(() => vm.BurnOffCounter == 1234, 10, "the counters are shown");
                // The six properties are collected in the same order as the array written to
                // counter.0 to counter.5.
                Assert.Equal(counters, new[] { vm.BurnOffCounter, vm.RefillCounter, vm.HeatUpErrorCounter, vm.HeatingErrorCounter,
                    vm.OverallHoursCounter, vm.TooHotErrorCounter });

                mApp.Device("set counter.0 1235");
                mApp.GoTo("//HelpPage");
                mApp.Open<LogViewModel>("//LogPage");
                // The wait reads the first view model, so the refresh must reach that same
                // instance.
                AppFixture.Until(() => vm.BurnOffCounter == 1235, 10, "the counters are refreshed");
            }
            finally
            {
                for (var i = 0; i < counters.Length; i++)
                {
                    mApp.Device($"set counter.{i} 0");
                }
            }
        }

        /// <summary>The controller does not answer: the burn-up memory keeps its counters and the header no empty bundle,
        /// each page shows the error, and the service login says it failed.</summary>
        [Fact]
        public void J19_WithoutAnAnswerTheCountersStayAndTheErrorsAreShown()
        {
            Reset();
            // The firmware answer is saved here so the finally block can set it back after the
            // device restarts.
            var firmware = mApp.Device("get firmware");
            mApp.Device("set counter.0 77");
            mApp.GoTo("//HelpPage");
            var log = mApp.Open<LogViewModel>("//LogPage");
            AppFixture.Until(() => log.BurnOffCounter == 77, 10, "the counters are shown");
            mApp.Open<BurnOffDiagramViewModel>("//BurnOffDiagramPage");
            // The route has no "//" prefix, so the service login page opens as a relative route
            // from the diagram page.
            var login = mApp.Open<ServiceLoginViewModel>("ServiceLoginPage");
            try
            {
                mApp.StopDevice();
                // Both globals are cleared after the pause, so a value left over from before the
                // stop cannot satisfy the null check at the end.
                Thread.Sleep(300);      // a broadcast still on its way arrives
                (Eas3Globals.LastBroadcast, Eas3Globals.LastBundle) = (null, null);

                login.ServiceWlanPassword = "service-ap";
                mApp.Execute(login.LoginCommand);
                // The service login has a limit of 20, like the burn wait, before both the
                // LoginError message and the end of the login are expected.
                AppFixture.Until(() => mApp.Showed(login, AppResource.LoginError) && !login.LoginRunning, 20, "the service login fails");

                var help = mApp.Open<HelpViewModel>("//HelpPage");
                mApp.Open<LogViewModel>("//LogPage");
                // The help page and the log page each show InternalError when their read gets no
                // answer.
                AppFixture.Until(() => mApp.Showed(help, AppResource.InternalError) && mApp.Showed(log, AppResource.InternalError), 20, "the reads fail");
                Thread.Sleep(1500);     // a failed read reported as success would follow within a second
                Assert.False(mApp.Showed(help, AppResource.ParametersAvailable) || mApp.Showed(log, AppResource.DataAvailable));
                // LastBundle still null shows that no empty bundle was stored in place of an
                // answer.
                Assert.Null(Eas3Globals.LastBundle);
                Assert.Equal(77, log.BurnOffCounter);
            }
            finally
            {
                // The device is restarted and its firmware answer set back before the diagram page
                // is opened again.
                mApp.StartDevice();
                mApp.Device("set firmware " + firmware);
                mApp.GoTo("//BurnOffDiagramPage");
            }
            // The wait sits outside the finally block and holds the next tests back until the
            // controller answers with a bundle again.
            AppFixture.Until(() => Eas3Globals.LastBundle != null, 10, "the controller answers again");
        }
    }
}
