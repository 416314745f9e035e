/*
 * Moves products between the database and an Excel sheet whose columns follow Headers. Export
 * writes each non-deleted product on its own row, starting at row 2. Import reads the first
 * worksheet back: it checks each row, matches it to an existing or earlier-imported product, and
 * creates any missing categories. Bad rows are skipped and reported in a ProductImportResult.
 * Number and Date accept either typed cells or invariant-culture text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.Services
{
    /// <summary>
    /// Counts of added and updated rows, plus one message per skipped row; HasErrors turns true
    /// with the first message.
    /// </summary>
    public class ProductImportResult
    {
        public int AddedCount { get; set; }
        public int UpdatedCount { get; set; }
        public List<string> Errors { get; } = new();
        public bool HasErrors => Errors.Count > 0;
    }

    public static class ProductExcelService
    {
        /// <summary>
        /// This column order binds Export to Import: 1 name, 2 barcode, 3 category, 4 sale price, 5
        /// cost, 6 tax rate, 7 quantity, 8 expiry.
        /// </summary>
        private static readonly string[] Headers =
            { "الاسم", "الباركود", "الفئة", "سعر البيع (د.أ)", "سعر التكلفة (د.أ)", "نسبة الضريبة %", "الكمية", "تاريخ الانتهاء" };

        public static void Export(string path, AppDbContext db)
        {
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("المنتجات");
            ws.RightToLeft = true;
            for (int i = 0; i < Headers.Length; i++) ws.Cell(1, i + 1).Value = Headers[i];
            ws.Range(1, 1, 1, Headers.Length).Style.Font.Bold = true;

            // Read without tracking, excluding deleted products and sorted by name.
            var products = db.Products.AsNoTracking().Include(p => p.Category).Include(p => p.Inventory)
                .Where(p => !p.IsDeleted).OrderBy(p => p.Name).ToList();
            var row = 2;
            foreach (var p in products)
            {
                ws.Cell(row, 1).Value = p.Name;
                ws.Cell(row, 2).Value = p.Barcode ?? string.Empty;
                ws.Cell(row, 3).Value = p.Category?.Name ?? string.Empty;
                ws.Cell(row, 4).Value = p.SalePrice;
                ws.Cell(row, 5).Value = p.CostPrice;
                // A null rate leaves the cell blank, and Import reads that back as null.
                if (p.TaxRate is decimal taxRate) ws.Cell(row, 6).Value = taxRate;
                // A product without an Inventory row exports a quantity of 0.
                ws.Cell(row, 7).Value = p.Inventory?.QuantityOnHand ?? 0m;
                // Written as text in yyyy-MM-dd form, like the reports, so Excel keeps it as is.
                ws.Cell(row, 8).Value = p.ExpiryDate?.ToString("yyyy-MM-dd") ?? string.Empty;
                row++;
            }
            ws.Columns().AdjustToContents();
            wb.SaveAs(path);
        }

        /// <summary>
        /// A row with a barcode is matched by barcode, one without by name. Stock is written only for
        /// added products, as in the products screen. Everything is saved at once at the end.
        /// </summary>
        public static ProductImportResult Import(string path, AppDbContext db)
        {
            var result = new ProductImportResult();
            using var wb = new XLWorkbook(path);
            var ws = wb.Worksheet(1);

            // Both lists are loaded once and grow as rows add entries, so later rows in the same
            // file find products and categories created by earlier rows.
            var products = db.Products.Where(p => !p.IsDeleted).ToList();
            var categories = db.Categories.ToList();
            // Row 1 is the header and RowsUsed leaves out empty rows; error messages quote the
            // sheet's own row number.
            foreach (var r in ws.RowsUsed().Where(r => r.RowNumber() > 1))
            {
                string name = r.Cell(1).GetString().Trim();
                decimal? salePrice = Number(r.Cell(4));
                if (name.Length == 0) { result.Errors.Add($"السطر {r.RowNumber()}: اسم المنتج مطلوب"); continue; }
                // The pattern also rejects null, so a blank or non-numeric price skips the row.
                if (salePrice is not > 0m) { result.Errors.Add($"السطر {r.RowNumber()}: سعر البيع يجب أن يكون رقمًا أكبر من صفر"); continue; }

                string barcode = r.Cell(2).GetString().Trim();
                string categoryName = r.Cell(3).GetString().Trim();
                // Category names must match exactly, including case.
                var category = categoryName.Length == 0 ? null : categories.FirstOrDefault(c => c.Name == categoryName);
                if (category == null && categoryName.Length > 0)
                {
                    category = new Category { Name = categoryName };
                    db.Categories.Add(category);
                    categories.Add(category);
                }

                // A barcode that is given but not found creates a new product even if one with the
                // same name exists. Two rows with the same key make the second an update of the
                // first.
                var product = barcode.Length > 0
                    ? products.FirstOrDefault(p => p.Barcode == barcode)
                    : products.FirstOrDefault(p => p.Name == name);
                if (product == null)
                {
                    // The quantity in column 7 is used only here, for new products; a blank gives
                    // 0.
                    product = new Product
                    {
                        Barcode = barcode.Length > 0 ? barcode : null,
                        IsActive = true,
                        Inventory = new Inventory { QuantityOnHand = Number(r.Cell(7)) ?? 0m }
                    };
                    db.Products.Add(product);
                    products.Add(product);
                    result.AddedCount++;
                }
                else
                {
                    product.UpdatedAt = DateTime.Now;
                    result.UpdatedCount++;
                }
                // Both paths then overwrite these fields: a blank cost becomes 0, and a blank tax
                // rate or expiry clears the stored value.
                product.Name = name;
                product.SalePrice = salePrice.Value;
                product.CostPrice = Number(r.Cell(5)) ?? 0m;
                product.TaxRate = Number(r.Cell(6));
                product.ExpiryDate = Date(r.Cell(8));
                product.CategoryId = category?.Id;
            }
            // One save for the whole file, so if it throws, none of the rows are stored.
            db.SaveChanges();
            return result;
        }

        private static decimal? Number(IXLCell cell)
        {
            // Typed numbers are converted from double. Text is parsed with a dot for decimals and
            // optional thousands commas, so "1,250.5" gives 1250.5; anything else gives null.
            if (cell.Value.IsNumber) return (decimal)cell.Value.GetNumber();
            return decimal.TryParse(cell.GetString().Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : null;
        }

        private static DateTime? Date(IXLCell cell)
        {
            // A typed date cell is used as it is; text is parsed in the invariant culture, and
            // null is returned if parsing fails.
            if (cell.Value.IsDateTime) return cell.Value.GetDateTime();
            return DateTime.TryParse(cell.GetString().Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        }
    }
}
