using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.People;

/// <summary>
/// Pure rules for required-record settings, kept here so the scoping and the
/// staff work-contact fallback can be unit-tested without a database.
/// </summary>
public static class RequiredRecordPositions
{
    /// <summary>
    /// The ticked positions stored for one requirement, parsed as comma-separated ids.
    /// Tolerant of stale content: ids that do not parse or are not positive are
    /// dropped, so a null result only ever means "nothing stored yet".
    /// </summary>
    public static IReadOnlyList<int>? Parse(string? stored)
    {
        // A null string means nothing was stored; an empty or all-junk string gives an empty list,
        // which For treats as stored ids that reach no position.
        if (stored == null) return null;
        return stored
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => int.TryParse(s, out var id) ? id : 0)
            .Where(id => id > 0)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Sorted and de-duplicated so the same set of ids always stores as the same string, for
    /// example 7,3,7 becomes "3,7".
    /// </summary>
    public static string Format(IEnumerable<int> ids)
    {
        return string.Join(',', ids.Distinct().Order());
    }

    /// <summary>
    /// The full-time positions this requirement applies to. When no ids are
    /// stored yet we read the legacy open-text names against position names;
    /// a requirement whose names match nothing resolves to nobody rather than
    /// to everybody.
    /// </summary>
    public static IReadOnlyList<int> For(RequiredField field, string? stored,
        IReadOnlyDictionary<int, string> positions)
    {
        // Any scope other than Positions yields no position ids here, so callers must decide that
        // scope's reach elsewhere.
        if (field.Scope != RequirementScope.Positions) return Array.Empty<int>();

        var ids = Parse(stored);
        // Stored ids win over the legacy names; ids for positions that no longer exist are
        // filtered out rather than failing.
        if (ids != null)
            return ids.Where(positions.ContainsKey).ToList();

        // Null legacy names match nothing, so an unset requirement resolves to nobody, never to
        // all positions.
        var names = field.Positions ?? Array.Empty<string>();
        return positions
            .Where(p => names.Contains(p.Value, StringComparer.OrdinalIgnoreCase))
            .Select(p => p.Key)
            .Order()
            .ToList();
    }
}

/// <summary>
/// A staff working contact point reads as the staff person's own primary work
/// phone or email - or, when they have no work email recorded, whatever the
/// LifeCycle record still carries - and is never entered separately.
/// </summary>
/// <remarks>
/// Match `Reaches` and `Applies` in the workflow SQL that writes the same
/// rule back to LifeCycle.
/// </remarks>
public static class StaffWorkContactRules
{
    /// <summary>
    /// The contact point the rule governs: a current staff person the
    /// requirement reaches, who holds no record at all that keeps the point -
    /// a point a pre-consolidation import wrote is what the record answers
    /// for, as it holds what is known rather than what no longer applies.
    /// </summary>
    public static bool Applies(bool holdsKey, UserType kind, bool current, bool readsRecordContact)
    {
        // All four conditions must hold; holding a record that reads the contact point hands the
        // point to that record.
        return holdsKey && kind == UserType.Staff && current && !readsRecordContact;
    }

    public static bool Reaches(bool allStaffKey, bool managerKey, int? managerId, int personId)
    {
        // A manager key reaches only the person whose id equals managerId; a null managerId never
        // matches.
        return allStaffKey || (managerKey && managerId == personId);
    }

    /// <summary>
    /// The phone number recorded for a work contact: the person's primary work
    /// phone, or, with none, their first work phone in display order.
    /// </summary>
    public static string? Phone(IEnumerable<PhoneNumber> phones)
    {
        // Primary sorts first because true orders above false; among equals, lower DisplayOrder
        // wins. Blank numbers are skipped before sorting.
        return phones
            .Where(p => p.Type == Raldalio.Core.Enums.PhoneNumberType.Work
                && !string.IsNullOrWhiteSpace(p.Number))
            .OrderByDescending(p => p.IsPrimary)
            .ThenBy(p => p.DisplayOrder)
            .Select(p => p.Number.Trim())
            .FirstOrDefault();
    }

    public static string? Email(IEnumerable<EmailAddress> emails, string? legacyWorkEmail)
    {
        var email = emails
            .Where(e => e.Type == Raldalio.Core.Enums.EmailAddressType.Work
                && !string.IsNullOrWhiteSpace(e.Email))
            .OrderByDescending(e => e.IsPrimary)
            .ThenBy(e => e.DisplayOrder)
            .Select(e => e.Email.Trim())
            .FirstOrDefault();
        // The legacy value is used only when no usable work email exists, and whitespace-only
        // legacy text counts as none.
        return email ?? (string.IsNullOrWhiteSpace(legacyWorkEmail) ? null : legacyWorkEmail.Trim());
    }
}
