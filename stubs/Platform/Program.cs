// STAND-IN: the platform, the server that commands connectors and the machines behind them. It
// accepts one connector token, serves the commands written in a file by the user and tells every
// connected WebSocket "commands" when that file changes.
// Usage: TelteRo.Platform <token> <commands.json> <http://127.0.0.1:port>
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;

if (args.Length != 3)
{
    Console.Error.WriteLine("Usage: TelteRo.Platform <token> <commands.json> <http://127.0.0.1:port>");
    return 1;
}

var token = args[0];
var commandsPath = Path.GetFullPath(args[1]);
var sockets = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

var app = WebApplication.Create();
app.Urls.Add(args[2]);
app.UseWebSockets();

bool Accepted(HttpRequest request) => request.Headers["X-Connector-Token"] == token;

// A file that is missing, or blank while the user rewrites it, holds no commands.
string ReadCommands()
{
    var text = File.Exists(commandsPath) ? File.ReadAllText(commandsPath) : string.Empty;
    return string.IsNullOrWhiteSpace(text) ? "[]" : text;
}

async Task Send(WebSocket socket, string text)
{
    var sending = sockets[socket];
    await sending.WaitAsync();
    try
    {
        await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
    }
    finally
    {
        sending.Release();
    }
}

app.MapPost("/api/connector/login", (HttpRequest request) =>
    Accepted(request) ? Results.Json(new { connectorName = "Stand-in connector" }) : Results.Unauthorized());

app.MapGet("/api/connector/commands", (HttpRequest request) =>
    Accepted(request) ? Results.Text(ReadCommands(), "application/json") : Results.Unauthorized());

app.Map("/api/connector/socket", async (HttpContext context) =>
{
    if (context.WebSockets.IsWebSocketRequest == false || Accepted(context.Request) == false)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }

    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    sockets[socket] = new SemaphoreSlim(1);
    var buffer = new byte[1024];
    try
    {
        WebSocketReceiveResult result;
        while ((result = await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
        {
            if (Encoding.UTF8.GetString(buffer, 0, result.Count) == "ping")
            {
                await Send(socket, "pong");
            }
        }
    }
    catch (WebSocketException)
    {
        // The connector went away without closing.
    }
    finally
    {
        sockets.TryRemove(socket, out _);
    }
});

using var watcher = new FileSystemWatcher(Path.GetDirectoryName(commandsPath)!, Path.GetFileName(commandsPath));
FileSystemEventHandler changed = (_, _) =>
{
    app.Logger.LogInformation("{Path} changed; telling {Count} socket(s).", commandsPath, sockets.Count);
    foreach (var socket in sockets.Keys)
    {
        _ = Send(socket, "commands");
    }
};
watcher.Changed += changed;
watcher.Created += changed;
watcher.Renamed += (sender, e) => changed(sender, e);
watcher.EnableRaisingEvents = true;

app.Run();
return 0;
