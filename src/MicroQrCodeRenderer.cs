using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using QRCoder;

namespace JalteRo
{
    /// <summary>
    /// Encodes the QR scan code with QRCoder and draws its modules as vector squares, so the code
    /// stays sharp at any DPI.
    /// </summary>
    public static class MicroQrCodeRenderer
    {
        // QRCoder surrounds the symbol with a 4-module quiet zone; the card's white holder gives
        // its own, so the border is cut off here.
        private const int QuietZone = 4;

        /// <summary>
        /// The dark modules as [row, column], or null when the payload is empty or too long to
        /// encode.
        /// </summary>
        public static bool[,] Generate(string payload)
        {
            if (string.IsNullOrEmpty(payload)) return null;
            try
            {
                using (var generator = new QRCodeGenerator())
                using (QRCodeData data = generator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.M))
                {
                    int size = data.ModuleMatrix.Count - 2 * QuietZone;
                    if (size <= 0) return null;
                    var modules = new bool[size, size];
                    for (int row = 0; row < size; row++)
                        for (int col = 0; col < size; col++)
                            modules[row, col] = data.ModuleMatrix[row + QuietZone][col + QuietZone];
                    return modules;
                }
            }
            catch (QRCoder.Exceptions.DataTooLongException)
            {
                return null;
            }
        }

        public static FrameworkElement Render(bool[,] modules, Brush dark, Brush light, double moduleSize)
        {
            int rows = modules.GetLength(0);
            int cols = modules.GetLength(1);
            var squares = new GeometryGroup { FillRule = FillRule.Nonzero };
            for (int row = 0; row < rows; row++)
                for (int col = 0; col < cols; col++)
                    if (modules[row, col])
                        squares.Children.Add(new RectangleGeometry(new Rect(col * moduleSize, row * moduleSize, moduleSize, moduleSize)));

            var canvas = new Canvas { Width = cols * moduleSize, Height = rows * moduleSize, Background = light, SnapsToDevicePixels = true };
            canvas.Children.Add(new Path { Data = squares, Fill = dark });
            return canvas;
        }
    }
}
