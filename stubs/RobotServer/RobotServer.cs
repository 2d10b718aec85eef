// Stand-in for the robot's device server, AI server, TCP message server and camera:
// a plain loopback-only fake that answers like the robot would, so the project's scripts can talk to something.
//   device API  http://localhost:8080  (/ping, /wifi/scan, /wifi/connect, /battery/status, /led/fill)
//   AI API      http://localhost:5001  (/upload_audio, /analyze_image)
//   TCP         127.0.0.1:5000         (prints each message received)
//   UDP camera  -> 127.0.0.1:5000      (one JPEG datagram about ten times a second)
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using StbImageWriteSharp;

namespace RobotServerStub;

public static class RobotServer
{
    public const int DevicePort = 8080, AiPort = 5001, TcpPort = 5000, CameraPort = 5000;

    static readonly string[][] Networks = { new[] { "RobotHome", "78" }, new[] { "Kavarna_Free", "52" }, new[] { "Sousedi-5G", "31" } };

    /// <summary>Last colour set through POST /led/fill, or null if none yet.</summary>
    public static int[] LastLedColor { get; private set; }
    /// <summary>Every message received on the TCP listener, in order of arrival.</summary>
    public static ConcurrentQueue<string> TcpMessages { get; private set; } = new();

    static WebApplication app;
    static CancellationTokenSource cts;
    static readonly List<Task> loops = new();

    public static async Task Main(string[] args)
    {
        try { await StartAsync(args); }
        catch (Exception e) when (e is ArgumentException or FormatException or IOException or SocketException)
        {
            Console.Error.WriteLine(e.Message);
            Environment.Exit(2);
        }
        await app.WaitForShutdownAsync(); // returns on Ctrl+C or SIGTERM
        await StopAsync();
    }

    /// <summary>Starts everything and returns once all listeners are up. Cancelling the token stops it.</summary>
    public static async Task StartAsync(string[] args, CancellationToken token = default)
    {
        int battery = 80; bool plugged = false; string food = "Ano"; string cameraFile = null;
        for (int i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
            switch (args[i])
            {
                case "--battery": battery = int.Parse(Next()); break;
                case "--plugged": plugged = true; break;
                case "--food": food = Next() == "Ne" ? "Ne" : "Ano"; break;
                case "--camera": cameraFile = Next(); break;
                default: throw new ArgumentException($"Unknown option '{args[i]}'. Usage: [--battery N] [--plugged] [--food Ano|Ne] [--camera FILE.jpg]");
            }
        }
        byte[] jpeg = cameraFile != null ? File.ReadAllBytes(cameraFile) : MakeJpeg(64, 48);
        LastLedColor = null;
        TcpMessages = new ConcurrentQueue<string>();

        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => { k.ListenLocalhost(DevicePort); k.ListenLocalhost(AiPort); });
        app = builder.Build();
        var device = app.MapGroup("").RequireHost($"*:{DevicePort}");
        var ai = app.MapGroup("").RequireHost($"*:{AiPort}");

        device.MapGet("/ping", () => Results.Json(new { status = "ok", platform = RuntimeInformation.OSDescription, is_linux_detected = OperatingSystem.IsLinux() }));
        device.MapGet("/wifi/scan", () => Results.Json(Networks.Select(n => new { ssid = n[0], signal = n[1] })));
        device.MapPost("/wifi/connect", async (HttpRequest req) =>
        {
            var body = await ReadJson<WifiBody>(req);
            string ssid = body?.ssid ?? "";
            bool known = Networks.Any(n => n[0] == ssid);
            Console.WriteLine($"wifi/connect: ssid={ssid} -> {(known ? "ok" : "not found")}");
            return known
                ? Results.Json(new { status = "ok", output = $"Connected to {ssid}", message = $"Connected to '{ssid}'", vpn_restart = new { status = "ok", output = "VPN restarted (stand-in)" } })
                : Results.Json(new { status = "error", output = $"No network with SSID '{ssid}'", message = $"Network '{ssid}' not found" });
        });
        device.MapGet("/battery/status", () => Results.Json(new { status = "ok_mock", capacity = battery, plugged_in = plugged, voltage = Math.Round(3.3 + 0.9 * battery / 100.0, 3) }));
        device.MapPost("/led/fill", async (HttpRequest req) =>
        {
            var c = await ReadJson<LedBody>(req) ?? new LedBody();
            LastLedColor = new[] { c.r, c.g, c.b };
            Console.WriteLine($"LED fill: r={c.r} g={c.g} b={c.b}");
            return Results.Json(new { status = "ok", message = $"LED set to ({c.r}, {c.g}, {c.b})" });
        });

