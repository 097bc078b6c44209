// Stands in for the phone platform (Android) of Xamarin.Forms, headless: the system resources, i.e. the device
// styles (Device.Styles) that Android builds from its text appearances, here Label styles with their font sizes.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace XamarinForms.Platform
{
    internal class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(22);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(18);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(14);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(18);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
