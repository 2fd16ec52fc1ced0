using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Client.ValraNix;

/// <summary>What each organisation card on the list says.</summary>
/// <remarks>
///     Every fact a card states was read from the record: the kind of work, the count of
///     Raldalio parts on and their names, whether it is the ValraNix one, the standing, the
///     date of the last change, and the accounts that are signed in. Nothing is a guess
///     about the organisation, so anything that reads as one would mislead.
/// </remarks>
public static class OrganisationListRules
{
    /// <summary>The kind of work an organisation runs, as the card and the quick find agree on</summary>
    /// <remarks>
    ///     A rostering-only company never has a policy expiring or a person without
    ///     training, so the card says which kind each organisation is.
    /// </remarks>
    public const string Services = "Services";

    /// <summary>
    /// The kind of work for an organisation that runs rostering only, shared by the card and the
    /// quick find.
    /// </summary>
    public const string RosteringOnly = "Rostering only";

    /// <summary>The standing words, shared so a test holds them</summary>
    public const string Active = "Active";

    /// <summary>
    /// The word for a suspended organisation, kept alongside Active so a test can hold both.
    /// </summary>
    public const string Suspended = "Suspended";

    /// <summary>What the card says where the record holds no change at all</summary>
    /// <remarks>
    ///     Words for what is true, not a date: a date carried from the tenant's own creation would print the day it
    ///     was set up as though
    ///     someone had last acted on it then, and an invented change would print over the truth.
    /// </remarks>
    public const string NoChange = "None since set-up";

    /// <summary>The line describing the whole list</summary>
    public const string Meta = "Every organisation on Raldalio, and the parts of Raldalio each one has";

    /// <summary>The type of work: "Services" or "Rostering only" (not "services" or "rostering")</summary>
    public static string KindOfWork(bool services) => services ? Services : RosteringOnly;

    /// <summary>How many of the offered parts are on, in the right order to read ("4 of 5")</summary>
    public static string ModulesOn(int on, int offered) => $"{on} of {offered}";

    /// <summary>The standing in words (not the enum's name, which is not a sentence)</summary>
    public static string Status(TenantStatus status) => status switch
    {
        TenantStatus.Active => Active,
        TenantStatus.Suspended => Suspended,
        TenantStatus.Provisioning => "Being set up",
        TenantStatus.Archived => "Archived",
        _ => status.ToString(),
    };

    /// <summary>The dot's colour: green where it runs, red where it is stopped, grey while its standing is in doubt.</summary>
    public static string StatusTone(TenantStatus status) => status switch
    {
        TenantStatus.Active => "good",
        TenantStatus.Suspended => "bad",
        _ => "muted",
    };

    /// <summary>The last change as words, or "None since set-up" where there is none</summary>
    public static string LastChange(string? words)
        => string.IsNullOrWhiteSpace(words) ? NoChange : words.Trim();

    /// <summary>The set-up date as the card shows it (14 Jun 2026).</summary>
    public static string SetUp(DateTime createdAtUtc)
        => NzClock.ToNz(createdAtUtc).ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>How many of an organisation's accounts are signed in</summary>
    public static string SignedIn(int accounts)
        => accounts.ToString(NzCulture.Nz);

    /// <summary>
    ///     Where an organisation is found by name from another screen: the list page,
    ///     opened with its quick find filled in with the name.
    /// </summary>
    /// <remarks>
    ///     How ValraNix reaches an organisation that is not one of its own.
    /// </remarks>
    public static string FindAddress(string name) => "/organisations?find=" + Uri.EscapeDataString(name);

    /// <summary>The same page, opened on the one organisation rather than searched for</summary>
    /// <remarks>The organisation is named in the address by its id.</remarks>
    public static string OpenAddress(Guid tenantId) => $"/organisations?org={tenantId:D}";
}
