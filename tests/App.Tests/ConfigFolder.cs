using System.Runtime.CompilerServices;

// PolicyManager and the proxy's certificate cache keep their files under the user's config folder (ApplicationData, which on Linux is
// $XDG_CONFIG_HOME). The tests point that folder at a temporary one before any test runs.
static class ConfigFolder
{
    [ModuleInitializer]
    internal static void UseTemporaryFolder()
    {
        string folder = Directory.CreateTempSubdirectory("app-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(folder, true);
    }
}
