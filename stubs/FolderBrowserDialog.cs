// Stand-in for the folder dialog of the dialog library that src/FileOpenDialog.cs was copied from (not served), written
// from its caller (SettingsViewModel.BrowseApiPath): Description, SelectedPath and ShowDialog hand on to WPF's
// Microsoft.Win32.OpenFolderDialog.
public sealed class FolderBrowserDialog
{
    public string Description { get; set; } = string.Empty;

    public string SelectedPath { get; set; } = string.Empty;

    public bool? ShowDialog()
    {
        Microsoft.Win32.OpenFolderDialog dialog = new Microsoft.Win32.OpenFolderDialog
        {
            Title = Description,
            FolderName = SelectedPath
        };
        bool? result = dialog.ShowDialog();
        if (result == true)
        {
            SelectedPath = dialog.FolderName;
        }
        return result;
    }
}
