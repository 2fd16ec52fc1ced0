/*
 * Wraps one user audit record for display, turning its raw fields into ready-to-show strings and
 * flags. The constructor converts the occurrence time once with NzClock.ToNz and keeps it. Stamp,
 * OccurredAt and Ago all read that stored value, and Ago measures it against NzClock.Now on every
 * read. Sentence joins What, the outcome word and the sub-line, and adds each optional part only
 * when its Has flag is true.
 */
using System;

using Raldalio.Application.Interfaces;
using Raldalio.Core.Audit;
using Raldalio.Core.Time;

namespace EvtaRel.UI.People;

public sealed class AuditEntryRow
{
    private readonly UserAuditDto _entry;

    private readonly DateTime _at;

    public AuditEntryRow(UserAuditDto entry)
    {
        _entry = entry;
        // Converted here once, so every time-based property shares the same instant instead of
        // converting on each read.
        _at = NzClock.ToNz(entry.OccurredAt);
    }

    public int Id => _entry.Id;

    public int UserId => _entry.UserId;

    /// <summary>
    /// A null TeamIds comes back as an empty array, so callers can enumerate it without a null
    /// check.
    /// </summary>
    public int[] TeamIds => _entry.TeamIds ?? Array.Empty<int>();

    public DateTime OccurredAt => _at;

    public string Stamp => _at.ToString("d MMM yy HH:mm");

    public string Ago => AuditEntryRules.Ago(NzClock.Now - _at);

    public string Person => _entry.UserName;

    public string PersonRef
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_entry.PersonRef))
            {
                // For example, kind "Client" with ref "A12" gives "Client · A12"; a null, empty or
                // whitespace ref gives the kind alone.
                return _entry.PersonKind + " · " + _entry.PersonRef;
            }
            return _entry.PersonKind;
        }
    }

    public string Field => _entry.FieldLabel;

    public string Area => ProfileFieldMap.AreaLabel(_entry.Area);

    public AuditOutcome Outcome => _entry.Outcome;

    public bool IsChange => AuditEntryRules.IsChange(_entry.Outcome);

    public string What => _entry.Description ?? "Changed the record";

    public string OutcomeWord => AuditLogRules.WordFor(_entry.Outcome);

    public bool HasOutcomeWord => OutcomeWord.Length > 0;

    public string OutcomeKey
    {
        get
        {
            string result;
            // Any AuditOutcome value other than Failed, Refused or Abandoned falls to "succeeded".
            switch (_entry.Outcome)
            {
            case AuditOutcome.Failed:
                result = "failed";
                break;
            case AuditOutcome.Refused:
                result = "refused";
                break;
            case AuditOutcome.Abandoned:
                result = "abandoned";
                break;
            default:
                result = "succeeded";
                break;
            }
            return result;
        }
    }

    public string SubLine
    {
        get
        {
            // Checks run in priority order: a quiet entry shows only the withheld wording, then a
            // non-blank reason, then the value change; a null or empty NewValue yields an empty
            // string even when OldValue is set.
            if (_entry.IsQuiet)
            {
                return AuditEntryRules.WithheldWords(ProfileFieldMap.IsContactDetail(_entry.RelatedEntityType));
            }
            if (!string.IsNullOrWhiteSpace(_entry.Reason))
            {
                return _entry.Reason;
            }
            if (string.IsNullOrEmpty(_entry.NewValue))
            {
                return string.Empty;
            }
            // Non-verbatim values show as "old → new", or as the new value alone when there is no
            // old one; verbatim values are wrapped in curly quotes instead.
            if (!_entry.IsVerbatim)
            {
                if (string.IsNullOrEmpty(_entry.OldValue))
                {
                    return _entry.NewValue;
                }
                return _entry.OldValue + " → " + _entry.NewValue;
            }
            return "“" + _entry.NewValue + "”";
        }
    }

    public bool HasSubLine => SubLine.Length > 0;

    public bool SubLineIsVerbatim
    {
        get
        {
            // Repeats SubLine's quiet and reason checks to flag the quoted branch; it does not
            // look at NewValue.
            if (_entry.IsVerbatim && !_entry.IsQuiet)
            {
                return string.IsNullOrWhiteSpace(_entry.Reason);
            }
            return false;
        }
    }

    public string By
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_entry.PerformedByName))
            {
                return _entry.PerformedByName;
            }
            return "The system";
        }
    }

    public string ByRole => _entry.PerformedByRole ?? string.Empty;

    /// <summary>
    /// With What "Changed the record", an outcome word W and sub-line "A → B", this gives "Changed
    /// the record — W. A → B".
    /// </summary>
    public string Sentence => What + (HasOutcomeWord ? " — " + OutcomeWord : string.Empty) + (HasSubLine ? ". " + SubLine : string.Empty);
}
