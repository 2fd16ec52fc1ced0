using Raldalio.Application.Interfaces;
using Raldalio.Core.Audit;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile;

/// <summary>
/// One row of the plain-English history, as the page holds it.
/// </summary>
/// <remarks>
/// Where the entry is withheld, the text says so, never why.
/// </remarks>
public sealed class PersonHistoryRow
{
    private readonly PersonHistoryEntryDto _entry;
    private readonly DateTime _at;
    private readonly int? _readerId;

    /// <summary>
    /// With no reader id, About and By never say "You".
    /// </summary>
    public PersonHistoryRow(PersonHistoryEntryDto entry, int? readerId = null)
    {
        _entry = entry;
        _readerId = readerId;
        // Converted once here, so Stamp, Ago and OccurredAt all read the same New Zealand time.
        _at = NzClock.ToNz(entry.OccurredAt);
    }

    /// <summary>The entry's id.</summary>
    public string Id => _entry.Id;

    public DateTime OccurredAt => _at;

    /// <summary>Date plus time.</summary>
    public string Stamp => _at.ToString("d MMM yy HH:mm");

    /// <summary>"2h ago" / "3d ago" — how it reads in a list.</summary>
    public string Ago => AuditEntryRules.Ago(NzClock.Now - _at);

    public HistorySource Source => _entry.Source;

    /// <summary>The plain-English log it belongs to.</summary>
    public string Log => PersonHistoryRules.Label(_entry.Source);

    /// <summary>
    /// Where it happened, in the reader's words.
    /// </summary>
    public string? Where => _entry.Where;

    /// <summary>A note on where it happened. Empty when there is none.</summary>
    public string WhereNote => _entry.WhereNote ?? string.Empty;

    /// <summary>The attempt's outcome.</summary>
    public AuditOutcome Outcome => _entry.Outcome;

    /// <summary>
    /// Decided from the outcome alone, not from whether any value is shown.
    /// </summary>
    public bool IsChange => AuditEntryRules.IsChange(_entry.Outcome);

    /// <summary>The sentence, before the outcome and any detail are said.</summary>
    public string What => _entry.What;

    /// <summary>The plain-English word for how it went.</summary>
    public string OutcomeWord => AuditLogRules.WordFor(_entry.Outcome);

    /// <summary>
    /// An outcome whose word is empty adds nothing to Sentence.
    /// </summary>
    public bool HasOutcomeWord => OutcomeWord.Length > 0;

    /// <summary>Lower-case key, for the outcome badge's class hook.</summary>
    public string OutcomeKey => _entry.Outcome switch
    {
        AuditOutcome.Failed => "failed",
        AuditOutcome.Refused => "refused",
        AuditOutcome.Abandoned => "abandoned",
        _ => "succeeded"
    };

    /// <summary>
    /// The dependent line — the stated reason, or the withheld words, or the
    /// value "from X to Y". Empty when <see cref="What"/> says it all.
    /// </summary>
    public string SubLine
    {
        // Built afresh on each read, so HasSubLine and Sentence both rebuild it.
        get
        {
            // A quiet entry shows only the withheld words and never its reason or values, even
            // when they are set; the wording differs only for a Profile entry whose Where is a
            // contact-detail label.
            if (_entry.IsQuiet)
            {
                return AuditEntryRules.WithheldWords(
                    _entry.Source == HistorySource.Profile
                    && ProfileFieldMap.IsContactDetailLabel(_entry.Where));
            }

            // Order matters: a stated reason wins over any value. A verbatim value is quoted
            // whole, and a change shows "from → to" only when an old value exists, so "a → b"
            // needs both, and "b" alone means there was no old value.
            return !string.IsNullOrWhiteSpace(_entry.Reason) ? _entry.Reason!
                 : string.IsNullOrEmpty(_entry.NewValue) ? string.Empty
                 : _entry.IsVerbatim
                     ? "“" + _entry.NewValue + "”"
                     : string.IsNullOrEmpty(_entry.OldValue)
                         ? _entry.NewValue!
                         : _entry.OldValue + " → " + _entry.NewValue;
        }
    }

    /// <summary>
    /// False for a quiet entry only if its withheld words are empty.
    /// </summary>
    public bool HasSubLine => SubLine.Length > 0;

    /// <summary>True where <see cref="SubLine"/> is quoted verbatim.</summary>
    public bool SubLineIsVerbatim =>
        _entry.IsVerbatim && !_entry.IsQuiet && string.IsNullOrWhiteSpace(_entry.Reason);

    /// <summary>Whose record it touched — "You" where that is the reader.</summary>
    public string About =>
        _readerId is { } id && _entry.AboutUserId == id ? "You"
        : !string.IsNullOrWhiteSpace(_entry.AboutName) ? _entry.AboutName!
        : "—";

    /// <summary>Who did it — "You" where that is the reader.</summary>
    public string By =>
        _readerId is { } id && _entry.PerformedByUserId == id ? "You"
        : !string.IsNullOrWhiteSpace(_entry.PerformedByName) ? _entry.PerformedByName!
        : "The system";

    /// <summary>Their plain-English role. Empty when none is given.</summary>
    public string ByRole => _entry.PerformedByRole ?? string.Empty;

    /// <summary>
    /// The whole thing as one sentence — what a screen reader is handed once,
    /// rather than navigating the visual layout's pieces in turn.
    /// </summary>
    public string Sentence =>
        What +
        (HasOutcomeWord ? " — " + OutcomeWord : string.Empty) +
        (HasSubLine ? ". " + SubLine : string.Empty);
}
