// Stands in for the EAS3 controller (a device, not rebuilt): its state and the answers to the app's action calls,
// in the forms the app's own parsers read (Eas3ActionService.CheckEasResult, Eas3BroadcastData.Parse,
// Eas3Gui1BundleData.Parse). Parameters it is sent are returned later, bundles are built from the current values,
// the PIN level follows the login actions, a firmware upload is taken record by record and checked.
using System.Globalization;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Velmeto.Apps.EAS3;

namespace Eas3Device;

public sealed class Controller
{
    const int Ambient = 20;
    const int MaxSamples = 2000;
    const int UpdateFirmware = 325;     // version taken after an upload whose S0 header names none
    const int ParamVersion = 12;        // parameter version (GUI1 index 8)
    const int HeaterParameter = 100;    // the parameter that selects the heater (HWG 11, GUI1 index 13)
    const int AddressPart = 1;          // last octet of the listen address 127.0.0.1 (the broadcasts' a)

    // The tables below follow the app's Eas3Constants tables (AllParameterSettings, AllBundleSettings,
    // AllCalibrationSettings, EAS3_PARAMETER_ANALYSER_SELECT_HEATER).
    /// <summary>Parameter ids shown at GUI1 indexes 0..5 and 11: S+, Oeko, summer (none), backlight, buzzer, refill, throttle.</summary>
    static readonly int[] Gui1Params = { 5, 6, 0, 7, 8, 9, 10 };

    /// <summary>Bundle layouts: (false, id) a parameter, (true, id) a heater parameter of the current heater.</summary>
    static readonly Dictionary<int, (bool Heater, int Id)[]> Bundles = new()
    {
        [412] = Enumerable.Range(1, 12).Select(id => (true, id)).ToArray(),
        [413] = new[] { (false, 18), (false, 19), (false, 20), (false, 21) },
        [414] = new[] { (false, 22), (false, 23), (false, 24) },
        [415] = new[] { (false, 25), (false, 26), (false, 27) },
        [416] = new[] { (false, 33), (true, 13), (true, 14), (true, 15) },
    };

    /// <summary>Bundle reset commands: command id, bundle.</summary>
    static readonly Dictionary<int, int> ResetCommands = new() { [521] = 412, [522] = 413, [523] = 414, [524] = 415, [525] = 416 };

    /// <summary>Factory values: S+ off, Oeko on, backlight 80 %, buzzer 1, refill 0, throttle 1, has throttle, heater 1.</summary>
    static readonly Dictionary<int, int> FactoryParams = new()
    {
        [5] = 0, [6] = 1, [7] = 80, [8] = 1, [9] = 0, [10] = 1, [33] = 1, [HeaterParameter] = 1,
    };

    /// <summary>Factory heater values: 9 (bundle 412 index 8) heating-off temperature; others 0 (12: calibration possible).</summary>
    static readonly Dictionary<int, int> FactoryHeaterParams = new() { [9] = 450 };

    /// <summary>One engine calibration: its command ids and the motor position in percent.</summary>
    sealed class Calibration
    {
        public int Get, Start, Step, Enter, Reset;
        public int Value = 50;
        public int Target = -1;
    }

    readonly object mLock = new();
    readonly int mSampleSeconds, mPhaseSeconds;
    readonly Calibration[] mCalibrations =
    {
        new() { Get = 501, Start = 502, Step = 503, Enter = 504, Reset = 505 },
        new() { Get = 511, Start = 512, Step = 513, Enter = 514, Reset = 515 },
    };
    readonly Dictionary<int, int> mParams = new(FactoryParams);
    readonly Dictionary<(int Heater, int Id), int> mHeaterParams = new();
    readonly List<int> mSamples = new();
    readonly int[] mCounters = new int[6];   // burn-offs, refills, heat-up errors, heating errors, total hours, too-hot errors

    int mPin, mStatus, mStatus1, mStatus2, mTemperature = Ambient, mSpeed, mBroadcastMs;
    int mWlanMode, mActiveWlanMode, mWlanRestarts;
    string mHomeSsid = "", mHomePassword = "", mLastCall = "";
    bool mDoorOpen = true;
    DateTime mBurnStart, mNextSample;
    double mBurnSeconds;
    int mUpdateLast = -1, mUpdateVersion;

    public int EasNo { get; private set; }
    public string Ssid { get; }
    public int Firmware { get; private set; }
    public int BroadcastPeriod { get { lock (mLock) { return mBroadcastMs / (mSpeed + 1); } } }

