/*
 * Builds the compiled XAML owner login page, then binds it to an OwnerLoginViewModel obtained from
 * Resolver.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
	/// <inheritdoc />
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OwnerLoginPage : BaseContentPage
	{
		/// <inheritdoc />
		public OwnerLoginPage()
		{
			InitializeComponent();

			BindingContext = Resolver.Resolve<OwnerLoginViewModel>();
		}
	}
}
