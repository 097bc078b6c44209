using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Velmeto.Apps.EAS3.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using XamarinForms.Platform;

namespace Velmeto.Apps.EAS3.Tests
{
    /// <summary>
    /// J7 protocol, J17 options, J18 my controls, J21 firmware update, J22 help, J23 theme.
    /// </summary>
    [Collection("App")]
    public class MiscJobTests
    {
        /// <summary>
        /// Three keys for each control number from 1 to 5, 15 in all, for example PrefControlNO1,
        /// PrefControlName1 and PrefControlAddress1.
        /// </summary>
        private static readonly string[] ControlKeys = Enumerable.Range(1, 5)
            .SelectMany(i => new[] { "PrefControlNO" + i, "PrefControlName" + i, "PrefControlAddress" + i }).ToArray();

        private readonly AppFixture mApp;

        public MiscJobTests(AppFixture app)
        {
            mApp = app;
        }

        [Fact]
        public void J7_ProtocolListsEntriesByLevelShowsOneAndSendsThemAsEmail()
        {
            // The fixture's level is saved and restored in finally, because a lower level here
            // would fill the protocol for the later tests.
            var level = Eas3Globals.ProtocolLevel;
            try
            {
                // Trace is the lowest level, so entries of every level, including the trace
                // fillers, are recorded.
                Eas3Globals.ProtocolLevel = Eas3Globals.PROT_TRC;
                // Eight hex characters of a new Guid set this run's entries apart from those other
                // tests have left in the shared protocol.
                var tag = "j7-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var protocol = Resolver.Resolve<IProtocolService>();
                // a full protocol (1000 entries), as after a while of running, keeps the newest
                for (int i = 0; i < 1001; i++)
                {
                    protocol.Add("j7 filler " + i, Eas3Globals.PROT_TRC);
                }
                // Adds one tagged entry for each level value from trace to error. The count of 5
                // asserted below relies on these being five consecutive values.
                for (int i = Eas3Globals.PROT_TRC; i <= Eas3Globals.PROT_ERR; i++)
                {
                    protocol.Add($"{tag} entry {i}", i);
                }

                Neutral();
                var page = mApp.GoTo("//ProtocolPage");
                var vm = (ProtocolViewModel)page.BindingContext;
                // The app has already talked to the controller since its start, so the counter of
                // calls is above zero.
                Assert.True(vm.Eas3Calls > 0);
                // Pairs each filter command with the level mark that every entry it shows must
                // contain.
                var filters = new (ICommand Command, string Level)[]
                {
                    (vm.ShowTraceCommand, " TRA "), (vm.ShowDebugCommand, " DBG "), (vm.ShowInfosCommand, " INF "),
                    (vm.ShowWarningsCommand, " WRN "), (vm.ShowErrorsCommand, " ERR "),
                };
                foreach (var (command, name) in filters)
                {
                    mApp.Execute(command);
                    // Each filter must show only entries of its own level and exactly one of this
                    // run's tagged entries.
                    Assert.All(vm.Items, e => Assert.Contains(name, e.Item));
                    Assert.Single(vm.Items, e => e.Item.Contains(tag));
                }
                mApp.Execute(vm.ShowAllCommand);
                Assert.Equal(5, vm.Items.Count(e => e.Item.Contains(tag)));

                // a tap on an entry shows it
                var index = vm.Items.ToList().FindIndex(e => e.Item.Contains(tag + " entry 3"));
                // The index comes from the list as the show-all filter left it, and the tap goes
                // through the ListView on the main thread, as a user's tap would.
                Platform.InvokeOnMainThread(() => page.FindByName<ListView>("ProtocolView").NotifyRowTapped(index, null));
                Assert.True(vm.DetailsVisible);
                // The test expects entry 3 at the warning level, so the details end with the WRN
                // mark and the entry's text.
                Assert.EndsWith(" WRN " + tag + " entry 3", vm.Details);

                // the errors are sent: the message with the protocol file attached
                var outbox = Path.Combine(mApp.AppData, "outbox");
                // Counts the mails already in the outbox so that earlier ones are skipped.
                var before = Directory.Exists(outbox) ? Directory.GetFiles(outbox, "*.eml").Length : 0;
                mApp.Execute(vm.ShowErrorsCommand);
                mApp.Execute(vm.SendAsEmailCommand);
                AppFixture.Until(() => mApp.Showed(vm, AppResource.EmailSent), 10, "the e-mail is sent");
                // Ordering by name and skipping the earlier mails relies on the new mail's name
                // sorting after those already there.
                var mail = File.ReadAllLines(Directory.GetFiles(outbox, "*.eml").OrderBy(f => f).Skip(before).Single());
                Assert.Contains("Subject: EAS3 Protocol data", mail);
                // The mail names its attachment in an "Attachment: " line; that file is read from
                // the same outbox.
                var attachment = mail.Single(l => l.StartsWith("Attachment: ")).Substring("Attachment: ".Length);
                var lines = File.ReadAllLines(Path.Combine(outbox, attachment));
                // The errors filter was active when the mail was sent, so the attached file must
                // hold only error lines.
                Assert.All(lines, l => Assert.Contains(" ERR ", l));
                Assert.Single(lines, l => l.Contains(tag));
            }
            finally
            {
                Eas3Globals.ProtocolLevel = level;
                // Leaves the app on the neutral page for the next test.
                Neutral();
            }
        }

