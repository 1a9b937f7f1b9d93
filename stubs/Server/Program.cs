// Stands in for the app's back-end server (shared/survey/server_api.md): an ASP.NET Core minimal API on
// Kestrel (default http://127.0.0.1:80; --urls or ASPNETCORE_URLS override).
using System.Text.Encodings.Web;
using SysaRen.Server;

var builder = WebApplication.CreateBuilder(args);

var urls = builder.Configuration["urls"];
if (string.IsNullOrWhiteSpace(urls)) urls = "http://127.0.0.1:80";
builder.WebHost.UseUrls(urls);

builder.Services.ConfigureHttpJsonOptions(o =>
{
    // Replies use the C# property names as they are (NK_01, Spe_PE_Ext); requests bind case-insensitively.
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.DictionaryKeyPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
});
builder.Services.AddSingleton<Store>();
builder.Services.AddSingleton<Security>();

var app = builder.Build();
var store = app.Services.GetRequiredService<Store>();
app.Logger.LogInformation("Seed {Seed}, working copy {State}", store.SeedDir, store.StateDir);

app.Use(async (ctx, next) =>
{
    try { await next(ctx); }
    catch (Exception ex) when (!ctx.Response.HasStarted)
    {
        app.Logger.LogError(ex, "{Path}", ctx.Request.Path);
        ctx.Response.StatusCode = 500;
        await ctx.Response.WriteAsJsonAsync(new Result<object> { Code = 500, Message = "服务器内部错误：" + ex.Message });
    }
});

Endpoints.Map(app);
app.Run();
return 0;
