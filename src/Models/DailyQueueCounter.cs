/*
 * A date paired with the last number issued for it.
 */
namespace POS.Desktop.Models;

public class DailyQueueCounter
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public DateTime Date { get; set; }
    public int LastNumber { get; set; }
}
