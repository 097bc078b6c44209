using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace Velmeto.Apps.EAS3.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture mApp;

        public StartTests(AppFixture app)
        {
            mApp = app;
        }

        [Fact]
        public void J1_StartConnectsToTheControllerAndReconnects()
        {
            Assert.IsType<AppShell>(mApp.App.MainPage);
            // the controller's firmware 3.00 is known before the start decides: the update page opens by itself
            Assert.Equal(typeof(UpdatePage), mApp.StartedOn);
            Assert.Equal("127.0.0.1", Eas3Globals.Eas3Address.ToString());
            Assert.Equal(WlanMode.UserStation, Eas3Globals.CurrentWlanMode);

            var vm = StartConnectionTests.Start();
            try
            {
                // no controller: the start searches, then shows the error and its buttons
                mApp.StopDevice();
                Thread.Sleep(300);      // a broadcast still on its way arrives
                (Eas3Globals.LastBroadcast, Eas3Globals.LastBundle) = (null, null);     // the last ones expired
                mApp.GoTo("//InfoPage");
                mApp.GoTo("//StartPage?init=true");
                AppFixture.Until(() => vm.HasError && !vm.IsRunning, 40, "the start gives up");
                Assert.Equal(Eas3Globals.GetTextForRC(Eas3Globals.RC_NOT_AVAILABLE), vm.Message);
                Assert.False(vm.Success);
                foreach (var command in new[] { vm.ReconnectCommand, vm.FixErrorCommand, vm.ShowProtocolCommand })
                {
                    Assert.True(StartConnectionTests.StartButton(command).IsVisible);
                }
            }
            finally
            {
                mApp.StartDevice();
            }

            // the controller is back with firmware 3.25: "Try again" connects and opens the diagram
            mApp.Device("set firmware 325");
            var running = false;
            vm.PropertyChanged += (s, e) => running |= e.PropertyName == nameof(vm.IsRunning) && vm.IsRunning;
            mApp.Execute(vm.ReconnectCommand);
            AppFixture.Until(() => running && !vm.IsRunning, 30, "the reconnect ends");
            Assert.False(vm.HasError);
            Assert.True(Eas3Globals.IsConnected);
            AppFixture.Until(() => Shell.Current.CurrentPage is BurnOffDiagramPage, 10, "the diagram opens");
        }
    }
}
