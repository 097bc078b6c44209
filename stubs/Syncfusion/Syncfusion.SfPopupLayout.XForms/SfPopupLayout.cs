// Stands in for the Syncfusion control library (paid, not served): Syncfusion.XForms.PopupLayout.SfPopupLayout from
// Syncfusion.SfPopupLayout.XForms. This is not the real control: a content view that shows its PopupView as its
// content while IsOpen is true, hides it (keeping its binding context) and raises Closed when IsOpen turns false.
// No renderer overlays it on the page.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>Shows a <see cref="PopupView"/> while <see cref="IsOpen"/> is true.</summary>
    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
                propertyChanged: OnIsOpenChanged);

        public static readonly BindableProperty PopupViewProperty =
            BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout), null,
                propertyChanged: OnPopupViewChanged);

        /// <summary>Raised when the popup has been closed (<see cref="IsOpen"/> turned false).</summary>
        public event EventHandler Closed;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public PopupView PopupView
        {
            get => (PopupView)GetValue(PopupViewProperty);
            set => SetValue(PopupViewProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (PopupView != null && Content != PopupView)
            {
                SetInheritedBindingContext(PopupView, BindingContext);
            }
        }

        private static void OnPopupViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (SfPopupLayout)bindable;
            if (newValue is PopupView popupView)
            {
                popupView.PopupLayout = layout;
                SetInheritedBindingContext(popupView, layout.BindingContext);
            }
            if (layout.IsOpen)
            {
                layout.Content = layout.ShowPopupView();
            }
        }

        private static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (SfPopupLayout)bindable;
            if ((bool)newValue)
            {
                layout.Content = layout.ShowPopupView();
            }
            else
            {
                if (layout.Content != null)
                {
                    // hidden, not taken out: the popup's bindings keep their context while it closes
                    layout.Content.IsVisible = false;
                }
                layout.Closed?.Invoke(layout, EventArgs.Empty);
            }
        }

        private View ShowPopupView()
        {
            if (PopupView != null)
            {
                PopupView.CreateContent();
                PopupView.IsVisible = true;
            }
            return PopupView;
        }
    }
}
