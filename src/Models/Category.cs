/*
 * A product category with a name and an integer SortOrder.
 */
namespace POS.Desktop.Models;

public class Category
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}