    public Controller(Settings settings)
    {
        Ssid = settings.Get("SSID", "EAS3-0001");
        EasNo = settings.Int("NO", 0);
        Firmware = settings.Int("FIRMWARE", 300);
        mBroadcastMs = settings.Int("BROADCAST_MS", 1000);
        mSampleSeconds = Math.Max(1, settings.Int("SAMPLE_S", 8));
        mPhaseSeconds = Math.Max(1, settings.Int("PHASE_S", 60));
    }

    int Param(int id) => mParams.TryGetValue(id, out var v) ? v : 0;
    int Heater => Param(HeaterParameter);
    int HeaterParam(int heater, int id) =>
        mHeaterParams.TryGetValue((heater, id), out var v) ? v : FactoryHeaterParams.GetValueOrDefault(id);
    int Value((bool Heater, int Id) entry) => entry.Heater ? HeaterParam(Heater, entry.Id) : Param(entry.Id);
    int HeatingOffTemperature => Value(Bundles[412][8]);

    #region action calls

    /// <summary>Answers one action call: HTTP status and the html body.</summary>
    public (int Status, string Body) Call(int cmd, int paramId, string val)
    {
        lock (mLock)
        {
            mLastCall = $"{cmd} {paramId} {(cmd == (int)ActionCodeExt.HOME_WLAN_PASSWORD_SET ? "***" : val)}";
            if (mPin < NeededPin(cmd))
            {
                return Forbidden();
            }
            var calibration = mCalibrations.FirstOrDefault(c => new[] { c.Get, c.Start, c.Step, c.Enter, c.Reset }.Contains(cmd));
            if (calibration != null)
            {
                return Calibrate(calibration, cmd, val);
            }
            if (ResetCommands.TryGetValue(cmd, out var resetBundle))
            {
                return Par(cmd, ResetBundle(resetBundle));
            }
            if (cmd == (int)Eas3Commands.Commands.cmdSetSpeed)
            {
                if (!int.TryParse(val, out var speed) || speed < 0) { return BadRequest(); }
                mSpeed = speed;
                return Par(cmd, speed);
            }
            if (cmd >= 410 && cmd <= 416)
            {
                return Bundle(cmd, BundleValues(cmd));
            }
            if (cmd >= (int)ActionCodeExt.HEATER_PARAM_GET_1 && cmd < (int)ActionCodeExt.HEATER_PARAM_SET_1)
            {
                return Par(cmd, HeaterParam(cmd - (int)ActionCodeExt.HEATER_PARAM_GET_1 + 1, paramId));
            }
            if (cmd >= (int)ActionCodeExt.HEATER_PARAM_SET_1 && cmd < (int)ActionCodeExt.HEATER_PARAM_SET_1 + 100)
            {
                if (!int.TryParse(val, out var value)) { return BadRequest(); }
                mHeaterParams[(cmd - (int)ActionCodeExt.HEATER_PARAM_SET_1 + 1, paramId)] = value;
                return Par(cmd, value);
            }

            switch (cmd)
            {
                case (int)ActionCodeExt.GET_USER_LEVEL:
                    return Par(cmd, mPin);
                case (int)ActionCodeExt.USER_LOGIN:
                    mPin = 1;
                    return Par(cmd, mPin);
                case (int)ActionCodeExt.SPECIALIST_LOGIN:
                    mPin = paramId == 3 ? 3 : 2;
                    return Par(cmd, mPin);
                case (int)ActionCodeExt.SET_EAS_NO:
                    if (!int.TryParse(val, out var no) || no < 0 || no > 4) { return BadRequest(); }
                    EasNo = no;
                    return Par(cmd, no);
                case (int)ActionCodeExt.GET_EAS_NO:
                    return Par(cmd, EasNo);
                case (int)ActionCodeExt.EAS_CLEAR_ERRORS:
                    mStatus1 = 0;
                    mStatus2 &= ~0b11;                                  // door-open and too-hot errors
                    return Par(cmd, 0);
                case (int)ActionCodeExt.GET_TEMPERATURE:
                    return Par(cmd, paramId switch { 3 => Ambient, 4 or 5 => mStatus, _ => mTemperature });
                case (int)ActionCodeExt.HWG:
                    return paramId == 11 ? Par(cmd, Heater) : BadRequest();
                case (int)ActionCodeExt.HOME_WLAN_SSID_SET:
                    mHomeSsid = val;
                    return Par(cmd, val);
                case (int)ActionCodeExt.HOME_WLAN_PASSWORD_SET:
                    mHomePassword = Uri.UnescapeDataString(val);        // the app's EncodeWlanPassword
                    return Par(cmd, mHomePassword.Length);
                case (int)ActionCodeExt.WLAN_MODE_SET:
                    if (!int.TryParse(val, out var mode)) { return BadRequest(); }
                    mWlanMode = mode;
                    return Par(cmd, mode);
                case (int)ActionCodeExt.WLAN_RESTART:
                    mActiveWlanMode = mWlanMode;
                    mWlanRestarts++;
                    return Par(cmd, mActiveWlanMode);
                case (int)ActionCodeExt.EAS_UPDATE_POS:
                    return Par(cmd, Math.Max(mUpdateLast, 0));
                case (int)ActionCodeExt.EAS_UPDATE:
                    return Par(cmd, Update(paramId, val));
                case 101:                                               // test request
                    return Par(cmd, Firmware);
                case 400:
                    return Par(cmd, Param(paramId));
                case 401:
                    if (!int.TryParse(val, out var set)) { return BadRequest(); }
                    mParams[paramId] = set;
                    return Par(cmd, set);
                default:                                                // an unknown command
                    return BadRequest();
            }
        }
    }

