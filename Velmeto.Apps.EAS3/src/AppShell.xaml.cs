/*
 * Sets up the application's Shell: flyout item templates, extra navigation routes, light and dark
 * flyout icons, and the rules that show, hide, enable or disable flyout pages. The constructor
 * subscribes to MessagingCenter messages. Broadcast and bundle data from Eas3BroadcastService
 * drive the data-based AdjustMenuItems overloads, while "info" messages from the start and
 * owner-login view models drive the parameterless one. Every menu change is queued on the UI
 * thread. Icon pairs are loaded once into fields, and a RequestedThemeChanged handler swaps each
 * page's FlyoutIcon through ToggleIcon.
 */
namespace Velmeto.Apps.EAS3
{
    using System;
    using System.Net.Http;
    using System.Reflection;

    using FluentAssertions;

    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        #region protected fields

        protected bool mOwnerMode = false;

        protected bool mServiceMode = false;

        #endregion

        #region protected fields

        /// <summary>
        /// Light and dark icon pairs are filled once by the constructor from embedded PNG resources
        /// and picked by ToggleIcon when the theme changes. A field stays null if its resource
        /// lookup threw.
        /// </summary>
        protected ImageSource mStartLight = null;

        protected ImageSource mStartDark = null;

        protected ImageSource mDiagramLight = null;

        protected ImageSource mDiagramDark = null;

        protected ImageSource mOwnerLight = null;

        protected ImageSource mOwnerDark = null;

        protected ImageSource mServiceLight = null;

        protected ImageSource mServiceDark = null;

        protected ImageSource mOptionsLight = null;

        protected ImageSource mOptionsDark = null;

        protected ImageSource mMyControlsLight = null;

        protected ImageSource mMyControlsDark = null;

        protected ImageSource mProtocolLight = null;

        protected ImageSource mProtocolDark = null;

        protected ImageSource mHelpLight = null;

        protected ImageSource mHelpDark = null;

        protected ImageSource mSettingsLight = null;

        protected ImageSource mSettingsDark = null;

        /// <summary>
        /// The log page's icon pair is loaded from the "info-light" and "info-dark" resources.
        /// </summary>
        protected ImageSource mLogLight = null;

        protected ImageSource mLogDark = null;

        protected ImageSource mTechInfoLight = null;

        protected ImageSource mTechInfoDark = null;

        protected ImageSource mSystemUpdateLight = null;

        protected ImageSource mSystemUpdateDark = null;

        #endregion

