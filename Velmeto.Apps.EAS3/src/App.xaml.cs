/*
 * Builds the application. It registers the Syncfusion licence and the app-theme flag, loads the
 * XAML resources, adds the code-built templates under their keys, applies any saved theme and sets
 * AppShell as the main page. On resume it starts the EAS3 broadcast service if one resolves, it is
 * not running, and Eas3Globals.IosConnectRunning is false.
 */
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
            // The flag is set before any page or template creates an app-theme binding.
            Device.SetFlags(new[] { "AppTheme_Experimental" });


            // Must come before the templates are used, because their factories read colour keys
            // from these resources.
            InitializeComponent();
            AddButtonLayout();

            // Control templates the pages ask for by key; each is bound to its templated parent.
            Resources.Add("HeaderControlTemplate", new ControlTemplate(createHeaderContent));
            Resources.Add("PasswordEntryTemplate", new ControlTemplate(CreatePasswordEntryTemplate));
            Resources.Add("ParameterButtonControlTemplate", new ControlTemplate(() => CreateParameterButtonTemplate().CreateContent()));
            Resources.Add("MenuButtonControlTemplate", new ControlTemplate(CreateBundleButton));
            Resources.Add("ServiceHeaderControlTemplate", new ControlTemplate(new BundleButtonTemplate().LoadDataTemplate));
            Resources.Add("SelectHeaterControlTemplate", new ControlTemplate(CreateOpenButton));
            // ErrorOverlayTemplate is looked up each time the footer is instantiated, not now, so
            // it only has to exist by then.
            Resources.Add("FooterControlTemplate", new ControlTemplate(() => ((DataTemplate)Resources["ErrorOverlayTemplate"]).CreateContent()));

            // "dark" gives the dark theme and any other non-empty value gives the light theme. An
            // empty value leaves the theme to the system.
            var savedTheme = Preferences.Get("Theme", string.Empty);

            if (!string.IsNullOrEmpty(savedTheme))
            {
                var isDark = savedTheme == "dark";
                Current.UserAppTheme = isDark ? OSAppTheme.Dark : OSAppTheme.Light;
            }

            // Set last so that the shell's pages can find every resource key added above.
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
            // The service is not started when nothing resolves, when it is already running or
            // while the iOS connect flag is set.
            if (svc != null && !svc.IsRunning() && !Eas3Globals.IosConnectRunning)
            {
                svc.Run();
            }
        }
    }
}
