/*
 * Stores one phone number for a user: its kind (Mobile unless set), whether it is primary, an
 * optional label and its place in the user's list. DisplayType turns kind and label into the text
 * shown beside it.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Phone number associated with a user.
/// </summary>
public class PhoneNumber
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public virtual User User { get; set; } = null!;
    public string Number { get; set; } = string.Empty;
    public PhoneNumberType Type { get; set; } = PhoneNumberType.Mobile;
    public bool IsPrimary { get; set; }
    public string? Label { get; set; }
    public int DisplayOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }

    /// <summary>
    /// Returns the enum name alone, or the name followed by the label in parentheses when the label
    /// is not blank; e.g. Mobile with label "Work" gives "Mobile (Work)".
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
