/*
 * A window that shows a System.Drawing Bitmap by saving it as BMP into a memory stream and loading
 * that stream into a WPF BitmapImage for the preview image.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using static System.Net.Mime.MediaTypeNames;
using Image = System.Windows.Controls.Image;

namespace Filtering;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public sealed partial class BitmapPreviewWindow : Window
{
    public BitmapPreviewWindow()
    {
        InitializeComponent();
    }

    public void ShowBitmap(Bitmap bitmap)
    {
        using var memory = new MemoryStream();
        bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
        // Saving leaves the stream position at the end, so it is rewound or the decoder would read
        // no data.
        memory.Position = 0;

        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memory;
        // OnLoad decodes the whole image during EndInit, so the image stays valid after the using
        // statement disposes the memory stream when the method returns.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();

        previewImage.Source = bitmapImage;
    }
}
