/*
 * Turns an invoice into plain-text lines joined with "\n", then opens a wa.me chat link with that
 * text prefilled, passing the URL to the shell so the default handler launches it. The message
 * lists the store, invoice number, date and one line per item. It then gives the discount when
 * above zero, and the tax and total in every case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using POS.Desktop.Models;

namespace POS.Desktop.Services
{
    public static class WhatsAppService
    {
        public static string BuildInvoiceMessage(Invoice invoice, string storeName)
        {
            var lines = new List<string>
            {
                storeName,
                $"فاتورة رقم: {invoice.InvoiceNumber}",
                $"التاريخ: {invoice.CreatedAt:yyyy-MM-dd HH:mm}",
                "----------"
            };
            foreach (var item in invoice.Items)
                lines.Add($"{item.ProductNameSnapshot} × {item.Quantity:0.###} = {item.LineTotal:0.000} د.أ");
            lines.Add("----------");
            // The discount line appears only when above zero. The tax line that follows is always
            // present.
            if (invoice.DiscountAmount > 0)
                lines.Add($"الخصم: {invoice.DiscountAmount:0.000} د.أ");
            lines.Add($"الضريبة: {invoice.TaxAmount:0.000} د.أ");
            lines.Add($"الإجمالي: {invoice.TotalAmount:0.000} د.أ");
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Keeps only the digits. "00" is an international prefix and is dropped; a local number
        /// starting with 0 gets Jordan's code 962 in place of the 0.
        /// </summary>
        public static void OpenWhatsAppChat(string phone, string message)
        {
            // Worked cases: "+962 79-123-4567" keeps only 962791234567; "0791234567" becomes
            // "962791234567"; "00962…" loses the leading "00".
            string digits = new string(phone.Where(char.IsAsciiDigit).ToArray());
            if (digits.StartsWith("00")) digits = digits.Substring(2);
            else if (digits.StartsWith("0")) digits = "962" + digits.Substring(1);

            // EscapeDataString percent-encodes the newlines and Arabic text so the whole message
            // survives as a single query value.
            string url = $"https://wa.me/{digits}?text={Uri.EscapeDataString(message)}";
            // With UseShellExecute false, Process.Start would try to run the URL as an executable.
            // True hands it to the system's registered handler.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
