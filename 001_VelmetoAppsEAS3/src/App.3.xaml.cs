using Autofac;
using System;
using System.IO;
using System.Net.Http;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Velmeto.Apps.EAS3.Repositories;
using Velmeto.Apps.EAS3.Resources;
using Velmeto.Apps.EAS3.Services;
using Velmeto.Apps.EAS3.Utilities.Services;
using Velmeto.Apps.EAS3.ViewModels;
using Velmeto.Apps.EAS3.Views;

namespace Velmeto.Apps.EAS3
{
    public partial class App : Application
    {
        #region Constructor

        public App()
        {
            InitializeComponent();

            InitializeFirstLaunchDefaultsIfNeeded();
            CleanOldLogFilesIfNeeded();

            var currentCulture = Settings.AppLanguage;
            if (currentCulture == ApplicationLanguages.NoSetting)
            {
                Settings.AppLanguage = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }

            ApplicationCrashService.Log("App start...");
            ApplicationCrashService.Log("App.AppLanguage initialized = " + Settings.AppLanguage);

            SyncfusionLicenseRegistrationService.RegisterLicense();
            SetMainPage();
        }

        #endregion

        #region Methods

        public void InitializeFirstLaunchDefaultsIfNeeded()
        {
            if (Settings.FirstLaunch == true || Settings.AppVersionName == "")
            {
                Settings.FirstLaunch = false;
                Settings.UseOkButtonRanging = false;
                Settings.HeatTimerEnabled = false;
                Settings.HeatTimerShowToRunners = false;
                Settings.AppVersionName = Constants.AppVersionName;
            }
        }

        public void CleanOldLogFilesIfNeeded()
        {
            try
            {
                var now = DateTime.Now;
                var files = Directory.EnumerateFiles(Constants.ApplicationCrashLogFilesFolder, "bbt-log*.txt");
                foreach (var file in files)
                {
                    var info = new FileInfo(file);
                    var elapsed = now - info.LastAccessTime;
                    if (elapsed.TotalDays > 30)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception)
            {
                // Ignore exceptions created by file system access issues
            }
        }

        public void SetMainPage()
        {
            if (!string.IsNullOrEmpty(AppOptions.TestDB))
            {
                SetupTestModeViewAndServices();
            }
            else
            {
                SetupStandardViewAndServices();
            }
        }
        #endregion
    }
}
