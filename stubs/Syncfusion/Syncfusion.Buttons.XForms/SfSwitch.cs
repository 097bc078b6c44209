// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.Buttons.SfSwitch and its
// settings types from Syncfusion.Buttons.XForms. This is not the real control: a content view that holds its state,
// toggles it when tapped, raises StateChanged and goes to the visual state "On", "Off" or "Indeterminate".
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>A switch whose state is on (true), off (false) or indeterminate (null).</summary>
    public class SfSwitch : ContentView
    {
        public static readonly BindableProperty IsOnProperty =
            BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay,
                propertyChanged: OnIsOnChanged, coerceValue: CoerceIsOn);

        public static readonly BindableProperty AllowIndeterminateStateProperty =
            BindableProperty.Create(nameof(AllowIndeterminateState), typeof(bool), typeof(SfSwitch), false);

        public static readonly BindableProperty VisualTypeProperty =
            BindableProperty.Create(nameof(VisualType), typeof(VisualType), typeof(SfSwitch), VisualType.Default);

        public static readonly BindableProperty SwitchSettingsProperty =
            BindableProperty.Create(nameof(SwitchSettings), typeof(SwitchSettings), typeof(SfSwitch), null);

        /// <summary>Raised when <see cref="IsOn"/> changes.</summary>
        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;

        public SfSwitch()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
        }

        public bool? IsOn
        {
            get => (bool?)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public bool AllowIndeterminateState
        {
            get => (bool)GetValue(AllowIndeterminateStateProperty);
            set => SetValue(AllowIndeterminateStateProperty, value);
        }

        public VisualType VisualType
        {
            get => (VisualType)GetValue(VisualTypeProperty);
            set => SetValue(VisualTypeProperty, value);
        }

        /// <summary>The settings of the current state; the visual states "On", "Off" and "Indeterminate" set it.</summary>
        public SwitchSettings SwitchSettings
        {
            get => (SwitchSettings)GetValue(SwitchSettingsProperty);
            set => SetValue(SwitchSettingsProperty, value);
        }

        protected override void ChangeVisualState()
        {
            base.ChangeVisualState();
            VisualStateManager.GoToState(this, IsOn == true ? "On" : IsOn == false ? "Off" : "Indeterminate");
        }

        private void OnTapped()
        {
            if (IsEnabled)
            {
                IsOn = IsOn != true;
            }
        }

        private static object CoerceIsOn(BindableObject bindable, object value)
        {
            return value == null && !((SfSwitch)bindable).AllowIndeterminateState ? false : value;
        }

        private static void OnIsOnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var sfSwitch = (SfSwitch)bindable;
            sfSwitch.ChangeVisualState();
            sfSwitch.StateChanged?.Invoke(sfSwitch, new SwitchStateChangedEventArgs((bool?)newValue));
        }
    }

    /// <summary>The look of an <see cref="SfSwitch"/>.</summary>
    public enum VisualType
    {
        Default,
        Custom
    }

    /// <summary>Data of <see cref="SfSwitch.StateChanged"/>.</summary>
    public class SwitchStateChangedEventArgs : EventArgs
    {
        public SwitchStateChangedEventArgs(bool? newValue)
        {
            NewValue = newValue;
        }

        public bool? NewValue { get; }
    }

    /// <summary>Colours of a switch in one state.</summary>
    public abstract class SwitchSettings
    {
        public Color ThumbBorderColor { get; set; } = Color.Default;
        public Color ThumbColor { get; set; } = Color.Default;
        public Color TrackBorderColor { get; set; } = Color.Default;
        public Color TrackColor { get; set; } = Color.Default;
        public Color BusyIndicatorColor { get; set; } = Color.Default;
    }

    /// <summary>Colours of a switch in the state <typeparamref name="TState"/>.</summary>
    public class DefaultSwitchSettings<TState> : SwitchSettings
    {
    }

    /// <summary>The on state (IsOn true).</summary>
    public sealed class OnState
    {
    }

    /// <summary>The off state (IsOn false).</summary>
    public sealed class OffState
    {
    }

    /// <summary>The indeterminate state (IsOn null).</summary>
    public sealed class IndeterminateState
    {
    }
}
