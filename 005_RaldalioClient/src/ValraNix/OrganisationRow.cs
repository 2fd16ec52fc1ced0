using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Core.Enums;

namespace Raldalio.Client.ValraNix;

/// <summary>
/// One row of the valraNix! organisations screen, already turned into text and
/// a tone.
///
/// Built from the DTO once, when the list arrives, so search, the two filters and
/// the header count all read plain strings; the list narrows without another
/// call to the server.
/// </summary>
public sealed record OrganisationRow(
    Guid TenantId,
    string Name,
    bool IsDemo,
    bool IsSuspended,
    string KindOfWork,
    string ModulesOn,
    int ModulesOnCount,
    string Status,
    string StatusTone,
    string SignedIn,
    int SignedInCount,
    string LastChange,
    DateTime? LastChangeAt,
    string SetUp,
    DateTime CreatedAt)
{
    /// <summary>
    /// From one row of /api/platform/organisations. What a cell reads is decided
    /// in <see cref="OrganisationListRules"/>; the rest here is the read model.
    /// </summary>
    public static OrganisationRow From(OrganisationListItemDto o) => new(
        o.TenantId,
        o.Name,
        o.IsDemo,
        o.Status == TenantStatus.Suspended,
        OrganisationListRules.KindOfWork(o.Services),
        OrganisationListRules.ModulesOn(o.ModulesOn, o.ModulesOffered),
        o.ModulesOn,
        OrganisationListRules.Status(o.Status),
        OrganisationListRules.StatusTone(o.Status),
        OrganisationListRules.SignedIn(o.SignedInLastDay),
        o.SignedInLastDay,
        OrganisationListRules.LastChange(o.LastChange),
        o.LastChangeAt,
        OrganisationListRules.SetUp(o.CreatedAt),
        o.CreatedAt);

    /// <summary>
    /// The three boxes over the table: name search, then the two filters.
    /// Every word of the search must appear in the name.
    /// </summary>
    public static IReadOnlyList<OrganisationRow> Narrow(
        IEnumerable<OrganisationRow> rows, string? search, bool suspendedOnly, bool demoOnly)
    {
        // A null or blank search gives no words, and All over no words is true, so every row
        // passes the name test. Splitting on spaces and dropping empties means "  acme   ltd "
        // becomes two words, each matched on its own and in any order, ignoring case.
        var words = (search ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // The two filters only narrow when ticked; unticked, each lets every row through, and
        // ticking both keeps rows that are suspended and demo at once. ToList fixes the result so
        // the header count and the table read the same rows.
        return rows
            .Where(r => !suspendedOnly || r.IsSuspended)
            .Where(r => !demoOnly || r.IsDemo)
            .Where(r => words.All(w => r.Name.Contains(w, StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }
}
