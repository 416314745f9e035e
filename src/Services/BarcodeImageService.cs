/*
 * Turns text into a Code-128 barcode and returns it as a frozen WPF bitmap built from ZXing's raw
 * pixel output.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace POS.Desktop.Services
{
    public static class BarcodeImageService
    {
        // Generates a Code-128 barcode image.
        public static BitmapSource Generate(string content, int width = 300, int height = 100)
        {
            // Callers must handle null, which is returned for empty or whitespace content.
            if (string.IsNullOrWhiteSpace(content)) return null;

            // PureBarcode keeps ZXing from drawing the human-readable text under the bars.
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions
                {
                    Width = width,
                    Height = height,
                    Margin = 4,
                    PureBarcode = true
                }
            };

            PixelData pixels = writer.Write(content);
            // The data is treated as Bgra32, which uses four bytes per pixel, so each row's stride
            // is the width times 4.
            var bitmap = BitmapSource.Create(
                pixels.Width, pixels.Height, 96, 96,
                PixelFormats.Bgra32, null,
                pixels.Pixels, pixels.Width * 4);
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            bitmap.Freeze();
            return bitmap;
        }
    }
}
