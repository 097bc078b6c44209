using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using XamarinForms.Platform;

namespace Velmeto.Apps.EAS3.Tests
{
    [Collection("App")]
    public class PagesTests
    {
        private readonly AppFixture mApp;

        public PagesTests(AppFixture app)
        {
            mApp = app;
        }

        /// <summary>
        /// Every page of the shell and every registered route is created, loads its markup and binds its view model.
        /// </summary>
        [Fact]
        public void EveryRouteShowsItsPageWithItsViewModel()
        {
            // the flyout shows the owner and service items by the PIN level the broadcasts report
            var shellRoutes = new (string Route, Type Page, Type ViewModel, int Pin)[]
            {
                ("//StartPage", typeof(StartPage), typeof(StartViewModel), 0),
                ("//BurnOffDiagramPage", typeof(BurnOffDiagramPage), typeof(BurnOffDiagramViewModel), 0),
                ("//OwnerLoginPage", typeof(OwnerLoginPage), typeof(OwnerLoginViewModel), 0),
                ("//OptionsPage", typeof(OptionsPage), typeof(OptionsViewModel), 0),
                ("//MyControlsPage", typeof(MyControlsPage), typeof(MyControlsViewModel), 0),
                ("//ProtocolPage", typeof(ProtocolPage), typeof(ProtocolViewModel), 0),
                ("//HelpPage", typeof(HelpPage), typeof(HelpViewModel), 0),
                ("//LogPage", typeof(LogPage), typeof(LogViewModel), 0),
                ("//UpdatePage", typeof(UpdatePage), typeof(UpdateViewModel), 0),
                ("//OwnerSettingsPage", typeof(OwnerSettingsPage), typeof(OwnerSettingsViewModel), 1),
                ("//ServiceAuthPage", typeof(ServiceAuthPage), typeof(ServiceAuthViewModel), 2),
                ("//ServiceSettingsPage", typeof(ServiceSettingsPage), typeof(ServiceSettingsViewModel), 2),
                ("//InfoPage", typeof(InfoPage), typeof(InfoViewModel), 2),
            };
            // pushed on top of the info page, which routes nowhere by itself
            var pushedRoutes = new (string Route, Type Page, Type ViewModel)[]
            {
                ("LoginPage", typeof(LoginPage), typeof(LoginViewModel)),
                ("WlanLoginPage", typeof(WlanLoginPage), typeof(WlanLoginViewModel)),
                ("ServiceLoginPage", typeof(ServiceLoginPage), typeof(ServiceLoginViewModel)),
                ("ServiceParametersPage?bundleType=413", typeof(ServiceParametersPage), typeof(ServiceParametersViewModel)),
                ("SelectHeaterPage", typeof(SelectHeaterPage), typeof(SelectHeaterViewModel)),
                ("ServiceEngineCalibrationPage", typeof(ServiceEngineCalibrationPage), typeof(ServiceEngineCalibrationViewModel)),
                ("CalibrationParametersPage?name=k2", typeof(CalibrationParametersPage), typeof(CalibrationParametersViewModel)),
            };

            mApp.Device("burn stop");
            try
            {
                foreach (var (route, page, viewModel, pin) in shellRoutes)
                {
                    mApp.Device($"set pin {pin}");
                    var item = Shell.Current.Items.First(i => "//" + i.Route == route);
                    AppFixture.Until(() => item.IsVisible, 20, $"the flyout shows {route} at PIN level {pin}");
                    Shows(GoToRoot(route), route, page, viewModel);
                }
                foreach (var (route, page, viewModel) in pushedRoutes)
                {
                    GoToRoot("//InfoPage");
                    var shown = mApp.GoTo(route);
                    Shows(shown, route, page, viewModel);

                    // the query reaches the view model
                    if (shown.BindingContext is ServiceParametersViewModel parameters)
                    {
                        Assert.Equal(413, parameters.BundleType);
                    }
                    if (shown.BindingContext is CalibrationParametersViewModel calibration)
                    {
                        Assert.Equal("k2", calibration.Name);
                    }
                }
            }
            finally
            {
                mApp.Device("set pin 0");
                GoToRoot("//InfoPage");
                GoToRoot("//StartPage");
            }
        }

        /// <summary>Opens the shell route without the pages another job left pushed on it.</summary>
        private Page GoToRoot(string route)
        {
            mApp.GoTo(route);
            Platform.RunOnMainThreadAsync(() => Shell.Current.Navigation.PopToRootAsync(false)).Wait(TimeSpan.FromSeconds(20));
            return Shell.Current.CurrentPage;
        }

        private static void Shows(Page shown, string route, Type page, Type viewModel)
        {
            Assert.True(shown?.GetType() == page, $"'{route}' shows {shown?.GetType().Name ?? "nothing"}, not {page.Name}");
            Assert.True(shown.BindingContext?.GetType() == viewModel,
                $"'{route}' binds {shown.BindingContext?.GetType().Name ?? "nothing"}, not {viewModel.Name}");
        }
    }
}
