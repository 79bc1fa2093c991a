using System;
using System.IO;

internal sealed class FileContentSource : ContentSource, IFileSource
{
    private readonly FileInfo file;
    private readonly int bufferSize;

    public FileContentSource(FileInfo file, int bufferSize)
    {
        this.file = file;
        this.bufferSize = bufferSize;
    }

    public Stream CreateStream()
    {
        // Read-only and shares read access only. The caller owns and must dispose of the stream.
        return new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize);
    }

    public void CopyFileTo(Stream output)
    {
        // Opens a new stream on each call and copies it in chunks of bufferSize.
        FileStream input = file.OpenRead();
        StreamCopier.Copy(input, output, bufferSize);
        ListFactory.CloseStream(input);
    }

    [Obsolete]
    public object GetSourceObject()
    {
        return file;
    }
}
