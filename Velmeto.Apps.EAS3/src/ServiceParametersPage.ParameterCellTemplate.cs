/*
 * Builds, in code, the list cell of ServiceParametersPage: each call makes a new ViewCell whose
 * frame holds a two-column grid, with the bound parameter Name on the left and the bold
 * DisplayValue on the right, coloured by theme from the application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
  public partial class ServiceParametersPage : BaseContentPage
  {
    private sealed partial class ParameterCellTemplate
    {
      internal object LoadDataTemplate()
      {
        // The resource indexer throws for a missing key and the casts need Color values, so all
        // four colour keys must exist in the application resources.
        var resources = Application.Current.Resources;

        var nameLabel = new Label
        {
          VerticalTextAlignment = TextAlignment.Center,
          HorizontalOptions = LayoutOptions.StartAndExpand,
        };
        Grid.SetColumn(nameLabel, 0);
        nameLabel.SetBinding(Label.TextProperty, nameof(ParameterSettings.Name));

        var valueLabel = new Label
        {
          VerticalTextAlignment = TextAlignment.Center,
          FontAttributes = FontAttributes.Bold,
          HorizontalOptions = LayoutOptions.StartAndExpand,
        };
        Grid.SetColumn(valueLabel, 1);
        valueLabel.SetBinding(Label.TextProperty, nameof(ParameterSettings.DisplayValue));

        var grid = new Grid
        {
          ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("110,*"),
          Padding = new Thickness(10, 0, 30, 0),
          Children =
          {
            nameLabel,
            valueLabel,
          },
        };
        grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)resources["LightDisabledPrimaryColor"], (Color)resources["DarkDisabledPrimaryColor"]);
        grid.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");

        // The bottom padding of 3 leaves a strip of the frame's colour below the grid's
        // disabled-colour background.
        var frame = new Frame
        {
          Padding = new Thickness(0, 0, 0, 3),
          HeightRequest = 50,
          Content = grid,
        };
        frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)resources["LightPrimaryColor"], (Color)resources["DarkPrimaryColor"]);

        return new ViewCell { View = frame };
      }
    }
  }
}
