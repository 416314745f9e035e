using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace POS.Desktop.Services
{
    // Prints receipts to thermal (ESC/POS) printers as a monochrome raster image,
    // which makes Arabic text render correctly regardless of the printer's font firmware.
    public static class EscPosPrinterService
    {
        // Width of the printed raster image, in printer dots.
        private const int PrintWidthDots = 384;

        /// <summary>
        /// Returns false for a blank printer name. Otherwise it returns the send result, and
        /// rendering errors propagate.
        /// </summary>
        public static bool PrintReceipt(FlowDocument document, string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName)) return false;

            RenderTargetBitmap bitmap = RenderToBitmap(document, PrintWidthDots);
            byte[] escPosData = BuildEscPosImageCommand(bitmap);
            return RawPrinterHelper.SendBytesToPrinter(printerName, escPosData);
        }

        // Opens the cash drawer connected through the printer (DK port, RJ11 pin 2).
        public static bool OpenCashDrawer(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName)) return false;

            // ESC p, pin 0, t1=25 and t2=250 in 2 ms units: a 50 ms pulse then 500 ms off.
            byte[] openDrawer = { 0x1B, 0x70, 0x00, 0x19, 0xFA };
            return RawPrinterHelper.SendBytesToPrinter(printerName, openDrawer);
        }

        private static RenderTargetBitmap RenderToBitmap(FlowDocument document, int widthDots)
        {
            var paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
            // At 96 DPI one WPF unit is one dot, so the page is 384 dots wide. Only page 0 is
            // printed, so content past 5000 units is dropped; the blank rows below the content are
            // cut off in BuildEscPosImageCommand.
            paginator.PageSize = new Size(widthDots, 5000);
            var page = paginator.GetPage(0);

            int heightDots = (int)Math.Ceiling(page.Size.Height);
            var rtb = new RenderTargetBitmap(widthDots, heightDots, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(page.Visual);
            return rtb;
        }

        private static byte[] BuildEscPosImageCommand(RenderTargetBitmap bitmap)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            // Rounds up to whole bytes: 384 dots give 48 bytes, and 385 would give 49.
            int bytesPerRow = (width + 7) / 8;

            var pixelData = new byte[width * height * 4];
            // Pbgra32 rows hold four bytes per pixel in B, G, R, A order.
            bitmap.CopyPixels(pixelData, width * 4, 0);
            // The raster ends at the last row that prints a dot, not at the foot of the page.
            while (height > 0 && !RowHasDots(pixelData, width, height - 1))
                height--;

            using var ms = new MemoryStream();

            // Initialize printer
            ms.WriteByte(0x1B); ms.WriteByte(0x40);

            // GS v 0 - print raster image
            ms.WriteByte(0x1D); ms.WriteByte(0x76); ms.WriteByte(0x30); ms.WriteByte(0x00);
            // GS v 0 takes the width in bytes and the height in dots, each low byte first. A
            // height of 600 is written as 0x58, 0x02.
            ms.WriteByte((byte)(bytesPerRow & 0xFF));
            ms.WriteByte((byte)((bytesPerRow >> 8) & 0xFF));
            ms.WriteByte((byte)(height & 0xFF));
            ms.WriteByte((byte)((height >> 8) & 0xFF));

            for (int y = 0; y < height; y++)
            {
                for (int xByte = 0; xByte < bytesPerRow; xByte++)
                {
                    byte b = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int x = xByte * 8 + bit;
                        // Bits past the real width stay 0 and print as blank.
                        if (x >= width) break;
                        if (IsDark(pixelData, (y * width + x) * 4))
                            b |= (byte)(0x80 >> bit);
                    }
                    ms.WriteByte(b);
                }
            }

            // Feed and cut
            ms.WriteByte(0x0A); ms.WriteByte(0x0A); ms.WriteByte(0x0A);
            // Three line feeds move the paper past the cutter before GS V 0 makes a full cut.
            ms.WriteByte(0x1D); ms.WriteByte(0x56); ms.WriteByte(0x00);

            return ms.ToArray();
        }

        private static bool RowHasDots(byte[] pixelData, int width, int y)
        {
            for (int x = 0; x < width; x++)
            {
                if (IsDark(pixelData, (y * width + x) * 4))
                    return true;
            }
            return false;
        }

        private static bool IsDark(byte[] pixelData, int idx)
        {
            byte blue = pixelData[idx];
            byte green = pixelData[idx + 1];
            byte red = pixelData[idx + 2];
            byte alpha = pixelData[idx + 3];
            // Luminance over white paper: colours are premultiplied, so a transparent pixel (all
            // zero) reads as white. Dark pixels (text, lines) become printed dots.
            int luminance = (red + green + blue) / 3 + 255 - alpha;
            return luminance < 128;
        }
    }
}
