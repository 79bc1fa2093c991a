using App.Shell;
using ClosedXML.Excel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using QRCoder;
using Serilog;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

/// <summary>
/// View model for the capture view.
/// Handles logic for proxy captures, user actions (copy, save, filter, etc.).
/// </summary>
public sealed partial class CaptureViewModel : ObservableObject
{
    /// <summary>
    /// Clears all captured network data.
    /// Also empties the set of recorded URLs when URL de-duplication is on.
    /// </summary>
    [RelayCommand]
    public void ClearEntries()
    {
        NetworkDatas.Clear();
        if (isUrlDuplicateFilterEnabled)
            recordedUrls.Clear();
    }

    /// <summary>
    /// Applies a simple text filter to the data grid view.
    /// If FilterText is empty, the filter is removed.
    /// </summary>
    [RelayCommand]
    public void ApplyContentTypeFilter()
    {
        if (string.IsNullOrEmpty(FilterText))
        {
            // A null filter makes the view show every row again.
            UnifiedView.Filter = null; // No filtering
            return;
        }

        // Apply filter based on ContentType containing FilterText
        UnifiedView.Filter = (item) =>
        {
            var data = (NetworkData)item;
            // The filter lambda reads FilterText each time a row is evaluated, not when the lambda
            // is assigned. The match is ordinal and case-sensitive, and rows with a null
            // ContentType are always hidden.
            return data?.ContentType?.Contains(FilterText) ?? false;
        };
    }

