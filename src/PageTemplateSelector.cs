/// <summary>
/// Chooses between two data templates by an item's position in the list that the container's
/// DataContext holds as an ObservableCollection of PageItem. A template that was never set comes
/// back as null.
/// </summary>
public sealed class PageTemplateSelector : System.Windows.Controls.DataTemplateSelector {
    private System.Windows.DataTemplate firstTemplate;
    private System.Windows.DataTemplate secondTemplate;
    public System.Windows.DataTemplate GetFirstTemplate() {
        return firstTemplate;
    }
    public void SetFirstTemplate(System.Windows.DataTemplate template) {
        firstTemplate = template;
    }
    public System.Windows.DataTemplate GetSecondTemplate() {
        return secondTemplate;
    }
    public void SetSecondTemplate(System.Windows.DataTemplate template) {
        secondTemplate = template;
    }
    public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container) {
        System.Collections.ObjectModel.ObservableCollection<PageItem> items = (container as System.Windows.FrameworkElement).DataContext as System.Collections.ObjectModel.ObservableCollection<PageItem>;
        // IndexOf gives -1 for an item that is not in the list, so such an item falls to the first
        // template; index 4 gets the first template and index 5 the second.
        if (items.IndexOf(item as PageItem) >= 5) {
            return GetSecondTemplate();
        }
        return GetFirstTemplate();
    }
}
