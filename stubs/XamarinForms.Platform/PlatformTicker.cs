// Stands in for the phone platform (Android) of Xamarin.Forms, headless: the animation ticker. While enabled it
// sends the ticker's signals on the main thread about every 16 ms, as the phone's frame callback does.
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace XamarinForms.Platform
{
    internal class PlatformTicker : Ticker
    {
        Timer mTimer;

        protected override void EnableTimer()
        {
            mTimer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            mTimer?.Dispose();
            mTimer = null;
        }
    }
}
