// Stands in for Xamarin.Essentials' DeviceDisplay: on the phone the platform reports its screen; here the screen is
// a fixed phone-sized one (1080 x 1920 pixels), the same the Xamarin.Forms platform stand-in uses.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }
}
