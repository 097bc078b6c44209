/*
 * Loads the OptionsPage markup at run time, then fetches the two named combo boxes into fields;
 * the lookups need the markup loaded first.
 */
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Velmeto.Apps.EAS3
{
   public partial class OptionsPage : BaseContentPage
   {
      void __InitComponentRuntime()
      {
         this.LoadFromXaml (typeof (OptionsPage));
         broadcastSpeed = this.FindByName<SfComboBox> ("broadcastSpeed");
         protocolLevel = this.FindByName<SfComboBox> ("protocolLevel");
      }
   }
}
