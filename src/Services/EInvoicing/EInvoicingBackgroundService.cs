/*
 * Turns each queued invoice into a UBL XML document and posts it to the e-invoicing API, then
 * records the outcome on the queue row and on the invoice. TriggerProcessingAsync starts
 * ProcessQueueAsync. That method reads the settings, builds the endpoint, loads the unsent rows
 * oldest first and handles them one by one, saving after each. BuildInvoiceXml builds the document
 * with the Money, Amount and Party helpers. RunLock and the shared HttpClient persist between
 * runs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services.Security;

namespace POS.Desktop.Services.EInvoicing
{
    /// <summary>
    /// Sends the queued invoices to the national e-invoicing API as UBL 2.1 XML. Each call runs on
    /// a pool thread with its own context, so a sale never waits for it; one run works the queue at
    /// a time and the next call waits for it to end.
    /// </summary>
    public static class EInvoicingBackgroundService
    {
        /// <summary>
        /// The UBL invoice root, aggregate and basic component namespaces; the root declares the
        /// cac and cbc prefixes for the last two.
        /// </summary>
        private static readonly XNamespace Ubl = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

        /// <summary>
        /// Held for a whole run. With a capacity of one, a second trigger waits instead of posting
        /// the same queued rows in parallel.
        /// </summary>
        private static readonly SemaphoreSlim RunLock = new(1, 1);
        /// <summary>
        /// One client serves every run; each request may take up to 30 seconds.
        /// </summary>
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Returns the run's task, which callers may await or ignore.
        /// </summary>
        public static Task TriggerProcessingAsync() => Task.Run(ProcessQueueAsync);

        private static async Task ProcessQueueAsync()
        {
            // Waits with no timeout until any earlier run has released the lock.
            await RunLock.WaitAsync();
            try
            {
                // A context owned by this run alone and disposed when the run ends.
                using var db = new AppDbContext();
                // Read without tracking because the settings are only read here.
                var settings = db.StoreSettings.AsNoTracking().FirstOrDefault();
                // Disabled or not set up: nothing is sent and the queue waits.
                if (settings is null || !settings.EInvoicingEnabled || string.IsNullOrWhiteSpace(settings.EInvoiceApiBaseUrl)
                    || !SecretProtector.LooksEncrypted(settings.EInvoiceClientSecretEncrypted))
                    return;

                // Decrypted once per run and reused in the header of every row.
                string secret = SecretProtector.Unprotect(settings.EInvoiceClientSecretEncrypted!);
                // The base URL gets exactly one trailing slash so the relative path is appended: a
                // base ending in /v1 becomes .../v1/core/invoices/. Without the slash, Uri
                // resolution would replace the v1 segment.
                var endpoint = new Uri(new Uri(settings.EInvoiceApiBaseUrl.TrimEnd('/') + "/"), "core/invoices/");

                // Failed rows are loaded along with Queued ones. Each invoice comes with its items
                // and customer because BuildInvoiceXml reads both.
                var queued = db.EInvoiceSyncQueue
                    .Include(q => q.Invoice).ThenInclude(i => i.Items)
                    .Include(q => q.Invoice).ThenInclude(i => i.Customer)
                    .Where(q => q.Status != EInvoiceQueueStatus.Sent)
                    .OrderBy(q => q.CreatedAt)
                    .ToList();

                foreach (var row in queued)
                {
                    // Serialized without indentation, so no whitespace is added between elements.
                    string xml = BuildInvoiceXml(row.Invoice, settings).ToString(SaveOptions.DisableFormatting);
                    // The body is JSON of the form {"invoice": "<Base64 of the UTF-8 XML>"}.
                    using var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
                    {
                        Content = JsonContent.Create(new { invoice = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)) }),
                    };
                    // The client id and the decrypted secret travel as headers on every request.
                    request.Headers.Add("Client-Id", settings.EInvoiceClientId);
                    request.Headers.Add("Secret-Key", secret);

                    // Counted before the send, so an attempt that ends in a network error is
                    // counted as well.
                    row.Attempts++;
                    try
                    {
                        using var response = await Http.SendAsync(request);
                        if (response.IsSuccessStatusCode)
                        {
                            // The invoice change below is saved with the row because the same
                            // context tracks both.
                            row.Status = EInvoiceQueueStatus.Sent;
                            row.SentAt = DateTime.Now;
                            row.LastError = null;
                            row.Invoice.EInvoiceStatus = EInvoiceStatus.Submitted;
                        }
                        else
                        {
                            // A refusal stays in the queue and is tried again on the next run.
                            row.Status = EInvoiceQueueStatus.Failed;
                            // Keeps the numeric status and the response body, for example "400:
                            // <body>".
                            row.LastError = $"{(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}";
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        // A network failure marks the row Failed with the exception message, and
                        // the loop moves on to the next row.
                        row.Status = EInvoiceQueueStatus.Failed;
                        row.LastError = ex.Message;
                    }
                    // Saved per row, so each outcome is stored even if a later row stops the run.
                    db.SaveChanges();
                }
            }
            finally
            {
                RunLock.Release();
            }
        }

        /// <summary>
        /// Three decimals with a dot in any locale: 1.5 gives "1.500" and 2.3456 gives "2.346".
        /// </summary>
        private static string Amount(decimal value) => value.ToString("0.000", CultureInfo.InvariantCulture);

        /// <summary>
        /// A cbc element holding the formatted amount with currencyID JOD.
        /// </summary>
        private static XElement Money(string name, decimal value) =>
            new(Cbc + name, new XAttribute("currencyID", "JOD"), Amount(value));

        /// <summary>
        /// The seller or buyer party: the tax number as CompanyID under the VAT scheme and the name
        /// as RegistrationName. A null argument leaves that element empty.
        /// </summary>
        private static XElement Party(string? taxNumber, string? name) =>
            new(Cac + "Party",
                new XElement(Cac + "PartyTaxScheme", new XElement(Cbc + "CompanyID", taxNumber),
                    new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))),
                new XElement(Cac + "PartyLegalEntity", new XElement(Cbc + "RegistrationName", name)));

        /// <summary>
        /// The UBL 2.1 invoice: number, UUID, issue date, sequence, seller, customer, each line with
        /// its tax, and the totals.
        /// </summary>
        private static XDocument BuildInvoiceXml(Invoice invoice, StoreSettings settings)
        {
            // XElement skips null content, so an invoice without a customer gets no
            // AccountingCustomerParty. EInvoiceRefNumber goes in as the UUID of the ICV document
            // reference.
            var root = new XElement(Ubl + "Invoice",
                new XAttribute(XNamespace.Xmlns + "cac", Cac),
                new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
                new XElement(Cbc + "ProfileID", "reporting:1.0"),
                new XElement(Cbc + "ID", invoice.InvoiceNumber),
                new XElement(Cbc + "UUID", invoice.EInvoiceUuid),
                new XElement(Cbc + "IssueDate", invoice.CreatedAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new XElement(Cbc + "InvoiceTypeCode", new XAttribute("name", "011"), "388"),
                new XElement(Cbc + "DocumentCurrencyCode", "JOD"),
                new XElement(Cbc + "TaxCurrencyCode", "JOD"),
                new XElement(Cac + "AdditionalDocumentReference",
                    new XElement(Cbc + "ID", "ICV"), new XElement(Cbc + "UUID", invoice.EInvoiceRefNumber)),
                new XElement(Cac + "AccountingSupplierParty", Party(settings.TaxNumber, settings.StoreName)),
                invoice.Customer is null ? null
                    : new XElement(Cac + "AccountingCustomerParty", Party(invoice.Customer.TaxNumber, invoice.Customer.Name)),
                new XElement(Cac + "SellerSupplierParty", new XElement(Cac + "Party",
                    new XElement(Cac + "PartyIdentification", new XElement(Cbc + "ID", settings.IncomeSourceSequence)))),
                new XElement(Cac + "TaxTotal", Money("TaxAmount", invoice.TaxAmount)),
                new XElement(Cac + "LegalMonetaryTotal",
                    Money("TaxExclusiveAmount", invoice.SubTotal),
                    Money("TaxInclusiveAmount", invoice.TotalAmount),
                    Money("AllowanceTotalAmount", invoice.DiscountAmount),
                    Money("PayableAmount", invoice.TotalAmount)));

            // Line ids count from 1 in the order of invoice.Items.
            int lineNumber = 0;
            foreach (var item in invoice.Items)
            {
                // Standard, and any unlisted value, map to S.
                string categoryCode = item.TaxCategorySnapshot switch
                {
                    TaxCategory.ZeroRated => "Z",
                    TaxCategory.Exempt => "E",
                    _ => "S",
                };
                // Lines go after the totals. LineExtensionAmount is LineTotal minus TaxAmount, so
                // 11.600 with 1.600 tax gives 10.000. The line discount is sent as a price
                // allowance with ChargeIndicator false.
                root.Add(new XElement(Cac + "InvoiceLine",
                    new XElement(Cbc + "ID", ++lineNumber),
                    new XElement(Cbc + "InvoicedQuantity", new XAttribute("unitCode", "PCE"), item.Quantity.ToString(CultureInfo.InvariantCulture)),
                    Money("LineExtensionAmount", item.LineTotal - item.TaxAmount),
                    new XElement(Cac + "TaxTotal",
                        Money("TaxAmount", item.TaxAmount),
                        Money("RoundingAmount", item.LineTotal),
                        new XElement(Cac + "TaxSubtotal",
                            Money("TaxAmount", item.TaxAmount),
                            new XElement(Cac + "TaxCategory",
                                new XElement(Cbc + "ID", categoryCode),
                                new XElement(Cbc + "Percent", item.TaxRate.ToString(CultureInfo.InvariantCulture)),
                                new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))))),
                    new XElement(Cac + "Item", new XElement(Cbc + "Name", item.ProductNameSnapshot)),
                    new XElement(Cac + "Price",
                        Money("PriceAmount", item.UnitPrice),
                        new XElement(Cac + "AllowanceCharge",
                            new XElement(Cbc + "ChargeIndicator", "false"),
                            new XElement(Cbc + "AllowanceChargeReason", "DISCOUNT"),
                            Money("Amount", item.DiscountAmount)))));
            }

            return new XDocument(root);
        }
    }
}
