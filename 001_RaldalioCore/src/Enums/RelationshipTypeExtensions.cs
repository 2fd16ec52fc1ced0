/*
 * Groups relationship types by integer code, 1–19 as family and 20–39 as professional, and renders
 * them as labels. The three members flagged by RequiresFreeText show caller-supplied text when it
 * is not blank.
 */
namespace Raldalio.Core.Enums;

/// <summary>Helpers for the two-digit <see cref="RelationshipType"/> taxonomy.</summary>
public static class RelationshipTypeExtensions
{
    /// <summary>
    /// Bounds are inclusive. A code outside both ranges, such as zero, is neither family nor
    /// professional.
    /// </summary>
    public static bool IsFamily(this RelationshipType r) => (int)r is >= 1 and <= 19;

    public static bool IsProfessional(this RelationshipType r) => (int)r is >= 20 and <= 39;

    public static bool RequiresFreeText(this RelationshipType r) =>
        r is RelationshipType.OtherFamily or RelationshipType.OtherProfessional or RelationshipType.Other;

    /// <summary>
    /// Unlisted values render as an empty string, and other is read only for the three free-text
    /// members.
    /// </summary>
    public static string Display(this RelationshipType r, string? other = null) => r switch
    {
        RelationshipType.Mother => "Mother",
        RelationshipType.Father => "Father",
        RelationshipType.SpousePartner => "Spouse / Partner",
        RelationshipType.Sibling => "Sibling",
        RelationshipType.Child => "Child",
        RelationshipType.Grandparent => "Grandparent",
        RelationshipType.AuntUncle => "Aunt / Uncle",
        RelationshipType.Cousin => "Cousin",
        RelationshipType.Guardian => "Guardian",
        RelationshipType.Friend => "Friend",
        RelationshipType.OtherFamily => string.IsNullOrWhiteSpace(other) ? "Family" : other!,
        RelationshipType.GPDoctor => "GP / Doctor",
        RelationshipType.SocialWorker => "Social Worker",
        RelationshipType.SupportWorker => "Support Worker",
        RelationshipType.CaseManager => "Case Manager",
        RelationshipType.Advocate => "Advocate",
        RelationshipType.OtherProfessional => string.IsNullOrWhiteSpace(other) ? "Professional" : other!,
        RelationshipType.Other => string.IsNullOrWhiteSpace(other) ? "Other" : other!,
        _ => string.Empty
    };
}
