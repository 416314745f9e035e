/*
 * Sends a byte buffer to a named Windows printer as one raw spooler job of one page. The RAW
 * datatype hands the bytes to the printer without the driver rendering them. The spooler handles
 * are released in reverse order: page, then document, then printer. The nested try/finally blocks
 * make EndDocPrinter run once a document has started and ClosePrinter run once the printer has
 * opened, even if a later step throws.
 */
using System.Runtime.InteropServices;

namespace POS.Desktop.Services;

/// <summary>
/// Sends raw bytes (ESC/POS commands) to a Windows printer through the spooler.
/// </summary>
public static class RawPrinterHelper
{
    /// <summary>
    /// The sequential Unicode layout matches the native DOC_INFO_1W structure that the W entry
    /// points read, so the three fields must stay in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class DOC_INFO_1
    {
        public string? pDocName;
        public string? pOutputFile;
        public string? pDatatype;
    }

    [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1 pDocInfo);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

    /// <summary>
    /// Returns true only when the printer opened and every byte was written.
    /// </summary>
    public static bool SendBytesToPrinter(string printerName, byte[] bytes)
    {
        // Failing here returns before any try block, so ClosePrinter is only ever called on a
        // handle that actually opened.
        if (!OpenPrinter(printerName, out var hPrinter, IntPtr.Zero))
            return false;

        bool success = false;
        try
        {
            var docInfo = new DOC_INFO_1 { pDocName = "POS Receipt", pDatatype = "RAW" };
            // StartDocPrinter returns 0 on failure. This early return still runs the outer
            // finally, which closes the printer, but it skips EndDocPrinter because no document
            // was started.
            if (StartDocPrinter(hPrinter, 1, docInfo) == 0)
                return false;
            try
            {
                if (StartPagePrinter(hPrinter))
                {
                    // A call that succeeds but writes fewer bytes still counts as a failure. For
                    // example, 200 bytes requested with 150 written gives false.
                    success = WritePrinter(hPrinter, bytes, bytes.Length, out int written)
                              && written == bytes.Length;
                    // This result is ignored, and so is EndDocPrinter's, so the method's result
                    // reflects only the write.
                    EndPagePrinter(hPrinter);
                }
            }
            finally
            {
                EndDocPrinter(hPrinter);
            }
        }
        finally
        {
            ClosePrinter(hPrinter);
        }
        // If StartPagePrinter fails, nothing is written and success stays false.
        return success;
    }
}
