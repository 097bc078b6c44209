using Velmeto.Apps.EAS3.Data;
using Velmeto.Apps.EAS3.Data.Experiment;
using Xamarin.Essentials;
using Velmeto.Apps.EAS3.Comm.LoggedItems;
using Velmeto.Apps.EAS3.Comm;
using Velmeto.Apps.EAS3.Comm.LoggedItems.Activities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyControlsPage : BaseContentPage
    {
    }
}
