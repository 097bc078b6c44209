/*
 * Wraps an undecoded list of settings values together with its PIN level and bundle type; no
 * positions are interpreted.
 */
using System.Collections.Generic;

namespace Velmeto.Apps.EAS3
{
    public class Eas3SettingsBundleData : Eas3BundleData
    {
        public static Eas3SettingsBundleData Create(IEnumerable<int> data, int pinLevel, int bundleType)
        {
            return new Eas3SettingsBundleData
            {
                PinLevel = pinLevel,
                Data = data,
                BundleType = bundleType
            };
        }
    }
}
