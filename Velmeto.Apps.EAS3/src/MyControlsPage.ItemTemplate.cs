/*
 * Builds in code each row of the My Controls list: a themed frame holding a three-column grid with
 * the control number, its name and a Remove button. Every binding path resolves against the row's
 * item, so the item must expose UIControlNO, ControlName, FontAttributes, RemoveControlCommand and
 * CanBeDeleted.
 */
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
	public partial class MyControlsPage : BaseContentPage
	{
		private object LoadDataTemplate()
		{
			var frame = new Frame
			{
				Padding = new Thickness(0, 0, 0, 3),
				HeightRequest = 50
			};
			frame.SetOnAppTheme<object>(
				VisualElement.BackgroundColorProperty,
				Application.Current.Resources["LightPrimaryColor"],
				Application.Current.Resources["DarkPrimaryColor"]);

			// Columns are 30 units for the number, the remaining width for the name, and 110 units
			// for the button.
			var grid = new Grid
			{
				ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("30,*,110"),
				Padding = new Thickness(10f, 0f, 30f, 0f)
			};
			grid.SetOnAppTheme<object>(
				VisualElement.BackgroundColorProperty,
				Application.Current.Resources["LightDisabledPrimaryColor"],
				Application.Current.Resources["DarkDisabledPrimaryColor"]);

			var numberLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetColumn(numberLabel, 0);
			numberLabel.SetBinding(Label.TextProperty, "UIControlNO");
			numberLabel.SetBinding(Label.FontAttributesProperty, "FontAttributes");
			grid.Children.Add(numberLabel);

			var nameLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetColumn(nameLabel, 1);
			nameLabel.SetBinding(Label.TextProperty, "ControlName");
			nameLabel.SetBinding(Label.FontAttributesProperty, "FontAttributes");
			grid.Children.Add(nameLabel);

			var removeButton = new Button
			{
				Text = (string)new TranslateExtension { Text = "Remove" }.ProvideValue(null),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetColumn(removeButton, 2);
			// The button passes the row's UIControlNO to RemoveControlCommand, and the page's
			// RemoveButtonClicked handler also runs on the same tap.
			removeButton.SetBinding(Button.CommandParameterProperty, "UIControlNO");
			removeButton.SetBinding(Button.CommandProperty, "RemoveControlCommand");
			removeButton.SetBinding(VisualElement.IsVisibleProperty, "CanBeDeleted");
			removeButton.Clicked += this.RemoveButtonClicked;
			removeButton.SetOnAppTheme<object>(
				VisualElement.BackgroundColorProperty,
				Application.Current.Resources["LightDisabledPrimaryColor"],
				Application.Current.Resources["DarkDisabledPrimaryColor"]);
			grid.Children.Add(removeButton);

			frame.Content = grid;

			return new ViewCell
			{
				View = frame
			};
		}
	}
}
