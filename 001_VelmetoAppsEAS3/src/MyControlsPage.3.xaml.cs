using Velmeto.Apps.EAS.Core;
using Velmeto.Apps.EAS.Core.Extensions;
using Velmeto.Apps.EAS3.Extensions;
using FluentAssertions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3 {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyControlsPage : BaseContentPage {
    }
}