        #region Constructors
        public AppShell()
        {
            // InitializeComponent creates the XAML-named flyout pages (startPage, serviceAuthPage,
            // …) that the handlers below write to.
            InitializeComponent();

            // DataTemplate calls the given LoadDataTemplate factory each time it needs a new
            // flyout item or menu item view.
            ItemTemplate = new DataTemplate(new FlyoutItemTemplate().LoadDataTemplate);

            MenuItemTemplate = new DataTemplate(new FlyoutMenuItemTemplate().LoadDataTemplate);

            // These pages are not flyout items, so they get named routes that Shell navigation can
            // push, for example GoToAsync("LoginPage"). The strings must match the navigating code
            // exactly.
            Routing.RegisterRoute("LoginPage", typeof(LoginPage));

            Routing.RegisterRoute("WlanLoginPage", typeof(WlanLoginPage));

            Routing.RegisterRoute("ServiceParametersPage", typeof(ServiceParametersPage));

            Routing.RegisterRoute("SelectHeaterPage", typeof(SelectHeaterPage));

            Routing.RegisterRoute("ServiceEngineCalibrationPage", typeof(ServiceEngineCalibrationPage));

            Routing.RegisterRoute("CalibrationParametersPage", typeof(CalibrationParametersPage));

            Routing.RegisterRoute("ServiceLoginPage", typeof(ServiceLoginPage));

            // Broadcast data and bundle data both carry BurningPhase and PinLevel, so either
            // message re-evaluates the menu with the same rules.
            MessagingCenter.Subscribe<Eas3BroadcastService, Eas3BroadcastData>(this, "broadcast", (sender, arg) => { AdjustMenuItems(arg); });

            MessagingCenter.Subscribe<Eas3BroadcastService, Eas3BundleData>(this, "bundle", (sender, arg) => { AdjustMenuItems(arg); });

            // The InfoMessage argument is ignored; the fixed service-side layout of the
            // parameterless overload is applied.
            MessagingCenter.Subscribe<StartViewModel, InfoMessage>(this, "info", (sender, arg) => { AdjustMenuItems(); });

            MessagingCenter.Subscribe<OwnerLoginViewModel, InfoMessage>(this, "info", (sender, arg) => { AdjustMenuItems(); });

            mStartLight = GetImageFromResource("start-light");

            mStartDark = GetImageFromResource("start-dark");

            mDiagramLight = GetImageFromResource("diagram-light");

            mDiagramDark = GetImageFromResource("diagram-dark");

            mOwnerLight = GetImageFromResource("owner-light");

            mOwnerDark = GetImageFromResource("owner-dark");

            mServiceLight = GetImageFromResource("service-light");

            mServiceDark = GetImageFromResource("service-dark");

            mOptionsLight = GetImageFromResource("options-light");

            mOptionsDark = GetImageFromResource("options-dark");

            mMyControlsLight = GetImageFromResource("mycontrols-light");

            mMyControlsDark = GetImageFromResource("mycontrols-dark");

            mProtocolLight = GetImageFromResource("protocol-light");

            mProtocolDark = GetImageFromResource("protocol-dark");

            mHelpLight = GetImageFromResource("help-light");

            mHelpDark = GetImageFromResource("help-dark");

            mSettingsLight = GetImageFromResource("settings-light");

            mSettingsDark = GetImageFromResource("settings-dark");

            mLogLight = GetImageFromResource("info-light");

            mLogDark = GetImageFromResource("info-dark");

            mTechInfoLight = GetImageFromResource("techinfo-light");

            mTechInfoDark = GetImageFromResource("techinfo-dark");

            mSystemUpdateLight = GetImageFromResource("system-update-light");

            mSystemUpdateDark = GetImageFromResource("system-update-dark");

            // Flyout icons are reassigned only here, on a theme change, and on the UI thread. For
            // example, switching to Dark makes ToggleIcon return each *Dark field.
            Application.Current.RequestedThemeChanged += (s, a) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    startPage.FlyoutIcon = ToggleIcon(mStartLight, mStartDark, Application.Current.RequestedTheme);

                    burnOffDiagramPage.FlyoutIcon = ToggleIcon(mDiagramLight, mDiagramDark, Application.Current.RequestedTheme);

                    ownerLoginPage.FlyoutIcon = ToggleIcon(mOwnerLight, mOwnerDark, Application.Current.RequestedTheme);

                    serviceAuthPage.FlyoutIcon = ToggleIcon(mServiceLight, mServiceDark, Application.Current.RequestedTheme);

                    optionsPage.FlyoutIcon = ToggleIcon(mOptionsLight, mOptionsDark, Application.Current.RequestedTheme);

                    myControlsPage.FlyoutIcon = ToggleIcon(mMyControlsLight, mMyControlsDark, Application.Current.RequestedTheme);

                    protocolPage.FlyoutIcon = ToggleIcon(mProtocolLight, mProtocolDark, Application.Current.RequestedTheme);

                    helpPage.FlyoutIcon = ToggleIcon(mHelpLight, mHelpDark, Application.Current.RequestedTheme);

                    ownerSettingsPage.FlyoutIcon = ToggleIcon(mSettingsLight, mSettingsDark, Application.Current.RequestedTheme);

                    serviceSettingsPage.FlyoutIcon = ToggleIcon(mSettingsLight, mSettingsDark, Application.Current.RequestedTheme);

                    logPage.FlyoutIcon = ToggleIcon(mLogLight, mLogDark, Application.Current.RequestedTheme);

                    techInfoPage.FlyoutIcon = ToggleIcon(mTechInfoLight, mTechInfoDark, Application.Current.RequestedTheme);

                    updatePage.FlyoutIcon = ToggleIcon(mSystemUpdateLight, mSystemUpdateDark, Application.Current.RequestedTheme);
                });
            };
        }
        #endregion

        #region Methods

        /// <summary>
        /// During a burning phase all pin-dependent pages and the log page are hidden. Otherwise
        /// the end-user level shows the owner login, the owner level shows owner settings, levels
        /// above owner show service authentication, and levels from the service level up show
        /// service settings. Service settings are enabled only once ServiceAuthenticated is true,
        /// and the service login only while it is false.
        /// </summary>
        protected void AdjustMenuItems(Eas3BroadcastData data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                serviceAuthPage.IsVisible = !data.BurningPhase && data.PinLevel > Eas3Constants.EAS3_PIN_OWNER;

                ownerLoginPage.IsVisible = !data.BurningPhase && data.PinLevel == Eas3Constants.EAS3_PIN_ENDUSER;

                ownerSettingsPage.IsVisible = !data.BurningPhase && data.PinLevel == Eas3Constants.EAS3_PIN_OWNER;

                serviceSettingsPage.IsVisible = !data.BurningPhase && data.PinLevel >= Eas3Constants.EAS3_PIN_SERVICE;

                // This value is ANDed with the update check further down, so the update
                // restriction can only disable the page, never enable it.
                serviceSettingsPage.IsEnabled = !data.BurningPhase && data.PinLevel >= Eas3Constants.EAS3_PIN_SERVICE && Eas3Globals.ServiceAuthenticated;

                serviceAuthPage.IsEnabled = !data.BurningPhase && data.PinLevel >= Eas3Constants.EAS3_PIN_SERVICE && !Eas3Globals.ServiceAuthenticated;

                logPage.IsVisible = !data.BurningPhase;

                // Restrict functionality while an update to EAS3 is necessary!!!
                burnOffDiagramPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();

                // When an EAS3 update is necessary, the diagram, owner login and log pages are
                // disabled whatever the pin level or phase. Visibility is left as set above.
                ownerLoginPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();

                // This reads back the pin-based value, so it must stay after that assignment.
                // Example: service level, authenticated, update pending gives true && false, so
                // the page is disabled.
                serviceSettingsPage.IsEnabled = serviceSettingsPage.IsEnabled && !Eas3Globals.EasUpdateNecessary();

                logPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();
            });
        }

        /// <summary>
        /// Fixed layout for info messages. Service authentication and service settings are shown
        /// and owner pages hidden. Service settings are enabled, and the log page shown, only while
        /// Eas3Globals.Eas3DoorOpen is true. Service authentication is enabled regardless of
        /// ServiceAuthenticated.
        /// </summary>
        protected void AdjustMenuItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                serviceAuthPage.IsVisible = true;

                ownerLoginPage.IsVisible = false;

                ownerSettingsPage.IsVisible = false;

                serviceSettingsPage.IsVisible = true;

                serviceSettingsPage.IsEnabled = Eas3Globals.Eas3DoorOpen;

                serviceAuthPage.IsEnabled = true;

                logPage.IsVisible = Eas3Globals.Eas3DoorOpen;

                // Restrict functionality while an update to EAS3 is necessary!!!
                burnOffDiagramPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();

                ownerLoginPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();

                serviceSettingsPage.IsEnabled = serviceSettingsPage.IsEnabled && !Eas3Globals.EasUpdateNecessary();

                logPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();
            });
        }

        /// <summary>
        /// Same rules as the broadcast overload, taken from bundle data.
        /// </summary>
        protected void AdjustMenuItems(Eas3BundleData data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                serviceAuthPage.IsVisible = !data.BurningPhase && data.PinLevel > Eas3Constants.EAS3_PIN_OWNER;

                ownerLoginPage.IsVisible = !data.BurningPhase && data.PinLevel == Eas3Constants.EAS3_PIN_ENDUSER;

                ownerSettingsPage.IsVisible = !data.BurningPhase && data.PinLevel == Eas3Constants.EAS3_PIN_OWNER;

                serviceSettingsPage.IsVisible = !data.BurningPhase && data.PinLevel >= Eas3Constants.EAS3_PIN_SERVICE;

                serviceSettingsPage.IsEnabled = !data.BurningPhase && data.PinLevel >= Eas3Constants.EAS3_PIN_SERVICE && Eas3Globals.ServiceAuthenticated;

                serviceAuthPage.IsEnabled = !data.BurningPhase && data.PinLevel >= Eas3Constants.EAS3_PIN_SERVICE && !Eas3Globals.ServiceAuthenticated;

                logPage.IsVisible = !data.BurningPhase;

                // Restrict functionality while an update to EAS3 is necessary!!!
                burnOffDiagramPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();

                ownerLoginPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();

                serviceSettingsPage.IsEnabled = serviceSettingsPage.IsEnabled && !Eas3Globals.EasUpdateNecessary();

                logPage.IsEnabled = !Eas3Globals.EasUpdateNecessary();
            });
        }

        /// <summary>
        /// Loads the image from the AppShell assembly. Example: "start-light" becomes
        /// "Velmeto.Apps.EAS3.Resources.start-light.png", and with apType "x" it becomes
        /// "…start-light-x.png". A null or empty name fails the FluentAssertions check; that
        /// exception is caught like any other, so the method returns null instead of throwing.
        /// </summary>
        protected ImageSource GetImageFromResource(string name, string apType = null)
        {
            try
            {
                name.Should().NotBeNullOrEmpty("GetImageFromResource: Ressource name must be not empty!");

                if (!String.IsNullOrEmpty(apType))
                {
                    name += "-" + apType;
                }

                return ImageSource.FromResource("Velmeto.Apps.EAS3.Resources." + name + ".png", typeof(AppShell).GetTypeInfo().Assembly);
            }
            catch (Exception)
            {                
            }

            return null;
        }

        protected ImageSource ToggleIcon(ImageSource light, ImageSource dark, OSAppTheme theme = OSAppTheme.Unspecified)
        {
            // Unspecified falls back to the app's current theme. Any theme that is not Light,
            // including one still Unspecified, picks the dark icon.
            theme = theme != OSAppTheme.Unspecified ? theme : Application.Current.RequestedTheme;

            return theme == OSAppTheme.Light ? light : dark;
        }
        #endregion
    }
}