        [Fact]
        public void J17_OptionsAreAppliedSentKeptAndReadAtTheNextStart()
        {
            // Keep records each key's value, or null for a key that is absent, so that Restore can
            // set or remove it again.
            var kept = Keep("Theme", "BroadcastSpeed", "GridLines", "ProtocolLevel", "DoorOpenHint");
            var theme = Application.Current.UserAppTheme;
            var (level, gridLines) = (Eas3Globals.ProtocolLevel, Eas3Globals.ShowGridLines);
            var offMainThread = false;
            // Or-assignment keeps the flag true once any theme change has arrived off the main
            // thread.
            EventHandler<AppThemeChangedEventArgs> themeChanged = (s, e) => offMainThread |= Device.IsInvokeRequired;
            Application.Current.RequestedThemeChanged += themeChanged;
            try
            {
                // A running burn would make the app refuse the broadcast speed, as the combined
                // J17 and J21 test shows.
                Idle();
                // Stores values other than the defaults, so the page can be seen reading them.
                Preferences.Set("ProtocolLevel", 1);
                Preferences.Set("DoorOpenHint", true);
                Neutral();
                var vm = mApp.Open<OptionsViewModel>("//OptionsPage");
                AppFixture.Until(() => vm.ProtocolLevel == 1 && vm.OpenDoorHint, 10, "the options are read");
                Thread.Sleep(500);

                // Sets the opposite of the current theme, so applying the options must actually
                // change it.
                vm.DarkMode = theme != OSAppTheme.Dark;
                vm.BroadcastSpeed = 2;
                vm.ProtocolLevel = Eas3Globals.PROT_WARN;
                vm.GridLines = !gridLines;
                vm.OpenDoorHint = false;
                // Finds the OK button by its text among the page's views and clicks it on the main
                // thread, as a tap does.
                Platform.InvokeOnMainThread(() => ((IButtonController)AppFixture.Descendants(Shell.Current.CurrentPage).OfType<Button>()
                    .Single(b => b.Text == AppResource.Ok)).SendClicked());
                // DoorOpenHint was stored as true before, so finding it false shows that the apply
                // has run.
                AppFixture.Until(() => Preferences.ContainsKey("DoorOpenHint") && !Preferences.Get("DoorOpenHint", true), 10, "the page's OK applies the options");

                Assert.Equal(vm.DarkMode ? OSAppTheme.Dark : OSAppTheme.Light, Application.Current.UserAppTheme);
                Assert.False(offMainThread, "the theme changes on the main thread");
                Assert.Equal("2", mApp.Device("get speed"));
                Assert.Equal(Eas3Globals.PROT_WARN, Eas3Globals.ProtocolLevel);
                Assert.Equal(!gridLines, Eas3Globals.ShowGridLines);

                // the protocol now keeps warnings and errors only
                var protocol = Resolver.Resolve<IProtocolService>();
                var tag = "j17-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                protocol.Add(tag + " info", Eas3Globals.PROT_INF);
                protocol.Add(tag + " warning", Eas3Globals.PROT_WARN);
                // The info entry is not kept at warning level. Taking each entry from the tag
                // onwards drops the part before the text, so only the tag and text are compared.
                Assert.Equal(new[] { tag + " warning" }, protocol.Get().Where(e => e.Contains(tag)).Select(e => e.Substring(e.IndexOf(tag))));

                // the next start reads them back
                Eas3Globals.ProtocolLevel = level;
                Eas3Globals.ShowGridLines = gridLines;
                // A new view model from the resolver with OnAppearing called directly stands in
                // for the options page at the next start.
                var next = Resolver.Resolve<OptionsViewModel>();
                next.OnAppearing();
                AppFixture.Until(() => next.BroadcastSpeed == 2 && next.ProtocolLevel == Eas3Globals.PROT_WARN && next.GridLines == !gridLines
                    && !next.OpenDoorHint && next.DarkMode == vm.DarkMode, 10, "the next start reads the options");
                // The theme is stored as the text "dark" or "light".
                Assert.Equal(vm.DarkMode ? "dark" : "light", Preferences.Get("Theme", string.Empty));
            }
            finally
            {
                Application.Current.RequestedThemeChanged -= themeChanged;
                Restore(kept);
                // The theme is set back on the main thread, where theme changes are expected.
                Platform.InvokeOnMainThread(() => Application.Current.UserAppTheme = theme);
                (Eas3Globals.ProtocolLevel, Eas3Globals.ShowGridLines) = (level, gridLines);
                mApp.Device("set speed 0");
                Neutral();
            }
        }

