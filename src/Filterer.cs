/// <summary>
/// The value a filter list holds when it restricts nothing: the default that the settings
/// parser (SettingsViewModel.AdvFilterExpressionToObject) puts into an empty list.
/// </summary>
public static class Filterer
{
    public const string empty = "全部";
}
