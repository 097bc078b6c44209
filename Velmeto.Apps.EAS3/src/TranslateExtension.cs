/*
 * Markup extension that looks up Text as a key in this assembly's AppResource resources for the
 * current culture and returns the localized string, or null when Text is null.
 */
using System.Globalization;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Xamarin.Essentials;

namespace Velmeto.Apps.EAS3
{
  [ContentProperty("Text")]
  public class TranslateExtension : IMarkupExtension
  {
    // Include the relative path to the our Resources/AppResource file in your resourceId
    const string ResourceId = "Velmeto.Apps.EAS3.Resources.AppResource";

    public string Text { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
      if (Text == null)
      {
        return null;
      }

      var culture = CultureInfo.CurrentCulture;
      // A new ResourceManager is built on every call, and a key absent from the resources makes
      // GetString return null.
      var resourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

      return resourceManager.GetString(Text, culture);
    }
  }
}
