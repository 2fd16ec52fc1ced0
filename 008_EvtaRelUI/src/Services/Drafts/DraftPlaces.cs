namespace EvtaRel.UI.Services.Drafts;

/// <summary>
/// Where a draft's form lives: the profile tab a <see cref="DraftScope"/> section belongs to,
/// and the route that reopens a scope's form.
/// </summary>
public static class DraftPlaces
{
    /// <summary>
    /// The marker prefixed to a section's name when a profile page is asked to reopen its draft.
    /// </summary>
    public const string ProfileOpen = "draft:";

    /// <summary>
    /// The section families that map to a profile tab.
    /// </summary>
    public static IReadOnlyCollection<string> TabbedFamilies => TabOf.Keys;

    public static string? ProfileTab(string section)
    {
        // Only the part before the first colon picks the tab: "payment:12" looks up "payment".
        int colon = section.IndexOf(':');
        string family = colon < 0 ? section : section[..colon];
        return TabOf.TryGetValue(family, out string? tab) ? tab : null;
    }

    /// <summary>
    /// A page that will reach <paramref name="scope"/>'s form.
    /// </summary>
    /// <remarks>
    /// Null when the scope names no page, or when an assessment's client is not known.
    /// </remarks>
    public static string? RouteFor(DraftScope scope, int? assessmentClient = null) =>
        scope switch
        {
            // Notes open by their own section name; every other section carries the marker,
            // and the tab it sits on when it has one.
            DraftScope { ProfileSection: { } section, ProfileUserId: { } id }
                => section.StartsWith("note:", StringComparison.Ordinal)
                    ? $"/people/{id}?open={Uri.EscapeDataString(section)}"
                    : ProfileTab(section) is { } tab
                        ? $"/people/{id}?tab={tab}&open={Uri.EscapeDataString(ProfileOpen + section)}"
                        : $"/people/{id}?open={Uri.EscapeDataString(ProfileOpen + section)}",

            DraftScope { AssessmentId: { } assessment }
                => assessmentClient is { } client ? $"/people/{client}/assessment/{assessment}" : null,

            DraftScope { SupervisionKey: { } key }
                => "/appointments/supervision/" + Uri.EscapeDataString(key),

            DraftScope { FormId: { } form }
                => $"/forms?form={form}",

            _ => null,
        };

    /// <summary>
    /// Keys are compared ordinally, so a family spelt in another case maps to no tab.
    /// </summary>
    private static readonly Dictionary<string, string> TabOf = new(StringComparer.Ordinal)
    {
        ["addtaxiaccount"] = "taxis",
        ["taxiaccount"] = "taxis",
        ["archivetaxiaccount"] = "taxis",
        ["addtaxibooking"] = "taxis",
        ["taxibooking"] = "taxis",
        ["canceltaxibooking"] = "taxis",
        ["payment"] = "funding",
        ["archivepayment"] = "funding",
        ["addcredit"] = "funding",
        ["addclaim"] = "funding",
        ["claim"] = "funding",
        ["deleteclaim"] = "funding",
        ["addplanned"] = "funding",
        ["planned"] = "funding",
        ["purchase"] = "funding",
        ["addadminpct"] = "funding",
        ["deleteadminpct"] = "funding",
        ["adddocument"] = "documents",
        ["document"] = "documents",
        ["deletedocument"] = "documents",
        ["addconsent"] = "information",
        ["consent"] = "information",
        ["withdrawconsent"] = "information",
        ["addnottobesent"] = "information",
        ["endnottobesent"] = "information",
        ["deletenote"] = "notes",
    };
}
