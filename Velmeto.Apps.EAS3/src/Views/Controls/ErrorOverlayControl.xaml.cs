/*
 * Code-behind for a XAML content view compiled ahead of time; its constructor only loads the
 * layout defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorOverlayControl : ContentView
    {
        public ErrorOverlayControl()
        {
            InitializeComponent();
        }
    }
}
