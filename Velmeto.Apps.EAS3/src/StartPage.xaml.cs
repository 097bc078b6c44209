/*
 * Builds the start page from its XAML and binds it to a StartViewModel obtained from Resolver.
 */
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class StartPage : BaseContentPage
  {
    public StartPage()
    {
      InitializeComponent();

      BindingContext = Resolver.Resolve<StartViewModel>();
    }
  }
}
