/*
 * A startup window whose constructor takes login options and a login service and loads its XAML
 * layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using Newtonsoft.Json;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using System.Windows.Markup;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Image = System.Windows.Controls.Image;

namespace Filtering;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public sealed partial class StartupWindow : Window
{
    public StartupWindow(LoginOptions options, LoginService loginService)
    {
        InitializeComponent();
    }
}
