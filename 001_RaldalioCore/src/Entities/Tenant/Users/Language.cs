/*
 * An entry in the language list, with an optional ISO 639 code, an active flag and a display
 * order; UserLanguages links it to users.
 */
namespace Raldalio.Core.Entities.Tenant.Users;

public class Language
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ISO639Code { get; set; }
    public bool IsActive { get; set; } = true;
    public int DisplayOrder { get; set; }
    public virtual ICollection<UserLanguage> UserLanguages { get; set; } = new List<UserLanguage>();
}
