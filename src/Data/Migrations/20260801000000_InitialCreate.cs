/*
 * Builds the full SQLite schema behind AppDbContext from an empty database and can remove it
 * again. Up first creates the twelve tables that have no foreign keys. It then creates each
 * remaining table only after the tables its foreign keys point at, and ends by indexing every
 * foreign-key column. Down drops the same twenty-two tables, each referencing table before the
 * table it references. EF Core records the Migration attribute's id in its history table, so
 * Migrate runs Up once per database and skips it afterward.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace POS.Desktop.Data.Migrations
{
    /// <summary>
    /// The whole schema. It ships without a model snapshot: Migrate needs only this class.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20260801000000_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // UserId, EntityType and EntityId are plain text with no foreign key. Audit rows
            // therefore stay when the user or record they name is deleted, and the database never
            // checks that the named row exists. Details is free nullable text, and CreatedAt is
            // the only timestamp.
            migrationBuilder.CreateTable(
                name: "AuditLogs",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    Action = table.Column<string>(type: "TEXT", nullable: false),
                    EntityType = table.Column<string>(type: "TEXT", nullable: false),
                    EntityId = table.Column<string>(type: "TEXT", nullable: true),
                    Details = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Like every table here, the key is a TEXT Id, not an autoincrementing
                    // integer. SQLite never assigns it, so each insert has to carry its own
                    // non-null Id.
                    table.PrimaryKey("PK_AuditLogs", x => x.Id);
                });

            // Products.CategoryId points at this table. SortOrder is a NOT NULL integer, so every
            // category row needs an explicit order value even if it is zero.
            migrationBuilder.CreateTable(
                name: "Categories",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Categories", x => x.Id);
                });

            // Bool columns such as IsActive are stored by the SQLite provider as INTEGER 0 or 1,
            // and DateTime columns such as CreatedAt as text. Invoices.CustomerId references this
            // table without cascade, so a customer with invoices cannot be deleted while SQLite
            // enforces foreign keys.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    TaxNumber = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Customers", x => x.Id);
                });

            // Date is kept as text and LastNumber as a NOT NULL integer, so a counter row always
            // carries a number. Invoices.QueueNumber is a separate nullable integer with no
            // foreign key to this table; the schema does not link the two.
            migrationBuilder.CreateTable(
                name: "DailyQueueCounters",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastNumber = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DailyQueueCounters", x => x.Id);
                });

            // Payments.PaymentMethodId references this table with cascade. For example, deleting a
            // method that three payments use deletes those three Payments rows as well.
            migrationBuilder.CreateTable(
                name: "PaymentMethods",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PaymentMethods", x => x.Id);
                });

            // Each permission is its own bool column stored as 0 or 1, so a role's rights are read
            // field by field, not decoded from a combined value. Users.RoleId references this
            // table with cascade, which makes this the top of the longest delete chain in the
            // schema.
            migrationBuilder.CreateTable(
                name: "Roles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    CanVoidInvoice = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanApplyDiscount = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanManageProducts = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanViewReports = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanManageUsers = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Roles", x => x.Id);
                });

            // ProductId and UserId have no foreign key here. Movement rows stay after the product
            // or user is deleted, and the database does not check that either exists.
            // QuantityChange is a decimal stored as text, which keeps its exact value, and
            // MovementType is a bare integer code.
            migrationBuilder.CreateTable(
                name: "StockMovements",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ProductId = table.Column<string>(type: "TEXT", nullable: false),
                    MovementType = table.Column<int>(type: "INTEGER", nullable: false),
                    QuantityChange = table.Column<decimal>(type: "TEXT", nullable: false),
                    ReferenceType = table.Column<string>(type: "TEXT", nullable: true),
                    ReferenceId = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StockMovements", x => x.Id);
                });

            // Every printer, tax-number and e-invoicing field is nullable except the bool flags
            // and EInvoiceEnvironment. A row can therefore be saved with only StoreName and the
            // flags set. EInvoiceEnvironment is an integer code, and UpdatedAt stays null until
            // something sets it.
            migrationBuilder.CreateTable(
                name: "StoreSettings",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    StoreName = table.Column<string>(type: "TEXT", nullable: false),
                    ShowTaxOnReceipt = table.Column<bool>(type: "INTEGER", nullable: false),
                    ThermalPrinterName = table.Column<string>(type: "TEXT", nullable: true),
                    OpenCashDrawerOnSale = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoPrintThermalOnSale = table.Column<bool>(type: "INTEGER", nullable: false),
                    KitchenPrinterName = table.Column<string>(type: "TEXT", nullable: true),
                    TaxNumber = table.Column<string>(type: "TEXT", nullable: true),
                    IncomeSourceSequence = table.Column<string>(type: "TEXT", nullable: true),
                    EInvoicingEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    EInvoiceEnvironment = table.Column<int>(type: "INTEGER", nullable: false),
                    EInvoiceClientId = table.Column<string>(type: "TEXT", nullable: true),
                    EInvoiceClientSecretEncrypted = table.Column<string>(type: "TEXT", nullable: true),
                    EInvoiceApiBaseUrl = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StoreSettings", x => x.Id);
                });

            // SupplierId here is plain text with no foreign key, unlike PurchaseOrders.SupplierId.
            // Deleting a supplier cascades to its purchase orders but leaves its SupplierPayments
            // rows in place.
            migrationBuilder.CreateTable(
                name: "SupplierPayments",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    SupplierId = table.Column<string>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SupplierPayments", x => x.Id);
                });

            // PurchaseOrders.SupplierId references this table with cascade, so deleting a supplier
            // also deletes every purchase order for it and, through PurchaseOrderItem, every line
            // of those orders.
            migrationBuilder.CreateTable(
                name: "Suppliers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Suppliers", x => x.Id);
                });

            // Products.UnitId references this table without cascade, so a unit still assigned to
            // any product cannot be deleted while SQLite enforces foreign keys.
            migrationBuilder.CreateTable(
                name: "Units",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Units", x => x.Id);
                });

            // Year and LastNumber are both NOT NULL integers. Invoices.InvoiceNumber is text and
            // has no foreign key to this table, so any link between a counter and an invoice
            // number exists only in application code.
            migrationBuilder.CreateTable(
                name: "YearlyInvoiceCounters",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    LastNumber = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_YearlyInvoiceCounters", x => x.Id);
                });

            // Username and PasswordHash are required text. The only index on this table is the one
            // on RoleId, so a lookup by Username scans the table. CashSessions.UserId and
            // Invoices.UserId both reference this table with cascade.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    FullName = table.Column<string>(type: "TEXT", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: false),
                    PasswordHash = table.Column<string>(type: "TEXT", nullable: false),
                    RoleId = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                    // Cascade makes deleting a role reach far. The role's users go, then their
                    // cash sessions and invoices, then those invoices' items, payments and
                    // sync-queue rows.
                    table.ForeignKey(
                        name: "FK_Users_Roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "Roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TotalAmount and PaidAmount are decimals stored as text, while Status and
            // PaymentStatus are separate integer codes. The schema does not derive PaymentStatus
            // from the two amounts; whatever writes the row keeps them consistent.
            migrationBuilder.CreateTable(
                name: "PurchaseOrders",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    SupplierId = table.Column<string>(type: "TEXT", nullable: false),
                    InvoiceNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    PaidAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    PaymentStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PurchaseOrders", x => x.Id);
                    // Cascade removes a supplier's purchase orders together with the supplier, and
                    // through PurchaseOrderItem's own cascade, their lines.
                    table.ForeignKey(
                        name: "FK_PurchaseOrders_Suppliers_SupplierId",
                        column: x => x.SupplierId,
                        principalTable: "Suppliers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // CategoryId and UnitId are nullable, so a product may have neither. TaxRate is
            // nullable here, but InvoiceItems.TaxRate is not, so a sold line always stores a
            // concrete rate. IsDeleted marks a product without removing the row; a real delete
            // would cascade into Inventory, PurchaseOrderItem and InvoiceItems.
            migrationBuilder.CreateTable(
                name: "Products",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Barcode = table.Column<string>(type: "TEXT", nullable: true),
                    SalePrice = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostPrice = table.Column<decimal>(type: "TEXT", nullable: false),
                    TaxRate = table.Column<decimal>(type: "TEXT", nullable: true),
                    TaxCategory = table.Column<int>(type: "INTEGER", nullable: false),
                    TrackInventory = table.Column<bool>(type: "INTEGER", nullable: false),
                    ReorderLevel = table.Column<decimal>(type: "TEXT", nullable: false),
                    ExpiryDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ImagePath = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CategoryId = table.Column<string>(type: "TEXT", nullable: true),
                    UnitId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Products", x => x.Id);
                    // Without an onDelete argument the action is NO ACTION. While SQLite enforces
                    // foreign keys, a category still referenced by any product cannot be deleted,
                    // but products with a null CategoryId are unaffected.
                    table.ForeignKey(
                        name: "FK_Products_Categories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "Categories",
                        principalColumn: "Id");
                    // Same rule as the category link: NO ACTION, nullable, and a unit in use
                    // blocks its own deletion.
                    table.ForeignKey(
                        name: "FK_Products_Units_UnitId",
                        column: x => x.UnitId,
                        principalTable: "Units",
                        principalColumn: "Id");
                });

            // ClosingBalance, ExpectedClosingCash and ClosedAt are nullable, so a session row can
            // exist with only its opening values filled in. OpeningBalance, OpenedAt, Status and
            // UserId are always required.
            migrationBuilder.CreateTable(
                name: "CashSessions",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    OpeningBalance = table.Column<decimal>(type: "TEXT", nullable: false),
                    ClosingBalance = table.Column<decimal>(type: "TEXT", nullable: true),
                    ExpectedClosingCash = table.Column<decimal>(type: "TEXT", nullable: true),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    OpenedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ClosedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CashSessions", x => x.Id);
                    // Cascade deletes a user's cash sessions with the user. Invoices tied to those
                    // sessions through CashSessionId use NO ACTION, so if such an invoice belongs
                    // to a different user, the delete is refused under foreign-key enforcement.
                    table.ForeignKey(
                        name: "FK_CashSessions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // QuantityOnHand is a decimal stored as text, so fractional stock such as 2.5 keeps
            // its exact value. The unique index created later on ProductId allows at most one
            // inventory row per product.
            migrationBuilder.CreateTable(
                name: "Inventory",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ProductId = table.Column<string>(type: "TEXT", nullable: false),
                    QuantityOnHand = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Inventory", x => x.Id);
                    // Cascade removes a product's inventory row when the product row itself is
                    // deleted.
                    table.ForeignKey(
                        name: "FK_Inventory_Products_ProductId",
                        column: x => x.ProductId,
                        principalTable: "Products",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table has no DbSet on the context. Its name is the singular entity type name
            // instead of a plural property name, so it is reached only through PurchaseOrders or
            // by its type.
            migrationBuilder.CreateTable(
                name: "PurchaseOrderItem",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    PurchaseOrderId = table.Column<string>(type: "TEXT", nullable: false),
                    ProductId = table.Column<string>(type: "TEXT", nullable: false),
                    Quantity = table.Column<decimal>(type: "TEXT", nullable: false),
                    UnitCost = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PurchaseOrderItem", x => x.Id);
                    // Cascade means deleting a product removes every purchase-order line for it,
                    // while the order's stored TotalAmount stays as it was.
                    table.ForeignKey(
                        name: "FK_PurchaseOrderItem_Products_ProductId",
                        column: x => x.ProductId,
                        principalTable: "Products",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade removes an order's lines together with the order.
                    table.ForeignKey(
                        name: "FK_PurchaseOrderItem_PurchaseOrders_PurchaseOrderId",
                        column: x => x.PurchaseOrderId,
                        principalTable: "PurchaseOrders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SubTotal, DiscountAmount, TaxAmount and TotalAmount are stored values, not computed
            // by the database, so changing a line later does not update them. OriginalInvoiceId is
            // plain text with no foreign key, and QueueNumber, EInvoiceUuid and EInvoiceRefNumber
            // may all be null.
            migrationBuilder.CreateTable(
                name: "Invoices",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    InvoiceNumber = table.Column<string>(type: "TEXT", nullable: false),
                    QueueNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    CashSessionId = table.Column<string>(type: "TEXT", nullable: true),
                    CustomerId = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    SubTotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    DiscountAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    TaxAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    EInvoiceStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    EInvoiceUuid = table.Column<string>(type: "TEXT", nullable: true),
                    EInvoiceRefNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    OriginalInvoiceId = table.Column<string>(type: "TEXT", nullable: true),
                    VoidReason = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Invoices", x => x.Id);
                    // CashSessionId is nullable and uses NO ACTION. An invoice can exist outside
                    // any session, and a session that still has invoices cannot be deleted while
                    // foreign keys are enforced.
                    table.ForeignKey(
                        name: "FK_Invoices_CashSessions_CashSessionId",
                        column: x => x.CashSessionId,
                        principalTable: "CashSessions",
                        principalColumn: "Id");
                    // CustomerId is nullable, so walk-in sales need no customer row. NO ACTION
                    // keeps a referenced customer from being deleted.
                    table.ForeignKey(
                        name: "FK_Invoices_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id");
                    // UserId is required and cascades, so deleting a user deletes every invoice
                    // that user created along with its items, payments and queue entries.
                    table.ForeignKey(
                        name: "FK_Invoices_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Attempts is a NOT NULL integer, while LastError and SentAt are nullable. A fresh
            // entry can therefore hold a count with no error text and no send time. The only index
            // is on InvoiceId, and it is not unique, so one invoice may have several queue rows.
            migrationBuilder.CreateTable(
                name: "EInvoiceSyncQueue",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    InvoiceId = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    Attempts = table.Column<int>(type: "INTEGER", nullable: false),
                    LastError = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SentAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EInvoiceSyncQueue", x => x.Id);
                    table.ForeignKey(
                        name: "FK_EInvoiceSyncQueue_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ProductNameSnapshot and TaxCategorySnapshot hold the line's own copy. Reading an old
            // line does not depend on the product's current Name or TaxCategory. Quantity, prices,
            // tax and LineTotal are decimals stored as text, and all are required.
            migrationBuilder.CreateTable(
                name: "InvoiceItems",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    InvoiceId = table.Column<string>(type: "TEXT", nullable: false),
                    ProductId = table.Column<string>(type: "TEXT", nullable: false),
                    ProductNameSnapshot = table.Column<string>(type: "TEXT", nullable: false),
                    Quantity = table.Column<decimal>(type: "TEXT", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "TEXT", nullable: false),
                    DiscountAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    TaxRate = table.Column<decimal>(type: "TEXT", nullable: false),
                    TaxAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    LineTotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TaxCategorySnapshot = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InvoiceItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_InvoiceItems_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade here means that deleting a product row also deletes every invoice
                    // line that sold it, while the invoice totals stay unchanged.
                    table.ForeignKey(
                        name: "FK_InvoiceItems_Products_ProductId",
                        column: x => x.ProductId,
                        principalTable: "Products",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Amount is nullable, unlike every other money column in the schema, so a payment row
            // may exist without a stored amount.
            migrationBuilder.CreateTable(
                name: "Payments",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    InvoiceId = table.Column<string>(type: "TEXT", nullable: false),
                    PaymentMethodId = table.Column<string>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Payments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Payments_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade removes payments when their payment method row is deleted, including
                    // payments on invoices that are otherwise untouched.
                    table.ForeignKey(
                        name: "FK_Payments_PaymentMethods_PaymentMethodId",
                        column: x => x.PaymentMethodId,
                        principalTable: "PaymentMethods",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each of the sixteen foreign-key columns above gets exactly one index, and no other
            // column is indexed. Fifteen of them are non-unique and serve joins and the child-row
            // lookups SQLite makes when enforcing or cascading a delete.
            migrationBuilder.CreateIndex(
                name: "IX_CashSessions_UserId",
                table: "CashSessions",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_EInvoiceSyncQueue_InvoiceId",
                table: "EInvoiceSyncQueue",
                column: "InvoiceId");

            // This is the only unique index. Inserting a second Inventory row for the same
            // ProductId fails.
            migrationBuilder.CreateIndex(
                name: "IX_Inventory_ProductId",
                table: "Inventory",
                column: "ProductId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_InvoiceItems_InvoiceId",
                table: "InvoiceItems",
                column: "InvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_InvoiceItems_ProductId",
                table: "InvoiceItems",
                column: "ProductId");

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_CashSessionId",
                table: "Invoices",
                column: "CashSessionId");

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_CustomerId",
                table: "Invoices",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_UserId",
                table: "Invoices",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Payments_InvoiceId",
                table: "Payments",
                column: "InvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_Payments_PaymentMethodId",
                table: "Payments",
                column: "PaymentMethodId");

            migrationBuilder.CreateIndex(
                name: "IX_Products_CategoryId",
                table: "Products",
                column: "CategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_Products_UnitId",
                table: "Products",
                column: "UnitId");

            migrationBuilder.CreateIndex(
                name: "IX_PurchaseOrderItem_ProductId",
                table: "PurchaseOrderItem",
                column: "ProductId");

            migrationBuilder.CreateIndex(
                name: "IX_PurchaseOrderItem_PurchaseOrderId",
                table: "PurchaseOrderItem",
                column: "PurchaseOrderId");

            migrationBuilder.CreateIndex(
                name: "IX_PurchaseOrders_SupplierId",
                table: "PurchaseOrders",
                column: "SupplierId");

            migrationBuilder.CreateIndex(
                name: "IX_Users_RoleId",
                table: "Users",
                column: "RoleId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the tables that nothing references first, then the remaining tables from
            // dependents to principals. Under foreign-key enforcement, no drop removes rows that a
            // table still present points at.
            migrationBuilder.DropTable(
                name: "AuditLogs");

            migrationBuilder.DropTable(
                name: "DailyQueueCounters");

            migrationBuilder.DropTable(
                name: "EInvoiceSyncQueue");

            migrationBuilder.DropTable(
                name: "Inventory");

            migrationBuilder.DropTable(
                name: "InvoiceItems");

            migrationBuilder.DropTable(
                name: "Payments");

            migrationBuilder.DropTable(
                name: "PurchaseOrderItem");

            migrationBuilder.DropTable(
                name: "StockMovements");

            migrationBuilder.DropTable(
                name: "StoreSettings");

            migrationBuilder.DropTable(
                name: "SupplierPayments");

            migrationBuilder.DropTable(
                name: "YearlyInvoiceCounters");

            // Invoices is dropped only after EInvoiceSyncQueue, InvoiceItems and Payments, its
            // three dependents, are gone.
            migrationBuilder.DropTable(
                name: "Invoices");

            migrationBuilder.DropTable(
                name: "PaymentMethods");

            // Products follows Inventory, InvoiceItems and PurchaseOrderItem, and PurchaseOrders
            // follows PurchaseOrderItem.
            migrationBuilder.DropTable(
                name: "Products");

            migrationBuilder.DropTable(
                name: "PurchaseOrders");

            migrationBuilder.DropTable(
                name: "CashSessions");

            migrationBuilder.DropTable(
                name: "Customers");

            migrationBuilder.DropTable(
                name: "Categories");

            migrationBuilder.DropTable(
                name: "Units");

            migrationBuilder.DropTable(
                name: "Suppliers");

            // Users goes after CashSessions and Invoices, and Roles last, after Users, because it
            // sits at the top of the reference chain.
            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "Roles");
        }
    }
}
