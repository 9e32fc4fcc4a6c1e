using cti_win.Sources.Datas;
using cti_win.Sources.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace cti_win.Sources.Logic;

public delegate void DownloadProgressChangedHandler(object sender, long totalFileSize, long totalBytesDownloaded, double progressPercentage);

/// <summary>
/// Talks to the configuration and update server, whose addresses come from the settings
/// (GetUrlEntryPoint, CheckUpdateEntryPoint). Every call answers with its result object: a failure is
/// logged and gives Result false, it is never thrown.
/// </summary>
public class ApiCommunication
{
    private static readonly HttpClient _httpClient = new();

    private CancellationTokenSource? _downloadCancellation;

    /// <summary>
    /// Raised as DownloadUpdate writes, on the caller's context.
    /// </summary>
    public event DownloadProgressChangedHandler? DownloadProgressChanged;

    private static string UpdateUrl(string path)
    {
        return $"{MyUtils.ReadSettingAsString("CheckUpdateEntryPoint")}/windows/{path}";
    }

    /// <summary>
    /// The configuration of the client origin: the one given, else the saved ClientOrigin, else the
    /// server's default. The integrator logos it names are saved as local files.
    /// </summary>
    public async Task<GetUrlResult> GetUrl(string? clientOrigin)
    {
        try
        {
            clientOrigin ??= MyUtils.ReadSettingAsString("ClientOrigin");
            string url = MyUtils.ReadSettingAsString("GetUrlEntryPoint") + (string.IsNullOrEmpty(clientOrigin) ? "" : "/" + Uri.EscapeDataString(clientOrigin));
            Logger.Instance.Debug(this, $"GetUrl: {url}");
            JObject answer = JObject.Parse(await _httpClient.GetStringAsync(url));
            return new GetUrlResult
            {
                Result = true,
                Urls = answer["Urls"]?.ToObject<List<UrlEntry>>(),
                IntegratorLogoDarkLocalPath = await DownloadLogoAsync((string?)answer["IntegratorLogoDark"], "dark"),
                IntegratorLogoWhiteLocalPath = await DownloadLogoAsync((string?)answer["IntegratorLogoWhite"], "white"),
            };
        }
        catch (Exception e)
        {
            Logger.Instance.Error(this, "GetUrl", e);
        }
        return new GetUrlResult();
    }

    private static async Task<string?> DownloadLogoAsync(string? logoUrl, string theme)
    {
        if (string.IsNullOrEmpty(logoUrl))
        {
            return null;
        }

        string path = Path.Combine(MyUtils.AppDataFolder, $"integrator_logo_{theme}{Path.GetExtension(new Uri(logoUrl).LocalPath)}");
        Directory.CreateDirectory(MyUtils.AppDataFolder);
        await File.WriteAllBytesAsync(path, await _httpClient.GetByteArrayAsync(logoUrl));
        return path;
    }

    /// <summary>
    /// The newest version published for Windows.
    /// </summary>
    public async Task<CheckUpdateResult> CheckUpdate()
    {
        try
        {
            CheckUpdateResult result = JsonConvert.DeserializeObject<CheckUpdateResult>(await _httpClient.GetStringAsync(UpdateUrl("latest")))!;
            result.Result = !string.IsNullOrEmpty(result.Version);
            return result;
        }
        catch (Exception e)
        {
            Logger.Instance.Error(this, "CheckUpdate", e);
        }
        return new CheckUpdateResult();
    }

    /// <summary>
    /// The installer's file name and MD5 for this version and this system's CPU.
    /// </summary>
    public async Task<UpdateHashResult> GetUpdateHash(string version)
    {
        try
        {
            UpdateHashResult result = JsonConvert.DeserializeObject<UpdateHashResult>(await _httpClient.GetStringAsync(UpdateUrl($"{version}/{MyUtils.getCPU()}/hash")))!;
            result.Result = !string.IsNullOrEmpty(result.FileName) && !string.IsNullOrEmpty(result.FileHash);
            return result;
        }
        catch (Exception e)
        {
            Logger.Instance.Error(this, "GetUpdateHash", e);
        }
        return new UpdateHashResult();
    }

    /// <summary>
    /// Streams the installer into a temporary file, raising DownloadProgressChanged as it goes, until it
    /// ends or CancelDownloadUpdate stops it.
    /// </summary>
    public async Task<DownloadUpdateResult> DownloadUpdate(string version, string fileName)
    {
        _downloadCancellation = new CancellationTokenSource();
        CancellationToken token = _downloadCancellation.Token;
        string filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));
        try
        {
            using HttpResponseMessage response = await _httpClient.GetAsync(UpdateUrl($"{version}/{MyUtils.getCPU()}/{Uri.EscapeDataString(fileName)}"), HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            long totalFileSize = response.Content.Headers.ContentLength ?? 0;
            long totalBytesDownloaded = 0;
            await using Stream source = await response.Content.ReadAsStreamAsync(token);
            await using FileStream target = File.Create(filePath);
            byte[] buffer = new byte[81920];
            int read;
            while ((read = await source.ReadAsync(buffer, token)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), token);
                totalBytesDownloaded += read;
                DownloadProgressChanged?.Invoke(this, totalFileSize, totalBytesDownloaded, totalFileSize > 0 ? Math.Floor(100.0 * totalBytesDownloaded / totalFileSize) : 0);
            }
            return new DownloadUpdateResult { Result = true, FilePath = filePath };
        }
        catch (Exception e)
        {
            Logger.Instance.Error(this, "DownloadUpdate", e);
        }
        return new DownloadUpdateResult { FilePath = filePath };
    }

    public void CancelDownloadUpdate()
    {
        _downloadCancellation?.Cancel();
    }
}
