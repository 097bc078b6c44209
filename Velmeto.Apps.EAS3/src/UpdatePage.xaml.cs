/*
 * Sets up the update screen from its XAML, gives it a view model from Resolver, and handles the
 * door hint popup closing by clearing the view model's open flag and setting a global closed flag.
 */
using Syncfusion.XForms.ProgressBar;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
   /// <summary>
   /// Updatepage.
   /// </summary>
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class UpdatePage : BaseContentPage
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="T:Velmeto.Apps.EAS3.UpdatePage" /> class.
      /// </summary>
      public UpdatePage()
      {
         this.InitializeComponent();

         this.BindingContext = Resolver.Resolve<UpdateViewModel>();

         // The handler is attached once, in the constructor, so it runs for each close of the
         // popup for the page's lifetime.
         this.doorHintPopup.Closed +=
            (sender, e) =>
               {
                  // If the binding context is null or another type, the close is ignored and
                  // neither flag changes.
                  if (
                     this.BindingContext
                     is UpdateViewModel viewModel)
                  {
                     // The two writes are queued on the main thread rather than run inside the
                     // handler.
                     Device
                        .BeginInvokeOnMainThread(
                                                 () =>
                                                    {
                                                       viewModel
                                                          .DoorHintOpen =
                                                              false;

                                                       Eas3Globals
                                                             .DoorHintClosed =
                                                          true;
                                                    });
                  }
               };
      }
   }
}
