// Stand-in for the web services the program calls: sign-in portal (/api/login, /api/v2/me), catalogue API
// (/api/v2/products, /api/v2/filters), file storage (/storage/...: thumbnails, models, safety-area drawings),
// feedback (/api/v2/feedback) and AI render (/api/v2/ai-render); the older app's services are in OldServices.cs and
// ProjectServices.cs (projects, PDF, mail, maps and geocoding). One app for every host: the program's
// UnityWebRequest stand-in sends each request here with its path and query and the host it named in X-Original-Host.
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace StandInServer
{
    public static class ServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        private const long MaxUpload = 64L * 1024 * 1024;

        public static void Main(string[] args) => Create(args).Run();

        // dataDir: the folder with users.json, products.json and files/ (default: see FindData).
        // stateDir: where uploads are kept (default: env STANDIN_SERVER_STATE, else a new temp folder).
        public static WebApplication Create(string[] args, string dataDir = null, string stateDir = null)
        {
            var builder = WebApplication.CreateBuilder(args ?? Array.Empty<string>());
            if (string.IsNullOrEmpty(builder.Configuration["urls"]) && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ASPNETCORE_URLS")))
                builder.WebHost.UseUrls(DefaultUrl);
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = MaxUpload);
            builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = MaxUpload);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.IncludeFields = true;
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => { o.SingleLine = true; o.TimestampFormat = "HH:mm:ss "; });
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

            var app = builder.Build();
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("StandInServer");
            string data = dataDir ?? FindData(app.Environment.ContentRootPath);
            string state = stateDir ?? Environment.GetEnvironmentVariable("STANDIN_SERVER_STATE");
            state = string.IsNullOrEmpty(state) ? Directory.CreateTempSubdirectory("standin-server-").FullName : Path.GetFullPath(state);
            Directory.CreateDirectory(state);
            log.LogInformation("Data: {Data}; state: {State}", data, state);

            var accounts = new Accounts(Path.Combine(data, "users.json"));
            var catalog = new Catalog(Path.Combine(data, "products.json"));
            var files = new FileStore(Path.Combine(data, "files"));
            var uploads = new Uploads(state);

            // One line a request: method, the host the program named, path and query, status.
            app.Use(async (ctx, next) =>
            {
                await next();
                log.LogInformation("{Method} {Host}{Path}{Query} -> {Status}", ctx.Request.Method, OriginalHost(ctx),
                    ctx.Request.Path.Value, ctx.Request.QueryString.Value, ctx.Response.StatusCode);
            });

            app.MapPost("/api/login", (Func<HttpContext, Task<IResult>>)(ctx => accounts.Login(ctx)));
            app.MapGet("/api/v2/me", (HttpContext ctx) =>
            {
                var user = accounts.Authenticate(ctx);
                return user == null ? Unauthenticated() : Results.Json(new { data = user.Profile() });
            });
            app.MapGet("/api/v2/products", (HttpContext ctx) =>
                accounts.Authenticate(ctx) == null ? Unauthenticated() : catalog.Products(ctx));
            app.MapGet("/api/v2/filters", (HttpContext ctx) =>
                accounts.Authenticate(ctx) == null ? Unauthenticated() : Results.Json(catalog.Filters()));
            app.MapPost("/api/v2/feedback", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var user = accounts.Authenticate(ctx);
                return user == null ? Unauthenticated() : await uploads.Feedback(ctx, user);
            }));
            app.MapPost("/api/v2/ai-render", (Func<HttpContext, Task<IResult>>)(async ctx =>
            {
                var user = accounts.Authenticate(ctx);
                return user == null ? Unauthenticated() : await uploads.AiRender(ctx, user);
            }));
            app.MapMethods("/storage/{**path}", new[] { "GET", "HEAD" }, (HttpContext ctx) => files.Serve(ctx));
            OldServices.Map(app, data);
            ProjectServices.Map(app, data, state);
            app.MapFallback((HttpContext ctx) => Results.Json(
                new { message = $"Not found: {ctx.Request.Method} {OriginalHost(ctx)}{ctx.Request.Path}" }, statusCode: 404));
            return app;
        }

        public static IResult Unauthenticated() => Results.Json(new { message = "Unauthenticated." }, statusCode: 401);

        public static string OriginalHost(HttpContext ctx)
        {
            string host = ctx.Request.Headers["X-Original-Host"];
            return string.IsNullOrEmpty(host) ? ctx.Request.Host.Value : host;
        }

        // env STANDIN_SERVER_DATA, else <content root>/data (dotnet run in the project folder), else the copy beside the
        // assembly (standin-server-data/), else the project's data/ folder found upwards from the assembly.
        private static string FindData(string contentRoot)
        {
            static bool Ok(string dir) => !string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, "products.json"));
            string env = Environment.GetEnvironmentVariable("STANDIN_SERVER_DATA");
            if (Ok(env)) return Path.GetFullPath(env);
            string beside = Path.Combine(AppContext.BaseDirectory, "standin-server-data");
            foreach (var dir in new[] { Path.Combine(contentRoot ?? "", "data"), beside })
                if (Ok(dir)) return Path.GetFullPath(dir);
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "stubs", "Server", "data");
                if (Ok(candidate)) return candidate;
            }
            throw new DirectoryNotFoundException("Stand-in server data (products.json) not found; set STANDIN_SERVER_DATA.");
        }

        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNamingPolicy = null,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = true,
        };
    }

    // Files under data/files, served by their URL path; 404 for what isn't there.
    public sealed class FileStore
    {
        private readonly string _root;

        public FileStore(string root) { _root = Path.GetFullPath(root); }

        public IResult Serve(HttpContext ctx)
        {
            string rel = Uri.UnescapeDataString(ctx.Request.Path.Value ?? "").TrimStart('/');
            string full = Path.GetFullPath(Path.Combine(_root, rel));
            if (!full.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(full))
                return Results.Json(new { message = "File not found." }, statusCode: 404);
            string type = Path.GetExtension(full).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".dwg" => "application/acad",
                ".json" => "application/json",
                _ => "application/octet-stream",
            };
            return Results.File(full, type, enableRangeProcessing: true);
        }
    }
}
