using System.IO;
using System.Net.Http;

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
