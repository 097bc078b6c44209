using System;
using System.Net;
using Plugin.SimpleAudioPlayer;
using Velmeto.Apps.EAS3.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Velmeto.Apps.EAS3.Tests
{
    /// <summary>
    /// J20 technical info.
    /// </summary>
    [Collection("App")]
    public class InfoTests
    {
        private readonly AppFixture mApp;

        public InfoTests(AppFixture app)
        {
            mApp = app;
        }

        [Fact]
        public void J20_TechnicalInfoRunsItsCommandsAgainstTheController()
        {
            // Sets a known starting state so the expected status values are fixed: no burn
            // running, firmware 325 (shown by the app as "3.25") and the door open.
            mApp.Device("burn stop");
            mApp.Device("set firmware 325");
            mApp.Device("door open");
            var vm = Assert.IsType<InfoViewModel>(mApp.GoTo("//InfoPage").BindingContext);
            // These values reach the view model through the controller's broadcasts, so the test
            // polls every 100 ms for up to 10 s instead of reading them once.
            AppFixture.Until(() => vm.BroadcastAvailable && vm.ReceiverRunning && vm.FirmwareVersion == "3.25" && vm.DoorOpen == AppResource.Yes
                && vm.Eas3Address == "127.0.0.1", 10, "the status values come from the controller");

            // the test request is refused while the door is closed, answered while it is open
            mApp.Device("door close");
            // Waits until the app itself has seen the closed door before the command runs, so the
            // command does not act on the earlier open state.
            AppFixture.Until(() => !Eas3Globals.Eas3DoorOpen, 10, "the door is closed");
            mApp.Execute(vm.SendTestRequestCommand);
            // Showed also finds a message that a later one has already replaced, so a quickly
            // overwritten refusal still counts.
            AppFixture.Until(() => mApp.Showed(vm, AppResource.BurnupActive), 10, "the test request is refused");
            mApp.Device("door open");
            AppFixture.Until(() => Eas3Globals.Eas3DoorOpen, 10, "the door is open");
            mApp.Execute(vm.SendTestRequestCommand);
            AppFixture.Until(() => mApp.Showed(vm, AppResource.TcpSuccessfullyTested), 10, "the test request is answered");
            Assert.StartsWith("101 ", mApp.Device("get last_call"));

            mApp.Execute(vm.DetectWlanModeCommand);
            // The expected text is built from the app's own resource and its current mode, so it
            // matches whichever mode the app detects.
            var detected = $"{AppResource.DetectedMode}: {Eas3Globals.GetWlanModeText(Eas3Globals.CurrentWlanMode)}.";
            AppFixture.Until(() => mApp.Showed(vm, detected), 30, "the WLAN mode is detected");

            // a slow controller: the next broadcast comes seconds after the tap, while the receiver restarts
            mApp.Device("set broadcast_ms 4000");
            // The finally block puts the interval back to the fixture's 300 ms even if a wait
            // below times out, so later tests still get fast broadcasts.
            try
            {
                var counter = Eas3Globals.Eas3BroadcastCounter;
                // Waiting for one broadcast first places the restart just after it, which leaves
                // about 4 s before the next one arrives.
                AppFixture.Until(() => Eas3Globals.Eas3BroadcastCounter > counter, 10, "a broadcast arrives");
                mApp.Execute(vm.StartReceiverCommand);
                AppFixture.Until(() => mApp.Showed(vm, AppResource.Restart), 10, "the receiver restarts");
            }
            finally
            {
                mApp.Device("set broadcast_ms 300");
            }
            var received = Eas3Globals.Eas3BroadcastCounter;
            // More than three new broadcasts plus a running service show that the receiver really
            // came back, rather than one late broadcast being counted.
            AppFixture.Until(() => Eas3Globals.Eas3BroadcastCounter > received + 3 && Resolver.Resolve<IEas3BroadcastService>().IsRunning(), 20, "broadcasts arrive again");

            var plays = SimpleAudioPlayerImplementation.TotalPlayCount;
            mApp.Execute(vm.TestAudioCommand);
            // There is no wait here: Execute returns only after the command has run on the main
            // thread, so the play count must already have risen.
            Assert.True(SimpleAudioPlayerImplementation.TotalPlayCount > plays);

            // Stores a control and a non-control preference. The first clear must remove only the
            // control keys and keep GridLines; the second clear must remove GridLines as well.
            Resolver.Resolve<IConnectService>().UpdateControlPreferences(1, IPAddress.Loopback, "Boiler B");
            Preferences.Set("GridLines", true);
            mApp.Execute(vm.ClearControlPreferencesCommand);
            Assert.False(Preferences.ContainsKey("PrefControlNO2"));
            Assert.True(Preferences.ContainsKey("GridLines"));
            mApp.Execute(vm.ClearPreferencesCommand);
            Assert.False(Preferences.ContainsKey("GridLines"));
            AppFixture.Until(() => mApp.Showed(vm, AppResource.PreferencesCleared), 10, "the preferences are cleared");

            mApp.Execute(vm.WlanLoginCommand);
            AppFixture.Until(() => Shell.Current.CurrentPage is WlanLoginPage, 10, "the WLAN login opens");

            mApp.GoTo("//InfoPage");
            var restarts = int.Parse(mApp.Device("get wlan_restarts"));
            var toStart = false;
            // The handler uses or-assignment, so once a navigation to the start page is seen,
            // later navigations away from it do not reset the flag.
            EventHandler<ShellNavigatedEventArgs> navigated = (s, e) => toStart |= e.Current.Location.OriginalString.Contains("StartPage");
            Shell.Current.Navigated += navigated;
            try
            {
                mApp.Execute(vm.RestartCommand);
                AppFixture.Until(() => int.Parse(mApp.Device("get wlan_restarts")) > restarts, 10, "the controller restarts its WLAN");
                // Allows 40 s because the app has to go back through its start after the
                // controller restarts its WLAN.
                AppFixture.Until(() => toStart, 40, "back at the start");
            }
            finally
            {
                // The handler is removed in finally so it does not stay on the shell that all
                // tests share.
                Shell.Current.Navigated -= navigated;
            }
        }
    }
}
