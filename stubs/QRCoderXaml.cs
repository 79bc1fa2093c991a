// Stand-in for the QRCoder.Xaml renderer (not in the served QRCoder packages for this target), written from its
// caller, src/App/Shell/QrCodeConverter.cs. QRCoder 1.6.0 makes the QRCodeData; this draws its module matrix as
// black squares on white into a WPF DrawingImage, pixelsPerModule units per module.
using System.Windows;
using System.Windows.Media;

namespace QRCoder.Xaml
{
    public class XamlQRCode
    {
        private readonly QRCodeData data;

        public XamlQRCode(QRCodeData data)
        {
            this.data = data;
        }

        public DrawingImage GetGraphic(int pixelsPerModule)
        {
            int modules = data.ModuleMatrix.Count;
            double size = modules * pixelsPerModule;
            GeometryGroup dark = new GeometryGroup();
            for (int y = 0; y < modules; y++)
            {
                for (int x = 0; x < modules; x++)
                {
                    if (data.ModuleMatrix[y][x])
                    {
                        dark.Children.Add(new RectangleGeometry(new Rect(x * pixelsPerModule, y * pixelsPerModule, pixelsPerModule, pixelsPerModule)));
                    }
                }
            }
            DrawingGroup drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, size, size))));
            drawing.Children.Add(new GeometryDrawing(Brushes.Black, null, dark));
            DrawingImage image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
