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

    private static readonly global::System.Net.Http.HttpClient Client = new global::System.Net.Http.HttpClient();

    public static async global::System.Threading.Tasks.Task DownloadAndExtract(
        global::System.String url,
        global::System.String destinationDirectory,
        global::System.IProgress<global::System.Double> progress)
    {
        global::System.String tempPath = global::System.IO.Path.Combine(
            global::System.IO.Path.GetTempPath(),
            global::System.IO.Path.GetRandomFileName());
        global::System.Int32 attempts = 0;
        while (attempts < 3)
        {
            try
            {
                using (global::System.IO.FileStream file = new global::System.IO.FileStream(
                    tempPath,
                    global::System.IO.FileMode.Create,
                    global::System.IO.FileAccess.Write,
                    global::System.IO.FileShare.None))
                {
                    global::System.Net.Http.HttpResponseMessage response = await Client.GetAsync(
                        url,
                        global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    global::System.Nullable<global::System.Int64> total = response.Content.Headers.ContentLength;
                    using (global::System.IO.Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        global::System.Int64 received = 0L;
                        global::System.Byte[] buffer = new global::System.Byte[32768];
                        global::System.Boolean reading = true;
                        while (reading)
                        {
                            global::System.Int32 read = await stream.ReadAsync(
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
                                global::System.Double percent = received * 100D / total.Value;
                                progress.Report(
                                    percent);
                            }
                        }
                        if (total.HasValue && received < total.Value)
                        {
                            throw new global::System.IO.IOException(
                                global::StringTable.GetString(
                                    928557015));
                        }
                    }
                }
                global::System.IO.Compression.ZipFile.ExtractToDirectory(
                    tempPath,
                    destinationDirectory,
                    true);
                return;
            }
            catch (global::System.Exception)
            {
                attempts++;
                if (attempts >= 3)
                {
                    throw;
                }
            }
            finally
            {
                if (global::System.IO.File.Exists(
                    tempPath))
                {
                    global::System.IO.File.Delete(
                        tempPath);
                }
            }
        }
    }
}
