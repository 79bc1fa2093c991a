/*
 * Runs an open-file dialog, either the native COM dialog or, when the constructor finds that
 * unsupported, a Microsoft.Win32 OpenFileDialog fallback. Each property reads and writes the
 * fallback when there is one, and otherwise keeps its value in a field or a dialog flag. On the
 * native path, CreateFileDialog makes the COM object and SetDialogProperties adds the read-only
 * drop-down. GetResult then collects the chosen paths and the read-only state before handing on to
 * the base.
 */
using Microsoft.Win32;

using System.ComponentModel;
using System.IO;

internal sealed class FileOpenDialog : FileDialogBase
{
	private bool showReadOnly;

	private bool readOnlyChecked;

	[DefaultValue(true)]
	[Description("A value indicating whether the dialog box displays a warning if the user specifies a file name that does not exist.")]
	public override bool CheckFileExists
	{
		get
		{
			return base.CheckFileExists;
		}
		set
		{
			base.CheckFileExists = value;
		}
	}

	[DefaultValue(false)]
	[Description("A value indicating whether the dialog box allows multiple files to be selected.")]
	[Category("Behavior")]
	public bool AllowMultiselect
	{
		get
		{
			if (GetFallbackDialog() != null)
			{
				return ((OpenFileDialog)GetFallbackDialog()).Multiselect;
			}
			// Without a fallback, this setting lives in the dialog flags rather than in a field.
			return GetFlag(NativeInterop.DialogFlag.AllowMultiselect);
		}
		set
		{
			if (GetFallbackDialog() != null)
			{
				((OpenFileDialog)GetFallbackDialog()).Multiselect = value;
			}
			// The flag is set even when a fallback exists, unlike the other setters.
			SetFlag(NativeInterop.DialogFlag.AllowMultiselect, value);
		}
	}

	[DefaultValue(false)]
	[Description("A value indicating whether the dialog box contains a read-only check box.")]
	[Category("Behavior")]
	public bool ShowReadOnly
	{
		get
		{
			if (GetFallbackDialog() != null)
			{
				return ((OpenFileDialog)GetFallbackDialog()).ShowReadOnly;
			}
			return showReadOnly;
		}
		set
		{
			if (GetFallbackDialog() != null)
			{
				((OpenFileDialog)GetFallbackDialog()).ShowReadOnly = value;
			}
			else
			{
				showReadOnly = value;
			}
		}
	}

	[Category("Behavior")]
	[DefaultValue(false)]
	[Description("A value indicating whether the read-only check box is selected.")]
	public bool ReadOnlyChecked
	{
		get
		{
			if (GetFallbackDialog() != null)
			{
				return ((OpenFileDialog)GetFallbackDialog()).ReadOnlyChecked;
			}
			return readOnlyChecked;
		}
		set
		{
			if (GetFallbackDialog() != null)
			{
				((OpenFileDialog)GetFallbackDialog()).ReadOnlyChecked = value;
			}
			else
			{
				readOnlyChecked = value;
			}
		}
	}

	public FileOpenDialog()
	{
		// The choice is made once here; every property checks GetFallbackDialog to follow it.
		if (!FileDialogBase.IsNativeDialogSupported())
		{
			SetFallbackDialog(new OpenFileDialog());
		}
	}

	public override void ResetDefaults()
	{
		base.ResetDefaults();
		// With a fallback, these settings are left as the fallback dialog holds them.
		if (GetFallbackDialog() == null)
		{
			CheckFileExists = true;
			showReadOnly = false;
			readOnlyChecked = false;
		}
	}

	public Stream OpenSelectedFile()
	{
		if (GetFallbackDialog() != null)
		{
			return ((OpenFileDialog)GetFallbackDialog()).OpenFile();
		}
		// On the native path the selected FileName is opened for reading only, and FileMode.Open
		// throws if that file does not exist.
		return new FileStream(FileName, FileMode.Open, FileAccess.Read);
	}

	internal override IFileDialog CreateFileDialog()
	{
		return new FileOpenDialogRCW();
	}

	internal override void SetDialogProperties(IFileDialog dialog)
	{
		base.SetDialogProperties(dialog);
		// The read-only choice appears as a drop-down on the open button. The item ids added here
		// must match the ones GetResult compares against.
		if (showReadOnly)
		{
			IFileDialogCustomize customize = (IFileDialogCustomize)dialog;
			customize.EnableOpenDropDown(16386);
			customize.AddControlItem(16386, 16387, ComDlgResources.LoadString(ComDlgResources.ComDlgResourceId.OpenButton));
			customize.AddControlItem(16386, 16388, ComDlgResources.LoadString(ComDlgResources.ComDlgResourceId.ReadOnly));
		}
	}

	internal override void GetResult(IFileDialog dialog)
	{
		// With multiselection, each selected item's file-system path is read into the array in
		// result order; single selection passes null instead.
		if (AllowMultiselect)
		{
			IFileOpenDialog openDialog = (IFileOpenDialog)dialog;
			IShellItemArray results;
			openDialog.GetResults(out results);
			uint itemCount;
			results.GetCount(out itemCount);
			string[] fileNames = new string[itemCount];
			for (uint index = 0u; index < itemCount; index++)
			{
				IShellItem item;
				results.GetItemAt(index, out item);
				item.GetDisplayName(NativeInterop.ItemProperty.FileSystemPath, out var path);
				fileNames[index] = path;
			}
			SetFileNames(fileNames);
		}
		else
		{
			SetFileNames(null);
		}
		if (ShowReadOnly)
		{
			int selectedItem;
			((IFileDialogCustomize)dialog).GetSelectedControlItem(16386, out selectedItem);
			// The box counts as checked only when the chosen drop-down item is the read-only entry
			// added in SetDialogProperties.
			readOnlyChecked = selectedItem == 16388;
		}
		// The base result handling runs last, after the file names and the read-only state are
		// stored.
		base.GetResult(dialog);
	}
}
