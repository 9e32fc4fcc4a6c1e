// Stand-in for the vendor's servers that can't be had here: the configuration/update server behind the
// app's ApiCommunication, and the CTI web page that the app's WebView loads. Everything it answers comes
// from the data folder beside it:
//   data/config/<origin>.json          a client origin's named addresses and integrator logos
//                                      ("{base}" stands for this server's own address)
//   data/logos/<file>                  the logos
//   data/updates/windows/<version>/<cpu>/   the installer (the folder's one other file) and note.html
//   data/cti/                          the CTI page (index.html holds #home, login.html is the login page)
// Run: dotnet run --project stubs/VendorServer -- --urls http://localhost:5080
using System.Security.Cryptography;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
string data = Path.Combine(AppContext.BaseDirectory, "data");
string updates = Path.Combine(data, "updates", "windows");

// The configuration of a client origin, "default" when none is asked.
app.MapGet("/config/{origin?}", (HttpRequest request, string? origin) =>
{
    string file = Path.Combine(data, "config", Path.GetFileName(origin ?? "default") + ".json");
    if (!File.Exists(file))
    {
        return Results.NotFound();
    }
    return Results.Text(File.ReadAllText(file).Replace("{base}", $"{request.Scheme}://{request.Host}"), "application/json");
});

// The newest version: the highest version folder present.
app.MapGet("/update/windows/latest", () =>
{
    Version? newest = Directory.GetDirectories(updates)
        .Select(d => Version.TryParse(Path.GetFileName(d), out Version? v) ? v : null)
        .Max();
    return newest == null ? Results.NotFound() : Results.Json(new { Version = newest.ToString() });
});

// The installer of a version and CPU, and its MD5 computed from the file.
app.MapGet("/update/windows/{version}/{cpu}/hash", (string version, string cpu) =>
{
    string? installer = Installer(version, cpu);
    if (installer == null)
    {
        return Results.NotFound();
    }
    using FileStream stream = File.OpenRead(installer);
    return Results.Json(new { FileName = Path.GetFileName(installer), FileHash = Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant() });
});

// A file of a version and CPU: the installer (streamed with its length) or note.html.
app.MapGet("/update/windows/{version}/{cpu}/{file}", (string version, string cpu, string file) =>
{
    string path = Path.Combine(updates, Path.GetFileName(version), Path.GetFileName(cpu), Path.GetFileName(file));
    return File.Exists(path)
        ? Results.File(path, file.EndsWith(".html") ? "text/html" : "application/octet-stream")
        : Results.NotFound();
});

app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(data, "logos")), RequestPath = "/logos" });
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(data, "cti")), RequestPath = "/cti" });

app.Run();

string? Installer(string version, string cpu)
{
    string folder = Path.Combine(updates, Path.GetFileName(version), Path.GetFileName(cpu));
    return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileName(f) != "note.html") : null;
}
