using GarnonixGalrorix_Services.Interfaces;

namespace GarnonixGalrorix_Services;

public class FtpService : IFtpService
{
}
