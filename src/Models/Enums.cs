namespace POS.Desktop.Models;

public enum InvoiceStatus
{
    Completed,
    OnHold,
    Voided,
    Refunded,
}

public enum EInvoiceStatus
{
    NotRequired,
    Pending,
    Submitted,
}

public enum EInvoiceQueueStatus
{
    Queued,
    Sent,
    Failed,
}

public enum EInvoiceEnvironment
{
    Simulation,
    Production,
}

public enum CashSessionStatus
{
    Open,
    Closed,
}

public enum StockMovementType
{
    Sale,
    Purchase,
    Return,
}

public enum SupplierPaymentStatus
{
    Unpaid,
    PartiallyPaid,
    Paid,
}

public enum PurchaseOrderStatus
{
    Received,
}

/// <summary>
/// تصنيف الضريبة للصنف: القياسي تُحتسب عليه الضريبة، والخاضع للنسبة صفر والمعفى لا.
/// </summary>
public enum TaxCategory
{
    Standard,
    ZeroRated,
    Exempt,
}