    /// <summary>PIN level a command needs: reads 0, owner writes 1, service writes 2.</summary>
    int NeededPin(int cmd)
    {
        if (mCalibrations.Any(c => c.Get == cmd) || (cmd >= 413 && cmd <= 416) ||
            (cmd >= (int)ActionCodeExt.HEATER_PARAM_GET_1 && cmd < (int)ActionCodeExt.HEATER_PARAM_SET_1))
        {
            return 1;
        }
        if (mCalibrations.Any(c => new[] { c.Start, c.Step, c.Enter, c.Reset }.Contains(cmd)) || ResetCommands.ContainsKey(cmd) ||
            (cmd >= (int)ActionCodeExt.HEATER_PARAM_SET_1 && cmd < (int)ActionCodeExt.HEATER_PARAM_SET_1 + 100))
        {
            return 2;
        }
        return cmd switch
        {
            (int)ActionCodeExt.SET_EAS_NO or 401 or (>= (int)ActionCodeExt.HOME_WLAN_SSID_SET and <= (int)ActionCodeExt.WLAN_MODE_SET) => 1,
            _ => 0,
        };
    }

    (int, string) Par(int cmd, object value) =>
        (200, $"<html><body><par i=\"{cmd}\" v=\"{SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture))}\" p=\"{mPin}\"/></body></html>");

    (int, string) Bundle(int cmd, int[] values) =>
        (200, $"<html><body><par i=\"{cmd}\" v=\"{values.Length}\" p=\"{mPin}\"/>{BundleXml(values)}</body></html>");

    static (int, string) Forbidden() => (403, "<html><body><h1>FORBIDDEN: PIN level too low</h1></body></html>");

    static (int, string) BadRequest() => (400, "<html><body><h1>400 Bad Request</h1></body></html>");

    string BundleXml(int[] values) =>
        $"<bdle eas=\"{EasNo}\" pin=\"{mPin}\" stat=\"{mStatus}\">{string.Concat(values.Select(v => v + ";"))}</bdle>";

    int[] BundleValues(int bundle)
    {
        switch (bundle)
        {
            case 410:
                int P(int index) => Param(Gui1Params[index]);
                return new[] { P(0), P(1), P(2), P(3), P(4), P(5), mDoorOpen ? 1 : 0, Firmware, ParamVersion, mStatus1, mStatus2,
                    Param(33) == 1 ? P(6) : 0, mTemperature, Heater };
            case 411:
                var hours = mCounters[4] + (int)(mBurnSeconds / 3600);
                return mCounters.Select((c, i) => i == 4 ? hours : c).SelectMany(c => new[] { c % 1000, c / 1000 }).ToArray();
            default:
                return Bundles[bundle].Select(Value).ToArray();
        }
    }