        [Fact]
        public void J18_MyControlsAreAddedRenumberedAndRemovedAndTheActiveOneFollows()
        {
            // Saves the 15 control keys and the multiple-controls switch.
            var kept = Keep(ControlKeys.Append("PrefMultipleControls").ToArray());
            try
            {
                // Starts from an empty list with multiple controls on and no active controller
                // number.
                Clear(ControlKeys);
                Preferences.Set("PrefMultipleControls", true);
                Eas3Globals.ActiveEas3NO = 0;
                Neutral();
                var vm = mApp.Open<MyControlsViewModel>("//MyControlsPage");
                AppFixture.Until(() => vm.MultipleControls && vm.MyControls.Count == 0, 10, "the empty list is shown");
                Thread.Sleep(1500);

                AddControl(vm, "Kessel A", "127.0.0.1");
                AddControl(vm, "Kessel B", "127.0.0.1");
                // The controls get the numbers 1 and 2 in the order they were added, and the first
                // control becomes the active one.
                Assert.Equal(new[] { "1 Kessel A", "2 Kessel B" }, vm.MyControls.Select(c => c.UIControlNO + " " + c.ControlName));
                Assert.True(vm.MyControls[0].ActiveControl);

                // the next Add offers the free numbers only
                mApp.Execute(vm.AddControlCommand);
                // FreeControlNOs is read on the main thread; with 1 and 2 taken, only 3, 4 and 5
                // are left.
                Assert.Equal(new[] { 3, 4, 5 }, Platform.RunOnMainThreadAsync(() => Task.FromResult(vm.FreeControlNOs.Select(c => c.no).ToArray())).Result);

                // an invalid address is refused
                AddControl(vm, "Kessel C", "300.1.2.3");
                AppFixture.Until(() => mApp.Showed(vm, string.Format(AppResource.InvalidIpAddress, "300.1.2.3")), 10, "the address is refused");
                // The refused control was not added.
                Assert.Equal(2, vm.MyControls.Count);

                // the active control gets number 3: the controller takes it and stays the active one
                mApp.Execute(vm.OpenCommand, vm.MyControls[0]);
                AppFixture.Until(() => vm.SettingsOpen && Chosen(vm) == 1, 10, "the settings show the number");
                // SetUniqueControlIndex takes a position in FreeControlNOs, not a number; Chosen
                // maps the position back to its number, which is why the test waits for 3.
                Platform.InvokeOnMainThread(() => vm.SetUniqueControlIndex(3));
                AppFixture.Until(() => Chosen(vm) == 3, 10, "number 3 is chosen");
                mApp.Execute(vm.SetControlNoCommand);
                AppFixture.Until(() => vm.MyControls.Any(c => c.UIControlNO == 3), 20, "the number is changed");
                // Number 3 in the list corresponds to 2 at the controller and in ActiveEas3NO.
                Assert.Equal("2", mApp.Device("get eas_no"));
                Assert.Equal(2, Eas3Globals.ActiveEas3NO);
                // The list is sorted by number and keeps Kessel A as the active control under its
                // new number.
                Assert.Equal(new[] { "2 Kessel B False", "3 Kessel A True" }, vm.MyControls.Select(c => $"{c.UIControlNO} {c.ControlName} {c.ActiveControl}"));

                // removing the active control switches to the other one
                mApp.Execute(vm.RemoveControlCommand, 3);
                // ActiveEas3NO 1 corresponds to Kessel B's number 2 in the list.
                AppFixture.Until(() => vm.MyControls.Count == 1 && Eas3Globals.ActiveEas3NO == 1, 10, "the active control is switched");
                Assert.Equal(2, vm.MyControls.Single().UIControlNO);
                Assert.False(Preferences.ContainsKey("PrefControlNO3"));
            }
            finally
            {
                mApp.Device("set eas_no 0");
                mApp.Device("set pin 0");
                Eas3Globals.ActiveEas3NO = 0;
                Restore(kept);
                Neutral();
            }
        }

