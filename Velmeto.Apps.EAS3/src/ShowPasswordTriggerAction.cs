/*
 * Toggles a password-visibility flag each time an ImageButton fires this trigger action, and swaps
 * the button's image to match. The image comes from an embedded PNG whose name is ShowIcon or
 * HideIcon plus a "light" or "dark" suffix for the current app theme. Flipping HidePassword raises
 * PropertyChanged, so bindings can follow the state.
 */
using System;
using Xamarin.Essentials;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.ComponentModel;

namespace Velmeto.Apps.EAS3 {
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged {

        public string ShowIcon { get; set; }
        public string HideIcon { get; set; }
        public bool HidePassword {
            get { return mHidePassword; }
            set {
                // The event fires only on an actual change, so setting the same value twice
                // notifies once.
                if(mHidePassword != value) {
                    mHidePassword = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;


        protected override void Invoke(ImageButton sender) {
            // Any theme other than Light, including Unspecified, uses the dark icon set.
            string apType = Application.Current.RequestedTheme == OSAppTheme.Light ? "light" : "dark";

            // The image is chosen from the state before the flip: hidden gets ShowIcon and visible
            // gets HideIcon.
            sender.Source = HidePassword ? GetImageFromResource(ShowIcon, apType) : GetImageFromResource(HideIcon, apType);
            HidePassword = !HidePassword;
        }

        protected ImageSource GetImageFromResource(string name, string apType = null) {
            try {
                if(!string.IsNullOrEmpty(apType)) {
                    name = name + "-" + apType;
                }
                // E.g. "eye" with "dark" loads Velmeto.Apps.EAS3.Resources.eye-dark.png from the
                // assembly holding ControlBaseViewModel; any exception returns null.
                return ImageSource.FromResource("Velmeto.Apps.EAS3.Resources." + name + ".png", typeof(ControlBaseViewModel).GetTypeInfo().Assembly);
            } catch( Exception ) { }
            return null;
        }
        /// <summary>
        /// This starts true, so the first tap sets ShowIcon and turns the flag to false.
        /// </summary>
        protected bool mHidePassword = true;
    }
}
