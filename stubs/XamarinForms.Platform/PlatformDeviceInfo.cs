// Stands in for the phone platform (Android) of Xamarin.Forms, headless: the device's screen, a fixed phone-sized
// one (1080 x 1920 pixels, density 2.75, portrait).
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace XamarinForms.Platform
{
    internal class PlatformDeviceInfo : DeviceInfo
    {
        const double PixelWidth = 1080;
        const double PixelHeight = 1920;
        const double Density = 2.75;

        public PlatformDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(PixelWidth, PixelHeight);

        public override Size ScaledScreenSize => new Size(PixelWidth / Density, PixelHeight / Density);

        public override double ScalingFactor => Density;
    }
}
