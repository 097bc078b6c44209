/*
 * Wraps one text entry in a settable Item property.
 */
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public class ProtocolListItem
    {
        public string Item { get; set; }
    }
}
