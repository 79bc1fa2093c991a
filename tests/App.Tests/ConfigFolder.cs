using System.Runtime.CompilerServices;

// The program keeps its files in the working folder (settings, adb, ffmpeg) and under the user's folders
// (PolicyManager and the proxy's certificate cache under ApplicationData, which on Linux is $XDG_CONFIG_HOME; the
// trusted roots the HTTPS test adds under $HOME). Before any test runs, all of them are pointed at one temporary
// folder, which is deleted when the tests end.
static class ConfigFolder
{
    [ModuleInitializer]
    internal static void UseTemporaryFolder()
    {
        string folder = Directory.CreateTempSubdirectory("app-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        Environment.SetEnvironmentVariable("HOME", folder);
        Directory.SetCurrentDirectory(folder);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(folder, true);
    }
}
