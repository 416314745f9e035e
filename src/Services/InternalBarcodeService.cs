/*
 * Issues the next internal EAN-13 product barcode. It finds the highest sequence among stored
 * 13-character codes that start with the prefix, adds one, and appends the check digit.
 */
using System.Linq;
using POS.Desktop.Data;

namespace POS.Desktop.Services
{
    public static class InternalBarcodeService
    {
        // Internal barcode format: EAN-13 using the "in-store" prefix.
        // 10-digit sequence + EAN-13 check digit.
        private const string InternalPrefix = "20";

        /// <summary>
        /// ToList brings the matching codes into memory before parsing. A middle part that is not
        /// numeric counts as 0, and when nothing matches the sequence starts at 1.
        /// </summary>
        public static string GenerateNext(AppDbContext db)
        {
            // Only consider valid 13-char internal barcodes; legacy short barcodes (<13 chars) are ignored.
            var nextSequence = db.Products
                .Where(p => p.Barcode != null && p.Barcode.StartsWith(InternalPrefix) && p.Barcode.Length == 13)
                .Select(p => p.Barcode)
                .ToList()
                .Select(b => long.TryParse(b.Substring(2, 10), out var n) ? n : 0L)
                .DefaultIfEmpty(0L)
                .Max() + 1;

            // Sequence 1 gives "200000000001".
            string twelveDigitBase = InternalPrefix + nextSequence.ToString().PadLeft(10, '0');
            int checkDigit = CalculateEan13CheckDigit(twelveDigitBase);
            return twelveDigitBase + checkDigit;
        }

        /// <summary>
        /// Positions 0, 2, 4 and so on are weighted 1, and odd positions are weighted 3. For
        /// "200000000001" the sum is 2 + 1×3 = 5, so the check digit is 10 − 5 = 5, giving
        /// "2000000000015".
        /// </summary>
        private static int CalculateEan13CheckDigit(string twelveDigits)
        {
            int sum = 0;
            for (int i = 0; i < 12; i++)
            {
                // This step requires all twelve characters to be ASCII digits.
                int digit = twelveDigits[i] - '0';
                sum += (i % 2 == 0) ? digit : digit * 3;
            }
            int remainder = sum % 10;
            return remainder == 0 ? 0 : 10 - remainder;
        }
    }
}
