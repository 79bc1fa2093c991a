// Stand-in for the base class and COM interop of the file-dialog library whose open dialog is copied into
// src/FileOpenDialog.cs (the library is not served). It has no native dialog: IsNativeDialogSupported is false, so
// FileOpenDialog keeps its options on WPF's Microsoft.Win32.OpenFileDialog, and Title, Filter, FileName,
// CheckFileExists, ResetDefaults and ShowDialog hand on to that dialog. The interop types at the end are declared only
// so FileOpenDialog's native path compiles; nothing here creates or calls them.
using System;
using Microsoft.Win32;

internal abstract class FileDialogBase
{
    private FileDialog fallbackDialog;

    private NativeInterop.DialogFlag flags;

    private string[] fileNames;

    public static bool IsNativeDialogSupported()
    {
        return false;
    }

    public string Title
    {
        get => fallbackDialog.Title;
        set => fallbackDialog.Title = value;
    }

    public string Filter
    {
        get => fallbackDialog.Filter;
        set => fallbackDialog.Filter = value;
    }

    public string FileName
    {
        get
        {
            if (fallbackDialog != null)
            {
                return fallbackDialog.FileName;
            }
            return fileNames != null && fileNames.Length > 0 ? fileNames[0] : string.Empty;
        }
    }

    public virtual bool CheckFileExists
    {
        get => fallbackDialog.CheckFileExists;
        set => fallbackDialog.CheckFileExists = value;
    }

    public bool? ShowDialog()
    {
        return fallbackDialog.ShowDialog();
    }

    public virtual void ResetDefaults()
    {
        fallbackDialog?.Reset();
        flags = 0;
        fileNames = null;
    }

    protected FileDialog GetFallbackDialog()
    {
        return fallbackDialog;
    }

    protected void SetFallbackDialog(FileDialog dialog)
    {
        fallbackDialog = dialog;
    }

    protected bool GetFlag(NativeInterop.DialogFlag flag)
    {
        return (flags & flag) != 0;
    }

    protected void SetFlag(NativeInterop.DialogFlag flag, bool value)
    {
        flags = value ? flags | flag : flags & ~flag;
    }

    protected void SetFileNames(string[] names)
    {
        fileNames = names;
    }

    internal abstract IFileDialog CreateFileDialog();

    internal virtual void SetDialogProperties(IFileDialog dialog)
    {
    }

    internal virtual void GetResult(IFileDialog dialog)
    {
    }
}

internal static partial class NativeInterop
{
    [Flags]
    internal enum DialogFlag : uint
    {
        AllowMultiselect = 0x200
    }

    internal enum ItemProperty
    {
        FileSystemPath = unchecked((int)0x80058000)
    }
}

internal interface IFileDialog
{
}

internal interface NativeFileOpenDialog : IFileDialog
{
}

internal sealed class FileOpenDialogRCW : NativeFileOpenDialog
{
}

internal interface IFileDialogCustomize
{
    void EnableOpenDropDown(int controlId);

    void AddControlItem(int controlId, int itemId, string label);

    void GetSelectedControlItem(int controlId, out int itemId);
}

internal interface IFileOpenDialog
{
    void GetResults(out IShellItemArray results);
}

internal interface IShellItemArray
{
    void GetCount(out uint count);

    void GetItemAt(uint index, out IShellItem item);
}

internal interface IShellItem
{
    void GetDisplayName(NativeInterop.ItemProperty property, out string name);
}

internal static class ComDlgResources
{
    internal enum ComDlgResourceId
    {
        OpenButton,
        ReadOnly
    }

    // The captions belong to the native dialog's drop-down, which this stand-in does not have.
    internal static string LoadString(ComDlgResourceId key)
    {
        throw new NotSupportedException();
    }
}
