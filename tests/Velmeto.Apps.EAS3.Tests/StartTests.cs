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

            var vm = mApp.Open<StartViewModel>("//StartPage");
            mApp.Execute(vm.ReconnectCommand);
            AppFixture.Until(() => vm.Success && !vm.IsRunning, 30, "the reconnect succeeds");
        }
    }
}
