/*
 * Declares the bindable properties of the page header view: text for the temperature, a message
 * and the control number, images and commands for the connection, Oeko and S+ buttons, an image
 * for the throttle button, and boolean flags. The class has no layout or logic of its own; every
 * CLR property only reads or writes its BindableProperty. None sets a binding mode, so all bind
 * one-way from the source by default; strings start empty, images and commands null, flags false.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Page header: logo, control-number button, connection/Oeko/S+/throttle buttons and temperature.
    /// </summary>
    public class HeaderView : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// A preformatted string, not a number, so the source does the formatting; an unbound
        /// header holds an empty string rather than null.
        /// </summary>
        public static readonly BindableProperty TemperatureProperty =
            BindableProperty.Create(nameof(Temperature), typeof(string), typeof(HeaderView), string.Empty);

        /// <summary>
        /// Kept apart from Temperature, so the text can stay set while this flag is false.
        /// </summary>
        public static readonly BindableProperty DisplayTemperatureProperty =
            BindableProperty.Create(nameof(DisplayTemperature), typeof(bool), typeof(HeaderView), false);

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(HeaderView), string.Empty);

        /// <summary>
        /// The control number is held as a string, not a number, so the source supplies it as text.
        /// </summary>
        public static readonly BindableProperty CurrentControlNOProperty =
            BindableProperty.Create(nameof(CurrentControlNO), typeof(string), typeof(HeaderView), string.Empty);

        /// <summary>
        /// A flag separate from SelectControlCommand; nothing here ties it to the command's
        /// CanExecute, so the source must keep the two in step.
        /// </summary>
        public static readonly BindableProperty CanSelectControlProperty =
            BindableProperty.Create(nameof(CanSelectControl), typeof(bool), typeof(HeaderView), false);

        public static readonly BindableProperty SelectControlCommandProperty =
            BindableProperty.Create(nameof(SelectControlCommand), typeof(ICommand), typeof(HeaderView), null);

        /// <summary>
        /// Each header button has its image as its own property, so the source picks the picture
        /// for the current state rather than the view.
        /// </summary>
        public static readonly BindableProperty ConnectedButtonImageProperty =
            BindableProperty.Create(nameof(ConnectedButtonImage), typeof(ImageSource), typeof(HeaderView), null);

        public static readonly BindableProperty ConnectedCommandProperty =
            BindableProperty.Create(nameof(ConnectedCommand), typeof(ICommand), typeof(HeaderView), null);

        /// <summary>
        /// ConnectedEnabled has no Active partner, unlike Oeko and S+.
        /// </summary>
        public static readonly BindableProperty ConnectedEnabledProperty =
            BindableProperty.Create(nameof(ConnectedEnabled), typeof(bool), typeof(HeaderView), false);

        public static readonly BindableProperty OekoButtonImageProperty =
            BindableProperty.Create(nameof(OekoButtonImage), typeof(ImageSource), typeof(HeaderView), null);

        public static readonly BindableProperty ToggleOekoCommandProperty =
            BindableProperty.Create(nameof(ToggleOekoCommand), typeof(ICommand), typeof(HeaderView), null);

        public static readonly BindableProperty OekoEnabledProperty =
            BindableProperty.Create(nameof(OekoEnabled), typeof(bool), typeof(HeaderView), false);

        /// <summary>
        /// Oeko has two flags, enabled and active, stored independently; nothing here keeps them
        /// consistent.
        /// </summary>
        public static readonly BindableProperty OekoActiveProperty =
            BindableProperty.Create(nameof(OekoActive), typeof(bool), typeof(HeaderView), false);

        public static readonly BindableProperty SplusButtonImageProperty =
            BindableProperty.Create(nameof(SplusButtonImage), typeof(ImageSource), typeof(HeaderView), null);

        public static readonly BindableProperty ToggleSplusCommandProperty =
            BindableProperty.Create(nameof(ToggleSplusCommand), typeof(ICommand), typeof(HeaderView), null);

        public static readonly BindableProperty SplusEnabledProperty =
            BindableProperty.Create(nameof(SplusEnabled), typeof(bool), typeof(HeaderView), false);

        /// <summary>
        /// The same pair as for Oeko: SplusEnabled and SplusActive are separate and not checked
        /// against each other.
        /// </summary>
        public static readonly BindableProperty SplusActiveProperty =
            BindableProperty.Create(nameof(SplusActive), typeof(bool), typeof(HeaderView), false);

        /// <summary>
        /// The throttle button has an image and the HasThrottle flag but no command property.
        /// </summary>
        public static readonly BindableProperty ThrottleButtonImageProperty =
            BindableProperty.Create(nameof(ThrottleButtonImage), typeof(ImageSource), typeof(HeaderView), null);

        /// <summary>
        /// False by default, so a header whose HasThrottle is never bound reports no throttle.
        /// </summary>
        public static readonly BindableProperty HasThrottleProperty =
            BindableProperty.Create(nameof(HasThrottle), typeof(bool), typeof(HeaderView), false);

        #endregion

        #region Properties

        public string Temperature
        {
            get { return (string)GetValue(TemperatureProperty); }
            // Bindings and XAML attribute values go through TemperatureProperty, not through this
            // setter, so code added to a setter here would not run for them; a propertyChanged
            // callback on the BindableProperty would.
            set { SetValue(TemperatureProperty, value); }
        }

        public bool DisplayTemperature
        {
            get { return (bool)GetValue(DisplayTemperatureProperty); }
            set { SetValue(DisplayTemperatureProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string CurrentControlNO
        {
            get { return (string)GetValue(CurrentControlNOProperty); }
            set { SetValue(CurrentControlNOProperty, value); }
        }

        public bool CanSelectControl
        {
            // The getter unboxes the stored value; the default false given at creation means it
            // never reads null.
            get { return (bool)GetValue(CanSelectControlProperty); }
            set { SetValue(CanSelectControlProperty, value); }
        }

        public ICommand SelectControlCommand
        {
            // Null until a command is bound or set.
            get { return (ICommand)GetValue(SelectControlCommandProperty); }
            set { SetValue(SelectControlCommandProperty, value); }
        }

        public ImageSource ConnectedButtonImage
        {
            get { return (ImageSource)GetValue(ConnectedButtonImageProperty); }
            set { SetValue(ConnectedButtonImageProperty, value); }
        }

        public ICommand ConnectedCommand
        {
            get { return (ICommand)GetValue(ConnectedCommandProperty); }
            set { SetValue(ConnectedCommandProperty, value); }
        }

        public bool ConnectedEnabled
        {
            get { return (bool)GetValue(ConnectedEnabledProperty); }
            set { SetValue(ConnectedEnabledProperty, value); }
        }

        public ImageSource OekoButtonImage
        {
            get { return (ImageSource)GetValue(OekoButtonImageProperty); }
            set { SetValue(OekoButtonImageProperty, value); }
        }

        public ICommand ToggleOekoCommand
        {
            get { return (ICommand)GetValue(ToggleOekoCommandProperty); }
            set { SetValue(ToggleOekoCommandProperty, value); }
        }

        public bool OekoEnabled
        {
            get { return (bool)GetValue(OekoEnabledProperty); }
            set { SetValue(OekoEnabledProperty, value); }
        }

        public bool OekoActive
        {
            get { return (bool)GetValue(OekoActiveProperty); }
            set { SetValue(OekoActiveProperty, value); }
        }

        public ImageSource SplusButtonImage
        {
            get { return (ImageSource)GetValue(SplusButtonImageProperty); }
            set { SetValue(SplusButtonImageProperty, value); }
        }

        public ICommand ToggleSplusCommand
        {
            get { return (ICommand)GetValue(ToggleSplusCommandProperty); }
            set { SetValue(ToggleSplusCommandProperty, value); }
        }

        public bool SplusEnabled
        {
            get { return (bool)GetValue(SplusEnabledProperty); }
            set { SetValue(SplusEnabledProperty, value); }
        }

        public bool SplusActive
        {
            get { return (bool)GetValue(SplusActiveProperty); }
            set { SetValue(SplusActiveProperty, value); }
        }

        public ImageSource ThrottleButtonImage
        {
            get { return (ImageSource)GetValue(ThrottleButtonImageProperty); }
            set { SetValue(ThrottleButtonImageProperty, value); }
        }

        public bool HasThrottle
        {
            get { return (bool)GetValue(HasThrottleProperty); }
            set { SetValue(HasThrottleProperty, value); }
        }

        #endregion
    }
}
