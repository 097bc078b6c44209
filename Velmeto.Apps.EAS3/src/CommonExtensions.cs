/*
 * Turns a Color into #RRGGBB text by scaling each 0 to 1 channel to 0 to 255 with truncation (0.5
 * gives 127, written 7F); alpha is left out.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
  public static class CommonExtensions
  {
    public static string ToWebHex(this Color color)
    {
      var red = (int)(color.R * 255);
      var green = (int)(color.G * 255);
      var blue = (int)(color.B * 255);

      return $"#{red:X2}{green:X2}{blue:X2}";
    }
  }
}
