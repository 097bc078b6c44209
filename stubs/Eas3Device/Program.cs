// Stands in for the EAS3 controller (a device, not rebuilt): it does what the app's calls need.
//
// Settings: command line `--key=value` (key with or without the EAS3_ prefix, any case), else the environment
// variable EAS3_<KEY>, else the default:
//   EAS3_SSID            EAS3-0001    access point SSID (state only; the phone's WLAN stand-in reads the same variable)
//   EAS3_OWNER_PIN       9999         owner PIN, checked on USER_LOGIN when the app sends one
//   EAS3_SERVICE_PIN     84307        service PIN, checked on SPECIALIST_LOGIN when the app sends one
//                                     (also accepted: PIN + last octet of the caller's address, as Eas3Globals.ServiceCommand)
//   EAS3_NO              0            controller number (0..4), the broadcasts' i / eas attribute
//   EAS3_FIRMWARE        300          firmware version x 100 (3.00; older than the app's bundled 3.25)
//   EAS3_UPDATE_FIRMWARE 325          version taken after an upload whose S0 header names none
//   EAS3_PARAM_VERSION   12           parameter version (GUI1 index 8)
//   EAS3_BROADCAST_MS    1000         broadcast period; the broadcast-speed command sets period x (speed + 1)
//   EAS3_LISTEN_ADDRESS  127.0.0.1    address of all listeners and the broadcasts' source
//   EAS3_BROADCAST_ADDRESS 127.0.0.1  where the broadcasts go (unicast)
//   EAS3_BROADCAST_PORT  8082         = Eas3Globals.BROADCAST_PORT
//   EAS3_ACTION_PORT     8081         action calls (raw TCP and HTTP GET)
//   EAS3_TEST_PORT       80           test request port (same answers as the action port; 0 = off)
//   EAS3_CONTROL_PORT    8090         line-based control port for tests (see Control.cs)
//   EAS3_SAMPLE_S        8            seconds per temperature sample during a burn (broadcast f)
//   EAS3_PHASE_S         60           seconds per burning phase (status 1..4, then 5 = finished)
//   EAS3_PARAMS          ""           factory parameter values "id:value,..." over the built-in ones (Controller.cs)
//   EAS3_HEATER_PARAMS   ""           factory heater parameter values "id:value,..." (every heater)
//   EAS3_GUI1_PARAMS     5,6,0,7,8,9,10  parameter ids shown at GUI1 indexes 0..5 and 11 (S+, Oeko, summer, backlight,
//                                     buzzer, refill, throttle; 0 = none)
//   EAS3_BUNDLE_412      h1,...,h12   bundle layouts "id,h<id>,..." (h = heater parameter of the current heater);
//   EAS3_BUNDLE_413      18,19,20,21  the defaults follow the app's Eas3Constants.AllParameterSettings
//   EAS3_BUNDLE_414      22,23,24
//   EAS3_BUNDLE_415      25,26,27
//   EAS3_BUNDLE_416      33,h13,h14,h15
//   EAS3_RESET_CMDS      521:412,522:413,523:414,524:415,525:416   bundle reset commands "cmd:bundle,..."
//   EAS3_CALIBRATIONS    501:502:503:504:505,511:512:513:514:515   calibrations "get:start:step:enter:reset,..."
//   EAS3_HEATER_PARAM    100          parameter that selects the heater (HWG 11, GUI1 index 13), factory value 1
// The broadcast-speed command is the app's Eas3Commands.Commands.cmdSetSpeed (compiled in).
// Factory values: parameter 5 (S+) 0, 6 (Oeko) 1, 7 (backlight) 80, 8 (buzzer) 1, 9 (refill) 0, 10 (throttle) 1,
// 33 (has throttle) 1, 100 (heater) 1; heater parameter 9 (bundle 412 index 8, heating-off temperature) 450,
// heater parameter 12 (412 index 11) 0 = calibration possible; others 0.
using System.Net;
using System.Runtime.InteropServices;

namespace Eas3Device;

/// <summary>Settings from the command line or the environment.</summary>
public sealed class Settings
{
    readonly Dictionary<string, string> mArgs = new(StringComparer.OrdinalIgnoreCase);

    public Settings(string[] args)
    {
        foreach (var arg in args.Where(a => a.StartsWith("--") && a.Contains('=')))
        {
            var key = arg[2..arg.IndexOf('=')].Replace('-', '_').ToUpperInvariant();
            mArgs[key.StartsWith("EAS3_") ? key : "EAS3_" + key] = arg[(arg.IndexOf('=') + 1)..];
        }
    }

    public string Get(string name, string defaultValue)
    {
        var key = "EAS3_" + name;
        return mArgs.TryGetValue(key, out var value) ? value : Environment.GetEnvironmentVariable(key) ?? defaultValue;
    }

    public int Int(string name, int defaultValue) => int.TryParse(Get(name, null), out var v) ? v : defaultValue;
}

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var settings = new Settings(args);
        var controller = new Controller(settings);
        var listen = IPAddress.Parse(settings.Get("LISTEN_ADDRESS", "127.0.0.1"));
        using var cts = new CancellationTokenSource();

        using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; cts.Cancel(); });
        using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; cts.Cancel(); });

        var tasks = new List<Task>
        {
            Servers.RunActionPort(controller, listen, settings.Int("ACTION_PORT", 8081), cts.Token),
            Servers.RunBroadcasts(controller, listen, IPAddress.Parse(settings.Get("BROADCAST_ADDRESS", "127.0.0.1")),
                settings.Int("BROADCAST_PORT", 8082), cts.Token),
            Servers.RunSimulation(controller, cts.Token),
            Control.Run(controller, listen, settings.Int("CONTROL_PORT", 8090), cts.Token),
        };
        var testPort = settings.Int("TEST_PORT", 80);
        if (testPort > 0)
        {
            tasks.Add(Servers.RunActionPort(controller, listen, testPort, cts.Token));
        }

        Console.WriteLine($"controller stand-in: no {controller.EasNo}, ssid '{controller.Ssid}', firmware {controller.Firmware}, " +
            $"actions {listen}:{settings.Int("ACTION_PORT", 8081)}, test {testPort}, control {settings.Int("CONTROL_PORT", 8090)}, " +
            $"broadcasts to {settings.Get("BROADCAST_ADDRESS", "127.0.0.1")}:{settings.Int("BROADCAST_PORT", 8082)}");

        try
        {
            await Task.WhenAll(tasks);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex) when (cts.IsCancellationRequested)
        {
            Console.WriteLine($"stopped: {ex.Message}");
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"failed: {ex.Message}");
            return 1;
        }
        Console.WriteLine("controller stand-in stopped");
        return 0;
    }
}
