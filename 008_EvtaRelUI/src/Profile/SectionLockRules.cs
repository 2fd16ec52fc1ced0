namespace EvtaRel.UI.Profile;

/// <summary>
/// How the request-gated sections say, on their own tab or their own card, that they are locked.
/// <para>
/// The answer is about the section, not about the profile, so these take section keys and read their
/// lock out of the bundle.
/// </para>
/// </summary>
public static partial class SectionLockRules
{
    /// <summary>A reason-gated section shows no button to press, only this, because the act of asking is the reason.</summary>
    public const string ReasonCardTitle = "Give a reason to see this card";

    /// <summary>
    /// One section is treated as a set of one, so a tile and a multi-section tab reach their phase
    /// by the same rule.
    /// </summary>
    public static SectionLockPhase Phase(string sectionKey, SectionRequests requests) =>
        Phase(new[] { sectionKey }, requests);

    /// <summary>
    /// The open request holds these sections (waiting) or others (waiting on another request);
    /// with none open, a refusal that named any of them reads declined, and the rest can be asked.
    /// </summary>
    public static SectionLockPhase Phase(IReadOnlyCollection<string> sectionKeys, SectionRequests requests) =>
        requests.Pending is { } pending
            ? (sectionKeys.Any(pending.SectionKeys.Contains) ? SectionLockPhase.Waiting : SectionLockPhase.WaitingOther)
            : requests.Declined is { } refused && sectionKeys.Any(refused.SectionKeys.Contains)
                ? SectionLockPhase.Declined
                : SectionLockPhase.Ask;

    /// <summary>Whether any of these sections is gated on a reason rather than an approval.</summary>
    public static bool OnReason(IReadOnlyCollection<string> sectionKeys, SectionRequests requests) =>
        requests is not null && sectionKeys.Any(requests.ReasonLocked.Contains);

    /// <summary>
    /// The clause saying why the person is outside what you may see, read from the first of the
    /// sections that gives a scope, so a caller passes every section a record is gated on and not
    /// just the one it opened.
    /// </summary>
    public static string OwnPeopleLine(IReadOnlyCollection<string> sectionKeys, string personFirst, SectionRequests requests)
    {
        // The first section that has a scope wins, in the order the caller passes the keys; when
        // none has one, the plain "led" wording is used, so an unknown scope also falls back to
        // it.
        var scope = sectionKeys.Select(k => requests.OwnPeople.GetValueOrDefault(k)).FirstOrDefault(r => r is not null) ?? "led";
        return scope switch
        {
            "below" => personFirst + " is not in a team you lead or one below it.",
            "rank" => "You do not outrank " + personFirst + ".",
            _ => personFirst + " is not in a team you lead.",
        };
    }

    /// <summary>
    /// "services", "funding and appointments"; a record can be locked on more than one, and the tab
    /// and card that say so name both, because approving one and being refused again is what would
    /// otherwise happen, and never said until the second refusal.
    /// </summary>
    public static string Names(IEnumerable<string> sectionKeys, SectionRequests requests)
    {
        // A key with no label falls back to the key itself. Duplicates are dropped after
        // labelling, so two keys that share a label are named once; for example "services",
        // "funding", "appointments" becomes "services, funding and appointments".
        var labels = sectionKeys.Select(k => requests.Labels.GetValueOrDefault(k) ?? k)
            .Distinct().ToList();
        // No serial comma is used. One label stands alone, and an empty list gives an empty
        // string.
        return labels.Count > 1
            ? string.Join(", ", labels.Take(labels.Count - 1)) + " and " + labels[labels.Count - 1]
            : labels.FirstOrDefault() ?? string.Empty;
    }

    // Every tab and card describing someone else's gated section names whichever one is being held,
    // so it cannot say "his services are waiting" over his funding.
    private static string WaitingElsewhere(string personFirst, SectionRequests requests) =>
        $"Your request for {personFirst}'s {Names(requests.Pending.SectionKeys, requests)} is waiting on {requests.Pending.ToName}";

    /// <summary>
    /// Shown only while a request for other sections is open; the single pending request has to be
    /// withdrawn before these sections can be asked for.
    /// </summary>
    private static string WithdrawToAsk(IReadOnlyCollection<string> sectionKeys, SectionRequests requests) =>
        $"Sent {Day(requests.Pending.SentOn)}. Withdraw it to ask for {Names(sectionKeys, requests)} as well.";

    // -- the locked tab ---------------------------------------------------------

    public static string TabTitle(SectionLockPhase phase, string personFirst, string tabLabel, SectionRequests requests) => phase switch
    {
        SectionLockPhase.Waiting => "Access requested · waiting on " + requests.Pending.ToName,
        SectionLockPhase.WaitingOther => WaitingElsewhere(personFirst, requests),
        SectionLockPhase.Declined => $"Your request for {personFirst}'s {tabLabel.ToLowerInvariant()} was declined",
        _ => "Request access to " + personFirst + "'s " + tabLabel.ToLowerInvariant(),
    };