        ai.MapPost("/upload_audio", async (HttpRequest req) =>
        {
            var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
            var file = form?.Files["file"];
            if (file == null) return Results.BadRequest(new { error = "no file part 'file'" });
            byte[] wav = await ReadAll(file);
            Console.WriteLine($"upload_audio: {wav.Length} bytes, hunger={form["hunger"]}");
            await Task.Delay(1000); // as the robot's AI, it takes a moment to listen and answer
            return Results.Bytes(wav, "audio/wav");
        });
        ai.MapPost("/analyze_image", async (HttpRequest req) =>
        {
            var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
            var file = form?.Files["file"];
            if (file == null) return Results.BadRequest(new { error = "no file part 'file'" });
            Console.WriteLine($"analyze_image: {file.Length} bytes -> Food={food}");
            // The real AI server answers a JSON string that itself holds the JSON object.
            return Results.Text("\"{\\\"Food\\\": \\\"" + food + "\\\"}\"", "application/json");
        });

        var tcp = new TcpListener(IPAddress.Loopback, TcpPort);
        try { tcp.Start(); await app.StartAsync(token); }
        catch { tcp.Stop(); await app.DisposeAsync(); app = null; throw; }
        cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        loops.Add(Task.Run(() => TcpLoop(tcp, cts.Token)));
        loops.Add(Task.Run(() => CameraLoop(jpeg, cts.Token)));
        token.Register(() => _ = StopAsync());

        Console.WriteLine($"RobotServer stand-in: device API http://localhost:{DevicePort}, AI API http://localhost:{AiPort}, " +
                          $"TCP 127.0.0.1:{TcpPort}, camera UDP -> 127.0.0.1:{CameraPort} ({jpeg.Length}-byte JPEG); " +
                          $"battery {battery}%, plugged {plugged}, food {food}");
    }

    /// <summary>Stops the web servers, the TCP listener and the camera. Safe to call more than once.</summary>
    public static async Task StopAsync()
    {
        var (a, c) = (app, cts);
        (app, cts) = (null, null);
        if (a == null) return;
        c.Cancel();
        await a.StopAsync();
        await a.DisposeAsync();
        try { await Task.WhenAll(loops); } catch { }
        loops.Clear();
        c.Dispose();
    }

    static async Task TcpLoop(TcpListener listener, CancellationToken token)
    {
        using var stopOnCancel = token.Register(listener.Stop);
        while (!token.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(token); } catch { break; }
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    var buffer = new MemoryStream();
                    try { await client.GetStream().CopyToAsync(buffer, token); } catch { }
                    string text = Encoding.UTF8.GetString(buffer.ToArray());
                    TcpMessages.Enqueue(text);
                    Console.WriteLine($"TCP message: {text}");
                }
            });
        }
    }

    static async Task CameraLoop(byte[] jpeg, CancellationToken token)
    {
        using var udp = new UdpClient(AddressFamily.InterNetwork);
        var target = new IPEndPoint(IPAddress.Loopback, CameraPort);
        while (!token.IsCancellationRequested)
        {
            try { await udp.SendAsync(jpeg, target, token); } catch { } // nobody listening is fine
            try { await Task.Delay(100, token); } catch { break; }
        }
    }

    static byte[] MakeJpeg(int w, int h)
    {
        var rgb = new byte[w * h * 3];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int i = (y * w + x) * 3;
                rgb[i] = (byte)(255 * x / (w - 1)); rgb[i + 1] = (byte)(255 * y / (h - 1)); rgb[i + 2] = 128;
            }
        using var ms = new MemoryStream();
        new ImageWriter().WriteJpg(rgb, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, 80);
        return ms.ToArray();
    }

    static async Task<T> ReadJson<T>(HttpRequest req) where T : class
    {
        try { return await req.ReadFromJsonAsync<T>(); } catch { return null; }
    }

    static async Task<byte[]> ReadAll(IFormFile file)
    {
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        return ms.ToArray();
    }

    class WifiBody { public string ssid { get; set; } public string password { get; set; } }
    class LedBody { public int r { get; set; } public int g { get; set; } public int b { get; set; } }
}
