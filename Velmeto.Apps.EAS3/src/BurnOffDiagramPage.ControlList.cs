/*
 * Builds the template for a tappable list of controls: each use of the template creates a ListView
 * bound to the binding context's Controls collection and wraps it in a ScrollView. Colors follow
 * the light or dark app theme, with background colors looked up by key.
 */
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public partial class BurnOffDiagramPage : BaseContentPage
    {
        #region Control selection list

        private DataTemplate CreateControlsListTemplate()
        {
            return new DataTemplate(() =>
            {
                ListView myControlsView = new ListView
                {
                    StyleId = "MyControlsView",
                    SeparatorColor = new Color(0.4, 0.4, 0.4, 1.0),
                    VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        TextCell cell = new TextCell();
                        cell.SetAppThemeColor(TextCell.TextColorProperty, Color.Black, Color.White);
                        // The "." path binds each list item itself, so the cell shows the item's
                        // text form.
                        cell.SetBinding(TextCell.TextProperty, ".");
                        return cell;
                    })
                };
                myControlsView.SetBinding(ListView.ItemsSourceProperty, "Controls");
                // Every view the template creates gets its own subscription to the same page
                // handler.
                myControlsView.ItemTapped += MyControlsView_ItemTapped;
                myControlsView.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    FindColorResource("LightDisabledPrimaryColor"),
                    FindColorResource("DarkDisabledPrimaryColor"));

                return new ScrollView { Content = myControlsView };
            });
        }

        private Color FindColorResource(string key)
        {
            // Page resources win over application resources.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return (Color)value;
            }
            // Throws if the key is missing here too, or if the value is not a Color.
            return (Color)Application.Current.Resources[key];
        }

        #endregion
    }
}
