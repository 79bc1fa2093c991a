/*
 * Window that shows a System.Drawing bitmap by copying it into a WPF BitmapImage.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for QrCodeWindow.xaml
    /// </summary>
    public sealed partial class ImagePreviewWindow : Window
    {
        public ImagePreviewWindow()
        {
            InitializeComponent();

        }

        public void ShowBitmap(System.Drawing.Bitmap bitmap)
        {
            using var memory = new MemoryStream();
            // The bitmap is encoded as BMP into memory and rewound. CacheOption OnLoad decodes it
            // during EndInit, so the stream can be disposed when the method returns.
            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
            memory.Position = 0;
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memory;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            this.PreviewImage.Source = bitmapImage;
        }
    }
}
