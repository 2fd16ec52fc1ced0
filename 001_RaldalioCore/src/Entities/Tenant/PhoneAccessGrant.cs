namespace Raldalio.Core.Entities.Tenant;

/// <summary>
/// An explicit grant of phone application access to one person. No columns
/// beyond who, when, and by whom - phone access is deliberately parameterless
/// (see PhoneAccess). The row exists for the person or it does not.
/// </summary>
public class PhoneAccessGrant
{
    /// <summary>
    /// Revoking access deletes the row, because the only state is whether the row exists.
    /// </summary>
    public int UserId { get; set; }
    public DateTime GrantedAt { get; set; }
    public int? GrantedByUserId { get; set; }
}
