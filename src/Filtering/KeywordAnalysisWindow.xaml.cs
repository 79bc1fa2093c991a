/*
 * A window whose bound data is a DetailsViewModel built from the given ConfigSource.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Filtering;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public sealed partial class ModelHostWindow : Window
{
    public ModelHostWindow(ConfigSource cust)
    {
        InitializeComponent();
        DataContext = new DetailsViewModel(cust);
    }
}
