/*
 * Declares a footer view whose state is five bindable properties: message text, error text, a
 * warning image source and two commands. Each CLR property only forwards to GetValue or SetValue,
 * so bindings and direct assignments share one stored value. None registers a change callback, so
 * setting a value runs no code here beyond the standard property-change notification.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velmeto.Apps.EAS3.Resources.Constants;

namespace Velmeto.Apps.EAS3
{
    public class FooterView : ContentView
    {
		/// <summary>
		/// Defaults to string.Empty rather than null, so an unbound footer reads empty text; OneWay
		/// sends values from the binding source into the view, never back.
		/// </summary>
		public static readonly BindableProperty MessageProperty =
		BindableProperty.Create("Message",
								typeof(string),
								typeof(FooterView),
								string.Empty,
                              defaultBindingMode: BindingMode.OneWay,
							  propertyChanged: null);

		public static readonly BindableProperty ErrorsProperty =
		BindableProperty.Create("Errors",
								typeof(string),
								typeof(FooterView),
								string.Empty,
                              defaultBindingMode: BindingMode.OneWay,
							  propertyChanged: null);

		public static readonly BindableProperty WarningImageProperty =
			BindableProperty.Create("WarningImage",
									typeof(ImageSource),
									typeof(FooterView),
									null,
									defaultBindingMode: BindingMode.OneWay,
									propertyChanged: null);

		/// <summary>
		/// Typed as Command, not ICommand, so only Command instances or subclasses can be assigned;
		/// defaults to null.
		/// </summary>
		public static readonly BindableProperty CloseWarningCommandProperty =
			BindableProperty.Create("CloseWarningCommand",
									typeof(Command),
									typeof(FooterView),
									null,
									defaultBindingMode: BindingMode.OneWay,
									propertyChanged: null);

		public static readonly BindableProperty OpenErrorCommandProperty =
			BindableProperty.Create("OpenErrorCommand",
									typeof(Command),
									typeof(FooterView),
									null,
									defaultBindingMode: BindingMode.OneWay,
									propertyChanged: null);



		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		public string Errors
		{
			get { return (string)GetValue(ErrorsProperty); }
			set { SetValue(ErrorsProperty, value); }
		}
		public ImageSource WarningImage
		{
			get { return (ImageSource)GetValue(WarningImageProperty); }
			set { SetValue(WarningImageProperty, value); }
		}
		public Command CloseWarningCommand
		{
			get { return (Command)GetValue(CloseWarningCommandProperty); }
			set { SetValue(CloseWarningCommandProperty, value); }
		}
		public Command OpenErrorCommand
		{
			get { return (Command)GetValue(OpenErrorCommandProperty); }
			set { SetValue(OpenErrorCommandProperty, value); }
		}

		/// <summary>
		/// Sets nothing; every default comes from the property registrations above.
		/// </summary>
		public FooterView()
		{
		}
	}
}