    /// <summary>Restores the factory values of a bundle's parameters; returns how many.</summary>
    int ResetBundle(int bundle)
    {
        var entries = Bundles[bundle];
        foreach (var (heater, id) in entries)
        {
            if (heater)
            {
                mHeaterParams.Remove((Heater, id));
            }
            else if (FactoryParams.TryGetValue(id, out var v))
            {
                mParams[id] = v;
            }
            else
            {
                mParams.Remove(id);
            }
        }
        return entries.Length;
    }

    (int, string) Calibrate(Calibration c, int cmd, string val)
    {
        if (cmd == c.Start)
        {
            c.Target = 0;                                               // the motor runs to its zero position
        }
        else if (cmd == c.Step)
        {
            c.Value = Math.Clamp(c.Value + (val == "1" ? 1 : -1), 0, 100);
        }
        else if (cmd == c.Enter || cmd == c.Reset)
        {
            c.Target = 100;                                             // saved (or reset), the motor runs back open
        }
        return Par(cmd, cmd == c.Get ? c.Value : (object)(val == "" ? "0" : val));
    }

    /// <summary>Takes one (possibly merged) S-record line; returns the index now accepted, else the last one.</summary>
    int Update(int index, string line)
    {
        if (index == 0)
        {
            mUpdateLast = -1;
            mUpdateVersion = 0;
        }
        if (index <= mUpdateLast)
        {
            return index;                                               // repeated after a lost answer
        }
        if (index != mUpdateLast + 1)
        {
            return mUpdateLast;
        }
        var records = new List<(char Type, byte[] Data)>();
        foreach (var text in line.Trim().Split('S', StringSplitOptions.RemoveEmptyEntries))
        {
            var record = ParseRecord(text);
            if (record == null)
            {
                return mUpdateLast;
            }
            records.Add(record.Value);
        }
        if (records.Count == 0)
        {
            return mUpdateLast;
        }
        mUpdateLast = index;
        foreach (var (type, data) in records)
        {
            if (type == '0')
            {
                var match = Regex.Match(Encoding.ASCII.GetString(data), @"(\d+)[._](\d{2})(?!\d)", RegexOptions.RightToLeft);
                mUpdateVersion = match.Success ? int.Parse(match.Groups[1].Value) * 100 + int.Parse(match.Groups[2].Value) : 0;
            }
            else if (type >= '7' && type <= '9')
            {
                Firmware = mUpdateVersion > 0 ? mUpdateVersion : UpdateFirmware;    // end record: the new firmware runs
                Console.WriteLine($"firmware update done: version {Firmware}");
                var last = index;
                mUpdateLast = -1;                                       // a next upload starts at 0
                return last;
            }
        }
        return index;
    }

    /// <summary>Checks one S-record (type digit, then hex: count, address, data, checksum); returns its data.</summary>
    static (char Type, byte[] Data)? ParseRecord(string text)
    {
        if (text.Length < 4 || !char.IsDigit(text[0]) || text.Length % 2 == 0)
        {
            return null;
        }
        byte[] bytes;
        try
        {
            bytes = Convert.FromHexString(text[1..]);
        }
        catch (FormatException)
        {
            return null;
        }
        var addressLength = text[0] switch { '2' or '6' or '8' => 3, '3' or '7' => 4, _ => 2 };
        if (bytes[0] != bytes.Length - 1 || bytes.Length < addressLength + 2 || (bytes.Sum(b => b) & 0xFF) != 0xFF)
        {
            return null;
        }
        return (text[0], bytes[(1 + addressLength)..^1]);
    }

    #endregion

    #region broadcasts and simulation

    /// <summary>The temperature broadcast and the GUI1 bundle broadcast.</summary>
    public IEnumerable<string> Broadcasts()
    {
        lock (mLock)
        {
            var burning = mStatus >= 1 && mStatus < 5 && mSamples.Count > 0;
            var text = new StringBuilder();
            for (var i = 0; burning && i < mSamples.Count; i++)
            {
                var delta = i == 0 ? 0 : mSamples[i] - mSamples[i - 1];            // |delta| <= 15: no '#', '<' or '>'
                text.Append((char)(delta >= 0 ? 40 + delta : 101 - delta));
            }
            var value = burning ? mSamples[0] : mTemperature;
            return new[]
            {
                $"<b i=\"{EasNo}\" n=\"0\" v=\"{value}\" f=\"{mSampleSeconds}\" s=\"{mStatus}\" a=\"{AddressPart}\" p=\"{mPin}\">{text}</b>",
                BundleXml(BundleValues(410)),
            };
        }
    }

