namespace GarnonixGalrorix_Models.Entities;

public class Product
{
    public Guid ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? ProductCode { get; set; }
    public string? DivisionCode { get; set; }
    public int MOQ { get; set; } = 1;
    public int? MaxOrderQty { get; set; }
}
