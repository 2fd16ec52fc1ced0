using Raldalio.Application.DTOs.Access;
using Raldalio.Client.People;

namespace EvtaRel.UI.Admin;

/// <summary>
/// One row of the device-sessions queue, built up front so sorting and filtering work on strings
/// the page is already showing. <c>LastSeenSort</c> is the ticks of the instant the "N ago"
/// label was computed from, so sorting follows the real time rather than the label.
/// </summary>
public sealed record SessionRow(Guid Id, int UserId, string Person, string Role, string Device,
    string DeviceId, string Platform, string AppVersion, string LastIp, string Status, string Reason,
    bool IsOnline, bool IsActive, bool IsRevoked, string LastSeen, long LastSeenSort,
    double MinutesSinceSeen, AccessMobileSessionDto Source)
{
    /// <summary>
    /// What the per-row control says, and therefore what it puts in the confirmation question.
    /// One word, because the same control is shown on a device that is still signed in and on one
    /// that has already been revoked — and those are very different things to be about to do.
    /// </summary>
    public const string EndLabel = "Sign out";

    /// <summary>
    /// What the table shows: Online, or the session's status, rather than calling an idle session
    /// "Offline" — an admin has no way of knowing the device is off somewhere; the session may
    /// simply not have pinged lately. Online wins over Active.
    /// </summary>
    public string Badge => IsOnline ? "Online" : Status;

    /// <summary>
    /// How many sessions the person has had on this device in the last 30 days. Defaulted to
    /// one so a row built or cloned outside <see cref="OnePerDevice"/> cannot claim a session
    /// that never happened.
    /// </summary>
    public int SessionsIn30Days { get; init; } = 1;

    /// <summary>
    /// The count as words under the device, or null for one — most devices, on most days,
    /// have had exactly one session, and "1 session in 30 days" on every row says nothing.
    /// </summary>
    public string? SessionsLine => SessionsIn30Days > 1
        ? $"{SessionsIn30Days} sessions in 30 days" : null;

    /// <summary>
    /// True for a turn the person actually took. A device that has only renewed its token shows
    /// here as <c>Unknown</c>, since it has recorded no platform of its own — and the queue
    /// counts turns, so that device has had none. Better a dash than a claim.
    /// </summary>
    public bool IsListed => Channel != "Unknown";

    /// <summary>
    /// What counts as the same turn: a person's registration of one device. A second token on
    /// a phone login writes the first token's row and so never opens a new one — it is the
    /// same turn, and shows as one row.
    /// </summary>
    public string DeviceKey => $"{UserId}|{Channel}|{DeviceId}";

    /// <summary>
    /// The person's current turn on each device, with <see cref="SessionsIn30Days"/> on it.
    /// Needs the whole window of rows — the count is over the window, not over the page.
    /// Where there is no previous turn to refer to, the turn that is there now is the only one.
    /// </summary>
    /// <remarks>
    /// Active sorts ahead of done: a device that was revoked in March must not be left showing
    /// itself ahead of one that is signed in today.
    /// </remarks>
    public static List<SessionRow> OnePerDevice(IEnumerable<SessionRow> rows) =>
        rows.Where(r => r.IsListed).GroupBy(r => r.DeviceKey)
            .Select(g => g.OrderByDescending(r => r.IsActive)
                .ThenByDescending(r => r.LastSeenSort).First() with
            {
                SessionsIn30Days = g.Count()
            })
            .ToList();

    /// <summary>
    /// The queue's lead column: green for one that is online, neutral for one still signed in
    /// but idle, amber for one that was revoked, muted for one that expired or was signed out.
    /// The tone mapper turns this into the badge's colour, so the queue applies no rule of its own.
    /// </summary>
    public string StatusTone => IsRevoked ? "warn" : (IsOnline ? "good" : (IsActive ? "neutral" : "muted"));

    /// <summary>
    /// What the person's roles are doing for them, as IDs the chip view reads against
    /// the shared team lookup, plus the top band so a team-managed person and a
    /// system administrator are told apart. Parsed here rather than in the view so a
    /// sort or a filter can use it without re-parsing a comma string per comparison.
    /// </summary>
    public int[] TeamIds => AccessTeams.Of(Source.TeamIds, Source.TeamId);

    /// <summary>
    /// Derived from the role rank on each read rather than stored, so it follows whatever rank the
    /// source row carries.
    /// </summary>
    public AuthorityBand Band => AuthorityBandRules.ForRank(Source.RoleRank);

    /// <summary>
    /// The status of a turn that is no longer running, as the user page says it — which is
    /// deliberately not the same list as the lead badge. A revoked turn reads "Revoked";
    /// anything else reads as its status.
    /// </summary>
    public string DeadWord => IsRevoked ? "Revoked" : Status;

    /// <summary>What the person signed in from — what their key is made of. Shown on the
    /// row, on the detail page, and read by the chip view's platform strip.</summary>
    public string Channel => Source.Channel ?? "Unknown";

    /// <summary>
    /// An exact, case-sensitive match on the channel string; any other spelling counts as not
    /// desktop.
    /// </summary>
    public bool IsDesktop => Channel == "Desktop";

    /// <summary>
    /// Builds a row from one session record. Pass the same now to every row in a batch, so all the
    /// relative labels and minute counts are measured from a single instant. For example, a device
    /// last seen 90 minutes before now gets MinutesSinceSeen 90 and the label "1 hours ago".
    /// </summary>
    public static SessionRow From(AccessMobileSessionDto d, DateTime now)
    {
        // Clamped at zero so a last-seen time later than now (clock skew between server and
        // device) reads "Just now" instead of a negative number of minutes.
        double minutes = Math.Max(0, (now - d.LastSeenAt).TotalMinutes);
        // Only codes 1 to 3 have their own word; code 0 and any code not listed here both read
        // "Active".
        string status = d.Status switch { 1 => "Revoked", 2 => "Expired", 3 => "Signed out", _ => "Active" };
        // Only a revoked session carries a reason. Expired and signed-out rows keep an empty
        // string, so the reason line stays blank for them.
        var reason = d.Status == 1 ? RevokeReasons.Word(d.RevokeReason) : "";
        // Empty rather than "by (System)" when it wasn't an admin, so the line can say nothing,
        // and the line itself reads "… · by Jane Doe" instead of "… by Jane Doe".
        if (reason.Length > 0 && !string.IsNullOrWhiteSpace(d.RevokedByName))
        {
            // Added only when there is already a reason word, so a name never appears on its own
            // without the reason it explains.
            reason += " · by " + d.RevokedByName;
        }
        // Blank platform/OS omitted rather than leaving a trailing space — an iPhone with no
        // recorded OS version just reads "iphone", which is the honest form.
        var platform = string.Join(" ", new[] { d.Platform, d.OsVersion }
            .Where(p => !string.IsNullOrWhiteSpace(p)));

        // Every text field gets a fallback here ("Unknown person", "Unknown", or the identifier
        // for a nameless device). Sorting and filtering then never meet a null or blank cell.
        // Online is also gated on status 0, so a revoked or expired session the server still
        // reports as online shows its status, not "Online".
        return new SessionRow(
            d.Id, d.UserId,
            string.IsNullOrWhiteSpace(d.UserFullName) ? "Unknown person" : d.UserFullName,
            d.RoleName,
            string.IsNullOrWhiteSpace(d.DeviceName) ? d.DeviceIdentifier : d.DeviceName,
            d.DeviceIdentifier,
            platform.Length == 0 ? "Unknown" : platform,
            string.IsNullOrWhiteSpace(d.AppVersion) ? "Unknown" : d.AppVersion,
            string.IsNullOrWhiteSpace(d.LastIpAddress) ? "Unknown" : d.LastIpAddress,
            status, reason,
            IsOnline: d.IsOnline && d.Status == 0,
            IsActive: d.Status == 0,
            IsRevoked: d.Status == 1,
            LastSeen: Relative(minutes, d.LastSeenAt),
            LastSeenSort: d.LastSeenAt.Ticks,
            MinutesSinceSeen: minutes,
            Source: d);
    }

    /// <summary>
    /// A device's ping goes every few minutes while the app is open, so minutes are the
    /// finest granularity shown. Past a week it says when, not how many — "14 days ago"
    /// tells an auditor nothing, the date does.
    /// </summary>
    static string Relative(double minutes, DateTime at) => minutes switch
    {
        < 1 => "Just now",
        < 60 => $"{(int)minutes} min ago",
        < 1440 => $"{(int)(minutes / 60)} hours ago",
        < 2880 => "Yesterday",
        < 10_080 => $"{(int)(minutes / 1440)} days ago",
        _ => Raldalio.Core.Time.NzStamp.ToStamp(at, "d MMM yyyy")
    };
}