    /// <summary>
    /// Only the ask phase adds who approves; the waiting phases restate the scope clause, because
    /// the open request already names its approver elsewhere.
    /// </summary>
    public static string TabSubline(SectionLockPhase phase, IReadOnlyCollection<string> sectionKeys, string personFirst, SectionRequests requests) => phase switch
    {
        SectionLockPhase.Declined => requests.Declined.ByName + " declined it on " + Day(requests.Declined.On) + ". You can ask again.",
        SectionLockPhase.WaitingOther => WithdrawToAsk(sectionKeys, requests),
        SectionLockPhase.Ask => OwnPeopleLine(sectionKeys, personFirst, requests) + " Someone who decides requests approves this.",
        _ => OwnPeopleLine(sectionKeys, personFirst, requests),
    };

    /// <summary>
    /// What the tab says while a request is open: it names who actually holds the request and when it
    /// was sent.
    /// </summary>
    public static string TabPendingLine(SectionRequests.Waiting sent) =>
        $"Sent to {sent.ToName} on {Day(sent.SentOn)}, {Lower(Raldalio.Core.AccessRequestRules.OnceApproved(sent.Days))}. It opens here when they say yes.";

    // -- the locked card, same lock shown a second way --------------------------

    public static string CardTitle(SectionLockPhase phase, string personFirst, SectionRequests requests) => phase switch
    {
        SectionLockPhase.Waiting => "Access requested · waiting on " + requests.Pending.ToName,
        SectionLockPhase.WaitingOther => WaitingElsewhere(personFirst, requests),
        SectionLockPhase.Declined => "Your request was declined",
        _ => "Request access to see this card",
    };

    /// <summary>
    /// Null in the ask phase lets the card show the title alone, because the request button already
    /// says what asking does.
    /// </summary>
    public static string? CardSubline(SectionLockPhase phase, IReadOnlyCollection<string> sectionKeys, SectionRequests requests) => phase switch
    {
        SectionLockPhase.Waiting => $"Sent {Day(requests.Pending.SentOn)}. {Raldalio.Core.AccessRequestRules.OnceApproved(requests.Pending.Days)}.",
        SectionLockPhase.WaitingOther => WithdrawToAsk(sectionKeys, requests),
        SectionLockPhase.Declined => requests.Declined.ByName + " declined it on " + Day(requests.Declined.On) + ".",
        _ => null,
    };

    /// <summary>Which of these sections are on request.</summary>
    public static IReadOnlyList<string> Locked(IReadOnlySet<string> onRequest, params string[] sections) =>
        sections.Where(onRequest.Contains).ToList();

    /// <summary>
    /// The section a given source's tile counts against: "Shifts" counts against appointments,
    /// because rostering another person's shift times is appointments.
    /// </summary>
    public static string TileSection(string source) => source switch
    {
        "Services" => "services",
        "Funding" => "funding",
        "Shifts" => "appointments",
        "Plan" => "plans",
        "Information" => "information",
        _ => string.Empty,
    };

    /// <summary>
    /// With no bundle the tile always reads "Locked". A section waiting on a different request also
    /// reads "Locked", and only its line under the word says another request is waiting.
    /// </summary>
    public static string TileWord(string section, SectionRequests? requests) =>
        requests is null ? "Locked" : Phase(section, requests) switch
        {
            SectionLockPhase.Waiting => "Requested",
            SectionLockPhase.Declined => "Declined",
            _ => "Locked",
        };

    /// <summary>Whether the tile offers the ask inline, or only says it is locked.</summary>
    public static bool TileAsks(string section, SectionRequests? requests, string? viewingAs) =>
        requests is not null && viewingAs is not { Length: > 0 }
        && (OnReason([section], requests)
            || Phase(section, requests) is SectionLockPhase.Ask or SectionLockPhase.Declined);

    /// <summary>A reason-gated section is never asked for directly; the tile offers to open it with a reason.</summary>
    public static string TileAskLabel(string section, SectionRequests requests) =>
        OnReason([section], requests) ? "Open with a reason" : requests is not null && Phase(section, requests) == SectionLockPhase.Declined ? "Ask again" : "Request access";

    /// <summary>The short line under the tile word, or null when there is nothing to add.</summary>
    public static string? TileLine(string section, SectionRequests? requests) =>
        requests is null || OnReason([section], requests) ? null : Phase(section, requests) switch
        {
            SectionLockPhase.Waiting => "Waiting on " + requests.Pending.ToName,
            SectionLockPhase.WaitingOther => "Another request is waiting",
            _ => null,
        };

    /// <summary>
    /// Shown in place of the ask when the tile refuses it because a non-empty viewing-as name is
    /// set.
    /// </summary>
    public static string RefusedLine(string viewingAs) =>
        "You are viewing as " + viewingAs + ". A request can only be sent as yourself.";

    /// <summary>
    /// Only the first character is lowered, so a clause from the core rules can run on after a
    /// comma; an empty clause is passed through as is.
    /// </summary>
    private static string Lower(string s) => s.Length is 0 ? s : char.ToLowerInvariant(s[0]) + s[1..];

    /// <summary>
    /// Every date in this wording is day and short month, with no year, as stamped by the shared
    /// time helper.
    /// </summary>
    private static string Day(DateTime at) => Raldalio.Core.Time.NzStamp.ToStamp(at, "d MMM");
}
