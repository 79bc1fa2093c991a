using System.IO;
using System.Net.Http;

internal static class ConfigKeys
{

    public static global::HeaderName Known01 = (global::HeaderName)StringTable.GetString(
        928629737);

    public static global::HeaderName Known02 = (global::HeaderName)StringTable.GetString(
        928629752);

    public static global::HeaderName Known03 = (global::HeaderName)StringTable.GetString(
        928629644);

    public static global::HeaderName Known04 = (global::HeaderName)StringTable.GetString(
        928629659);

    public static global::HeaderName Known05 = (global::HeaderName)StringTable.GetString(
        928629670);

    public static global::HeaderName Known06 = (global::HeaderName)StringTable.GetString(
        928629681);

    public static global::HeaderName Known07 = (global::HeaderName)StringTable.GetString(
        928629342);

    public static global::HeaderName Known08 = (global::HeaderName)StringTable.GetString(
        928629328);

    public static global::HeaderName Known09 = (global::HeaderName)StringTable.GetString(
        928629345);

    public static global::HeaderName Known10 = (global::HeaderName)StringTable.GetString(
        928629363);

    public static global::HeaderName Known11 = (global::HeaderName)StringTable.GetString(
        928629251);

    public static global::HeaderName Known12 = (global::HeaderName)StringTable.GetString(
        928629293);

    public static global::HeaderName Known13 = (global::HeaderName)StringTable.GetString(
        928629305);

    public static global::HeaderName Known14 = (global::HeaderName)StringTable.GetString(
        928629452);

    public static global::HeaderName Known15 = (global::HeaderName)StringTable.GetString(
        928629465);

    public static global::HeaderName Known16 = (global::HeaderName)StringTable.GetString(
        928629486);

    public static global::HeaderName Known17 = (global::HeaderName)StringTable.GetString(
        928629492);

    public static global::HeaderName Known18 = (global::HeaderName)StringTable.GetString(
        928629384);

    public static global::HeaderName Known19 = (global::HeaderName)StringTable.GetString(
        928629752);

    public static global::HeaderName Known20 = (global::HeaderName)StringTable.GetString(
        928629393);

    public static global::HeaderName Known21 = (global::HeaderName)StringTable.GetString(
        928629434);

    public static global::HeaderName Known22 = (global::HeaderName)StringTable.GetString(
        928629068);

    public static global::HeaderName Known23 = (global::HeaderName)StringTable.GetString(
        928629057);

    public static global::HeaderName Known24 = (global::HeaderName)StringTable.GetString(
        928629080);

    public static global::HeaderName Known25 = (global::HeaderName)StringTable.GetString(
        928629097);

    public static global::HeaderName Known26 = (global::HeaderName)StringTable.GetString(
        928629104);

    public static global::HeaderName Known27 = (global::HeaderName)StringTable.GetString(
        928629016);
}

public sealed class FfmpegDownloader
{

    private static readonly HttpClient Client = new HttpClient();

    public static async Task DownloadAndExtract(
        string url,
        string destinationDirectory,
        IProgress<double> progress)
    {
        string tempPath = Path.Combine(
            Path.GetTempPath(),
            Path.GetRandomFileName());
        int attempts = 0;
        while (attempts < 3)
        {
            try
            {
                using (FileStream file = new FileStream(
                    tempPath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None))
                {
                    HttpResponseMessage response = await Client.GetAsync(
                        url,
                        HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    long? total = response.Content.Headers.ContentLength;
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        long received = 0L;
                        byte[] buffer = new byte[32768];
                        bool reading = true;
                        while (reading)
                        {
                            int read = await stream.ReadAsync(
                                buffer,
                                0,
                                buffer.Length);
                            if (read == 0)
                            {
                                reading = false;
                                continue;
                            }
                            await file.WriteAsync(
                                buffer,
                                0,
                                read);
                            received += read;
                            if (total.HasValue)
                            {
                                double percent = received * 100D / total.Value;
                                progress.Report(
                                    percent);
                            }
                        }
                        if (total.HasValue && received < total.Value)
                        {
                            throw new IOException(
                                StringTable.GetString(
                                    928557015));
                        }
                    }
                }
                System.IO.Compression.ZipFile.ExtractToDirectory(
                    tempPath,
                    destinationDirectory,
                    true);
                return;
            }
            catch (Exception)
            {
                attempts++;
                if (attempts >= 3)
                {
                    throw;
                }
            }
            finally
            {
                if (File.Exists(
                    tempPath))
                {
                    File.Delete(
                        tempPath);
                }
            }
        }
    }
}