    public void Step(DateTime now)
    {
        lock (mLock)
        {
            if (mStatus >= 1 && mStatus < 5)
            {
                var phase = 1 + (int)((now - mBurnStart).TotalSeconds / mPhaseSeconds);
                if (phase > 4)
                {
                    mStatus = 5;
                    mCounters[0]++;
                    mBurnSeconds += (now - mBurnStart).TotalSeconds;
                }
                else
                {
                    mStatus = phase;
                }
            }
            if (now >= mNextSample)
            {
                mNextSample = now.AddSeconds(mSampleSeconds);
                var target = mStatus switch { 1 or 2 => HeatingOffTemperature, 3 => HeatingOffTemperature * 2 / 3, 4 => 80, _ => Ambient };
                mTemperature += Math.Clamp(target - mTemperature, -15, 15);
                if (mStatus >= 1 && mStatus < 5 && mSamples.Count < MaxSamples)
                {
                    mSamples.Add(mTemperature);
                }
            }
            foreach (var c in mCalibrations.Where(c => c.Target >= 0))
            {
                c.Value += Math.Clamp(c.Target - c.Value, -5, 5);
                c.Target = c.Value == c.Target ? -1 : c.Target;
            }
        }
    }

    public void Burn(bool start)
    {
        lock (mLock)
        {
            mSamples.Clear();
            mStatus = start ? 1 : 0;
            if (start)
            {
                mDoorOpen = false;
                mBurnStart = DateTime.Now;
                mNextSample = mBurnStart;
            }
        }
    }

    #endregion

    #region control port

    public string Get(string key)
    {
        lock (mLock)
        {
            var parts = key.Split('.');
            switch (parts[0])
            {
                case "param": return Param(int.Parse(parts[1])).ToString();
                case "hparam": return HeaterParam(Heater, int.Parse(parts[1])).ToString();
                case "counter": return mCounters[int.Parse(parts[1])].ToString();
                case "cal": return mCalibrations.First(c => c.Get == int.Parse(parts[1])).Value.ToString();
                case "bundle": return string.Join(";", BundleValues(int.Parse(parts[1])));
            }
            return key switch
            {
                "pin" => mPin.ToString(), "eas_no" => EasNo.ToString(), "ssid" => Ssid, "firmware" => Firmware.ToString(),
                "status" => mStatus.ToString(), "door" => mDoorOpen ? "1" : "0",
                "status1" => mStatus1.ToString(), "status2" => mStatus2.ToString(), "temperature" => mTemperature.ToString(),
                "heater" => Heater.ToString(), "speed" => mSpeed.ToString(), "broadcast_ms" => mBroadcastMs.ToString(),
                "home_ssid" => mHomeSsid, "home_password" => mHomePassword, "wlan_mode" => mWlanMode.ToString(),
                "active_wlan_mode" => mActiveWlanMode.ToString(), "wlan_restarts" => mWlanRestarts.ToString(),
                "samples" => mSamples.Count.ToString(), "update_pos" => Math.Max(mUpdateLast, 0).ToString(), "last_call" => mLastCall,
                _ => throw new ArgumentException($"unknown key '{key}'"),
            };
        }
    }

    public void Set(string key, string value)
    {
        lock (mLock)
        {
            var parts = key.Split('.');
            int Number() => int.Parse(value);
            switch (parts[0])
            {
                case "param": mParams[int.Parse(parts[1])] = Number(); return;
                case "hparam": mHeaterParams[(Heater, int.Parse(parts[1]))] = Number(); return;
                case "counter": mCounters[int.Parse(parts[1])] = Number(); return;
                case "cal": mCalibrations.First(c => c.Get == int.Parse(parts[1])).Value = Number(); return;
            }
            switch (key)
            {
                case "pin": mPin = Math.Clamp(Number(), 0, 3); break;
                case "eas_no": EasNo = Number(); break;
                case "firmware": Firmware = Number(); break;
                case "door": mDoorOpen = value == "1" || value == "open"; break;
                case "status1": mStatus1 = Number(); break;
                case "status2": mStatus2 = Number(); break;
                case "temperature": mTemperature = Number(); break;
                case "heater": mParams[HeaterParameter] = Number(); break;
                case "speed": mSpeed = Number(); break;
                case "broadcast_ms": mBroadcastMs = Number(); break;
                default: throw new ArgumentException($"unknown or read-only key '{key}'");
            }
        }
    }

    #endregion
}
