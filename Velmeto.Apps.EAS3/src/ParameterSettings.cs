/*
 * Describes one adjustable device parameter, with its range, unit and display text. Static methods
 * look up and update entries in Eas3Constants.AllParameterSettings, matched by name or by bundle
 * type and position.
 */
using System.Collections.Generic;
using System.Linq;
using Velmeto.Apps.EAS3.Resources;

using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    public class ParameterSettings
    {
        public int BundleIndex { get; set; }
        public int BundleType { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public int ParameterID { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public string Unit { get; set; }
        public string DisplayValue { get; set; }
        public int ParameterValue { get; set; }
        public string MinimumLabel { get; set; }
        public string MaximumLabel { get; set; }
        public bool ShowCurrent { get; set; }
        public bool NeedThrottle { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// New entries start enabled; all other properties keep their type defaults until set.
        /// </summary>
        public ParameterSettings()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Returns the first entry with exactly this case-sensitive name, or null.
        /// </summary>
        public static ParameterSettings Get(string name)
        {
            return Eas3Constants.AllParameterSettings.Where(p => p.Name == name).FirstOrDefault();
        }

        public static ParameterSettings Get(int bundleType, int bundleIndex)
        {
            return Eas3Constants.AllParameterSettings.Where(p => p.BundleType == bundleType && p.BundleIndex == bundleIndex).FirstOrDefault();
        }

        /// <summary>
        /// Deferred LINQ query, so it reads the list again each time the result is enumerated.
        /// </summary>
        public static IEnumerable<ParameterSettings> GetBundle(int bundleType)
        {
            return Eas3Constants.AllParameterSettings.Where(p => p.BundleType == bundleType);
        }

        /// <summary>
        /// Values outside Minimum to Maximum (inclusive) are dropped without error, and so are
        /// unknown names. Example: with range 0 to 100 and Unit "%", value 40 sets ParameterValue
        /// to 40 and DisplayValue to "40%", while 120 changes nothing.
        /// </summary>
        public static void SetValue(string name, int value)
        {
            var parameter = Get(name);

            if (parameter != null)
            {
                if (value >= parameter.Minimum && value <= parameter.Maximum)
                {
                    parameter.ParameterValue = value;
                    parameter.DisplayValue = $"{value}{parameter.Unit}";
                }
            }
        }

        /// <summary>
        /// Unlike the name overload, this one writes any value without checking Minimum or Maximum.
        /// </summary>
        public static void SetValue(int bundleType, int bundleIndex, int value)
        {
            var parameter = Get(bundleType, bundleIndex);

            if (parameter != null)
            {
                parameter.ParameterValue = value;
                parameter.DisplayValue = $"{value}{parameter.Unit}";
            }
        }
    }
}
