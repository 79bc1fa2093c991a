using System;
using System.IO;
using System.Text.Json;

/// <summary>
/// Reads and writes the program's AppSettings as JSON in settings.user.json, the file the host
/// also requires (App.xaml.cs). The path is relative, so like the host it resolves against the
/// current working folder.
/// </summary>
public static class SettingsProvider
{
    private const string SettingsFilePath = "settings.user.json";

    /// <summary>
    /// Each call reads the file into a new object. A missing, unreadable or null file yields an
    /// AppSettings with its defaults.
    /// </summary>
    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(SettingsFilePath))
            {
                AppSettings settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFilePath));
                if (settings != null)
                {
                    return settings;
                }
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "[SettingsProvider]::Load");
        }

        return new AppSettings();
    }

    /// <summary>
    /// Writes the whole object over the file. Failures are logged and swallowed.
    /// </summary>
    public static void Save(AppSettings settings)
    {
        try
        {
            string jsonString = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(SettingsFilePath, jsonString);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "[SettingsProvider]::Save");
        }
    }
}
