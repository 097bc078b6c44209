using Velmeto.Apps.EAS3.Models;
using Velmeto.Apps.EAS3.Resources.Helpers;
using Velmeto.Apps.EAS3.Services;
using Velmeto.Apps.EAS3.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceParametersPage : BaseContentPage
    {
	}
}
