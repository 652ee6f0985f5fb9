namespace GarnonixGalrorix_Services.Interfaces;

/// <summary>
/// OrdersController takes this service but calls none of its members, so it has none.
/// </summary>
public interface IFtpService
{
}
