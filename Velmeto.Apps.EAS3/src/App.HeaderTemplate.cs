/*
 * Builds the view tree behind the "HeaderControlTemplate" key. It has a title row with a logo, a
 * control-selection button, a connection icon and a caption, then a 3-unit separator line, then an
 * optional row of state buttons beside a large temperature read-out. The root grid's binding
 * context is bound to the templated parent, so every path resolves there. A data trigger on
 * DisplayTemperature resizes the root so the third row is shown or dropped. Three static helpers
 * apply the shared button layout, pick a light/dark value from the application resources and build
 * one-setter data triggers.
 */
using System;

using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3 {
	public partial class App : Application {
		// Content of the header template: title bar, separator line and the
		// button/temperature row bound to the templated parent
		private static Grid createHeaderContent() {
			Grid header = new Grid();
			// The label is created first so that it can be registered in the name scope before it
			// is placed in the layout.
			Label temperature = new Label();

			// A name scope on each header lets the temperature label be found by name inside that
			// header instance. StyleId is filled only when it is empty, so an existing value is
			// kept.
			Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(header, nameScope);
			nameScope.RegisterName("temperature", temperature);
			if(temperature.StyleId == null) {
				temperature.StyleId = "temperature";
			}

			// The rows add up to 35 + 3 + 100 = 138, which is the height the DisplayTemperature
			// trigger requests when the third row is shown.
			header.RowDefinitions = new RowDefinitionCollection {
				new RowDefinition { Height = 35 },
				new RowDefinition { Height = 3 },
				new RowDefinition { Height = 100 }
			};
			header.SetBinding(BindableObject.BindingContextProperty, new Binding(".", source: RelativeBindingSource.TemplatedParent));

			Style headerStyle = new Style(typeof(Grid));
			// True requests all 138 units. False requests 38, which is the title row plus the
			// separator, and the button row is also hidden through its IsVisible binding below.
			headerStyle.Triggers.Add(createDataTrigger(typeof(Grid), "DisplayTemperature", true, VisualElement.HeightRequestProperty, 138d));
			headerStyle.Triggers.Add(createDataTrigger(typeof(Grid), "DisplayTemperature", false, VisualElement.HeightRequestProperty, 38d));
			header.Style = headerStyle;

			#region title row
			// The logo takes the star column and the other three columns are fixed at 40, 30 and
			// 90, so only the logo column shrinks on narrow screens.
			Grid titleGrid = new Grid {
				ColumnDefinitions = new ColumnDefinitionCollection {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 40 },
					new ColumnDefinition { Width = 30 },
					new ColumnDefinition { Width = 90 }
				},
				Padding = new Thickness(0, 5, 0, 0)
			};
			Grid.SetRow(titleGrid, 0);

			// Tablets use AspectFill and every other idiom uses AspectFit for the 20-high logo.
			Image logo = new Image {
				Margin = new Thickness(10, 0, 0, 0),
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Device.Idiom == TargetIdiom.Tablet ? Aspect.AspectFill : Aspect.AspectFit
			};
			Grid.SetColumn(logo, 0);
			// The image extension is called in code with no service provider to get
			// embedded-resource sources, with one variant for the light theme and one for the dark
			// theme.
			logo.SetOnAppTheme(Image.SourceProperty,
				new ImageResourceExtension { Source = "Velmeto.Apps.EAS3.Resources.brilania-logo-small-light.png" }.ProvideValue(null),
				new ImageResourceExtension { Source = "Velmeto.Apps.EAS3.Resources.brilania-logo-small-dark.png" }.ProvideValue(null));
			logo.Opacity = 1;
			titleGrid.Children.Add(logo);

			Button controlButton = new Button();
			Grid.SetColumn(controlButton, 1);
			controlButton.SetBinding(Button.TextProperty, "CurrentControlNO");
			// The control number button is shown only while the templated parent's
			// CanSelectControl is true.
			controlButton.SetBinding(VisualElement.IsVisibleProperty, "CanSelectControl");
			controlButton.SetBinding(Button.CommandProperty, "SelectControlCommand");
			// The helper reads both colour keys when the header is built, so they must already be
			// in the application resources by then.
			setThemeResource(controlButton, VisualElement.BackgroundColorProperty, "LightPrimaryColor", "DarkPrimaryColor");
			controlButton.BorderColor = Color.LightGray;
			controlButton.BorderWidth = 1;
			controlButton.CornerRadius = 5;
			controlButton.HeightRequest = 24;
			controlButton.WidthRequest = 30;
			controlButton.HorizontalOptions = LayoutOptions.Start;
			controlButton.VerticalOptions = LayoutOptions.Center;
			controlButton.Padding = new Thickness(2);
			titleGrid.Children.Add(controlButton);

			ImageButton connectedButton = new ImageButton();
			Grid.SetColumn(connectedButton, 2);
			connectedButton.SetBinding(ImageButton.SourceProperty, "ConnectedButtonImage");
			connectedButton.SetBinding(VisualElement.IsEnabledProperty, "ConnectedEnabled");
			setThemeResource(connectedButton, VisualElement.BackgroundColorProperty, "LightPrimaryColor", "DarkPrimaryColor");
			connectedButton.BorderColor = Color.LightGray;
			connectedButton.BorderWidth = 0;
			connectedButton.CornerRadius = 5;
			connectedButton.HeightRequest = 24;
			connectedButton.WidthRequest = 24;
			connectedButton.HorizontalOptions = LayoutOptions.End;
			connectedButton.VerticalOptions = LayoutOptions.Center;
			connectedButton.Padding = new Thickness(2);
			titleGrid.Children.Add(connectedButton);

			Label titleLabel = new Label {
				Text = "EAS 3",
				FontSize = 24,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0, 0, 10, 0)
			};
			Grid.SetColumn(titleLabel, 3);
			titleGrid.Children.Add(titleLabel);

			header.Children.Add(titleGrid);
			#endregion

			#region separator
			SfBorder separator = new SfBorder {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(separator, 1);
			setThemeResource(separator, SfBorder.BorderColorProperty, "LightActivityColor", "DarkActivityColor");
			separator.BorderThickness = new Thickness(0, 0, 0, 3);
			header.Children.Add(separator);
			#endregion

			#region button and temperature row
			// The height of 100 matches the third row height, and visibility follows the same
			// DisplayTemperature flag that drives the header height.
			Grid buttonGrid = new Grid { HeightRequest = 100 };
			Grid.SetRow(buttonGrid, 2);
			buttonGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplayTemperature");
			buttonGrid.ColumnDefinitions = new ColumnDefinitionCollection {
				new ColumnDefinition { Width = 50 },
				new ColumnDefinition { Width = 50 },
				new ColumnDefinition { Width = 50 },
				new ColumnDefinition { Width = GridLength.Star }
			};

			// Toggle Oeko
			ImageButton oekoButton = new ImageButton { Margin = new Thickness(10, 0, 0, 0) };
			Grid.SetColumn(oekoButton, 0);
			oekoButton.SetBinding(ImageButton.SourceProperty, "OekoButtonImage");
			oekoButton.SetBinding(ImageButton.CommandProperty, "ToggleOekoCommand");
			oekoButton.IsVisible = false;
			oekoButton.SetBinding(VisualElement.IsEnabledProperty, "OekoEnabled");
			setThemeResource(oekoButton, VisualElement.BackgroundColorProperty, "LightPrimaryColor", "DarkPrimaryColor");
			setButtonLayout(oekoButton);
			Style oekoStyle = new Style(typeof(ImageButton));
			// Together the two triggers show the Oeko button only while OekoActive is false and
			// hide it while OekoActive is true.
			oekoStyle.Triggers.Add(createDataTrigger(typeof(ImageButton), "OekoActive", true, VisualElement.IsVisibleProperty, false));
			oekoStyle.Triggers.Add(createDataTrigger(typeof(ImageButton), "OekoActive", false, VisualElement.IsVisibleProperty, true));
			oekoButton.Style = oekoStyle;
			buttonGrid.Children.Add(oekoButton);

			ImageButton splusButton = new ImageButton { Margin = new Thickness(10, 0, 0, 0) };
			Grid.SetColumn(splusButton, 1);
			splusButton.SetBinding(ImageButton.SourceProperty, "SplusButtonImage");
			splusButton.SetBinding(ImageButton.CommandProperty, "ToggleSplusCommand");
			splusButton.SetBinding(VisualElement.IsEnabledProperty, "SplusEnabled");
			// Unlike the Oeko button, this one is visible only while SplusActive is true.
			splusButton.SetBinding(VisualElement.IsVisibleProperty, "SplusActive");
			setThemeResource(splusButton, VisualElement.BackgroundColorProperty, "LightPrimaryColor", "DarkPrimaryColor");
			setButtonLayout(splusButton);
			buttonGrid.Children.Add(splusButton);

			ImageButton throttleButton = new ImageButton { Margin = new Thickness(10, 0, 0, 0) };
			Grid.SetColumn(throttleButton, 2);
			throttleButton.SetBinding(ImageButton.SourceProperty, "ThrottleButtonImage");
			// The throttle button is disabled and has no command, so it only displays
			// ThrottleButtonImage. It is shown when HasThrottle is true.
			throttleButton.IsEnabled = false;
			throttleButton.SetBinding(VisualElement.IsVisibleProperty, "HasThrottle");
			setThemeResource(throttleButton, VisualElement.BackgroundColorProperty, "LightPrimaryColor", "DarkPrimaryColor");
			setButtonLayout(throttleButton);
			buttonGrid.Children.Add(throttleButton);

			// The temperature sits in the star column at 60 points, pushed to the right edge by
			// EndAndExpand.
			Grid.SetColumn(temperature, 3);
			temperature.Padding = new Thickness(5, 5, 10, 0);
			temperature.SetBinding(Label.TextProperty, "Temperature");
			temperature.FontSize = 60;
			temperature.FontAttributes = FontAttributes.None;
			temperature.HorizontalOptions = LayoutOptions.EndAndExpand;
			buttonGrid.Children.Add(temperature);

			header.Children.Add(buttonGrid);
			#endregion

			return header;
		}

		/// <summary>
		/// Gives the three state buttons the same look: no border, 50 high, no padding and filling
		/// their column.
		/// </summary>
		private static void setButtonLayout(ImageButton button) {
			button.BorderColor = Color.LightGray;
			button.BorderWidth = 0;
			button.CornerRadius = 5;
			button.HeightRequest = 50;
			button.HorizontalOptions = LayoutOptions.FillAndExpand;
			button.VerticalOptions = LayoutOptions.Center;
			button.Padding = new Thickness(0);
		}

		/// <summary>
		/// Looks up both keys in the current application's resources each time it is called. The
		/// values are fixed at that point, and the app theme then chooses between them.
		/// </summary>
		private static void setThemeResource(BindableObject target, BindableProperty property, string lightKey, string darkKey) {
			target.SetOnAppTheme(property, Application.Current.Resources[lightKey], Application.Current.Resources[darkKey]);
		}

		/// <summary>
		/// The setter applies while the bound path equals the given value and is undone when the
		/// value stops matching.
		/// </summary>
		private static DataTrigger createDataTrigger(Type targetType, string path, object value, BindableProperty property, object setterValue) {
			DataTrigger trigger = new DataTrigger(targetType) {
				Binding = new Binding(path),
				Value = value
			};
			trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
			return trigger;
		}
	}
}
