/*
 * Code-behind that builds the page's XAML layout and binds it to a SelectHeaterViewModel obtained
 * from Resolver.
 */
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3 {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectHeaterPage : BaseContentPage {

        public SelectHeaterPage() {
            this.InitializeComponent();
			// Assigned after InitializeComponent, so every element the XAML created inherits this
			// binding context.
			BindingContext = Resolver.Resolve<SelectHeaterViewModel>();
        }
    }
}
