/*
 * Builds the address of the help web page the view shows, choosing its language, color theme and
 * platform from the running device once the status values are initialized. If that fails, it shows
 * an error message and writes a protocol entry.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public class HelpViewModel : ControlBaseViewModel
    {
        protected string mSource = string.Empty;
        public string Source
        {
            get => mSource;
            set => SetProperty(ref mSource, value);
        }

        public HelpViewModel(IProtocolService protocolService, IEas3ActionService eas3ActionService, IEas3BroadcastService broadcastService) :
            base(protocolService, eas3ActionService, broadcastService)
        {
        }

        /// <summary>
        /// Awaits the base initialization before building Source, so a failure in the base skips
        /// straight to the catch and Source keeps its earlier value, initially empty.
        /// </summary>
        protected override async Task InitStatusValues()
        {
            try
            {
                await base.InitStatusValues();

                // The two-letter ISO code drops the region, so every regional variant of a
                // language asks for the same help page.
                var currentLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                // Any theme other than Dark, including an unspecified one, selects the light page.
                var theme = Application.Current.UserAppTheme == OSAppTheme.Dark ? "dark" : "light";
                Source = $"https://www.heater-help.example/Eas3Help/{currentLanguage}?theme={theme}&platform={Device.RuntimePlatform}";
            }
            catch (Exception ex)
            {
                // The exception ends here and never reaches the caller; the user sees a generic
                // message and the detail goes to the protocol log.
                SetMessage(Resources.AppResource.InternalError);
                mProtocolService.Add($"InitStatusValues: initialization failed: {ex.Message}.", Eas3Globals.PROT_ERR);
            }
        }
    }
}
