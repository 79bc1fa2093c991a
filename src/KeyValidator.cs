/// <summary>
/// Dialog event handler whose only real check is Validate, which reports Invalid when the wrapped
/// dialog's Accepts rejects the state and Valid otherwise. Evaluate always approves, Resolve and
/// Lookup report no flags, and the remaining notifications do nothing.
/// </summary>
internal sealed class KeyValidator : IStateValidator, IStateHandler
{
    private FileDialogBase dialog;

    public KeyValidator(FileDialogBase dialog)
    {
        // A null dialog is refused at construction, so Validate can call it without a check.
        if (dialog == null)
        {
            throw new System.ArgumentNullException(StringTable.GetString(928715052));
        }
        this.dialog = dialog;
    }

    public ValidationResult Validate(IFileDialog state)
    {
        if (!dialog.Accepts(state))
        {
            return ValidationResult.Invalid;
        }
        return ValidationResult.Valid;
    }

    public ValidationResult Evaluate(IFileDialog state, IShellItem item)
    {
        return ValidationResult.Valid;
    }

    public void Initialize(IFileDialog state)
    {
    }

    public void Finish(IFileDialog state)
    {
    }

    public void Resolve(IFileDialog state, IShellItem item, out NativeInterop.ResolveFlags flags)
    {
        flags = NativeInterop.ResolveFlags.None;
    }

    public void Release(IFileDialog state)
    {
    }

    public void Lookup(IFileDialog state, IShellItem item, out NativeInterop.LookupFlags flags)
    {
        flags = NativeInterop.LookupFlags.None;
    }

    public void SetRange(IFileDialogCustomize writer, int index, int value)
    {
    }

    public void Remove(IFileDialogCustomize writer, int index)
    {
    }

    public void SetFlag(IFileDialogCustomize writer, int index, bool value)
    {
    }

    public void Clear(IFileDialogCustomize writer, int index)
    {
    }
}
