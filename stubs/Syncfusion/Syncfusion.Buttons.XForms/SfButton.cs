// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.Buttons.SfButton from
// Syncfusion.Buttons.XForms. This is not the real control: a bordered content view that shows its Text in a label
// (when no other content is set) and runs its Command when tapped.
using System.Windows.Input;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>A button with text or custom content.</summary>
    public class SfButton : SfBorder
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfButton), null, propertyChanged: OnTextChanged);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfButton), 14d);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfButton), null);

        private Label mTextLabel;

        public SfButton()
        {
            // The command runs only from a tap gesture: this stub declares no Clicked event and no
            // pressed visual state, both of which the Syncfusion button has.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        private void OnTapped()
        {
            var command = Command;
            if (IsEnabled && command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (SfButton)bindable;
            if (button.Content != null && button.Content != button.mTextLabel)
            {
                return;
            }
            if (button.mTextLabel == null)
            {
                button.mTextLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                button.mTextLabel.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: button));
                button.mTextLabel.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: button));
                button.Content = button.mTextLabel;
            }
        }
    }
}
