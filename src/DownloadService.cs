using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Serilog;

/// <summary>
/// Downloads captured URLs into the Downloads folder of the user's profile (DI singleton).
/// </summary>
public sealed class DownloadService
{
    private static readonly HttpClient Client = new HttpClient();
    private readonly ConcurrentDictionary<string, bool> addedUrls = new ConcurrentDictionary<string, bool>();

    public string Folder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

    /// <summary>
    /// Starts the item's download in the background. False when its URL is not http(s) or was
    /// added before in this run; a failed download is logged.
    /// </summary>
    public bool AddDownloadTask(NetworkData item)
    {
        if (item == null || !Uri.TryCreate(item.Url, UriKind.Absolute, out Uri uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            || !addedUrls.TryAdd(item.Url, true))
        {
            return false;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                await DownloadAsync(item.Url);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Download of {Url} failed", item.Url);
            }
        });
        return true;
    }

    /// <summary>
    /// Saves the response body under the last segment of the URL's path ("download" when it has
    /// none); a name already taken gets " (2)", " (3)" and so on. Returns the file's path.
    /// </summary>
    public async Task<string> DownloadAsync(string url)
    {
        Uri uri = new Uri(url);
        string name = Path.GetFileName(uri.LocalPath);
        foreach (char invalid in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(invalid, '_');
        }
        if (string.IsNullOrEmpty(name))
        {
            name = "download";
        }

        using HttpResponseMessage response = await Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        Directory.CreateDirectory(Folder);
        string path = Path.Combine(Folder, name);
        for (int i = 2; File.Exists(path); i++)
        {
            path = Path.Combine(Folder, $"{Path.GetFileNameWithoutExtension(name)} ({i}){Path.GetExtension(name)}");
        }
        using (FileStream file = new FileStream(path, FileMode.CreateNew))
        {
            await response.Content.CopyToAsync(file);
        }
        Log.Information("Downloaded {Url} to {Path}", url, path);
        return path;
    }
}
