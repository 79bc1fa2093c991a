using Xunit;

// SettingsProvider uses settings.user.json in the working folder; each test removes it again.
public class SettingsProviderTests
{
    [Fact]
    public void SavedSettingsLoadBackWithTheirFilterLists()
    {
        try
        {
            var saved = new AppSettings
            {
                DefaultPort = 8123,
                AutoSetSystemProxy = false,
                AutoDownloadMode = ProxyMode.RuleBased,
                RightContentWidth = 321.5,
                PlayerPath = "/opt/player",
                AdvFilterExpression = new FilterExpression
                {
                    Host = { "a.example", "b.example" },
                    Port = { "443" },
                    Type = { "video" },
                    FullURL = { "*m3u8*" },
                    Protocol = { "https" },
                },
            };
            SettingsProvider.Save(saved);

            AppSettings loaded = SettingsProvider.Load();

            Assert.NotSame(saved, loaded);
            Assert.Equal(8123, loaded.DefaultPort);
            Assert.False(loaded.AutoSetSystemProxy);
            Assert.Equal(ProxyMode.RuleBased, loaded.AutoDownloadMode);
            Assert.Equal(321.5, loaded.RightContentWidth);
            Assert.Equal("/opt/player", loaded.PlayerPath);
            Assert.Equal(new[] { "a.example", "b.example" }, loaded.AdvFilterExpression.Host);
            Assert.Equal(new[] { "443" }, loaded.AdvFilterExpression.Port);
            Assert.Equal(new[] { "video" }, loaded.AdvFilterExpression.Type);
            Assert.Equal(new[] { "*m3u8*" }, loaded.AdvFilterExpression.FullURL);
            Assert.Equal(new[] { "https" }, loaded.AdvFilterExpression.Protocol);
            Assert.Null(loaded.BrowserAdvFilterExpression);
        }
        finally
        {
            File.Delete("settings.user.json");
        }
    }

    [Fact]
    public void MissingOrBrokenFileGivesDefaults()
    {
        try
        {
            File.Delete("settings.user.json");
            Assert.Equal(8000, SettingsProvider.Load().DefaultPort);

            File.WriteAllText("settings.user.json", "{ not json");
            AppSettings loaded = SettingsProvider.Load();
            Assert.Equal(8000, loaded.DefaultPort);
            Assert.True(loaded.AutoSetSystemProxy);
        }
        finally
        {
            File.Delete("settings.user.json");
        }
    }
}
