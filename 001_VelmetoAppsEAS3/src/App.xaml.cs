using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public partial class App : Application
    {
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            Device.SetFlags(new[] { "AppTheme_Experimental" });


            InitializeComponent();
            var savedTheme = Preferences.Get("Theme", string.Empty);

            if (!string.IsNullOrEmpty(savedTheme))
            {
                var isDark = savedTheme == "dark";
                Current.UserAppTheme = isDark ? OSAppTheme.Dark : OSAppTheme.Light;
            }

            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // Handle when your app resumes

            var svc =  Resolver.Resolve<IEas3BroadcastService>();
            if (svc != null && !svc.IsRunning() && !Eas3Globals.IosConnectRunning)
            {
                svc.Run();
            }
        }
    }
}
