/*
 * Backs a product-management screen through one AppDbContext that is created and migrated in the
 * constructor and then used by every command. Products holds the non-deleted products, newest
 * first, and Categories holds the categories ordered by SortOrder and then Name. EditProduct
 * copies a product into the form fields and sets EditingProductId. SaveProduct then inserts a new
 * product with an inventory row when that id is null, or updates the matching product when it is
 * set. After saving, it reloads the list and clears the form through NewProduct. The chosen
 * category reaches a product only as SelectedCategory's Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;

namespace POS.Desktop.ViewModels;

public partial class ProductsViewModel : ObservableObject
{
    /// <summary>
    /// This context lives as long as the view model, and ToggleActive depends on the listed
    /// products staying attached to it.
    /// </summary>
    private readonly AppDbContext _db;

    public ObservableCollection<Product> Products { get; } = [];
    public ObservableCollection<Category> Categories { get; } = [];

    [ObservableProperty] private Category? selectedCategory;
    [ObservableProperty] private string newCategoryName = string.Empty;

    [ObservableProperty] private string? editingProductId;
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string? barcode;
    [ObservableProperty] private decimal salePrice;
    [ObservableProperty] private decimal costPrice;
    /// <summary>
    /// 16 is the starting rate for a fresh form, and EditProduct also uses it when a product has no
    /// stored rate.
    /// </summary>
    [ObservableProperty] private decimal taxRate = 16m;
    /// <summary>
    /// Only SaveProduct's insert path reads this value; EditProduct never sets it, so it keeps
    /// whatever the form last held.
    /// </summary>
    [ObservableProperty] private decimal openingQuantity;
    [ObservableProperty] private decimal reorderLevel;
    [ObservableProperty] private DateTime? expiryDate;
    [ObservableProperty] private string? imagePath;

    [ObservableProperty] private string formTitle = "إضافة منتج جديد";
    [ObservableProperty] private string statusMessage = string.Empty;

    public ProductsViewModel()
    {
        _db = new AppDbContext();
        // Pending migrations are applied before the first queries, so the product and category
        // tables exist when they are loaded.
        _db.Database.Migrate();
        LoadProducts();
        LoadCategories();
    }

    private void LoadCategories()
    {
        Categories.Clear();
        foreach (var c in _db.Categories.OrderBy(c => c.SortOrder).ThenBy(c => c.Name).ToList())
            Categories.Add(c);
    }

    [RelayCommand]
    private void AddNewCategory()
    {
        if (string.IsNullOrWhiteSpace(NewCategoryName))
        {
            StatusMessage = "اكتب اسم الفئة أولًا";
            return;
        }

        // The match is an exact, case-sensitive comparison against the already loaded list after
        // trimming. So "  Tea " finds "Tea" and selects it instead of adding a duplicate, but
        // "tea" does not match.
        var existing = Categories.FirstOrDefault(c => c.Name == NewCategoryName.Trim());
        if (existing != null)
        {
            SelectedCategory = existing;
            NewCategoryName = string.Empty;
            return;
        }

        var category = new Category { Name = NewCategoryName.Trim() };
        _db.Categories.Add(category);
        // The category is stored before it joins the list and becomes selected, so the picker only
        // offers saved categories.
        _db.SaveChanges();
        Categories.Add(category);
        SelectedCategory = category;
        NewCategoryName = string.Empty;
    }

    public void LoadProducts()
    {
        Products.Clear();
        // Tracked products are let go first, so values saved by another context, such as an Excel
        // import, are read again; the listed products stay tracked for ToggleActive.
        _db.ChangeTracker.Clear();
        var items = _db.Products
            .Where(p => !p.IsDeleted)
            .OrderByDescending(p => p.CreatedAt)
            .ToList();
        foreach (var p in items) Products.Add(p);
    }

    [RelayCommand]
    private void GenerateInternalBarcode()
    {
        Barcode = InternalBarcodeService.GenerateNext(_db);
    }

    [RelayCommand]
    private void EditProduct(Product? product)
    {
        if (product == null) return;
        EditingProductId = product.Id;
        Name = product.Name;
        Barcode = product.Barcode;
        SalePrice = product.SalePrice;
        CostPrice = product.CostPrice;
        // A product with no stored rate shows 16 in the form; saving it unchanged then stores 16.
        TaxRate = product.TaxRate ?? 16m;
        ReorderLevel = product.ReorderLevel;
        ExpiryDate = product.ExpiryDate;
        ImagePath = product.ImagePath;
        // SelectedCategory becomes null when the product has no category or its category is not in
        // the loaded list.
        SelectedCategory = Categories.FirstOrDefault(c => c.Id == product.CategoryId);
        FormTitle = $"تعديل: {product.Name}";
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void NewProduct()
    {
        EditingProductId = null;
        Name = string.Empty;
        Barcode = null;
        SalePrice = 0m;
        CostPrice = 0m;
        TaxRate = 16m;
        OpeningQuantity = 0m;
        ReorderLevel = 0m;
        ExpiryDate = null;
        ImagePath = null;
        SelectedCategory = null;
        FormTitle = "إضافة منتج جديد";
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void SaveProduct()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            StatusMessage = "اسم المنتج مطلوب";
            return;
        }
        // Zero and negative sale prices are rejected, while the cost price and tax rate are not
        // checked.
        if (SalePrice <= 0)
        {
            StatusMessage = "سعر البيع يجب أن يكون أكبر من صفر";
            return;
        }

        if (EditingProductId == null)
        {
            var product = new Product
            {
                Name = Name.Trim(),
                Barcode = string.IsNullOrWhiteSpace(Barcode) ? null : Barcode.Trim(),
                SalePrice = SalePrice,
                CostPrice = CostPrice,
                TaxRate = TaxRate,
                ReorderLevel = ReorderLevel,
                ExpiryDate = ExpiryDate,
                ImagePath = ImagePath,
                CategoryId = SelectedCategory?.Id,
                IsActive = true
            };
            _db.Products.Add(product);
            // The product row is stored first, so the inventory row that refers to its Id is
            // written after it exists.
            _db.SaveChanges();

            _db.Inventory.Add(new Inventory { ProductId = product.Id, QuantityOnHand = OpeningQuantity });
            _db.SaveChanges();

            StatusMessage = $"تمت إضافة \"{product.Name}\" بنجاح";
        }
        else
        {
            // The query goes through the same context, so the changes below apply to a tracked
            // entity and the next SaveChanges writes them.
            var product = _db.Products.FirstOrDefault(p => p.Id == EditingProductId);
            if (product == null)
            {
                StatusMessage = "تعذّر إيجاد المنتج";
                return;
            }
            product.Name = Name.Trim();
            product.Barcode = string.IsNullOrWhiteSpace(Barcode) ? null : Barcode.Trim();
            product.SalePrice = SalePrice;
            product.CostPrice = CostPrice;
            product.TaxRate = TaxRate;
            product.ReorderLevel = ReorderLevel;
            product.ExpiryDate = ExpiryDate;
            product.ImagePath = ImagePath;
            product.CategoryId = SelectedCategory?.Id;
            // UpdatedAt uses local time, as ToggleActive does.
            product.UpdatedAt = DateTime.Now;
            _db.SaveChanges();

            StatusMessage = $"تم تحديث \"{product.Name}\" بنجاح";
        }

        // NewProduct clears StatusMessage, so the outcome text is restored after the form reset.
        var message = StatusMessage;
        LoadProducts();
        NewProduct();
        StatusMessage = message;
    }

    [RelayCommand]
    private void ToggleActive(Product? product)
    {
        if (product == null) return;
        product.IsActive = !product.IsActive;
        product.UpdatedAt = DateTime.Now;
        _db.SaveChanges();
        // Reloading rereads the list from the database, so the view shows the saved IsActive value
        // in CreatedAt order.
        LoadProducts();
    }
}
