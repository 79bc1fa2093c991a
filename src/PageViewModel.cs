/*
 * Holds a page entry as a plain name and URL pair, and a view model built on the toolkit's
 * ObservableObject that reads the application settings once, in its constructor, into a private
 * field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

public sealed class PageItem {
    private string name;
    private string url;
    public string Name {
        get {
            return name;
        }
        set {
            name = value;
        }
    }
    public string Url {
        get {
            return url;
        }
        set {
            url = value;
        }
    }
}

public sealed class PageViewModel : ObservableObject {
    private AppSettings settings;

    public PageViewModel() {
        settings = SettingsProvider.Load();
    }
}
