using System.Linq;

namespace Raldalio.Core;

/// <summary>
/// One block of a record that an access code can be gated on: a tab of their profile, the
/// profile itself, or something worked out rather than stored, such as cost. The map lists
/// them and the server opens a record section by section, so a section the server opens is one
/// the map can hide, and the two reference these keys rather than each holding them as text,
/// which is how a renamed key would be left silently unhidden.
/// </summary>
public sealed record RecordSection(
    string Key,
    string Centre,
    string Label,
    string Where,
    IReadOnlyList<string> Keys,
    bool Gateable = true,
    IReadOnlyList<string>? ResidentKeys = null)
{
    /// <summary>
    /// This is never null, so Holds and HoldsOn can call Any on it directly. An empty list means
    /// the section has no residence route.
    /// </summary>
    public IReadOnlyList<string> ResidentOnly => ResidentKeys ?? [];
}

/// <summary>
/// The blocks of a record, once, so the server and the map's record map cannot drift apart on a
/// section's name or on which keys reach it.
///
/// <para>A section is reached by any one of its keys, and a section with resident keys is also
/// reached by those for somebody who lives in a house.</para>
/// </summary>
public static class RecordSections
{
    /// <summary>
    /// The access codes section.
    /// </summary>
    public const string AccessCodes = "accesscodes";

    /// <summary>
    /// The residence section.
    /// </summary>
    public const string Residence = "residence";

    /// <summary>
    /// The medications section.
    /// </summary>
    public const string Medications = "medications";

    /// <summary>
    /// Services, which carries one person's services and claims.
    /// </summary>
    public const string Services = "services";

    /// <summary>
    /// The client's phones, emails and support network.
    /// </summary>
    public const string Contact = "contact";

    /// <summary>
    /// A section by its key, or <c>null</c> when there is none, so the server's check and the
    /// access codes page agree on which key is real.
    /// </summary>
    public static RecordSection? Find(string key)
        => All.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.Ordinal));

    /// <summary>
    /// Whether somebody's access codes hold a section.
    /// </summary>
    public static bool Holds(RecordSection section, IReadOnlySet<string> keys, bool fullAccess)
        => fullAccess || section.Keys.Any(keys.Contains) || section.ResidentOnly.Any(keys.Contains);

    /// <summary>
    /// Whether somebody's access codes hold a section on a particular person.
    /// </summary>
    public static bool HoldsOn(
        RecordSection section, IReadOnlySet<string> keys, bool fullAccess, bool livesInHouse)
        => fullAccess || section.Keys.Any(keys.Contains) || (livesInHouse && section.ResidentOnly.Any(keys.Contains));

    /// <summary>
    /// Whether a section is held, and held only through residence (see <see cref="RecordSection.ResidentOnly"/>).
    /// Full access and the direct keys both rule this out.
    /// </summary>
    public static bool HoldsByResidence(RecordSection section, IReadOnlySet<string> keys, bool fullAccess)
        => !fullAccess && !section.Keys.Any(keys.Contains) && section.ResidentOnly.Any(keys.Contains);

    // The tabs that anybody who can see the client can open share this key.
    private static readonly string[] Client = ["CLIENTS_VIEW_OWN"];

    /// <summary>
    /// This order is the picker order, because Gateable filters it without sorting. Find returns
    /// the first ordinal match, so each Key must be unique here and match the constants above
    /// exactly, case included. A section is held through any one of its Keys. For example,
    /// "services" is held by SERVICE_CLAIMS_VIEW_OWN alone. Resident keys count in Holds for
    /// anybody. HoldsOn counts them only when the person lives in a house, so
    /// CLIENTS_VIEW_RESIDENT_CONTACT_DETAILS opens "contact" on a resident and not on somebody
    /// living elsewhere. Sections that give no Gateable argument take the default true.
    /// </summary>
    public static readonly IReadOnlyList<RecordSection> All =
    [
        new("information", "Client profile", "Information", "Tab", Client),
        new("contact", "Client profile", "Contact details", "Phones, emails and the support network on Information",
            ["CLIENTS_VIEW_CONTACT_DETAILS"], ResidentKeys: ["CLIENTS_VIEW_RESIDENT_CONTACT_DETAILS"]),
        new("accesscodes", "Client profile", "Access codes", "On a meeting place, client and staff", ["CLIENTS_VIEW_ACCESS_CODES"], Gateable: true),
        new("health", "Client profile", "Health & disability", "Tab", Client),
        new("mental", "Client profile", "Mental health", "Card on Health", ["CLIENTS_MENTAL_HEALTH_VIEW"], Gateable: true),
        new("plans", "Client profile", "Goals & plans", "Tab", Client),
        new("reviews", "Client profile", "Client reviews", "Service review card on Information",
            ["CLIENT_REVIEWS_VIEW_OWN", "CLIENT_REVIEWS_VIEW_ALL"], Gateable: true),
        new("notes", "Client profile", "Notes", "Tab", Client),
        new("journals", "Client profile", "Journals", "Caseload feed and a staff member's Journals tab", Client),
        new("documents", "Client profile", "Documents", "Tab", ["DOCUMENTS_VIEW_ALL"], Gateable: true),
        new("history", "Client profile", "History", "Tab", ["CLIENTS_HISTORY_VIEW"], Gateable: true),
        new("residence", "Client profile", "Residence", "House residents and absences", ["RESIDENTIAL_HOUSES_VIEW"]),
        new("medications", "Client profile", "Medications", "House round board", ["MEDICATIONS_VIEW"]),

        // The staff profile's window has the staff members themselves as its records.
        new("hr", "Staff profile", "Human resources", "Tab", ["USERS_VIEW_HR_INFO"], Gateable: true),
        new("bank", "Staff profile", "Bank details", "Card on Payroll", ["USERS_VIEW_BANK_DETAILS"], Gateable: true),
        new("payroll", "Staff profile", "Payroll", "Tab", ["PAYROLL_VIEW_ALL"]),
        new("staffreviews", "Staff profile", "Staff reviews", "Tab", ["STAFF_REVIEWS_VIEW_ALL"]),
        new("staffnotes", "Staff profile", "Staff notes", "Tab", ["STAFF_NOTES_VIEW"]),

        // One person's services and claims, reached by any scope of either.
        new("services", "Funding", "Services & claims", "One person's",
            ["SERVICES_VIEW_OWN", "SERVICES_VIEW_ALL", "SERVICE_CLAIMS_VIEW_OWN", "SERVICE_CLAIMS_VIEW_ALL"], Gateable: true),
        new("funding", "Funding", "Client funding", "One person's", ["SERVICES_FUNDING_VIEW"]),
    ];

    /// <summary>
    /// The sections that have an access code, in picker order, since the ones without have
    /// nothing to decide.
    /// </summary>
    public static IReadOnlyList<RecordSection> Gateable { get; } = All.Where(s => s.Gateable).ToList();
}
