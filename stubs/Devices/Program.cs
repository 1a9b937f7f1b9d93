// Stands in for the app's UDP, HTTP and classic-Bluetooth devices (see Devices.csproj). Each
// subcommand talks to 127.0.0.1 only. The reading comes from key=value arguments and/or a data
// file of key=value lines (--data FILE, '#' comments), arguments winning; the file is read again
// for every send, so a tester can change the reading while the stand-in runs.
//
//   udp  [--port 8000] [--count 1] [--interval 1000] [--data FILE] [rs= rc= ra= ls= lc= la= pd=]
//        WSRMK-8000: sends {"left_s_avg":"-1.00",...,"pd":"62"} datagrams to 127.0.0.1:port
//        (the app's UDPService port, 8000).
//   http [--port 8080] [--data FILE] [rs= rc= ra= rse= ls= lc= la= lse= pd=]
//        VS100: serves its CSV export (header row + data row, CRLF, UTF-8) on http://127.0.0.1:port/
//        at any path; save that address on the app's device page.
//   blc  [--port 7301] [--data FILE] [directions=up,left,...]
//        EV-16-03-01: listens on 127.0.0.1:port (SYSAREN_BLC_DEVICES points a paired device here).
//        For each {"cmd":"VisualChart","level":n} it shows an optotype and answers
//        {"index":i,"showMultipleLine":0,"direction":"up|down|left|right","level":n}; the
//        direction is the next of "directions" (cycled), else random, never twice the same.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

var inv = CultureInfo.InvariantCulture;
if (args.Length == 0 || args[0] is not ("udp" or "http" or "blc"))
{
    Console.Error.WriteLine("usage: Devices udp|http|blc [--port N] [--data FILE] [key=value ...] (see Program.cs)");
    return 2;
}
var mode = args[0];
var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
var overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (int i = 1; i < args.Length; i++)
{
    if (args[i].StartsWith("--") && i + 1 < args.Length) options[args[i][2..]] = args[++i];
    else if (args[i].Contains('=')) overrides[args[i][..args[i].IndexOf('=')].Trim()] = args[i][(args[i].IndexOf('=') + 1)..].Trim();
    else { Console.Error.WriteLine($"unknown argument: {args[i]}"); return 2; }
}
int Option(string name, int fallback) => options.TryGetValue(name, out var v) ? int.Parse(v, inv) : fallback;

