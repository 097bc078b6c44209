/*
 * Builds a XAML-compiled page and binds it to a LogViewModel obtained from Resolver.
 */
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : BaseContentPage
    {
        public LogPage()
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML-created child elements inherit this
            // binding context.
            this.BindingContext = Resolver.Resolve<LogViewModel>();
        }
    }
}
