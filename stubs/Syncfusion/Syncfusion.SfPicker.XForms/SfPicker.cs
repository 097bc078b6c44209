// Stands in for the Syncfusion control library (paid, not served): Syncfusion.SfPicker.XForms.SfPicker from
// Syncfusion.SfPicker.XForms. This is not the real control: while IsOpen is true it shows its header text, a list of
// its items bound to SelectedItem and an OK button that raises OkButtonClicked with the selected item and closes.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    /// <summary>A picker dialog selecting one of its items.</summary>
    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfPicker), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false, BindingMode.TwoWay,
                propertyChanged: OnIsOpenChanged);

        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(SfPicker), null);

        /// <summary>Raised when OK is pressed; <see cref="SelectionChangedEventArgs.NewValue"/> is the selected item.</summary>
        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        private static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (SfPicker)bindable;
            picker.Content = (bool)newValue ? picker.CreateDialog() : null;
        }

        private View CreateDialog()
        {
            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(HeaderText), source: this));

            var list = new ListView();
            list.SetBinding(ListView.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
            list.SetBinding(ListView.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, source: this));

            var okButton = new Button { Text = "OK" };
            okButton.Clicked += (sender, e) =>
            {
                OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs(SelectedItem));
                IsOpen = false;
            };

            return new StackLayout { Children = { header, list, okButton } };
        }
    }

    /// <summary>Data of <see cref="SfPicker.OkButtonClicked"/>.</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        /// <summary>The selected item.</summary>
        public object NewValue { get; }
    }
}
