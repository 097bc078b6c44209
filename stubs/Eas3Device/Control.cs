// Stands in for the EAS3 controller (a device, not rebuilt): a line-based control port on which tests read the
// controller's state and drive scenarios (a real controller has its keys, its door and its sensors for this).
//   get <key>               one value (pin, eas_no, ssid, firmware, status, door, status1, status2, temperature, heater,
//                           speed, broadcast_ms, home_ssid, home_password, wlan_mode, active_wlan_mode, wlan_restarts,
//                           samples, update_pos, last_call, param.<id>, hparam.<id> (current heater), counter.<0..5>,
//                           cal.<get cmd>, bundle.<410..416>)
//   set <key> <value>       change a value (pin, eas_no, firmware, door, status1, status2, temperature, heater, speed,
//                           broadcast_ms, param.<id>, hparam.<id>, counter.<i>, cal.<get cmd>)
//   burn start|stop         start a burn (door closes; status 1..4 by time, then 5) / back to idle (status 0)
//   door open|close         the door (GUI1 index 6)
//   error <bits>            status1 error bits (GUI1 index 9)
//   warning <bits>          status2 bits (GUI1 index 10)
// Answers: the value, "ok", or "error <message>".
using System.Net;
using System.Net.Sockets;

namespace Eas3Device;

public static class Control
{
    public static async Task Run(Controller controller, IPAddress address, int port, CancellationToken token)
    {
        var listener = new TcpListener(address, port);
        listener.Start();
        await Servers.Accept(listener, client => Serve(controller, client, token), token);
    }

    static async Task Serve(Controller controller, TcpClient client, CancellationToken token)
    {
        using (client)
        {
            var stream = client.GetStream();
            using var reader = new StreamReader(stream);
            using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            try
            {
                string line;
                while ((line = await reader.ReadLineAsync(token)) != null)
                {
                    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    string answer;
                    try
                    {
                        answer = Execute(controller, words);
                    }
                    catch (Exception ex)
                    {
                        answer = $"error {ex.Message}";
                    }
                    Console.WriteLine($"[control] {line.Trim()} -> {answer.Split('\n')[0]}");
                    await writer.WriteLineAsync(answer);
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
            catch (IOException)
            {
            }
        }
    }

    static string Execute(Controller controller, string[] words)
    {
        string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException($"'{words[0]}' needs an argument");
        switch (words[0])
        {
            case "get":
                return controller.Get(Arg(1));
            case "set":
                controller.Set(Arg(1), Arg(2));
                return "ok";
            case "burn":
                controller.Burn(Arg(1) == "start");
                return "ok";
            case "door":
                controller.Set("door", Arg(1));
                return "ok";
            case "error":
                controller.Set("status1", Arg(1));
                return "ok";
            case "warning":
                controller.Set("status2", Arg(1));
                return "ok";
            default:
                throw new ArgumentException($"unknown command '{words[0]}'");
        }
    }
}
