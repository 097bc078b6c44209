// Stands in for the EAS3 controller (a device, not rebuilt): its network side - the action calls on TCP (the app's
// raw `GET /?cmd_id=..&param_id=..&param_val=.. HTTP/1.1\r\n\n`), the UDP broadcasts, and the clock that drives
// the burn simulation.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Eas3Device;

public static class Servers
{
    /// <summary>Answers one action call per connection, then closes it.</summary>
    public static async Task RunActionPort(Controller controller, IPAddress address, int port, CancellationToken token)
    {
        var listener = new TcpListener(address, port);
        try
        {
            listener.Start();
        }
        catch (SocketException ex)
        {
            Console.Error.WriteLine($"port {port} not opened: {ex.Message}");
            return;
        }
        await Accept(listener, client => Answer(controller, client, port), token);
    }

    /// <summary>Hands each connection of the started listener to serve, until the token is cancelled.</summary>
    public static async Task Accept(TcpListener listener, Func<TcpClient, Task> serve, CancellationToken token)
    {
        using var reg = token.Register(listener.Stop);
        while (!token.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(token);
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                return;
            }
            _ = Task.Run(() => serve(client));
        }
    }

    static async Task Answer(Controller controller, TcpClient client, int port)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var request = await ReadRequest(stream);
                var (status, body) = Handle(controller, request, port);
                var reason = status switch { 200 => "OK", 403 => "Forbidden", _ => "Bad Request" };
                var bodyBytes = Encoding.UTF8.GetBytes(body);
                var head = $"HTTP/1.1 {status} {reason}\r\nContent-Type: text/html\r\nContent-Length: {bodyBytes.Length}\r\nConnection: close\r\n\r\n";
                var reply = Encoding.ASCII.GetBytes(head).Concat(bodyBytes).ToArray();
                await stream.WriteAsync(reply);
                client.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[{port}] connection failed: {ex.Message}");
            }
        }
    }

    /// <summary>Reads up to the empty line (the app ends with "\r\n\n"), at most 3 s.</summary>
    static async Task<string> ReadRequest(NetworkStream stream)
    {
        var text = new StringBuilder();
        var buffer = new byte[4096];
        using var timeout = new CancellationTokenSource(3000);
        try
        {
            while (true)
            {
                var n = await stream.ReadAsync(buffer, timeout.Token);
                if (n == 0)
                {
                    break;
                }
                text.Append(Encoding.UTF8.GetString(buffer, 0, n));
                var s = text.ToString();
                if (s.Contains("\n\n"))
                {
                    break;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        return text.ToString();
    }

    /// <summary>Parses the request line and lets the controller answer it.</summary>
    static (int Status, string Body) Handle(Controller controller, string request, int port)
    {
        var lines = request.Replace("\r\n", "\n").Split('\n');
        var first = lines[0];
        var end = first.LastIndexOf(" HTTP/", StringComparison.Ordinal);
        if (!first.StartsWith("GET ") || end < 4)
        {
            Console.WriteLine($"[{port}] bad request '{first}'");
            return (400, "<html><body>400 Bad Request</body></html>");
        }

        // The app's raw call carries the query already decoded.
        var query = first[4..end].TrimStart('/', '?');
        string paramVal = null;
        var valIndex = query.IndexOf("param_val=", StringComparison.Ordinal);
        if (valIndex >= 0)
        {
            paramVal = query[(valIndex + "param_val=".Length)..];  // the last field: it may hold '&' (raw SSID)
            query = query[..valIndex];
        }
        var fields = query.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(f => f.Split('=', 2)).ToDictionary(f => f[0], f => f.Length > 1 ? f[1] : "");
        if (!fields.TryGetValue("cmd_id", out var cmdText) || !int.TryParse(cmdText, out var cmd))
        {
            Console.WriteLine($"[{port}] no cmd_id in '{first}'");
            return (400, "<html><body>400 Bad Request</body></html>");
        }
        var paramId = fields.TryGetValue("param_id", out var idText) && int.TryParse(idText, out var id) ? id : 0;

        var (status, body) = controller.Call(cmd, paramId, paramVal ?? "");
        Console.WriteLine($"[{port}] cmd {cmd} id {paramId} val '{(cmd == (int)Velmeto.Apps.EAS3.ActionCodeExt.HOME_WLAN_PASSWORD_SET ? "***" : paramVal)}' -> {status} {body}");
        return (status, body);
    }

    /// <summary>Sends the temperature broadcast and the GUI1 bundle broadcast every broadcast period.</summary>
    public static async Task RunBroadcasts(Controller controller, IPAddress address, int port, CancellationToken token)
    {
        using var udp = new UdpClient(new IPEndPoint(address, 0));
        var endPoint = new IPEndPoint(address, port);
        while (!token.IsCancellationRequested)
        {
            foreach (var datagram in controller.Broadcasts())
            {
                var bytes = Encoding.UTF8.GetBytes(datagram);
                await udp.SendAsync(bytes, bytes.Length, endPoint);
            }
            try
            {
                await Task.Delay(controller.BroadcastPeriod, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    /// <summary>Moves the burn and the calibration motors on.</summary>
    public static async Task RunSimulation(Controller controller, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            controller.Step(DateTime.Now);
            try
            {
                await Task.Delay(250, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }
}
