using System.Collections.Generic;
using System.Linq;
using Velmeto.Apps.EAS3.Resources;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Constants of the EAS3 controller and the tables of its bundles and parameters.
    /// </summary>
    public static class Eas3Constants
    {
        #region Constants

        // param_id sent when an action has no parameter
        public const int NO_PARAM_ID = 0;

        // PIN levels
        public const int EAS3_PIN_ENDUSER = 0;
        public const int EAS3_PIN_OWNER = 1;
        public const int EAS3_PIN_SERVICE = 2;

        // Action (cmd_id) setting a parameter
        public const int EAS3_ACTION_SET_PARAMETER = 401;

        // Bundles (cmd_id of a bundle request)
        public const int EAS3_BUNDLE_GUI1 = 410;
        public const int EAS3_BUNDLE_GUI2 = 411;
        public const int EAS3_BUNDLE_HEATER = 412;
        public const int EAS3_BUNDLE_BURNUP = 413;
        public const int EAS3_BUNDLE_COMMON1 = 414;
        public const int EAS3_BUNDLE_COMMON2 = 415;
        public const int EAS3_BUNDLE_THROTTLE = 416;

        // Parameter (P100) holding the selected heater
        public const int EAS3_PARAMETER_ANALYSER_SELECT_HEATER = 100;

        // Heater number of "no heater selected", and the number the EAS3 reports for it
        public const int EAS3_HEATER_DEFAULT = 0;
        public const int EAS3_HEATER_PLACEHOLDER = 70;

        /// <summary>
        /// WLAN modes of the EAS3 (param_val of WLAN_MODE_SET).
        /// </summary>
        public enum WLAN
        {
            HOME = (int)WlanMode.UserStation,
        }

        #endregion

        #region Tables

        /// <summary>
        /// The parameter bundles of the service settings menu (P300 ... P600) with their reset commands.
        /// </summary>
        public static readonly List<Eas3BundleSettingsData> AllBundleSettings = new List<Eas3BundleSettingsData>
        {
            new Eas3BundleSettingsData { BundleType = EAS3_BUNDLE_HEATER, Name = "P300", Title = AppResource.HeaterParameters, ResetCommand = 521, ResetTitle = AppResource.ResetToFactoryDefaults },
            new Eas3BundleSettingsData { BundleType = EAS3_BUNDLE_BURNUP, Name = "P400", Title = AppResource.BurnupParameters, ResetCommand = 522, ResetTitle = AppResource.ResetToFactoryDefaults },
            new Eas3BundleSettingsData { BundleType = EAS3_BUNDLE_COMMON1, Name = "P500/1", Title = AppResource.CommonParameters1, ResetCommand = 523, ResetTitle = AppResource.ResetToFactoryDefaults },
            new Eas3BundleSettingsData { BundleType = EAS3_BUNDLE_COMMON2, Name = "P500/2", Title = AppResource.CommonParameters2, ResetCommand = 524, ResetTitle = AppResource.ResetToFactoryDefaults },
            new Eas3BundleSettingsData { BundleType = EAS3_BUNDLE_THROTTLE, Name = "P600", Title = AppResource.Throttle, ResetCommand = 525, ResetTitle = AppResource.ResetToFactoryDefaults },
        };

        /// <summary>
        /// The engine calibrations: k1 air damper (P201, P202), k2 throttle (P203, P204).
        /// </summary>
        public static readonly List<CalibrationSettings> AllCalibrationSettings = new List<CalibrationSettings>
        {
            new CalibrationSettings { Name = "k1", Title = AppResource.AirDumper, GetCommandID = 501, StartCommandID = 502, CalibrationCommandID = 503, EnterCommandID = 504, ResetCommandID = 505, StartID = "P201", ResetID = "P202" },
            new CalibrationSettings { Name = "k2", Title = AppResource.Throttle, GetCommandID = 511, StartCommandID = 512, CalibrationCommandID = 513, EnterCommandID = 514, ResetCommandID = 515, StartID = "P203", ResetID = "P204" },
        };

        /// <summary>
        /// The parameters by bundle and index in it: the owner parameters of the GUI1 bundle (by name),
        /// and the service parameters P301 ... P604. The parameters of the heater bundle and the throttle
        /// parameters except P601 are heater parameters, the others are set with EAS3_ACTION_SET_PARAMETER.
        /// </summary>
        public static readonly List<ParameterSettings> AllParameterSettings = new List<ParameterSettings>
        {
            // owner parameters (GUI1 bundle)
            new ParameterSettings { BundleType = EAS3_BUNDLE_GUI1, BundleIndex = 0, Name = "SPLUS", Title = "S+", ParameterID = 5, Minimum = 0, Maximum = 1, MinimumLabel = AppResource.Off, MaximumLabel = AppResource.On },
            new ParameterSettings { BundleType = EAS3_BUNDLE_GUI1, BundleIndex = 1, Name = "OEKO", Title = AppResource.Eco, ParameterID = 6, Minimum = 0, Maximum = 1, MinimumLabel = AppResource.Off, MaximumLabel = AppResource.On },
            new ParameterSettings { BundleType = EAS3_BUNDLE_GUI1, BundleIndex = 3, Name = "BACKLIGHT", Title = AppResource.DisplayBrightness, ParameterID = 7, Minimum = 0, Maximum = 100, Unit = "%", ShowCurrent = true },
            new ParameterSettings { BundleType = EAS3_BUNDLE_GUI1, BundleIndex = 4, Name = "BUZZER", Title = AppResource.SignalVolume, ParameterID = 8, Minimum = 0, Maximum = 2, MinimumLabel = AppResource.Quiet, MaximumLabel = AppResource.Loud, ShowCurrent = true },
            new ParameterSettings { BundleType = EAS3_BUNDLE_GUI1, BundleIndex = 5, Name = "REFILL", Title = AppResource.ReloadingIndications, ParameterID = 9, Minimum = 0, Maximum = 10, ShowCurrent = true },
            new ParameterSettings { BundleType = EAS3_BUNDLE_GUI1, BundleIndex = 11, Name = "THROTTLE", Title = AppResource.DamperFlap, ParameterID = 10, Minimum = 0, Maximum = 1, MinimumLabel = AppResource.Winter, MaximumLabel = AppResource.Summer },

            // heater parameters (P300), index 8: heating-off temperature, index 11: 0 = calibration possible
            Service(EAS3_BUNDLE_HEATER, 0, "P301", 1),
            Service(EAS3_BUNDLE_HEATER, 1, "P302", 2),
            Service(EAS3_BUNDLE_HEATER, 2, "P303", 3),
            Service(EAS3_BUNDLE_HEATER, 3, "P304", 4),
            Service(EAS3_BUNDLE_HEATER, 4, "P305", 5),
            Service(EAS3_BUNDLE_HEATER, 5, "P306", 6),
            Service(EAS3_BUNDLE_HEATER, 6, "P307", 7),
            Service(EAS3_BUNDLE_HEATER, 7, "P308", 8),
            Service(EAS3_BUNDLE_HEATER, 8, "P309", 9, maximum: 999, unit: "°C"),
            Service(EAS3_BUNDLE_HEATER, 9, "P310", 10),
            Service(EAS3_BUNDLE_HEATER, 10, "P311", 11),
            Service(EAS3_BUNDLE_HEATER, 11, "P312", 12, maximum: 1),

            // burn-up parameters (P400); parameters 18 and 19 are for heater 45 only
            Service(EAS3_BUNDLE_BURNUP, 0, "P401", 18),
            Service(EAS3_BUNDLE_BURNUP, 1, "P402", 19),
            Service(EAS3_BUNDLE_BURNUP, 2, "P403", 20),
            Service(EAS3_BUNDLE_BURNUP, 3, "P404", 21),

            // common parameters (P500)
            Service(EAS3_BUNDLE_COMMON1, 0, "P501", 22),
            Service(EAS3_BUNDLE_COMMON1, 1, "P502", 23),
            Service(EAS3_BUNDLE_COMMON1, 2, "P503", 24),
            Service(EAS3_BUNDLE_COMMON2, 0, "P504", 25),
            Service(EAS3_BUNDLE_COMMON2, 1, "P505", 26),
            Service(EAS3_BUNDLE_COMMON2, 2, "P506", 27),

            // throttle parameters (P600): P601 = parameter 33 "has throttle", the others are heater parameters
            Service(EAS3_BUNDLE_THROTTLE, 0, "P601", 33, maximum: 1),
            Service(EAS3_BUNDLE_THROTTLE, 1, "P602", 13, needThrottle: true),
            Service(EAS3_BUNDLE_THROTTLE, 2, "P603", 14, needThrottle: true),
            Service(EAS3_BUNDLE_THROTTLE, 3, "P604", 15, needThrottle: true),
        };

        /// <summary>
        /// The heaters by number; 0 is "no heater selected".
        /// </summary>
        public static readonly Dictionary<int, string> AllHeaters =
            Enumerable.Range(EAS3_HEATER_DEFAULT, EAS3_HEATER_PLACEHOLDER).ToDictionary(no => no, no => no == EAS3_HEATER_DEFAULT ? "-" : no.ToString());

        #endregion

        private static ParameterSettings Service(int bundleType, int bundleIndex, string name, int parameterID,
            int maximum = 255, string unit = "", bool needThrottle = false)
        {
            return new ParameterSettings
            {
                BundleType = bundleType,
                BundleIndex = bundleIndex,
                Name = name,
                Title = name,
                ParameterID = parameterID,
                Minimum = 0,
                Maximum = maximum,
                Unit = unit,
                ShowCurrent = true,
                NeedThrottle = needThrottle,
            };
        }
    }
}
