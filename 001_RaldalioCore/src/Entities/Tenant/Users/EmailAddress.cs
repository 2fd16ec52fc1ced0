/*
 * Stores one email address for a user: its kind, whether it is primary, an optional label and its
 * place in the user's list. DisplayType turns kind and label into the text shown beside it.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Email address associated with a user.
/// </summary>
public class EmailAddress
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public virtual User User { get; set; } = null!;
    public string Email { get; set; } = string.Empty;
    public EmailAddressType Type { get; set; } = EmailAddressType.Personal;
    public bool IsPrimary { get; set; }
    public string? Label { get; set; }
    public int DisplayOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }

    /// <summary>
    /// Returns the enum name alone, or the name followed by the label in parentheses when the label
    /// is not blank; e.g. Personal with label "Old" gives "Personal (Old)".
    /// </summary>
    public string DisplayType
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Label))
            {
                return $"{Type} ({Label})";
            }

            return Type.ToString();
        }
    }
}
