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
    public const string OpenUrlFailed = "Could not open the URL: ";
    public const string ErrorCaption = "Error";

    // Playing in the player with no player path set
    public const string NoPlayerSet = "No player is set. Choose a player in the settings.";

    // QR code colours: modules, background
    public const string QrCodeDarkColor = "#000000";
    public const string QrCodeLightColor = "#FFFFFF";

    // Exports: nothing to export, saved, failed
    public const string NothingToExport = "There is nothing to export.";
    public const string ExportCaption = "Export";
    public const string SavedTo = "Saved to ";
    public const string ExportDoneCaption = "Export done";
    public const string ExportFailed = "The export failed: ";

    // Excel export: dialog filter, file name, sheet name, column headers
    public const string ExcelFilter = "Excel workbook (*.xlsx)|*.xlsx";
    public const string ExcelFileName = "urls.xlsx";
    public const string ExcelSheetName = "URLs";
    public const string IdHeader = "Id";
    public const string HostHeader = "Host";
    public const string UrlHeader = "Url";
    public const string ContentTypeHeader = "ContentType";
    public const string ProtocolHeader = "Protocol";

    // Tab-separated text export: dialog filter, file name, header line
    public const string TextFilter = "Text file (*.txt)|*.txt";
    public const string TextFileName = "urls.txt";
    public const string TextHeaderLine = "Id\tHost\tUrl\tContentType\tProtocol";

    // JSON export: dialog filter, file name
    public const string JsonFilter = "JSON file (*.json)|*.json";
    public const string JsonFileName = "urls.json";
}
