// Stand-in for the MaterialDesignThemes package (not served; built as its own assembly by the project file beside
// this one), written from the callers: the Snackbar that src/App/Shell/MainPanel.xaml and BrowserWindow.xaml place, the
// PackIcon the menu converters set as menu-item icons, and the message queue that App.xaml.cs registers. The controls
// are plain WPF controls without the library's look; PackIcon keeps its Kind but draws nothing. The queue only holds
// what it is made with (nothing resolves it).
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class Snackbar : ContentControl
    {
    }

    /// <summary>The library's icon numbers; the callers use them as numbers, so none is named here.</summary>
    public enum PackIconKind
    {
    }

    public class PackIcon : Control
    {
        public PackIconKind Kind { get; set; }
    }

    public interface ISnackbarMessageQueue
    {
    }

    public class SnackbarMessageQueue : ISnackbarMessageQueue
    {
        private readonly TimeSpan messageDuration;
        private readonly Dispatcher dispatcher;

        public SnackbarMessageQueue(TimeSpan messageDuration, Dispatcher dispatcher)
        {
            this.messageDuration = messageDuration;
            this.dispatcher = dispatcher;
        }
    }
}
