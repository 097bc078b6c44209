// Stands in for the EAS3 controller (a device, not rebuilt): it does what the app's calls need.
//
// Settings: command line `--key=value` (key with or without the EAS3_ prefix, any case), else the environment
// variable EAS3_<KEY>, else the default:
//   EAS3_SSID            EAS3-0001    access point SSID (state only; the phone's WLAN stand-in reads the same variable)
//   EAS3_NO              0            controller number (0..4), the broadcasts' i / eas attribute
//   EAS3_FIRMWARE        300          firmware version x 100 (3.00; older than the app's bundled 3.25)
//   EAS3_BROADCAST_MS    1000         broadcast period; the broadcast-speed command sets period / (speed + 1): 0 slow, 2 fast
//   EAS3_SAMPLE_S        8            seconds per temperature sample during a burn (broadcast f)
//   EAS3_PHASE_S         60           seconds per burning phase (status 1..4, then 5 = finished)
// Fixed: all listeners on 127.0.0.1, broadcasts to 127.0.0.1:8082 (= Eas3Globals.BROADCAST_PORT), action calls
// (raw TCP, the test request as action 101 among them) on 8081, the control port for tests on 8090 (see
// Control.cs). The factory values, bundle layouts, reset and calibration commands are tables in Controller.cs. The
// broadcast-speed command is the app's Eas3Commands.Commands.cmdSetSpeed (compiled in).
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
        var listen = IPAddress.Loopback;
        using var cts = new CancellationTokenSource();

        using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; cts.Cancel(); });
        using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; cts.Cancel(); });

        var tasks = new List<Task>
        {
            Servers.RunActionPort(controller, listen, 8081, cts.Token),
            Servers.RunBroadcasts(controller, listen, 8082, cts.Token),
            Servers.RunSimulation(controller, cts.Token),
            Control.Run(controller, listen, 8090, cts.Token),
        };

        Console.WriteLine($"controller stand-in: no {controller.EasNo}, ssid '{controller.Ssid}', firmware {controller.Firmware}, " +
            $"actions {listen}:8081, control 8090, broadcasts to {listen}:8082");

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
