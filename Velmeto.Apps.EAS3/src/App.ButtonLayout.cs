/*
 * Adds a shared "ButtonLayout" data template to the application resources. The template builds a
 * two-row, four-column grid of seven buttons. Each instance gets a new grid whose binding context
 * is the templated parent, so every button's image, command, text and enabled state come from
 * properties of the control that uses the template. The top row holds two toggle image buttons, a
 * fixed-text log button and a settings image button. The bottom row holds an info image button, a
 * connection image button and a text button stretched over the last two columns.
 */
using System.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velmeto.Apps.EAS3
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
	{
		/// <summary>
		/// Must run once per App, after the XAML resources are loaded, because adding a key that
		/// already exists to the resource dictionary throws.
		/// </summary>
		private void AddButtonLayout()
		{
			// The factory runs on every instantiation, so two controls that use the template never
			// share a view.
			this.Resources.Add("ButtonLayout", new DataTemplate(() => {
				// Both rows are fixed at 60 units, so the grid is 120 high. The star columns split
				// the width left after the 10-unit side margins and three 10-unit gaps, e.g. 400
				// wide gives (400 - 20 - 30) / 4 = 87.5 per column.
				var grid = new Grid
				{
					Margin = new Thickness(10, 0, 10, 0),
					RowSpacing = 0,
					ColumnSpacing = 10,

					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(60) },
						new RowDefinition { Height = new GridLength(60) },
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
					}
				};
				// Binding "." to the templated parent makes the string paths below resolve on the
				// control carrying the template instead of an inherited context.
				grid.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));

				// Like the other state buttons, it is 50 high and centred in its 60-high row,
				// which leaves a 5-unit gap above and below.
				var oekoButton = new ImageButton
				{
					BorderColor = Color.LightGray,
					BorderWidth = 1,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10),
				};
				Grid.SetRow(oekoButton, 0);
				Grid.SetColumn(oekoButton, 0);
				oekoButton.SetBinding(ImageButton.SourceProperty, "OekoButtonImage");
				oekoButton.SetBinding(ImageButton.CommandProperty, "ToggleOekoCommand");
				oekoButton.SetBinding(VisualElement.IsEnabledProperty, "OekoEnabled");
				// White in the light theme and black in the dark theme; every button in this
				// template gets the same pair.
				oekoButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

				var splusButton = new ImageButton
				{
					BorderColor = Color.LightGray,
					BorderWidth = 1,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10),
				};
				Grid.SetRow(splusButton, 0);
				Grid.SetColumn(splusButton, 1);
				splusButton.SetBinding(ImageButton.SourceProperty, "SplusButtonImage");
				splusButton.SetBinding(ImageButton.CommandProperty, "ToggleSplusCommand");
				splusButton.SetBinding(VisualElement.IsEnabledProperty, "SplusEnabled");
				splusButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

				// The label is fixed and no IsEnabled binding is set, so the button is disabled
				// only when LogCommand reports that it cannot execute.
				var logButton = new Button
				{
					Text = "0|1|7",
					BorderColor = Color.LightGray,
					BorderWidth = 1,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10),
				};
				Grid.SetRow(logButton, 0);
				Grid.SetColumn(logButton, 2);
				logButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
				logButton.SetBinding(Button.CommandProperty, "LogCommand");

				var settingsButton = new ImageButton
				{
					BorderColor = Color.LightGray,
					BorderWidth = 1,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10),
				};
				Grid.SetRow(settingsButton, 0);
				Grid.SetColumn(settingsButton, 3);
				settingsButton.SetBinding(ImageButton.SourceProperty, "SettingsButtonImage");
				settingsButton.SetBinding(ImageButton.CommandProperty, "SettingsCommand");
				settingsButton.SetBinding(VisualElement.IsEnabledProperty, "SettingsEnabled");
				settingsButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

				var infoButton = new ImageButton
				{
					BorderColor = Color.LightGray,
					BorderWidth = 1,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10),
				};
				Grid.SetRow(infoButton, 1);
				Grid.SetColumn(infoButton, 0);
				infoButton.SetBinding(ImageButton.SourceProperty, "InfoButtonImage");
				infoButton.SetBinding(VisualElement.IsEnabledProperty, "InfoEnabled");
				infoButton.SetBinding(ImageButton.CommandProperty, "InfoCommand");
				infoButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

				// No command is bound, so this button only shows connection state through its
				// image and its enabled flag.
				var connectedButton = new ImageButton
				{
					BorderColor = Color.LightGray,
					BorderWidth = 1,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10),
				};
				Grid.SetRow(connectedButton, 1);
				Grid.SetColumn(connectedButton, 1);
				connectedButton.SetBinding(ImageButton.SourceProperty, "ConnectedButtonImage");
				connectedButton.SetBinding(VisualElement.IsEnabledProperty, "ConnectedEnabled");
				connectedButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

				// No command is bound, so this button only displays the step text taken from
				// BurnOffStep.
				var burnOffButton = new Button
				{
					BorderColor = Color.LightGray,
					BorderWidth = 1,
					CornerRadius = 5,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10),
				};
				Grid.SetRow(burnOffButton, 1);
				Grid.SetColumn(burnOffButton, 2);
				// The span covers columns 2 and 3, filling the bottom row next to the info and
				// connection buttons.
				Grid.SetColumnSpan(burnOffButton, 2);
				burnOffButton.SetBinding(Button.TextProperty, "BurnOffStep");
				burnOffButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

				// Cells come from the attached row and column values set above, so the order of
				// adding does not move any button.
				grid.Children.Add(oekoButton);
				grid.Children.Add(splusButton);
				grid.Children.Add(logButton);
				grid.Children.Add(settingsButton);
				grid.Children.Add(infoButton);
				grid.Children.Add(connectedButton);
				grid.Children.Add(burnOffButton);

				return grid;
			}));
		}
	}
}
