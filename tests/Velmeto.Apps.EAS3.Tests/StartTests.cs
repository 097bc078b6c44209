using System.Threading;
using System.Threading.Tasks;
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
            Assert.Equal("127.0.0.1", Eas3Globals.Eas3Address.ToString());
            Assert.Equal(WlanMode.UserStation, Eas3Globals.CurrentWlanMode);

            mApp.Device("set firmware 325");
            AppFixture.Until(() => !Eas3Globals.EasUpdateNecessary(), 10, "the controller's firmware is current");
            mApp.GoTo("//InfoPage");
            mApp.GoTo("//StartPage");
            var vm = StartConnectionTests.Start();
            Thread.Sleep(1000);   // the start page runs Init on appearing once a route asked for it (init=true)
            AppFixture.Until(() => !vm.IsRunning, 30, "the start is idle");
            var running = false;
            vm.PropertyChanged += (s, e) => running |= e.PropertyName == nameof(vm.IsRunning) && vm.IsRunning;
            mApp.Execute(vm.ReconnectCommand);
            AppFixture.Until(() => running && !vm.IsRunning, 30, "the reconnect ends");
            Assert.False(vm.HasError);
            Assert.True(Eas3Globals.IsConnected);
        }

        [Fact]
        public async Task ActionServiceSetsAParameterAndReadsItBackAndAWriteNeedsTheOwnerLevel()
        {
            mApp.Device("burn stop");
            mApp.Device("set pin 1");
            AppFixture.Until(() => !Eas3Globals.BurningPhase, 10, "the burning phase ends");
            var service = Resolver.Resolve<IEas3ActionService>();

            var (rc, value, pinLevel) = await service.CallAction(401, 18, "42");
            Assert.Equal((Eas3Globals.RC_SUCCESS, "42", 1), (rc, value, pinLevel));
            Assert.Equal("42", mApp.Device("get param.18"));
            (rc, value, _) = await service.CallAction(400, 18);
            Assert.Equal((Eas3Globals.RC_SUCCESS, "42"), (rc, value));

            mApp.Device("set pin 0");
            (rc, _, _) = await service.CallAction(401, 18, "7");
            Assert.Equal(Eas3Globals.RC_FORBIDDEN, rc);
            Assert.Equal("42", mApp.Device("get param.18"));
        }
    }
}
