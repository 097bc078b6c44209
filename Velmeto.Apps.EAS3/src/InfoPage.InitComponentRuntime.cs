/*
 * Builds this page's element tree at runtime by parsing its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    public partial class InfoPage : BaseContentPage
    {
        private void __InitComponentRuntime()
        {
            // The type argument selects which XAML resource is applied to this instance.
            this.LoadFromXaml(typeof(InfoPage));
        }
    }
}
