using System.Linq;
using POS.Desktop.Data;

namespace POS.Desktop.Services.EInvoicing
{
    /// <summary>
    /// The e-invoicing system's invoice counter: one more than the highest sequence already given.
    /// Called inside the sale's transaction, so two sales never take the same number.
    /// </summary>
    public static class EInvoiceSequenceService
    {
        public static int GetNextSequence(AppDbContext db) =>
            (db.Invoices.Max(i => i.EInvoiceRefNumber) ?? 0) + 1;
    }
}