        [Fact]
        public void J18_AFullListTakesNoFurtherControlAndMultipleControlsStayOnWhileSeveralExist()
        {
            var kept = Keep(ControlKeys.Append("PrefMultipleControls").ToArray());
            try
            {
                Clear(ControlKeys);
                for (int i = 1; i <= 5; i++)
                {
                    Preferences.Set("PrefControlNO" + i, i);
                    Preferences.Set("PrefControlAddress" + i, "127.0.0.1");
                }
                Preferences.Set("PrefMultipleControls", true);
                Neutral();
                var vm = mApp.Open<MyControlsViewModel>("//MyControlsPage");
                AppFixture.Until(() => vm.MultipleControls && vm.MyControls.Count == 5, 10, "the full list is shown");
                Thread.Sleep(1500);

                mApp.Execute(vm.AddControlCommand);
                // With a full list, Add opens no settings.
                Assert.False(vm.SettingsOpen);

                // Setting the property directly stands in for the switch; the view model refuses
                // it with a message and keeps it on.
                vm.MultipleControls = false;
                AppFixture.Until(() => mApp.Showed(vm, AppResource.PleaseDeleteAControlFirst), 10, "switching off is refused");
                Assert.True(vm.MultipleControls);
                Assert.Equal(5, vm.MyControls.Count);
            }
            finally
            {
                Restore(kept);
                Neutral();
            }
        }

        [Fact]
        public void J21_UpdateUploadsTheBundledFirmwareAndTheNeedClears()
        {
            var kept = Keep("LastUpdate");
            try
            {
                Idle();
                // Firmware 300, shown as "3.00", is older than the bundled firmware, so an update
                // is needed.
                mApp.Device("set firmware 300");
                AppFixture.Until(() => Eas3Globals.Eas3FirmwareVersion == "3.00", 10, "the controller reports firmware 3.00");
                Assert.True(Eas3Globals.EasUpdateNecessary());
                // The key is removed so that the test can see the update write it.
                Preferences.Remove("LastUpdate");
                Neutral();
                var vm = mApp.Open<UpdateViewModel>("//UpdatePage");
                AppFixture.Until(() => vm.UpdateNecessary && vm.ExistingVersion == "3.00", 10, "the update is offered");

                mApp.Execute(vm.UpdateCommand);
                AppFixture.Until(() => vm.Finished, 60, "the update finishes");
                Assert.Equal(100, vm.Progress);
                Assert.Equal(AppResource.UpdateFinished, vm.Header);
                Assert.False(vm.UpdateNecessary);
                Assert.Equal("325", mApp.Device("get firmware"));
                Assert.NotEqual(string.Empty, Preferences.Get("LastUpdate", string.Empty));

                // the app starts anew (start page, then the diagram), and the controller now reports the new firmware
                AppFixture.Until(() => !vm.Finished && !Eas3Globals.Eas3UpdateRunning && Shell.Current.CurrentPage is BurnOffDiagramPage, 60, "the app starts anew");
                AppFixture.Until(() => Eas3Globals.Eas3FirmwareVersion == "3.25" && !Eas3Globals.EasUpdateNecessary(), 10, "the need clears");
            }
            finally
            {
                Restore(kept);
                Neutral();
            }
        }

        [Fact]
        public async Task J17_J21_DuringABurnTheSpeedAndTheUpdateAreRefused()
        {
            var kept = Keep("Theme", "BroadcastSpeed", "GridLines", "ProtocolLevel", "DoorOpenHint");
            var firmware = mApp.Device("get firmware");
            try
            {
                mApp.Device("set firmware 300");
                mApp.Device("burn start");
                AppFixture.Until(() => Eas3Globals.BurningPhase, 10, "the burn is seen");

                Neutral();
                var options = mApp.Open<OptionsViewModel>("//OptionsPage");
                Thread.Sleep(500);
                options.BroadcastSpeed = 2;
                // ApplyOptions is awaited directly instead of tapping OK, and the refusal is then
                // read from the messages.
                await options.ApplyOptions();
                AppFixture.Until(() => mApp.Showed(options, AppResource.BurnupActive), 10, "the speed is refused");
                // The speed stays at the value the other tests leave.
                Assert.Equal("0", mApp.Device("get speed"));

                var update = mApp.Open<UpdateViewModel>("//UpdatePage");
                Thread.Sleep(500);
                mApp.Execute(update.UpdateCommand);
                AppFixture.Until(() => mApp.Showed(update, AppResource.BurnupActive), 10, "the update is refused");
                Assert.False(update.UpdateRunning);
                Assert.Equal("300", mApp.Device("get firmware"));
            }
            finally
            {
                Idle();
                mApp.Device("door open");
                mApp.Device("set speed 0");
                mApp.Device("set firmware " + firmware);
                Restore(kept);
                Neutral();
            }
        }

