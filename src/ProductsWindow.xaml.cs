/*
 * Code-behind for the product management screen, backed by a ProductsViewModel it creates itself.
 * The image buttons copy a picked file into the app's product images folder and set or clear the
 * view model's ImagePath. The barcode button opens a label window for the product held in its Tag.
 * Excel export and import each open their own short-lived AppDbContext and pass it to
 * ProductExcelService, and a successful import reloads the view model's product list.
 */
using System;
using System.IO;
using Microsoft.Win32;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace POS.Desktop
{
    public partial class ProductsWindow : Window
    {
        public ProductsWindow()
        {
            InitializeComponent();
            DataContext = new ProductsViewModel();
        }

        private void SelectImageButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler returns quietly if the DataContext has been replaced by something other
            // than a ProductsViewModel.
            if (DataContext is not ProductsViewModel vm) return;

            var dialog = new OpenFileDialog
            {
                Filter = "صور (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp"
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                // Copy the picked image to our local images folder so it keeps working
                // even if the original file is moved or deleted later.
                string extension = Path.GetExtension(dialog.FileName);
                // A fresh GUID name avoids clashes in the shared folder, and the extension keeps
                // its dot, so "photo.PNG" becomes "<guid>.PNG", while a file with no extension
                // gets none.
                string fileName = $"{Guid.NewGuid()}{extension}";
                string destinationPath = Path.Combine(AppDataPaths.ProductImagesFolder, fileName);
                // Overwrite is allowed, and any copy or path failure jumps to the catch before
                // ImagePath changes, so the view model keeps its previous image.
                File.Copy(dialog.FileName, destinationPath, true);

                vm.ImagePath = destinationPath;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"تعذّر نسخ الصورة: {ex.Message}", "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RemoveImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ProductsViewModel vm) return;
            vm.ImagePath = null;
        }

        private void PrintBarcodeButton_Click(object sender, RoutedEventArgs e)
        {
            // The product comes from the clicked element's Tag, so a click from an element without
            // a Product in its Tag does nothing.
            if (sender is not FrameworkElement element || element.Tag is not Product product) return;
            new BarcodeLabelsWindow(product).ShowDialog();
        }

        private void ExportExcelButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = $"المنتجات_{DateTime.Now:yyyyMMdd}.xlsx"
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                // The context lives only for this export and is disposed when the try block ends.
                using var db = new AppDbContext();
                ProductExcelService.Export(dialog.FileName, db);
                MessageBox.Show("تم تصدير المنتجات بنجاح.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("فشل التصدير: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ImportExcelButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx"
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                using var db = new AppDbContext();
                var result = ProductExcelService.Import(dialog.FileName, db);

                string message = $"تمت الإضافة: {result.AddedCount} منتج\nتم التحديث: {result.UpdatedCount} منتج";
                // Each collected error goes on its own line, and any error switches the icon to a
                // warning even when rows were also added or updated.
                if (result.HasErrors)
                    message += $"\n\nتنبيهات ({result.Errors.Count}):\n" + string.Join("\n", result.Errors);

                MessageBox.Show(message, "نتيجة الاستيراد", MessageBoxButton.OK,
                    result.HasErrors ? MessageBoxImage.Warning : MessageBoxImage.Information);

                // The list is reloaded only after the import returns, so the grid picks up new and
                // updated rows, while an exception skips the reload.
                if (DataContext is ProductsViewModel vm)
                    vm.LoadProducts();
            }
            catch (Exception ex)
            {
                MessageBox.Show("فشل الاستيراد: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
