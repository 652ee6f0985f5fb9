namespace GarnonixGalrorix_Models.Entities;

public class ShippingAddress
{
    public Guid ShippingAddressId { get; set; }
    public string Street { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Pincode { get; set; } = string.Empty;
    public string? GstNumber { get; set; }
}
