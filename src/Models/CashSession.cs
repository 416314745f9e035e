/*
 * One user's cash drawer session. A new instance is Open, with a GUID Id and the local opening
 * time, and its closing balance, expected cash and close time start as null.
 */
namespace POS.Desktop.Models;

public class CashSession
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string UserId { get; set; } = string.Empty;
    public User? User { get; set; }
    public decimal OpeningBalance { get; set; }
    public decimal? ClosingBalance { get; set; }
    public decimal? ExpectedClosingCash { get; set; }
    public CashSessionStatus Status { get; set; } = CashSessionStatus.Open;
    public DateTime OpenedAt { get; set; } = DateTime.Now;
    public DateTime? ClosedAt { get; set; }
}
