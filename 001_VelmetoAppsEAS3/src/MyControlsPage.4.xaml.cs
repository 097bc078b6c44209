using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Velmeto.Apps.EAS3
{
    public partial class MyControlsPage : BaseContentPage
    {        

        public MyControlsPage()
        {
            InitializeComponent ();
        }
    }
}
