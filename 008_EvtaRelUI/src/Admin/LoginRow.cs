using Raldalio.Application.DTOs.Access;
using Raldalio.Client.Admin;
using Raldalio.Client.People;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Admin;

/// <summary>One staff account, shaped for a table.</summary>
/// <remarks>
/// Built once from the server's rows, in the page's clock and time zone, so the
/// views sort and format it but never ask what time it is. That is what keeps an
/// account's age and its badge from telling two different stories.
///
/// The server decides the state; this recomputes the age on the client, where the
/// row is rendered, because the clock that decides a colour must be the one the
/// viewer is looking at. <see cref="SignInAgeRules"/>.
/// </remarks>
public sealed partial record LoginRow(
    int UserId,
    string Person,
    string Position,
    string SignInName,
    string Desktop,
    string App,
    string Phones,
    string LastDesktop,
    long LastDesktopSort,
    string LastDesktopTone,
    string Status,
    bool IsTerminated,
    IReadOnlyList<LoginFlag> Flags,
    AccessUserDto Source)
{
    /// <summary>
    /// Flags only; the terminated or held chip appears in Markers, not here.
    /// </summary>
    public string FlagText => string.Join(" · ", Flags.Select(f => f.Text));

    /// <value>
    /// Derived from <see cref="AccessUserDto.RoleRank"/> rather than stored on the
    /// row, so the label and the filter cannot drift apart.
    /// </value>
    public AuthorityBand Band => AuthorityBandRules.ForRank(Source.RoleRank);

    public int[] TeamIds => AccessTeams.Of(Source.TeamIds, Source.TeamId);

    /// <summary>A desktop sign-in held, waiting on someone to release it.</summary>
    public bool IsSignInHeld => Source.SignInHeldSince is not null;

    /// <summary>
    /// The row's flags, led by a chip for a terminated person or for a desktop
    /// sign-in that has been held. Only the held one warns: that is a login
    /// someone is waiting on.
    /// </summary>
    public IReadOnlyList<LoginFlag> MarkerChips =>
        IsTerminated ? [new("Terminated", Warns: false), .. Flags]
            : IsSignInHeld ? [new(HeldStatus, Warns: true), .. Flags]
            : Flags;

    /// <summary>
    /// Comes from the phone-access switch on the source, not from PhoneCount; a person can have
    /// phones listed and still read "Disabled".
    /// </summary>
    public string Phone => Source.PhoneAccess ? "Enabled" : "Disabled";

    public const string HeldStatus = "Held since rehire";

    /// <summary>
    /// A sentinel below every tick count, so rows with no date sort before every real date when
    /// ascending; never format it as a date.
    /// </summary>
    public const long NeverSort = long.MinValue;

    /// <summary>
    /// Converts from UTC before formatting, so the printed day is the local one; a late-evening UTC
    /// time can print as the next day.
    /// </summary>
    public static string HeldOn(DateTime heldSince) =>
        NzStamp.ToStamp(NzClock.FromUtc(heldSince), "d MMM yyyy");

    /// <summary>
    /// The invitation's state as the person lives it. The row's own
    /// <see cref="Status"/> only says who can so much as get in.
    /// </summary>
    public string Account => Source.AccountState switch
    {
        "SetUp"      => AccountSetUp,
        "Waiting"    => AccountInvited,
        "Expired"    => AccountRanOut,
        "NotInvited" => AccountNotSetUp,
        _            => "—",
    };

    public const string AccountSetUp = "Set up";
    public const string AccountInvited = "Invited";
    public const string AccountRanOut = "Invitation ran out";
    public const string AccountNotSetUp = "Not set up";

    /// <summary>When the address must be used by, or when it ran out.</summary>
    public string? AccountSub => Source.InvitationExpiresAt is { } at
        ? (Source.AccountState == "Expired" ? "ran out " : "until ")
          + NzStamp.ToStamp(NzClock.FromUtc(at), "d MMM yyyy")
        : null;

    /// <summary>Kept apart from the sort itself: <see cref="NeverSort"/> is a
    /// sentinel, and rendering it as a date would read as though one had happened.</summary>
    public string LastSent => Source.LastSentAt is { } at
        ? NzStamp.ToStamp(NzClock.FromUtc(at), "d MMM yyyy")
        : "Never";

    /// <summary>
    /// Ticks of the stored UTC value, so the order matches the instant, not the rendered local
    /// date.
    /// </summary>
    public long LastSentSort => Source.LastSentAt is { } at
        ? at.Ticks
        : NeverSort;

    /// <summary>What was sent, and by whom — which is what tells a fresh
    /// invitation from the same one sent again.</summary>
    public string? LastSentSub => Source.LastSentAt is null
        ? null
        : string.Join(" · ", new[] { Source.LastSentWhat, Source.LastSentBy }
              .Where(s => !string.IsNullOrWhiteSpace(s)));

    public string ForClient => Source.ForClient ?? "—";

    /// <summary>
    /// Reads MarkerChips, not Flags, so a terminated or held row shows its chip here even though
    /// From adds no flag for either.
    /// </summary>
    public string Markers => MarkerChips.Count == 0
        ? "—"
        : string.Join(" · ", MarkerChips.Select(f => f.Text));

    /// <summary>A date written the way this Admin writes dates, or "Never".</summary>
    public static string When(DateTime? value) =>
        NzStamp.ToStamp(value, "d MMM yyyy", "Never");

    /// <summary>
    /// Same sentinel as LastSentSort: a missing date sorts first in ascending order and last in
    /// descending order.
    /// </summary>
    public static long WhenSort(DateTime? value) =>
        value is { } t ? t.Ticks : NeverSort;

    /// <summary>Lowercased so the value reads as a word in a sentence; a value
    /// that starts with a digit is kept as it is.</summary>
    public static string InSentence(string value) =>
        value.Length > 0 && char.IsDigit(value[0]) ? value : value.ToLowerInvariant();

    /// <summary>
    /// Zero phones reads "None" rather than "0 of 3"; otherwise e.g. 2 phones against a limit of 3
    /// reads "2 of 3".
    /// </summary>
    public static string PhonesOf(AccessUserDto dto) =>
        dto.PhoneCount == 0 ? "None" : $"{dto.PhoneCount} of {dto.MobileLimit}";

    public static LoginRow From(AccessUserDto dto)
    {
        // Only the test-record flag is ever added here; an ordinary account gets an empty list,
        // and Markers then shows "—".
        var flags = new List<LoginFlag>();
        // Terminated and held-since-rehire have no flag of their own here: the
        // status column already names them. What a test record is is not something
        // the status says, so that one stays.
        if (dto.IsTestUser) flags.Add(new("Test record", false));

        // Trim covers a missing first or last name; when both are empty the sign-in name stands
        // in, so Person is never blank unless Username is.
        var person = $"{dto.FirstName} {dto.LastName}".Trim();
        if (person.Length == 0) person = dto.Username;

        return new(
            UserId:         dto.UserId,
            Person:         person,
            Position:       dto.RoleName,
            SignInName:     dto.Username,
            Desktop:        dto.PCActive ? "Enabled" : "Disabled",
            App:            "Open",
            Phones:         PhonesOf(dto),
            LastDesktop:    When(dto.LastPcLogin),
            LastDesktopSort: WhenSort(dto.LastPcLogin),
            // The tone weighs the sign-in's age together with the account's state
            // and whether the person has left.
            LastDesktopTone: SignInAgeRules.Tone(
                dto.LastPcLogin, dto.PCActive,
                dto.AccountState is null or "SetUp",
                dto.IsTerminated,
                NzClock.Today),
            // Held outranks Active: a held desktop sign-in is one someone is waiting on.
            Status:         dto.IsTerminated ? "Terminated"
                          : dto.SignInHeldSince is not null ? HeldStatus
                          : "Active",
            IsTerminated:   dto.IsTerminated,
            Flags:          flags,
            Source:         dto);
    }
}