        [Fact]
        public void J22_HelpShowsTheAddressForLanguageAndTheme()
        {
            var (culture, theme) = (CultureInfo.DefaultThreadCurrentUICulture, Application.Current.UserAppTheme);
            try
            {
                // Each case gives a language, a theme and the part of the help address that must
                // follow from them.
                foreach (var (language, dark, query) in new[] { ("de-DE", true, "/de?theme=dark&"), ("en-GB", false, "/en?theme=light&") })
                {
                    // The default UI culture applies to threads that have not set their own, which
                    // includes the main thread.
                    CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(language);
                    Platform.InvokeOnMainThread(() => Application.Current.UserAppTheme = dark ? OSAppTheme.Dark : OSAppTheme.Light);
                    Neutral();
                    var vm = mApp.Open<HelpViewModel>("//HelpPage");
                    AppFixture.Until(() => vm.Source.Contains(query), 10, "the help address for " + language);
                }
            }
            finally
            {
                // Puts the culture and theme back, since all tests share one app.
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Platform.InvokeOnMainThread(() => Application.Current.UserAppTheme = theme);
                Neutral();
            }
        }

        [Fact]
        public void J23_TheSavedThemeIsAppliedAtStart()
        {
            var kept = Keep("Theme");
            try
            {
                Preferences.Set("Theme", "dark");
                // StartedTheme builds a second app only to read the theme its constructor applies
                // from the stored "dark".
                Assert.Equal(OSAppTheme.Dark, StartedTheme());
            }
            finally
            {
                Restore(kept);
            }
        }

        /// <summary>Shows a page that routes nowhere by itself (the start page moves on to the diagram), so the next page appears anew.</summary>
        private void Neutral()
        {
            // The protocol page does not navigate anywhere by itself, so the next GoTo shows a
            // page that appears anew.
            mApp.GoTo("//ProtocolPage");
            Thread.Sleep(300);
        }

        /// <summary>Ends a burn that may be running, so the speed and the update can be sent.</summary>
        private void Idle()
        {
            mApp.Device("burn stop");
            AppFixture.Until(() => !Eas3Globals.BurningPhase, 10, "no burn runs");
        }

        /// <summary>The theme a start of the app (its constructor) applies; the running app stays the current one.</summary>
        private OSAppTheme StartedTheme()
        {
            var theme = OSAppTheme.Unspecified;
            Platform.InvokeOnMainThread(() =>
            {
                try
                {
                    // Constructs the app on the main thread, as a real start does.
                    theme = new App().UserAppTheme;
                }
                finally
                {
                    // Runs in finally, so the running app becomes the current one again even if
                    // the constructor throws.
                    Application.SetCurrentApplication(mApp.App);
                }
            });
            return theme;
        }

        /// <summary>Fills the settings popup of a new control and confirms it, as the add button and the popup's OK do.</summary>
        private static int Chosen(MyControlsViewModel vm) =>
            Platform.RunOnMainThreadAsync(() => Task.FromResult(vm.FreeControlNOs.ElementAt(vm.UniqueControlIndex).no)).Result;

        private void AddControl(MyControlsViewModel vm, string name, string address)
        {
            mApp.Execute(vm.AddControlCommand);
            // A new control's settings open only while a number is free; a full list opens none.
            Assert.True(vm.SettingsOpen);
            vm.ControlName = name;
            vm.ControlAddress = address;
            // Executing this command confirms the settings as the popup's OK does; with an invalid
            // address it shows a message instead.
            mApp.Execute(vm.SetControlNoCommand);
            Platform.InvokeOnMainThread(() => { });     // the list reloads on the main thread
        }

        private static Dictionary<string, string> Keep(params string[] keys) =>
            keys.ToDictionary(k => k, k => Preferences.ContainsKey(k) ? Preferences.Get(k, string.Empty) : null);

        private static void Clear(IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                Preferences.Remove(key);
            }
        }

        private static void Restore(Dictionary<string, string> kept)
        {
            foreach (var pair in kept)
            {
                // A null value marks a key that was absent when Keep ran, so it is removed rather
                // than set.
                if (pair.Value == null)
                {
                    Preferences.Remove(pair.Key);
                }
                else
                {
                    Preferences.Set(pair.Key, pair.Value);
                }
            }
        }
    }
}
