/*
 * Round-trips products through an Excel workbook written and read by ProductExcelService, and
 * checks the text built for sending an invoice. The import tests import into a freshly migrated
 * context, then read the products back to see which rows were added, updated or rejected. Each
 * workbook lives on a temporary path and is deleted at the end.
 */
using ClosedXML.Excel;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.ViewModels;
using Xunit;

namespace POS.Desktop.Tests;

public class ProductExcelAndWhatsAppTests : DbTest
{
    private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");

    private static AppDbContext MigratedDb()
    {
        var db = new AppDbContext();
        db.Database.Migrate();
        return db;
    }

    [Fact]
    public void Export_then_import_into_empty_database_adds_then_updates()
    {
        AddProduct("حليب", 1.25m, quantity: 7m, barcode: "111", costPrice: 0.9m);
        AddProduct("خبز", 0.5m, quantity: 3m);
        var file = TempFile();
        using (var db = new AppDbContext()) ProductExcelService.Export(file, db);

        // Pooled SQLite connections can keep the database file open, so the pools are cleared
        // before deleting it; the next context then migrates a brand-new empty file.
        SqliteConnection.ClearAllPools();
        File.Delete(AppDataPaths.DatabasePath);

        using (var db = MigratedDb())
        {
            var first = ProductExcelService.Import(file, db);
            Assert.Equal((2, 0, false), (first.AddedCount, first.UpdatedCount, first.HasErrors));
        }
        using (var db = MigratedDb())
        {
            // Importing the same workbook again finds both products already present, including the
            // one with no barcode, so nothing is added and both rows count as updates.
            var second = ProductExcelService.Import(file, db);
            Assert.Equal((0, 2, false), (second.AddedCount, second.UpdatedCount, second.HasErrors));
        }
        using (var db = new AppDbContext())
        {
            var products = db.Products.Include(p => p.Inventory).OrderBy(p => p.SalePrice).ToList();
            Assert.Equal(2, products.Count);
            // Ordered by sale price, the 0.5 product comes first; its empty barcode comes back as
            // null, and both stock quantities survive the round trip.
            Assert.Equal(("خبز", null, 0.5m, 3m), (products[0].Name, products[0].Barcode, products[0].SalePrice, products[0].Inventory!.QuantityOnHand));
            Assert.Equal(("حليب", "111", 1.25m, 0.9m, 7m), (products[1].Name, products[1].Barcode, products[1].SalePrice, products[1].CostPrice, products[1].Inventory!.QuantityOnHand));
        }
        File.Delete(file);
    }

    [Fact]
    public void Import_skips_and_reports_rows_without_name_or_with_zero_price()
    {
        AddProduct("لبن", 1m, quantity: 4m);
        var grid = new ProductsViewModel();
        var file = TempFile();
        using (var wb = new XLWorkbook())
        {
            var ws = wb.Worksheets.Add("المنتجات");
            ws.Cell(1, 1).Value = "الاسم";
            // Row 1 is the header; row 2 has no name, row 3 has a zero price, and row 4 names the
            // existing product with a new category and a price of 2.
            ws.Cell(2, 2).Value = "222"; ws.Cell(2, 4).Value = 3m;
            ws.Cell(3, 1).Value = "شاي"; ws.Cell(3, 4).Value = 0m;
            ws.Cell(4, 1).Value = "لبن"; ws.Cell(4, 3).Value = "ألبان"; ws.Cell(4, 4).Value = 2m; ws.Cell(4, 7).Value = 5m;
            wb.SaveAs(file);
        }

        using var db = MigratedDb();
        var result = ProductExcelService.Import(file, db);

        Assert.Equal((0, 1), (result.AddedCount, result.UpdatedCount));
        Assert.Equal(2, result.Errors.Count);
        Assert.StartsWith("السطر 2", result.Errors[0]);
        Assert.StartsWith("السطر 3", result.Errors[1]);
        var product = db.Products.Include(p => p.Category).Include(p => p.Inventory).Single();
        // Stock stays at the original 4 even though row 4 has 5 in column 7, so the update does
        // not change the on-hand quantity.
        Assert.Equal(("لبن", "ألبان", 4m), (product.Name, product.Category!.Name, product.Inventory!.QuantityOnHand));
        // The grid was loaded before the import, so it shows the new price of 2 only after
        // reloading.
        grid.LoadProducts(); // as ProductsWindow does after an import
        Assert.Equal(2m, grid.Products.Single().SalePrice);
        File.Delete(file);
    }

    [Fact]
    public void Invoice_message_holds_number_lines_and_total()
    {
        var invoice = new Invoice
        {
            InvoiceNumber = "INV-2026-000042", TaxAmount = 0.56m, TotalAmount = 4.06m,
            Items = { new InvoiceItem { ProductNameSnapshot = "قهوة", Quantity = 2m, LineTotal = 3.5m } },
        };

        var message = WhatsAppService.BuildInvoiceMessage(invoice, "متجري");

        Assert.Contains("INV-2026-000042", message);
        // Quantities print without decimals and amounts with three, so 3.5 becomes 3.500; with no
        // discount set, no discount line appears.
        Assert.Contains("قهوة × 2 = 3.500 د.أ", message);
        Assert.Contains("4.060 د.أ", message);
        Assert.DoesNotContain("الخصم", message);
    }
}
