/*
 * Creates a ReportsViewModel as the window's data context and, on a button click, exports its
 * report figures to an Excel workbook through ClosedXML. The click handler asks for a save path,
 * then builds three right-to-left sheets in order (summary totals, one row per daily sales entry,
 * one row per top product), saves the file and shows either a success message or the exception
 * message.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using ClosedXML.Excel;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class ReportsWindow : Window
{
    /// <summary>
    /// Casts DataContext on every access, so it works only while DataContext is still the
    /// ReportsViewModel set in the constructor; any other value makes the cast throw.
    /// </summary>
    private ReportsViewModel ViewModel => (ReportsViewModel)DataContext;

    public ReportsWindow()
    {
        InitializeComponent();
        // Every ViewModel read in the export depends on this assignment.
        DataContext = new ReportsViewModel();
    }

    private void ExportExcelButton_Click(object sender, RoutedEventArgs e)
    {
        // The suggested name carries the local time to the minute, so two exports within the same
        // minute propose the same file name.
        var dlg = new SaveFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx", FileName = $"تقرير_{DateTime.Now:yyyyMMdd_HHmm}.xlsx" };
        // ShowDialog returns a nullable bool, and a cancel gives false or null, so only an
        // explicit confirmation continues.
        if (dlg.ShowDialog() != true) return;

        try
        {
            // The using declaration disposes the workbook whether the save succeeds or an
            // exception jumps to the catch.
            using var wb = new XLWorkbook();

            // ورقة الملخص
            var wsSummary = wb.Worksheets.Add("الملخص");
            wsSummary.RightToLeft = true;
            wsSummary.Cell(1, 1).Value = "الفترة"; wsSummary.Cell(1, 2).Value = $"{ViewModel.FromDate:yyyy-MM-dd} إلى {ViewModel.ToDate:yyyy-MM-dd}";
            wsSummary.Cell(2, 1).Value = "إجمالي المبيعات (د.أ)"; wsSummary.Cell(2, 2).Value = ViewModel.TotalRevenue;
            wsSummary.Cell(3, 1).Value = "إجمالي الضريبة (د.أ)"; wsSummary.Cell(3, 2).Value = ViewModel.TotalTax;
            wsSummary.Cell(4, 1).Value = "الربح الصافي التقديري (د.أ)"; wsSummary.Cell(4, 2).Value = ViewModel.TotalProfit;
            wsSummary.Cell(5, 1).Value = "هامش الربح %"; wsSummary.Cell(5, 2).Value = ViewModel.ProfitMarginPercent;
            wsSummary.Cell(6, 1).Value = "عدد الفواتير"; wsSummary.Cell(6, 2).Value = ViewModel.TotalInvoices;
            wsSummary.Column(1).Style.Font.Bold = true;
            wsSummary.Columns().AdjustToContents();

            // ورقة المبيعات اليومية
            var wsDaily = wb.Worksheets.Add("المبيعات اليومية");
            wsDaily.RightToLeft = true;
            wsDaily.Cell(1, 1).Value = "التاريخ"; wsDaily.Cell(1, 2).Value = "عدد الفواتير"; wsDaily.Cell(1, 3).Value = "الإجمالي (د.أ)";
            wsDaily.Range(1, 1, 1, 3).Style.Font.Bold = true;
            // Row 1 holds the headers, so data starts at row 2; an empty DailySales leaves a sheet
            // with only the header row.
            var rowIdx = 2;
            foreach (var d in ViewModel.DailySales)
            {
                wsDaily.Cell(rowIdx, 1).Value = d.Date.ToString("yyyy-MM-dd"); wsDaily.Cell(rowIdx, 2).Value = d.InvoiceCount; wsDaily.Cell(rowIdx, 3).Value = d.TotalSales;
                rowIdx++;
            }
            wsDaily.Columns().AdjustToContents();

            // ورقة أكثر المنتجات مبيعًا
            var wsTop = wb.Worksheets.Add("أكثر المنتجات مبيعًا");
            wsTop.RightToLeft = true;
            wsTop.Cell(1, 1).Value = "المنتج"; wsTop.Cell(1, 2).Value = "الكمية"; wsTop.Cell(1, 3).Value = "الإيراد (د.أ)"; wsTop.Cell(1, 4).Value = "الربح (د.أ)";
            wsTop.Range(1, 1, 1, 4).Style.Font.Bold = true;
            // The shared counter is reset so the product rows also start below their header.
            rowIdx = 2;
            foreach (var p in ViewModel.TopProducts)
            {
                wsTop.Cell(rowIdx, 1).Value = p.ProductName; wsTop.Cell(rowIdx, 2).Value = p.TotalQuantity; wsTop.Cell(rowIdx, 3).Value = p.TotalRevenue; wsTop.Cell(rowIdx, 4).Value = p.Profit;
                rowIdx++;
            }
            wsTop.Columns().AdjustToContents();

            // Any exception from building or saving the workbook is caught below and shown with
            // its message, leaving no success notice.
            wb.SaveAs(dlg.FileName);
            MessageBox.Show("تم تصدير التقرير بنجاح.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("فشل التصدير: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
