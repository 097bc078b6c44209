using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XamarinForms.Platform;

namespace Velmeto.Apps.EAS3.Droid
{
    /// <summary>
    /// The app's start, doing what the Android activity does: the platform comes up, the bootstrapper registers
    /// the services, and the app is created and loaded. Runs until stopped (Ctrl+C).
    /// </summary>
    public static class MainActivity
    {
        public static int Main(string[] args)
        {
            var app = Start();
            Console.WriteLine("App started, main page: " + app.MainPage?.GetType().Name);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();

            // Report what the user would see: the page shown and the controller found.
            while (!stop.Wait(TimeSpan.FromSeconds(5)))
            {
                var page = (Shell.Current?.CurrentPage)?.GetType().Name;
                Console.WriteLine($"Page: {page}, EAS3 address: {Eas3Globals.Eas3Address}, connected: {Eas3Globals.IsConnected}, temperature: {Eas3Globals.Eas3HeaterTemp}");
            }

            return 0;
        }

        /// <summary>
        /// Brings the platform and the app up (OnCreate of the activity) and returns the loaded app.
        /// </summary>
        public static App Start()
        {
            Platform.Init();
            Bootstrapper.Instance = new DroidBootstrapper();

            return (App)Platform.LoadApplication(() => new App());
        }
    }
}
