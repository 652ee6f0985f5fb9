namespace GarnonixGalrorix_Models.Entities;

public class User
{
    public Guid UserId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? MobileNumber { get; set; }
    public string PasswordHash { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public string? CustomerCode { get; set; }
    public string? CfaCode { get; set; }
    public Guid? CreatedBySalesExecutiveId { get; set; }
    public User? CreatedBySalesExecutive { get; set; }
}
