/*
 * Holds the app's process-wide EAS3 state as public static fields, with properties derived from
 * them and small conversion helpers that other code calls directly. Fields such as the firmware
 * version, status, PIN level and the last broadcast or bundle are assigned elsewhere. Computed
 * properties like IsConnected, BurningPhase and CurrentAccessLevel are evaluated on every read, so
 * they follow the latest assignment. The helper methods are lookups with no side effects: return
 * codes, WLAN modes and throttle values map to text or enums, firmware strings are compared as
 * invariant-culture doubles, and WLAN passwords are percent-encoded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Velmeto.Apps.EAS3.Resources;
using FluentAssertions;

namespace Velmeto.Apps.EAS3
{
    public static class Eas3Globals
    {
        // Protocol levels (an entry is recorded if its level is at least ProtocolLevel)
        public const int PROT_TRC = 0;
        public const int PROT_DBG = 1;
        public const int PROT_INF = 2;
        public const int PROT_WARN = 3;
        public const int PROT_ERR = 4;

        // Return codes, as described by GetTextForRC
        public const int RC_SUCCESS = 0;
        public const int RC_XML_PARSE_FAILED = 1;
        public const int RC_XML_CHECK_FAILED = 2;
        public const int RC_ACTION_FAILED = 3;
        public const int RC_NOT_AVAILABLE = 4;
        public const int RC_ALREADY_RUNNING = 5;
        public const int RC_INITIALIZE_FAILED = 6;
        public const int RC_STREAM_NOT_WRITABLE = 7;
        public const int RC_STREAM_NOT_READABLE = 8;
        public const int RC_HTTP_FAILED = 9;
        public const int RC_TIMEOUT = 10;
        public const int RC_FORBIDDEN = 11;
        public const int RC_BURNING_PHASE = 12;
        public const int RC_CONNECTION_FAILED = 13;
        public const int RC_CREDENTIALS_MISSING = 14;
        public const int RC_UPDATE_LINE_WRONG = 15;
        public const int RC_SELECT_WLAN_TYPE = 16;
        public const int RC_NO_WLAN = 17;

        // UDP port the EAS3 broadcasts to
        public const int BROADCAST_PORT = 8082;
        // A reply containing this text is a forbidden action call
        public const string HTTP_FORBIDDEN = "FORBIDDEN:";

        /// <summary>
        /// Returns the same value as Eas3HeaterTemp, read on each access, so it follows later
        /// writes to that field.
        /// </summary>
        public static int Eas3HeaterTempGrad => Eas3HeaterTemp;
        public static IPAddress Eas3Address = null;
        public static IPAddress LocalDeviceIP = null;
        public static bool Eas3DoorOpen = true;
        public static WlanMode CurrentWlanMode = WlanMode.Unknown;

        /// <summary>
        /// CurrentAccessLevel and CurrentPinLevelText derive from this value on every read, and
        /// both throw ArgumentException if it is set outside 0 to 3.
        /// </summary>
        public static int CurrentPinLevel = Eas3Constants.EAS3_PIN_ENDUSER;
        public static int CurrentHeaterNO = Eas3Constants.EAS3_HEATER_DEFAULT;
        public static AccessRight CurrentAccessLevel => GetCurrentAccessLevel(CurrentPinLevel);
        public static string CurrentPinLevelText => GetPinLevelText(CurrentPinLevel);

        /// <summary>
        /// Recomputed from LocalDeviceIP each time it is read; see GetServiceCommand.
        /// </summary>
        public static int ServiceCommand => GetServiceCommand(LocalDeviceIP);

        public static int Eas3Calls = 0;
        public static int Eas3FailedCalls = 0;
        public static int Eas3HeaterTemp = 0;
        public static int Eas3BroadcastCounter = 0;
        public static int Eas3BundleCounter = 0;
        public static int Eas3WlanResetCounter = 0;
        public static int Eas3ResetBroadcastCounter = 0;
        public static int Eas3ResetBundleCounter = 0;

        public static bool PlayingErrorSound = false;
        public static bool PlayingWarningSound = false;

        public static bool IosConnectRunning = false;


        public static bool ControlsChanged = true;
        public static bool AutoAcceptIpChange = false;

        public static int Eas3Ip = 0;
        public static int Eas3Status = 0;
        public static int Eas3ParamVersion = 0;
        public static string Eas3ServicePassword = string.Empty;
        public static string Eas3FirmwareVersion = string.Empty;

        public static Eas3BroadcastData LastBroadcast = null;
        public static Eas3BundleData LastBundle = null;

        public static bool Eas3WlanAvailable = false;
        public static bool Eas3Verified = false;

        public static int ActiveEas3NO = 0;

        public static bool ShowGridLines = false;

        /// <summary>
        /// ConcurrentBag accepts adds from several threads but keeps no order, so entries can be
        /// enumerated in any sequence.
        /// </summary>
        public static ConcurrentBag<RefillInterval> RefillIntervals = new ConcurrentBag<RefillInterval>();

        /// <summary>
        /// True only for status values 1 through 4; 0 and any value from 5 up count as outside the
        /// burning phase.
        /// </summary>
        public static bool BurningPhase => Eas3Status >= 1 && Eas3Status < 5;
        public static string BurningPhaseText => GetBurningPhaseText();

        public static bool IsConnected
        {
            get
            {
                // && binds tighter than ||, so this means a non-expired broadcast, or a
                // non-expired bundle, or an update in progress. A running update therefore counts
                // as connected even when both messages are null or expired.
                return LastBroadcast != null && !LastBroadcast.IsExpired || LastBundle != null && !LastBundle.IsExpired || Eas3UpdateRunning;
            }
        }

        public static bool Eas3HeatingUpError = false;
        public static bool Eas3HeatingError = false;
        public static bool Eas3TooHotError = false;
        public static bool Eas3DoorOpenError = false;

        public static bool ServiceAuthenticated = false;

        public static DateTime BurningPhaseStart = DateTime.MinValue;
        public static DateTime BurningPhaseEnd = DateTime.MinValue;

        /// <summary>
        /// Seconds since BurningPhaseStart, measured against local time on each read. MinValue
        /// marks an unset start and yields 0 rather than a huge span.
        /// </summary>
        public static double BurningPhaseDuration => BurningPhaseStart == DateTime.MinValue ? 0 : (DateTime.Now - BurningPhaseStart).TotalSeconds;

        public static bool Eas3UpdateRunning = false;

        public static int ProtocolLevel = PROT_DBG;

        public static Dictionary<string, bool> ClosedErrors = new System.Collections.Generic.Dictionary<string, bool>();
        public static bool DoorHintClosed = false;

        /// <summary>
        /// Maps PIN levels 0 to 3 onto access rights in ascending order; any other value throws
        /// instead of falling back to a default.
        /// </summary>
        private static AccessRight GetCurrentAccessLevel(int pinLevel)
        {
            switch (pinLevel)
            {
                case 0: return AccessRight.User;
                case 1: return AccessRight.Owner;
                case 2: return AccessRight.Handicraft;
                case 3: return AccessRight.Service;
                default: throw new ArgumentException($"Unknown PIN level: '{pinLevel}'.");
            }
        }

        /// <summary>
        /// Uses the same 0 to 3 numbering as GetCurrentAccessLevel but returns localized text from
        /// AppResource, and throws for any other level.
        /// </summary>
        private static string GetPinLevelText(int pinLevel)
        {
            switch (pinLevel)
            {
                case 0: return AppResource.User;
                case 1: return AppResource.Owner;
                case 2: return AppResource.Handicraft;
                case 3: return AppResource.Service;
                default: throw new ArgumentException($"Unknown PIN level: '{pinLevel}'.");
            }
        }

        /// <summary>
        /// An integer cast to WlanMode that matches no named member throws instead of returning a
        /// token.
        /// </summary>
        public static string GetWlanModeText(WlanMode wlanMode)
        {
            switch (wlanMode)
            {
                case WlanMode.UserAP: return "userap";
                case WlanMode.ServiceAP: return "serviceap";
                case WlanMode.UserStation: return "userstation";
                case WlanMode.Unknown: return "unknown";
                default: throw new ArgumentException($"Unknown WLAN mode: '{wlanMode}'.");
            }
        }

        /// <summary>
        /// Appends the numeric code in parentheses, e.g. RC_TIMEOUT gives "EAS3 broadcast missing
        /// (10).". Any value outside 0 to 17 throws ArgumentException, so pass only the RC_
        /// constants.
        /// </summary>
        public static string GetTextForRC(int rc)
        {
            switch (rc)
            {
                case RC_SUCCESS: return $"OK ({rc}).";
                case RC_XML_PARSE_FAILED: return $"XML cannot be parsed ({rc}).";
                case RC_XML_CHECK_FAILED: return $"XML check failed ({rc}).";
                case RC_ACTION_FAILED: return $"EAS3 action failed ({rc}).";
                case RC_NOT_AVAILABLE: return $"EAS3 not available ({rc}).";
                case RC_ALREADY_RUNNING: return $"EAS3 broadcast is already running ({rc}).";
                case RC_INITIALIZE_FAILED: return $"EAS3 broadcast failed ({rc}).";
                case RC_STREAM_NOT_WRITABLE: return $"EAS3 TCP write failed ({rc}).";
                case RC_STREAM_NOT_READABLE: return $"EAS3 TCP read failed ({rc}).";
                case RC_HTTP_FAILED: return $"EAS3 TCP error ({rc}).";
                case RC_TIMEOUT: return $"EAS3 broadcast missing ({rc}).";
                case RC_FORBIDDEN: return $"EAS3 forbidden action call ({rc}).";
                case RC_BURNING_PHASE: return $"No calls possible in burning phase ({rc}).";
                case RC_CONNECTION_FAILED: return $"Connection to EAS3 network failed ({rc}).";
                case RC_CREDENTIALS_MISSING: return $"Credentials (SSID, password) are missing ({rc}).";
                case RC_UPDATE_LINE_WRONG: return $"Returned line index after EAS update call is wrong ({rc}).";
                case RC_SELECT_WLAN_TYPE: return $"WLAN type must be manually selected for iOS ({rc}).";
                case RC_NO_WLAN: return $"No WLAN connected / available ({rc}).";
                default: throw new ArgumentException($"Unknown return code: '{rc}'.");
            }
        }

        private static int GetServiceCommand(IPAddress localIP)
        {
            if (localIP == null)
            {
                return 84307;
            }
            var ipParts = localIP.ToString().Split('.');
            if (int.TryParse(ipParts[ipParts.Length - 1], out int ip))
            {
                return 84307 + ip;
            }
            return 84307;
        }

        private static string GetBurningPhaseText()
        {
            return !BurningPhase ? AppResource.InActive : AppResource.Active;
        }

        public static Eas3BundleSettingsData GetBundleSettings(int bundleType)
        {
            // Returns the first entry of Eas3Constants.AllBundleSettings with a matching type, or
            // null when none matches.
            return Eas3Constants.AllBundleSettings.FirstOrDefault(bs => bs.BundleType == bundleType);
        }

        /// <summary>
        /// Buckets the raw value in steps of 25, and a higher value gives a more open mode. For
        /// example, 60 falls in 51 to 75 and gives Half, 101 and above give Open, and 0 or any
        /// negative value gives NoThrottle.
        /// </summary>
        public static ThrottleMode GetThrottleMode(int throttleValue)
        {
            // Do not change (only for new EAS)!
            switch (throttleValue)
            {
                case int n when n > 0 && n <= 25:
                    return ThrottleMode.Closed;
                case int n when n > 25 && n <= 50:
                    return ThrottleMode.ThreeQuarter;
                case int n when n > 50 && n <= 75:
                    return ThrottleMode.Half;
                case int n when n > 75 && n <= 100:
                    return ThrottleMode.OneQuarter;
                case int n when n > 100:
                    return ThrottleMode.Open;
                default:
                    return ThrottleMode.NoThrottle;
            }
        }

        /// <summary>
        /// Translates the codes 1 to 5 into the modes from Closed to Open; every other code,
        /// including 0, gives NoThrottle.
        /// </summary>
        public static ThrottleMode ConvertThrottleMode(int throttleMode)
        {
            switch (throttleMode)
            {
                case 1:
                    return ThrottleMode.Closed;
                case 2:
                    return ThrottleMode.ThreeQuarter;
                case 3:
                    return ThrottleMode.Half;
                case 4:
                    return ThrottleMode.OneQuarter;
                case 5:
                    return ThrottleMode.Open;
                default:
                    return ThrottleMode.NoThrottle;
            }
        }

        /// <summary>
        /// NoThrottle, or any unlisted value, returns null, so callers must handle a missing token.
        /// </summary>
        public static string GetThrottleModeAsText(ThrottleMode throttleMode)
        {
            switch (throttleMode)
            {
                case ThrottleMode.Closed:
                    return "geschlossen";
                case ThrottleMode.ThreeQuarter:
                    return "3_4";
                case ThrottleMode.Half:
                    return "1_2";
                case ThrottleMode.OneQuarter:
                    return "1_4";
                case ThrottleMode.Open:
                    return "offen";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Prefixes the name with the resources namespace, so "a.xml" is looked up as
        /// "Velmeto.Apps.EAS3.Resources.a.xml". The null-or-empty assertion sits outside the try,
        /// so its exception reaches the caller. A missing resource yields a null stream, the
        /// StreamReader constructor then throws, and the catch turns that, like any read error,
        /// into a null result.
        /// </summary>
        public static async Task<string> GetFromResource(string name)
        {
            name.Should().NotBeNullOrEmpty();

            try
            {
                var assembly = typeof(Eas3Globals).GetTypeInfo().Assembly;

                string resourcePath = "Velmeto.Apps.EAS3.Resources." + name;
                using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
                using (var reader = new StreamReader(stream))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch
            {
                return null;
            }
        }

        public static bool EasUpdateNecessary()
        {
            try
            {
                // When the device has reported no version, this value is compared with itself and
                // the method returns false.
                string localEasFirmware = "3.25";
                string easFirmware = !string.IsNullOrEmpty(Eas3FirmwareVersion) ? Eas3FirmwareVersion : localEasFirmware;
                // check if local version is newer
                var newVersion = double.Parse(localEasFirmware, NumberStyles.Float, CultureInfo.InvariantCulture);
                // Example: device "3.20" parses to 3.2, below 3.25, so the result is true, while
                // "3.25" or higher gives false. A string that is not a plain invariant decimal
                // throws and ends in the catch, which also gives false.
                var oldVersion = double.Parse(easFirmware, NumberStyles.Float, CultureInfo.InvariantCulture);
                return newVersion > oldVersion;
            }
            catch (Exception)
            {
                // Ignored
            }

            return false;
        }

        public static int GetUpdateFactor()
        {
            try
            {
                // An empty version is treated as 3.03, which is below 3.04 and gives factor 2. For
                // example, "3.05" gives 3, and an unparsable version also ends with 2.
                string easFirmware = !string.IsNullOrEmpty(Eas3FirmwareVersion) ? Eas3FirmwareVersion : "3.03";
                var oldVersion = double.Parse(easFirmware, NumberStyles.Float, CultureInfo.InvariantCulture);
                return oldVersion < 3.04 ? 2 : 3;
            }
            catch (Exception)
            {
                // Ignored
            }

            return 2;
        }

        public static bool UpdatePosAvailable()
        {
            try
            {
                // An empty version counts as 3.03 and returns false. Only versions that parse to
                // 3.09 or higher return true, e.g. "3.10" parses to 3.1 and passes.
                string easFirmware = !string.IsNullOrEmpty(Eas3FirmwareVersion) ? Eas3FirmwareVersion : "3.03";
                var oldVersion = double.Parse(easFirmware, NumberStyles.Float, CultureInfo.InvariantCulture);
                return oldVersion >= 3.09;
            }
            catch (Exception)
            {
                // Ignored
            }

            return false;
        }

        /// <summary>
        /// Replaces each listed character with % and its two-digit uppercase hex ASCII code, and
        /// copies every other character, including spaces, unchanged. Because '%' is encoded too,
        /// "a#%" becomes "a%23%25" and an existing percent sign cannot be read as an escape. A null
        /// password throws NullReferenceException at the foreach, and an empty one returns an empty
        /// string.
        /// </summary>
        public static string EncodeWlanPassword(string password)
        {
            string encoded = string.Empty;
            foreach (char c in password)
            {
                string chars = string.Empty;
                switch (c)
                {
                    case '"': chars = "%22"; break;
                    case '#': chars = "%23"; break;
                    case '$': chars = "%24"; break;
                    case '%': chars = "%25"; break;
                    case '&': chars = "%26"; break;
                    case ',': chars = "%2C"; break;
                    case '@': chars = "%40"; break;
                    case '[': chars = "%5B"; break;
                    case ']': chars = "%5D"; break;
                    case '{': chars = "%7B"; break;
                    case '|': chars = "%7C"; break;
                    case '}': chars = "%7D"; break;
                    default: chars = c.ToString(); break;
                }
                encoded += chars;
            }

            return encoded;
        }
    }
}
