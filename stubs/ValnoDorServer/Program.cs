// Stand-in for the ValnoDor server the app talks to (the real server cannot be had): an in-memory minimal API seeded from seed.json.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using ValnoDorServer;

var url = "http://[::1]:5080";
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
    else if (args[i].StartsWith("--urls=")) url = args[i].Substring("--urls=".Length);
}
await using var server = await ServerHost.StartAsync(url);
Console.WriteLine(server.DirectoryUrl);
await server.App.WaitForShutdownAsync();

namespace ValnoDorServer
{
    public static class ServerHost
    {
        static readonly JsonSerializerOptions Json = new();

        // Binds to the IPv6 loopback only, taking just the port from the given URL (0 = a free port).
        public static async Task<RunningServer> StartAsync(string url, string seedPath = null)
        {
            var port = new Uri(url.Split(';')[0]).Port;
            var state = ServerState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://[::1]:{port}");
            var app = builder.Build();

            app.MapPost("/dpAuth/svc/post/GetServiceDestinationJson", async (HttpContext ctx) =>
            {
                var body = await Read(ctx, state, "GetServiceDestinationJson");
                var ownHost = new IPEndPoint(ctx.Connection.LocalIpAddress, ctx.Connection.LocalPort).ToString(); // "[::1]:PORT"
                return Answer(Endpoints.ServiceDestination(state, body, ownHost));
            });

            app.MapPost("/wcf_v2/svc/post/ValidLoginJson", async (HttpContext ctx) =>
            {
                var body = await Read(ctx, state, "ValidLoginJson");
                return Answer(Endpoints.ValidLogin(state, body, ctx.Request.Headers["DP-Token"].ToString()));
            });
            // A user's icon comes as a multipart upload (fields user_id and the picture).
            app.MapPost("/wcf_v2/svc/post/SetUserIconJson", async (HttpContext ctx) => await (await Endpoints.UserIconUpload(ctx, state)).ExecuteAsync(ctx));
            // The QR code of a user's two-factor secret, for an authenticator app (EnableUser2FAJson links it).
            app.MapGet("/dpmobile/tfa/{id}.png", (long id) => Endpoints.TfaQrCode(state, id));

            app.MapPost("/dpmobile/upload.aspx", async (HttpContext ctx) => { return await Endpoints.Upload(ctx, state); });
            app.MapGet("/dpmobile/download.aspx", (HttpContext ctx) => Endpoints.Download(ctx, state));
            foreach (var path in Endpoints.IconUploads.Keys) app.MapPost(path, async (HttpContext ctx) => { return await Endpoints.IconUpload(ctx, state); });
            app.MapGet("/dpmobile/preview/{owner}/{name}", (long owner, string name) => Endpoints.Preview(state, owner, name));
            // The icons at the addresses Common builds (/dpmobile/icon/user/{id}/{name}, /dpmobile/icon/group/{id}/{name}).
            app.MapGet("/dpmobile/icon/{kind}/{id}/{name}", (string kind, long id, string name) => Endpoints.Icon(state, kind, id, name));
            app.MapPost("/token", async (HttpContext ctx) => { return Endpoints.ConferenceToken(await Read(ctx, state, "token"), state); });

            foreach (var prefix in new[] { "/wcf_v2/svc/post/", "/wcf_filefolder/svc/post/", "/wcf_filefolder/stat/post/" })
            {
                app.MapPost(prefix + "{name}", async (HttpContext ctx, string name) =>
                {
                    var body = await Read(ctx, state, name);
                    // The app sends the session token as DP-Token; its fallback path sends it as user_key.
                    var token = ctx.Request.Headers["DP-Token"].ToString();
                    if (string.IsNullOrEmpty(token)) token = ctx.Request.Headers["user_key"].ToString();
                    if (Endpoints.Anonymous.TryGetValue(name, out var anonymous))
                        lock (state.Lock) return Answer(anonymous(state, token, body));
                    if (!Endpoints.Handlers.TryGetValue(name, out var handler)) return Results.NotFound();
                    var session = state.LiveSession(token);
                    // A session from a device that is not authorized may only ask for authorization.
                    if (session == null || (!session.DeviceAuthorized && name != "RequestUserDeviceLoginJson")) return Answer(Endpoints.SessionExpired());
                    lock (state.Lock) return Answer(handler(state, session, body));
                });
            }

            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            state.Host = address.TrimEnd('/');
            return new RunningServer(app, address.TrimEnd('/'), state);
        }

        static async Task<JsonNode> Read(HttpContext ctx, ServerState state, string endpoint)
        {
            var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            state.Log(endpoint, text);
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }

        static IResult Answer(object result) => Results.Json(new Dictionary<string, object> { ["Result"] = result }, Json);
    }

    public sealed class RunningServer : IAsyncDisposable
    {
        internal RunningServer(WebApplication app, string baseAddress, ServerState state)
        {
            App = app;
            BaseAddress = baseAddress;
            State = state;
        }

        internal WebApplication App { get; }
        public string BaseAddress { get; }
        public string DirectoryUrl => BaseAddress + "/dpAuth/svc/post/";
        public ServerState State { get; }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
