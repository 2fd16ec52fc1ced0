using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Profile;

/// <summary>One person in the client's network. EditScope is the editor scope key for this contact.</summary>
public sealed record NetworkRow(int Id, string Relationship, bool IsEmergency, bool IsPrimary, bool HasEpa, string MetaExtra, string Name, IReadOnlyList<ContactFact> Facts)
{
    public string EditScope => $"contact:{Id}";
    /// <summary>
    /// Only the first matching fact counts, so when a contact has several phone labels the one
    /// listed first in Facts wins. Label matching is exact and case-sensitive.
    /// </summary>
    public string? Phone => Facts.FirstOrDefault(f => f.Label is "Mobile" or "Phone" or "Work" or "Home")?.Value;
    public bool HasPhone => Phone is not null;
    /// <summary>
    /// Only a fact labelled exactly "Email" counts; null when none exists.
    /// </summary>
    public string? Email => Facts.FirstOrDefault(f => f.Label == "Email")?.Value;
    public bool HasEmailFact => Email is not null;
    public bool HasMultipleFacts => Facts.Count > 1;
    /// <summary>Copy text for the contact row — relationship, name, then every labelled fact.</summary>
    public string CopyPayload => Relationship + " — " + Name + string.Concat(Facts.Select(f => "\n" + f.Label + ": " + f.Value));
}
