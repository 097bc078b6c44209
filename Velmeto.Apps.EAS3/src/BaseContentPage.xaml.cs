/*
 * Passes the page's appearing and disappearing lifecycle events on to its binding context, but
 * only when that context is a BaseViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseContentPage : ContentPage
    {
        public BaseContentPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any other binding context, or none, makes the as-cast null, so the view model call is
        /// skipped.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            (this.BindingContext as BaseViewModel)?.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (this.BindingContext as BaseViewModel)?.OnAppearing();
        }
    }
}
