/// <summary>
/// The texts of CaptureViewModel's message boxes, exports and QR codes. The program's own texts
/// are lost (Resources in Program.cs reads resources by hidden names, and no resources exist), so
/// these are written anew from their uses.
/// </summary>
public static class I18n
{
    // Licence warning and its caption
    public const string _uC0F1 = "This feature needs a valid licence.";
    public const string _5E4DA = "Notice";

    // Opening a URL in the browser failed
    public const string _f114 = "Could not open the URL: ";
    public const string _60CDE = "Error";

    // Playing in the player with no player path set
    public const string _5E4E7 = "No player is set. Choose a player in the settings.";

    // QR code colours: modules, background
    public const string _uC0F2 = "#000000";
    public const string _uC0F3 = "#FFFFFF";

    // Exports: nothing to export, saved, failed
    public const string _uC0F5 = "There is nothing to export.";
    public const string _uC0F6 = "Export";
    public const string _uC0FD = "Saved to ";
    public const string _uC0FE = "Export done";
    public const string _uC0FF = "The export failed: ";

    // Excel export: dialog filter, file name, sheet name, column headers
    public const string _5E4EA = "Excel workbook (*.xlsx)|*.xlsx";
    public const string _5E4F3 = "urls.xlsx";
    public const string _5E4E2 = "URLs";
    public const string _5E4F5 = "Id";
    public const string _uC0F9 = "Host";
    public const string _uC0FA = "Url";
    public const string _uC0FB = "ContentType";
    public const string _5E4E0 = "Protocol";

    // Tab-separated text export: dialog filter, file name, header line
    public const string _5E4EF = "Text file (*.txt)|*.txt";
    public const string _5E4FA = "urls.txt";
    public const string _5E4FB = "Id\tHost\tUrl\tContentType\tProtocol";

    // JSON export: dialog filter, file name
    public const string _5E4F0 = "JSON file (*.json)|*.json";
    public const string _5E394 = "urls.json";
}
