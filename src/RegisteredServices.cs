// Services that App.xaml.cs registers but that nothing resolves or uses: each has only what its
// registration needs.
public sealed class ThemeManager
{
}

public interface DeviceSettings
{
}

public sealed class DeviceSettingsStore : DeviceSettings
{
}

public interface IRequestStore
{
}

public sealed class RequestStore : IRequestStore
{
}

public sealed class ProfileService
{
}

public sealed class ExportViewModel
{
}

public sealed class ThemeService
{
}
