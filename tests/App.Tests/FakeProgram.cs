// A script that one test writes can be busy (ETXTBSY) when another test starts a process at that moment, so the
// tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests;

/// <summary>
/// Writes a shell script where the program looks for an outside program (ffmpeg, nginx, adb), so
/// that the process the program starts runs it.
/// </summary>
internal static class FakeProgram
{
    internal static string Write(string path, string script)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return Path.GetFullPath(path);
    }

    /// <summary>Waits (at most 10 s) until the file exists, then gives its lines.</summary>
    internal static async Task<string[]> ReadWhenWrittenAsync(string path)
    {
        for (int i = 0; i < 200 && !File.Exists(path); i++)
        {
            await Task.Delay(50);
        }
        await Task.Delay(50);
        return File.ReadAllLines(path);
    }
}
