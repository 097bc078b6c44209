/*
 * Builds the My Controls page in code: header, settings popup, switch, control list and footer.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velmeto.Apps.EAS3
{
    public partial class MyControlsPage : BaseContentPage
    {
        private ListView MyControlsView;

        private void InitializeComponent()
        {
            string Translate(string key) => (string) new TranslateExtension {Text = key}.ProvideValue(null);

            var lightPrimaryColor = (Color) Application.Current.Resources["LightPrimaryColor"];
            var darkPrimaryColor = (Color) Application.Current.Resources["DarkPrimaryColor"];
            var lightSecondaryColor = (Color) Application.Current.Resources["LightSecondaryColor"];
            var darkSecondaryColor = (Color) Application.Current.Resources["DarkSecondaryColor"];

            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor);
            Title = Translate("MyControls");

            var grid = new Grid
            {
                RowSpacing = 20,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute)}
                }
            };

            var headerView = new HeaderView
            {
                ControlTemplate = (ControlTemplate) Application.Current.Resources["HeaderControlTemplate"]
            };
            Grid.SetRow(headerView, 0);
            headerView.SetValue(HeaderView.TemperatureProperty, "-");
            headerView.SetValue(HeaderView.DisplayTemperatureProperty, false);
            headerView.SetBinding(HeaderView.ConnectedButtonImageProperty, "ConnectedButtonImage");
            headerView.SetBinding(HeaderView.ConnectedCommandProperty, "ConnectedCommand");
            headerView.SetBinding(HeaderView.ConnectedEnabledProperty, "ConnectedEnabled");
            grid.Children.Add(headerView);

            var popupLayout = new SfPopupLayout();
            popupLayout.SetBinding(SfPopupLayout.IsOpenProperty, "SettingsOpen");

            var popupView = new PopupView
            {
                HeaderTitle = Translate("Settings"),
                AcceptButtonText = Translate("SetValue")
            };
            popupView.SetBinding(PopupView.AcceptCommandProperty, "SetControlNoCommand");
            popupView.SetAppThemeColor(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor);

            var popupStyle = new PopupStyle
            {
                HeaderTextAlignment = TextAlignment.Center,
                BorderColor = Color.Gray,
                BorderThickness = 1,
                HeaderFontSize = 17,
                HeaderFontAttribute = FontAttributes.Bold
            };
            popupStyle.SetAppThemeColor(PopupStyle.HeaderBackgroundColorProperty, Color.White, Color.Black);
            popupStyle.SetAppThemeColor(PopupStyle.HeaderTextColorProperty, Color.Black, Color.White);
            popupStyle.SetAppThemeColor(PopupStyle.FooterBackgroundColorProperty, Color.White, Color.Black);
            popupStyle.SetAppThemeColor(PopupStyle.AcceptButtonTextColorProperty, Color.Black, Color.White);
            popupStyle.SetAppThemeColor(PopupStyle.AcceptButtonBackgroundColorProperty, lightPrimaryColor, darkPrimaryColor);
            popupView.PopupStyle = popupStyle;

            var settingsTemplate = new DataTemplate(() => new MyControlsSettingsView());
            popupView.ContentTemplate = settingsTemplate;
            popupLayout.PopupView = popupView;
            grid.Children.Add(popupLayout);

            var scrollView = new ScrollView
            {
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(scrollView, 1);

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var switchGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(50, GridUnitType.Absolute)},
                    new ColumnDefinition {Width = new GridLength(20, GridUnitType.Absolute)}
                },
                ColumnSpacing = 0,
                RowSpacing = 15
            };

            var manageLabel = new Label
            {
                Text = Translate("ManageMultipleControls"),
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Padding = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(manageLabel, 0);
            Grid.SetRow(manageLabel, 0);
            manageLabel.SetAppThemeColor(Label.TextColorProperty, lightSecondaryColor, darkSecondaryColor);
            switchGrid.Children.Add(manageLabel);

            var multipleControlsSwitch = new SfSwitch
            {
                AllowIndeterminateState = false,
                VisualType = VisualType.Custom,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(multipleControlsSwitch, 1);
            Grid.SetRow(multipleControlsSwitch, 0);
            multipleControlsSwitch.SetBinding(SfSwitch.IsOnProperty, "MultipleControls");
            multipleControlsSwitch.StateChanged += SfSwitch_StateChanged;
            VisualStateManager.GetVisualStateGroups(multipleControlsSwitch).Add(new VisualStateGroup
            {
                Name = "CommonStates",
                States =
                {
                    new VisualState
                    {
                        Name = "On",
                        Setters =
                        {
                            new Setter
                            {
                                Property = SfSwitch.SwitchSettingsProperty,
                                Value = new DefaultSwitchSettings<OnState>
                                {
                                    ThumbBorderColor = new Color(0.2, 0.0, 0.0, 1.0),
                                    ThumbColor = new Color(0.6, 0.0, 0.0, 1.0),
                                    TrackBorderColor = new Color(0.4, 0.4, 0.4, 1.0),
                                    TrackColor = new Color(0.8, 0.8, 0.8, 1.0),
                                    BusyIndicatorColor = new Color(0.6, 0.0, 0.0, 1.0)
                                }
                            }
                        }
                    },
                    new VisualState
                    {
                        Name = "Off",
                        Setters =
                        {
                            new Setter
                            {
                                Property = SfSwitch.SwitchSettingsProperty,
                                Value = new DefaultSwitchSettings<OffState>
                                {
                                    ThumbBorderColor = new Color(0.2, 0.0, 0.0, 1.0),
                                    ThumbColor = new Color(0.6, 0.0, 0.0, 1.0),
                                    TrackBorderColor = new Color(0.4, 0.4, 0.4, 1.0),
                                    TrackColor = new Color(0.8, 0.8, 0.8, 1.0)
                                }
                            }
                        }
                    },
                    new VisualState
                    {
                        Name = "Indeterminate",
                        Setters =
                        {
                            new Setter
                            {
                                Property = SfSwitch.SwitchSettingsProperty,
                                Value = new DefaultSwitchSettings<IndeterminateState>
                                {
                                    ThumbBorderColor = new Color(0.2, 0.0, 0.0, 1.0),
                                    TrackBorderColor = new Color(0.6, 0.0, 0.0, 1.0),
                                    ThumbColor = new Color(0.4, 0.4, 0.4, 1.0),
                                    TrackColor = new Color(0.8, 0.8, 0.8, 1.0)
                                }
                            }
                        }
                    }
                }
            });
            switchGrid.Children.Add(multipleControlsSwitch);
            stackLayout.Children.Add(switchGrid);

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 20, 0, 16),
                Padding = new Thickness(10),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                LineHeight = Device.RuntimePlatform == Device.Android ? 1.25 : -1,
                Text = Translate("MyControls"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor);
            stackLayout.Children.Add(titleLabel);

            var addButton = new Button
            {
                Text = Translate("Add"),
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            addButton.SetBinding(Button.CommandProperty, "AddControlCommand");
            addButton.SetBinding(VisualElement.IsVisibleProperty, "MultipleControls");
            addButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor);
            stackLayout.Children.Add(addButton);

            var listView = new ListView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            if (listView.StyleId == null) listView.StyleId = "MyControlsView";
            MyControlsView = listView;
            listView.SetBinding(ListView.ItemsSourceProperty, "MyControls");
            listView.ItemTapped += MyControlsView_ItemTapped;
            listView.SetAppThemeColor(VisualElement.BackgroundColorProperty, lightPrimaryColor, darkPrimaryColor);
            listView.SetAppThemeColor(ListView.SeparatorColorProperty, lightPrimaryColor, darkPrimaryColor);

            var itemTemplate = new DataTemplate(LoadDataTemplate);
            listView.ItemTemplate = itemTemplate;
            stackLayout.Children.Add(listView);

            scrollView.Content = stackLayout;
            grid.Children.Add(scrollView);

            var footerView = new FooterView
            {
                ControlTemplate = (ControlTemplate) Application.Current.Resources["FooterControlTemplate"]
            };
            Grid.SetRow(footerView, 2);
            footerView.SetBinding(FooterView.MessageProperty, "Message");
            footerView.SetBinding(FooterView.ErrorsProperty, "Errors");
            footerView.SetBinding(FooterView.WarningImageProperty, "WarningImage");
            grid.Children.Add(footerView);

            Content = grid;
        }
    }
}