    /// <summary>
    /// Applies a filter to the data grid view based on FilterOption.
    /// </summary>
    private void ApplyFilter()
    {
        if (NetworkDatas == null) return;
        try
        {
            var filters = new ContentMatcher();

            filters.Keyword = (FilterText ?? string.Empty).ToLower();

            // FilterOption values outside 0 to 4 leave the view's current filter in place
            // unchanged.
            switch (FilterOption)
            {
                case 0:
                    UnifiedView.Filter = filters.MatchesKeyword;
                    break;
                case 1:
                    UnifiedView.Filter = filters.IsStreamable;
                    break;
                case 2:
                    UnifiedView.Filter = filters.MatchesByPrefix;
                    break;
                case 3:
                    UnifiedView.Filter = filters.MatchesByType;
                    break;
                case 4:
                    UnifiedView.Filter = filters.MatchesUnlisted;
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            // Any exception from building the matcher or assigning the filter is logged, and the
            // previous filter stays active.
            Log.Error(ex, "[Gkp][Ln 928] [ApplyFilter] Error while applying filter");
        }
    }

    /// <summary>
    /// Saves the captured network data to a JSON file when saving is enabled.
    /// Uses locks to avoid overlapping reads and writes.
    /// </summary>
    private void SaveSnapshot()
    {
        try
        {
            List<NetworkData> dataToSave;

            // Start locking to avoid overlapping writes
            lock (collectionLock)
            {
                if (!includeAllResults)
                {
                    // When includeAllResults is false, only the last latestCount entries are kept. The copy is
                    // made inside the lock on collectionLock so that serialization works on a fixed snapshot
                    // rather than on the live collection. A latestCount of zero or less gives an
                    // empty list, and the file then holds an empty JSON array.
                    dataToSave = new List<NetworkData>(NetworkDatas.TakeLast(latestCount));
                }
                else
                {
                    // Save everything
                    dataToSave = new List<NetworkData>(NetworkDatas);
                }
            }

            // Serialize to JSON
            string jsonString = System.Text.Json.JsonSerializer.Serialize(dataToSave);

            // Write to file (if enabled)
            if (isDataSourceApiEnabled)
            {
                // The lock on stateLock keeps two saves in this process from writing the file at the
                // same time. It is separate from collectionLock, so copying the data and writing the file do
                // not hold the same lock.
                lock (stateLock)
                {
                    // FileMode.Create truncates any existing .record.json, so each save replaces
                    // the previous snapshot whole instead of appending to it. FileShare.Read lets
                    // other readers open the file while it is being written.
                    using (var fs = new FileStream(
                        Path.Combine(apiPath, ".record.json"),
                        FileMode.Create,
                        FileAccess.Write,
                        FileShare.Read))
                    using (var sw = new StreamWriter(fs))
                    {
                        sw.Write(jsonString);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Serialization and I/O failures are only logged. The caller gets no signal, and an
            // earlier snapshot file may remain on disk.
            Log.Error(ex, "[Gkp][Ln 1021] [SaveToJson] Error while saving to JSON");
        }
    }

    /// <summary>
    /// Helper method to construct a formatted string of multiple items
    /// (e.g. from selected rows in the data grid) for copying to clipboard.
    /// </summary>
    /// <param name="selectedItems">Collection of NetworkData items to be formatted.</param>
    /// <returns>A single formatted string.</returns>
    private string BuildReport(IEnumerable<NetworkData> selectedItems)
    {
        StringBuilder builder = new StringBuilder("=== Request Begin ===");
        builder.AppendLine();
        builder.AppendLine(" Id |       Host      |                    URL                      | ContentType");
        foreach (var item in selectedItems)
        {
            builder.AppendLine($" {item.Id} | {item.Host} | {item.Url} | {item.ContentType} ");
        }

        builder.AppendLine("=== Request End ===");
        return builder.ToString();
    }

    /// <summary>
    /// Copies selected rows from the data grid to the clipboard.
    /// </summary>
    /// <param name="selectedItems">The currently selected items, typically from SelectedItems in the grid.</param>
    [RelayCommand]
    public async Task CopyReportAsync(IList selectedItems)
    {
        // Cast is lazy and throws once BuildReport meets an element that is not a NetworkData. A
        // null list throws here.
        var items = selectedItems.Cast<NetworkData>();
        // The clipboard is replaced with the whole report, including the begin and end marker
        // lines, even when no rows are selected.
        System.Windows.Clipboard.SetText(BuildReport(items));
    }

    /// <summary>
    /// Opens the item's URL in the default browser, if the license is valid.
    /// </summary>
    /// <param name="entry">The NetworkData being opened.</param>
    public void OpenInBrowser(NetworkData entry)
    {
        if (entry == null)
            return;

        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            // Only RequestRecord and FullUrlItem are handled. Any other NetworkData subtype falls
            // through and nothing happens.
            if (entry is RequestRecord record)
            {
                ProcessStartInfo psi = new ProcessStartInfo(record.Url)
                {
                    UseShellExecute = true
                };
                // UseShellExecute must be true for a URL to open in the default handler. In .NET 8
                // it defaults to false, and starting a URL as an executable would fail.
                Process.Start(psi);
            }
            else if (entry is FullUrlItem urlItem)
            {
                ProcessStartInfo psi = new ProcessStartInfo(urlItem.Url)
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(I18n.OpenUrlFailed + ex.Message,
                I18n.ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            Log.Error(ex, "[Gkp][Ln 1154] [OnClickOpenInBrowser] Error while opening URL in browser");
        }
    }

    /// <summary>
    /// Plays the selected item either in an external player or
    /// in the default browser, based on SwitchPlayerOption.
    /// </summary>
    /// <param name="entry">The NetworkData whose URL we want to play.</param>
    [RelayCommand]
    public void PlayEntry(NetworkData entry)
    {
        // Here the licence is checked before the null argument. A null item from an unlicensed
        // user therefore still shows the licence warning.
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (entry == null)
            return;

        try
        {
            if (entry is RequestRecord record)
            {
                LaunchPlayer(record);
            }
            else if (entry is FullUrlItem urlItem)
            {
                LaunchPlayer(urlItem);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while opening player");
        }
    }

    private void LaunchPlayer(NetworkData entry)
    {

        // Option 0 opens the item in the browser and option 1 opens it in the configured player.
        // Any other value does nothing.
        if (SwitchPlayerOption == 0)
        {
            PlayerLauncher.OpenInBrowser(entry);
            return;
        }

        if (SwitchPlayerOption == 1)
        {
            // An empty player path shows a warning instead of trying to start a process.
            if (string.IsNullOrEmpty(appSettings.PlayerPath))
            {
                MessageBox.Show(I18n.NoPlayerSet, I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                PlayerLauncher.ExecuteMediaPlayer(appSettings.PlayerPath, entry.Url);
            }
        }
    }

    /// <summary>
    /// Shows a QR code for the item's URL. Requires valid license.
    /// </summary>
    /// <param name="entry">The NetworkData whose URL will be encoded into a QR code.</param>
    [RelayCommand]
    public void ShowQrCode(NetworkData entry)
    {
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (entry == null)
            return;

        try
        {
            using QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Error-correction level Q lets the code be read with roughly a quarter of its modules
            // damaged, at the cost of a larger symbol. A URL longer than it holds (1663 bytes)
            // throws, and the message is shown below.
            using QRCodeData qrCodeData = qrGenerator.CreateQrCode(entry.Url, QRCodeGenerator.ECCLevel.Q);
            using QRCode qrCode = new QRCode(qrCodeData);
            // The first argument is the pixel size of each module. A 25-module code therefore renders
            // at 425 pixels per side, plus the quiet zone.
            System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(17, I18n.QrCodeDarkColor, I18n.QrCodeLightColor, true);

            // Show QR in a child window
            ImagePreviewWindow qrCodeWindow = new ImagePreviewWindow();
            qrCodeWindow.ShowBitmap(qrCodeImage);
            qrCodeWindow.Show();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while showing QR code");
            MessageBox.Show(ex.Message, I18n.ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void OnEntrySelected(NetworkData entry)
    {

    }

    /// <summary>
    /// Opens the settings window (where the advanced filter is edited) through the navigation service.
    /// </summary>
    [RelayCommand]
    public void OpenSettingsWindow()
    {
        navigationService.Restart();
    }

    /// <summary>
    /// Removes entries from the host list in AdvFilterExpression, if needed.
    /// </summary>
    /// <param name="entry">The NetworkData containing a potential host in its .Host property.</param>
    [RelayCommand]
    private void RemoveHostFilter(NetworkData entry)
    {
        if (entry == null)
            return;

        if (string.IsNullOrEmpty(entry.Host))
            return;

        try
        {
            if (appSettings != null && appSettings.AdvFilterExpression != null)
            {
                // This removes every occurrence of the host, not just the first one.
                appSettings.AdvFilterExpression.Host.RemoveAll(host => host == entry.Host);
                if (appSettings.AdvFilterExpression.Host.Count == 0)
                {
                    // An empty host list is never saved. The Filterer.empty placeholder takes the
                    // place of the last removed host.
                    appSettings.AdvFilterExpression.Host.Add(Filterer.empty);
                }
                SettingsProvider.Save(appSettings);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[Gkp][Ln 1335] [OnClickRemoveHostList] Error modifying host list");
        }
    }

    /// <summary>
    /// Substitutes the host list in AdvFilterExpression with the item's host exclusively.
    /// </summary>
    /// <param name="entry">The NetworkData containing a potential host in its .Host property.</param>
    [RelayCommand]
    private void SetHostFilter(NetworkData entry)
    {
        if (entry == null)
            return;

        if (string.IsNullOrEmpty(entry.Host))
            return;

        try
        {
            if (appSettings != null && appSettings.AdvFilterExpression != null)
            {
                // The whole host list is replaced by this one host. Unlike add and remove, the new
                // settings are also applied at once through ApplySettings.
                appSettings.AdvFilterExpression.Host.Clear();
                appSettings.AdvFilterExpression.Host.Add(entry.Host);
                SettingsProvider.Save(appSettings);
                ApplySettings(appSettings);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[Gkp][Ln 1374] [HostListSubstitute] Error substituting host list");
            return;
        }
    }

    /// <summary>
    /// Appends the item's host to the AdvFilterExpression host list if it's not already present.
    /// </summary>
    /// <param name="entry">The NetworkData containing a host in its .Host property.</param>
    [RelayCommand]
    private void AddHostFilter(NetworkData entry)
    {
        if (entry == null)
            return;

        if (string.IsNullOrEmpty(entry.Host))
            return;

        try
        {
            if (appSettings != null && appSettings.AdvFilterExpression != null)
            {
                // The configuration is written only when the host is new, so repeated clicks add
                // no duplicates and cause no extra writes.
                if (!appSettings.AdvFilterExpression.Host.Contains(entry.Host))
                {
                    appSettings.AdvFilterExpression.Host.Add(entry.Host);
                    SettingsProvider.Save(appSettings);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[Gkp][Ln 1417] [OnClickAppendHostList] Error appending host to host list");
            return;
        }
    }

    /// <summary>
    /// Appends the item's full URL to the AdvFilterExpression URL list.
    /// </summary>
    /// <param name="entry">The NetworkData containing a URL in its .Url property.</param>
    [RelayCommand]
    private void AddUrlFilter(NetworkData entry)
    {
        if (entry == null)
            return;

        if (string.IsNullOrEmpty(entry.Url))
            return;

        try
        {
            if (appSettings != null && appSettings.AdvFilterExpression != null)
            {
                // The URL list has no duplicate check. Adding the same URL twice stores it twice.
                appSettings.AdvFilterExpression.FullURL.Add(entry.Url);
                SettingsProvider.Save(appSettings);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[Gkp][Ln 1457] [OnClickAppendUrlList] Error appending URL to URL list");
            return;
        }
    }

    /// <summary>
    /// Executes a play, open or asynchronous action, depending on DoubleClickOption.
    /// </summary>
    /// <param name="entry">The record for which the action is performed.</param>
    public void HandleDoubleClick(NetworkData entry)
    {
        // The licence is checked here and again inside PlayEntry and OpenInBrowser, so an
        // unlicensed user sees the warning once and the inner calls are not reached.
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (entry == null)
            return;

        try
        {
            // If DoubleClickOption == 0, open with player
            if (appSettings.DoubleClickOption == 0)
            {
                PlayEntry(entry);
            }
            // If DoubleClickOption == 1, open in browser
            else if (appSettings.DoubleClickOption == 1)
            {
                OpenInBrowser(entry);
            }
            // If DoubleClickOption == 2
            else if (appSettings.DoubleClickOption == 2)
            {
                // The returned value is not awaited, so failures after its first await do not
                // reach the catch below.
                DownloadEntryAsync(entry);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[Gkp][Ln 1535] [OnClickDownload] Download/Open operation failed");
            return;
        }
    }

    /// <summary>
    /// Stops the capture and lets the network monitor open a capture file.
    /// </summary>
    [RelayCommand]
    private void OpenCaptureFile()
    {
        _ = StopProxy();
        NetworkMonitor.OpenCaptureFile();
    }

    /// <summary>
    /// Saves data as an Excel file (XLSX).
    /// </summary>
    public void ExportToExcel()
    {
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            // An empty collection stops the export before the save dialog opens, so no empty file
            // is created.
            if (NetworkDatas.Count == 0)
            {
                MessageBox.Show(
                    I18n.NothingToExport,
                    I18n.ExportCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = I18n.ExcelFilter,
                FileName = I18n.ExcelFileName
            };
            if (sfd.ShowDialog() == true)
            {
                using XLWorkbook workbook = new();
                var worksheet = workbook.Worksheets.Add(I18n.ExcelSheetName);
                worksheet.Cell(1, 1).Value = I18n.IdHeader;
                worksheet.Cell(1, 2).Value = I18n.HostHeader;
                worksheet.Cell(1, 3).Value = I18n.UrlHeader;
                worksheet.Cell(1, 4).Value = I18n.ContentTypeHeader;
                worksheet.Cell(1, 5).Value = I18n.ProtocolHeader;

                // Row 1 holds the headers, so item i is written to row i + 2. For example, the
                // first item goes to row 2 and the tenth goes to row 11.
                for (int i = 0; i < NetworkDatas.Count; i++)
                {
                    worksheet.Cell(i + 2, 1).Value = NetworkDatas[i].Id;
                    worksheet.Cell(i + 2, 2).Value = NetworkDatas[i].Host;
                    worksheet.Cell(i + 2, 3).Value = NetworkDatas[i].Url;
                    worksheet.Cell(i + 2, 4).Value = NetworkDatas[i].ContentType;
                    worksheet.Cell(i + 2, 5).Value = NetworkDatas[i].Protocol;
                }

                // SaveAs overwrites an existing file at the chosen path.
                workbook.SaveAs(sfd.FileName);
                MessageBox.Show(I18n.SavedTo + sfd.FileName, I18n.ExportDoneCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(I18n.ExportFailed + ex.Message,
                I18n.ExportCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Saves data as a simple TSV (Tab-Separated Values) text file.
    /// </summary>
    [RelayCommand]
    public void ExportToCsv()
    {
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            if (NetworkDatas.Count == 0)
            {
                MessageBox.Show(
                    I18n.NothingToExport,
                    I18n.ExportCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = I18n.TextFilter,
                FileName = I18n.TextFileName
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // StreamWriter overwrites the chosen file and writes UTF-8 without a byte-order
                // mark.
                using (StreamWriter sw = new StreamWriter(saveFileDialog.FileName))
                {
                    // The header line comes from the localized string table. Its column order must
                    // match the five tab-separated fields written below.
                    sw.WriteLine(I18n.TextHeaderLine);
                    foreach (var network in NetworkDatas)
                    {
                        // Fields are joined with tabs and not quoted, so each item takes exactly
                        // one line.
                        sw.WriteLine($"{network.Id}\t{network.Host}\t{network.Url}\t{network.ContentType}\t{network.Protocol}");
                    }
                }
                MessageBox.Show(I18n.SavedTo + saveFileDialog.FileName, I18n.ExportDoneCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(I18n.ExportFailed + ex.Message,
                I18n.ExportCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Saves data as a JSON file.
    /// </summary>
    public void ExportToJson()
    {
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            if (NetworkDatas.Count == 0)
            {
                MessageBox.Show(
                    I18n.NothingToExport,
                    I18n.ExportCaption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = I18n.JsonFilter,
                FileName = I18n.JsonFileName
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // WriteIndented makes the export readable by people. The snapshot in SaveSnapshot
                // uses the compact default.
                string jsonString = System.Text.Json.JsonSerializer.Serialize(NetworkDatas, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(saveFileDialog.FileName, jsonString);
                MessageBox.Show(I18n.SavedTo + saveFileDialog.FileName, I18n.ExportDoneCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(I18n.ExportFailed + ex.Message,
                I18n.ExportCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Opens a request record's link in the player launcher when its URL matches a known pattern.
    /// </summary>
    /// <param name="entry">The NetworkData whose link is opened.</param>
    [RelayCommand]
    public void OpenPlayerLink(NetworkData entry)
    {
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(I18n._uC0F1,
                I18n._5E4DA, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (entry == null)
            return;

        try
        {
            if (entry is RequestRecord record)
            {
                // Only URLs containing one of the two table strings are opened. Other records are
                // silently ignored, and a null Url throws here and is logged.
                if (record.Url.Contains(StringTable.Get(928550371)) || record.Url.Contains(StringTable.Get(928550387)))
                {
                    PlayerLauncher.OpenInBrowser(record);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while opening player");
            return;
        }
    }
}
