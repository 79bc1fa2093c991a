/*
 * Stores and loads X509 certificates as PFX files under a per-platform base directory that is
 * resolved once and cached. LoadCertificate and SaveCertificate place a name directly in that base
 * directory unless it is an absolute path. The Named variants use a fixed subfolder and append a
 * fixed extension. Loading returns null when the file is absent or vanishes while being read.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

internal sealed class FileCertificateStore : ICertificateStore
{
    /// <summary>
    /// Passes false so the subfolder is not created just to be deleted; any failure during deletion
    /// is ignored.
    /// </summary>
    public void DeleteCertificateFolder()
    {
        try
        {
            var pathElement = GetStoreDirectoryPath(false);

            if (Directory.Exists(pathElement))
            {
                Directory.Delete(pathElement, true);
            }
        }
        catch (Exception)
        {
            return;
        }
    }

    private string? storeDirectory;

    public X509Certificate2? LoadCertificate(string name, string? password, X509KeyStorageFlags storeFlags)
    {
        var fileNameAndPath = GetFileNameAndPath(name);

        return GetCertificateViaFileName(fileNameAndPath, password, storeFlags);
    }

    /// <summary>
    /// Creates no directory, so the target's parent must already exist; the PFX export is protected
    /// with password.
    /// </summary>
    public void SaveCertificate(string certificateNameTag, string? password, X509Certificate2 certificate)
    {
        var fileNameAndPath = GetFileNameAndPath(certificateNameTag);

        var exportedCertificate = certificate.Export(X509ContentType.Pfx, password);

        File.WriteAllBytes(fileNameAndPath, exportedCertificate);
    }

    /// <summary>
    /// Uses the subfolder without creating it; if the subfolder is missing, the file check fails
    /// and null is returned.
    /// </summary>
    public X509Certificate2? LoadNamedCertificate(string certificateFileName, X509KeyStorageFlags storeFlags)
    {
        var fileNameAndPath = Path.Combine(GetStoreDirectoryPath(false), certificateFileName + StringTable.GetString(928528911));

        return GetCertificateViaFileName(fileNameAndPath, string.Empty, storeFlags);
    }

    public void SaveNamedCertificate(string certificateFileName, X509Certificate2 certificate)
    {
        // Unlike loading, saving creates the subfolder first; the export has no password, and
        // loading later passes an empty one.
        var fileNameAndPath = Path.Combine(GetStoreDirectoryPath(true), certificateFileName + StringTable.GetString(928528911));

        var exportedCertificate = certificate.Export(X509ContentType.Pfx);

        File.WriteAllBytes(fileNameAndPath, exportedCertificate);
    }

    private X509Certificate2? GetCertificateViaFileName(string fileNameAndPath, string? password, X509KeyStorageFlags storeFlags)
    {
        byte[] certData;
        // Only read errors are caught; an exception from the certificate constructor, such as for
        // bad data or a wrong password, reaches the caller.
        if (File.Exists(fileNameAndPath))
        {
            try
            {
                certData = File.ReadAllBytes(fileNameAndPath);
            }
            catch (IOException) // File disappeared
            {
                return null;
            }

            return new X509Certificate2(certData, password, storeFlags);
        }

        return null;
    }

    /// <param name="certificateFileName">Name of the wanted cert file - can be a path and filename or just a filename</param>
    /// <returns>Full certificate path and name</returns>
    private string GetFileNameAndPath(string certificateFileName)
    {
        var fileNameAndPath = certificateFileName;

        // Absolute paths are used unchanged. Relative names, and an empty name replaced by the
        // subfolder's name, are combined with the base directory, not the subfolder.
        if (!Path.IsPathRooted(fileNameAndPath))
        {
            fileNameAndPath = Path.Combine(GetStoreDirectory(), string.IsNullOrEmpty(certificateFileName) ? "Crazy.Certificates" : certificateFileName);
        }

        return fileNameAndPath;
    }

    private string GetStoreDirectoryPath(bool ensureExists = true)
    {
        var pathElement = GetStoreDirectory();
        var storePath = Path.Combine(pathElement, "Crazy.Certificates");

        if (ensureExists && !Directory.Exists(storePath))
        {
            Directory.CreateDirectory(storePath);
        }

        return storePath;
    }

    private string GetStoreDirectory()
    {
        // The first call fixes the directory for the rest of the instance's lifetime.
        if (storeDirectory == null)
        {
            if (PlatformDetector.IsUnpackagedWindows())
            {
                storeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            else if (PlatformDetector.IsLinux())
            {
                storeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            else if (PlatformDetector.IsOsx())
            {
                storeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            else
            {
                // Other platforms use the directory of this assembly's file. When that location is
                // empty, as with single-file or in-memory loading, it falls back to the entry
                // assembly and then to AppContext.BaseDirectory.
                var value = GetType().Assembly.Location;

                if (value == string.Empty)
                {
                    value = System.Reflection.Assembly.GetEntryAssembly()!.Location;
                }

                if (value == string.Empty)
                {
                    value = AppContext.BaseDirectory;
                }

                var pathElement = Path.GetDirectoryName(value);

                // Path.GetDirectoryName returns null for a root path, which becomes an exception
                // here.
                storeDirectory = pathElement ?? throw new NullReferenceException();
            }
        }

        return storeDirectory;
    }
}