// The reading: defaults, then the data file, then the command line.
Dictionary<string, string> Reading()
{
    var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["rs"] = "-1.25", ["rc"] = "-0.50", ["ra"] = "175",
        ["ls"] = "-1.00", ["lc"] = "-0.25", ["la"] = "10",
        ["pd"] = "62",
    };
    if (options.TryGetValue("data", out var file))
    {
        foreach (var raw in File.ReadAllLines(file))
        {
            var line = raw.Split('#')[0].Trim();
            var eq = line.IndexOf('=');
            if (eq > 0) values[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
    }
    foreach (var (key, value) in overrides) values[key] = value;
    return values;
}

// Spherical equivalent S + C/2, two decimals with sign (used when rse/lse are not given).
string Se(Dictionary<string, string> r, string eye)
    => (decimal.Parse(r[eye + "s"], inv) + decimal.Parse(r[eye + "c"], inv) / 2).ToString("+0.00;-0.00;0.00", inv);

switch (mode)
{
    case "udp":
    {
        var port = Option("port", 8000);
        var count = Option("count", 1);
        var interval = Option("interval", 1000);
        using var udp = new UdpClient(AddressFamily.InterNetwork);
        var target = new IPEndPoint(IPAddress.Loopback, port);
        for (int n = 0; n < count; n++)
        {
            if (n > 0) await Task.Delay(interval);
            var r = Reading();
            // The app's WSRMK8000.Receive declares every field as a string, so they are sent as strings.
            var json = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["left_s_avg"] = r["ls"], ["left_c_avg"] = r["lc"], ["left_a_avg"] = r["la"],
                ["right_s_avg"] = r["rs"], ["right_c_avg"] = r["rc"], ["right_a_avg"] = r["ra"],
                ["pd"] = r["pd"],
            });
            var bytes = Encoding.ASCII.GetBytes(json);
            await udp.SendAsync(bytes, target);
            Console.WriteLine($"[udp] -> {target}: {json}");
        }
        return 0;
    }
    case "http":
    {
        var port = Option("port", 8080);
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"[http] VS100 CSV on http://127.0.0.1:{port}/ (Ctrl+C stops)");
        while (true)
        {
            var context = await listener.GetContextAsync();
            var r = Reading();
            string Axis(string v) => v + "°";
            var header = "序号,测量时间,格式化右眼 DS,格式化右眼 DC,格式化右眼散光轴,Od SE,格式化左眼 DS,格式化左眼 DC,格式化左眼散光轴,OS SE,格式化瞳距";
            var row = string.Join(",",
                "1", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", inv),
                r["rs"], r["rc"], Axis(r["ra"]), r.GetValueOrDefault("rse") ?? Se(r, "r"),
                r["ls"], r["lc"], Axis(r["la"]), r.GetValueOrDefault("lse") ?? Se(r, "l"),
                r["pd"]);
            var body = Encoding.UTF8.GetBytes(header + "\r\n" + row + "\r\n");
            context.Response.ContentType = "text/csv; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
            Console.WriteLine($"[http] {context.Request.HttpMethod} {context.Request.RawUrl} -> {row}");
        }
    }
    default:
    {
        var port = Option("port", 7301);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"[blc] EV-16-03-01 chart on 127.0.0.1:{port} (Ctrl+C stops)");
        int index = 0;
        string? last = null;
        var random = new Random();
        string NextDirection()
        {
            var list = (Reading().GetValueOrDefault("directions") ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (list.Length > 0) return list[index % list.Length];
            var choices = new[] { "up", "down", "left", "right" }.Where(d => d != last).ToArray();
            return choices[random.Next(choices.Length)];
        }
        var gate = new object();
        // Each connection is served on its own, so a link the app left open does not block a new one.
        async Task Serve(TcpClient client)
        {
            using var _ = client;
            Console.WriteLine("[blc] phone connected");
            var stream = client.GetStream();
            var pending = new StringBuilder();
            var buffer = new byte[1024];
            int count;
            while ((count = await ReadSafe(stream, buffer)) > 0)
            {
                pending.Append(Encoding.UTF8.GetString(buffer, 0, count));
                // Commands are JSON objects; take each complete one.
                while (TakeObject(pending) is { } command)
                {
                    Console.WriteLine($"[blc] <- {command}");
                    int? level = null;
                    try
                    {
                        using var doc = JsonDocument.Parse(command);
                        if (doc.RootElement.TryGetProperty("cmd", out var cmd) && cmd.GetString() == "VisualChart"
                            && doc.RootElement.TryGetProperty("level", out var lv) && lv.TryGetInt32(out var l))
                            level = l;
                    }
                    catch (JsonException) { }
                    if (level == null) continue;
                    string reply;
                    lock (gate)
                    {
                        var direction = NextDirection();
                        last = direction;
                        reply = $"{{\"index\":{index},\"showMultipleLine\":0,\"direction\":\"{direction}\",\"level\":{level}}}";
                        index++;
                    }
                    await stream.WriteAsync(Encoding.UTF8.GetBytes(reply));
                    Console.WriteLine($"[blc] -> {reply}");
                }
            }
            Console.WriteLine("[blc] phone disconnected");
        }
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Serve(client);
        }
    }
}

static async Task<int> ReadSafe(Stream stream, byte[] buffer)
{
    try { return await stream.ReadAsync(buffer); }
    catch (IOException) { return 0; }
}

// The first complete {...} in the text (braces inside strings not counted), removed from it;
// text before it is dropped.
static string? TakeObject(StringBuilder pending)
{
    var text = pending.ToString();
    var start = text.IndexOf('{');
    if (start < 0) { pending.Clear(); return null; }
    int depth = 0; bool inString = false, escaped = false;
    for (int i = start; i < text.Length; i++)
    {
        var c = text[i];
        if (inString) { if (escaped) escaped = false; else if (c == '\\') escaped = true; else if (c == '"') inString = false; continue; }
        if (c == '"') inString = true;
        else if (c == '{') depth++;
        else if (c == '}' && --depth == 0)
        {
            pending.Remove(0, i + 1);
            return text[start..(i + 1)];
        }
    }
    if (start > 0) pending.Remove(0, start);
    return null;
}
