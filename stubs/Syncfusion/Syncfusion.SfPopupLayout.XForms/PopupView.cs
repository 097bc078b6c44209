// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.PopupLayout.PopupView from
// Syncfusion.SfPopupLayout.XForms. This is not the real control: when first shown it builds a header label, the
// content created from ContentTemplate and an accept button that runs AcceptCommand and closes the popup.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>The popup an <see cref="SfPopupLayout"/> shows: header, templated content and footer.</summary>
    public class PopupView : ContentView
    {
        public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(PopupView), null);

        public static readonly BindableProperty AcceptButtonTextProperty =
            BindableProperty.Create(nameof(AcceptButtonText), typeof(string), typeof(PopupView), "ACCEPT");

        public static readonly BindableProperty AcceptCommandProperty =
            BindableProperty.Create(nameof(AcceptCommand), typeof(ICommand), typeof(PopupView), null);

        public static readonly BindableProperty PopupStyleProperty =
            BindableProperty.Create(nameof(PopupStyle), typeof(PopupStyle), typeof(PopupView), null);

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null);

        public string HeaderTitle
        {
            get => (string)GetValue(HeaderTitleProperty);
            set => SetValue(HeaderTitleProperty, value);
        }

        public string AcceptButtonText
        {
            get => (string)GetValue(AcceptButtonTextProperty);
            set => SetValue(AcceptButtonTextProperty, value);
        }

        public ICommand AcceptCommand
        {
            get => (ICommand)GetValue(AcceptCommandProperty);
            set => SetValue(AcceptCommandProperty, value);
        }

        public PopupStyle PopupStyle
        {
            get => (PopupStyle)GetValue(PopupStyleProperty);
            set => SetValue(PopupStyleProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        /// <summary>The layout that shows this popup.</summary>
        internal SfPopupLayout PopupLayout { get; set; }

        /// <summary>Builds the popup's content the first time it is shown.</summary>
        internal void CreateContent()
        {
            if (Content != null)
            {
                return;
            }

            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(HeaderTitle), source: this));
            header.SetBinding(Label.HorizontalTextAlignmentProperty, new Binding("PopupStyle.HeaderTextAlignment", source: this));
            header.SetBinding(Label.FontSizeProperty, new Binding("PopupStyle.HeaderFontSize", source: this));
            header.SetBinding(Label.FontAttributesProperty, new Binding("PopupStyle.HeaderFontAttribute", source: this));
            header.SetBinding(Label.TextColorProperty, new Binding("PopupStyle.HeaderTextColor", source: this));
            header.SetBinding(BackgroundColorProperty, new Binding("PopupStyle.HeaderBackgroundColor", source: this));

            var acceptButton = new Button();
            acceptButton.SetBinding(Button.TextProperty, new Binding(nameof(AcceptButtonText), source: this));
            acceptButton.SetBinding(Button.TextColorProperty, new Binding("PopupStyle.AcceptButtonTextColor", source: this));
            acceptButton.SetBinding(BackgroundColorProperty, new Binding("PopupStyle.AcceptButtonBackgroundColor", source: this));
            acceptButton.Clicked += (sender, e) => Accept();

            var footer = new ContentView { Content = acceptButton };
            footer.SetBinding(BackgroundColorProperty, new Binding("PopupStyle.FooterBackgroundColor", source: this));

            var layout = new StackLayout { Spacing = 0 };
            layout.Children.Add(header);
            if (ContentTemplate?.CreateContent() is View body)
            {
                layout.Children.Add(body);
            }
            layout.Children.Add(footer);
            Content = layout;
        }

        /// <summary>What the accept button does: runs AcceptCommand (when it can execute) and closes the popup.</summary>
        private void Accept()
        {
            var command = AcceptCommand;
            if (command != null && !command.CanExecute(null))
            {
                return;
            }
            command?.Execute(null);
            if (PopupLayout != null)
            {
                PopupLayout.IsOpen = false;
            }
        }
    }
}
