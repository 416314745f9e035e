/*
 * Gives Entity Framework Core one typed entry point per entity set and points every context
 * instance at a single SQLite file. Each DbSet property calls Set<T>() on access instead of
 * keeping a backing field. OnConfiguring builds the connection string from
 * AppDataPaths.DatabasePath, so every instance opens the same database file regardless of who
 * creates it.
 */
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Models;
using POS.Desktop.Services;

namespace POS.Desktop.Data;

/// <summary>
/// One SQLite file in the user's app-data folder holds every table.
/// </summary>
public class AppDbContext : DbContext
{
    /// <summary>
    /// By default EF Core names each table after these property names. That is why the schema has
    /// singular-looking tables such as Inventory and EInvoiceSyncQueue. Renaming a property changes
    /// the table name the model expects.
    /// </summary>
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Unit> Units => Set<Unit>();
    public DbSet<Inventory> Inventory => Set<Inventory>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<User> Users => Set<User>();
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<CashSession> CashSessions => Set<CashSession>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<InvoiceItem> InvoiceItems => Set<InvoiceItem>();
    public DbSet<Payment> Payments => Set<Payment>();
    public DbSet<PaymentMethod> PaymentMethods => Set<PaymentMethod>();
    public DbSet<StockMovement> StockMovements => Set<StockMovement>();
    public DbSet<StoreSettings> StoreSettings => Set<StoreSettings>();
    public DbSet<YearlyInvoiceCounter> YearlyInvoiceCounters => Set<YearlyInvoiceCounter>();
    public DbSet<DailyQueueCounter> DailyQueueCounters => Set<DailyQueueCounter>();
    public DbSet<EInvoiceSyncQueue> EInvoiceSyncQueue => Set<EInvoiceSyncQueue>();
    public DbSet<Supplier> Suppliers => Set<Supplier>();
    public DbSet<SupplierPayment> SupplierPayments => Set<SupplierPayment>();
    public DbSet<PurchaseOrder> PurchaseOrders => Set<PurchaseOrder>();
    public DbSet<AuditLog> AuditLogs => Set<AuditLog>();

    /// <summary>
    /// This runs for every context instance and ignores any options passed in. The path is read
    /// each time it runs, so it must be valid before the first context is used.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlite($"Data Source={AppDataPaths.DatabasePath}");
}
