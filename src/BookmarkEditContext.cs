using CommunityToolkit.Mvvm.Input;
using System;

/// <summary>
/// Data context of the bookmark editor (EditPageWindow): the bookmark being edited and the window's save and cancel
/// actions, run by its two commands.
/// </summary>
public sealed class BookmarkEditContext {
    private readonly Action<PageItem> save;
    private readonly Action cancel;
    public BookmarkEditContext(PageItem bookmark, Action<PageItem> save, Action cancel) {
        Bookmark = bookmark;
        this.save = save;
        this.cancel = cancel;
        SaveAndCloseCommand = new RelayCommand(() => this.save(Bookmark));
        CloseCommand = new RelayCommand(this.cancel);
    }
    public PageItem Bookmark { get; }
    public IRelayCommand SaveAndCloseCommand { get; }
    public IRelayCommand CloseCommand { get; }
}
