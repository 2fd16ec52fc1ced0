/*
 * Turns one pairing of an agency invoice line with a roster shift into a row for display. The
 * constructor works out, from the match and the given time, whether the row can change the shift,
 * add a shift, or must wait because a side has not ended; all three ask AgencyInvoiceRules about
 * the end times. Resolution starts at its default and is set later from inside the assembly. Every
 * label property checks Resolution first and falls back to the match state. So a decision, once
 * recorded, replaces the state's wording, tone and result sentence.
 */
using System.Linq;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

// One invoice line against one roster shift, the agency's times, ours, and what has been decided
// about them.
public sealed class AgencyRosterRow
{
    internal AgencyRosterRow(string id, AgencyMatchRow match, System.DateTime now)
    {
        Id      = id;
        Match   = match;

        // Changing the shift needs a differing match with both a shift and a line. The line must
        // not be invoice-only, and the rules must allow the change given both end times against
        // the given time.
        CanChange = match is not null
            && match.Differs
            && match.Shift is { } shift && match.Line is { } line
            && match.State != AgencyLineState.InvoiceOnly
            && AgencyInvoiceRules.MayChange(agencyShift: true, shift.End, line.End, now);
        // Adding applies only to invoice-only lines, and only when the rules accept the line's end
        // against the given time.
        CanAdd = match is not null
            && match.State == AgencyLineState.InvoiceOnly
            && match.Line is { } add
            && AgencyInvoiceRules.MayAdd(add.End, now);
        // A difference that cannot be corrected now because one of the two sides has not ended yet.
        NotEnded = match is not null
            && match.Differs
            && match.Line is { } closing
            && !CanChange
            && !CanAdd
            && (closing.End > now || (match.Shift is { } closed && closed.End > now));
    }

    public string Id { get; }
    public AgencyMatchRow Match { get; }

    public bool IsLine => Match.Line is not null;
    /// <summary>
    /// A matched row never counts as open. A differing row stays open until Resolution is set to
    /// something other than Open.
    /// </summary>
    public bool Open => Match.Differs && Resolution == AgencyLineResolution.Open;
    /// <summary>
    /// Uses the invoice line's start and falls back to the shift's start, so at least one of the
    /// two sides must be present.
    /// </summary>
    public string Day => AgencyInvoiceRules.Day(Match.Line?.Start ?? Match.Shift!.Start);
    public AgencyLineResolution Resolution { get; internal set; }
    public bool CanChange { get; }
    public bool CanAdd { get; }
    public bool NotEnded { get; }

    /// <summary>
    /// Any unresolved row whose state is not listed, including Missed, falls through to "Rostered,
    /// not invoiced".
    /// </summary>
    public string Pill => Resolution switch
    {
        AgencyLineResolution.Changed    => "✓ Shift changed on save",
        AgencyLineResolution.Added      => "✓ Added on save",
        AgencyLineResolution.Accepted   => "✓ Accepted",
        AgencyLineResolution.Left       => "Left for the next invoice",
        _ => Match.State switch
        {
            AgencyLineState.Matched    => "✓ Matched",
            AgencyLineState.TimesDiffer => "▲ Times differ",
            AgencyLineState.DayDiffers => "▲ Different day",
            AgencyLineState.InvoiceOnly => "▲ Not on the roster",
            AgencyLineState.Duplicate => "Possible duplicate",
            _                          => "Rostered, not invoiced",
        },
    };

    /// <summary>
    /// Uses the same order as Pill: any decision except Left is "ok". When undecided, Duplicate is
    /// "bad", Missed is "none" and every other unlisted state is "warn".
    /// </summary>
    public string Tone => Resolution switch
    {
        AgencyLineResolution.Changed or AgencyLineResolution.Added or AgencyLineResolution.Accepted => "ok",
        AgencyLineResolution.Left => "none",
        _ => Match.State switch
        {
            AgencyLineState.Matched    => "ok",
            AgencyLineState.Duplicate => "bad",
            AgencyLineState.Missed     => "none",
            _                          => "warn",
        },
    };

    /// <summary>
    /// The day is prefixed only for DayDiffers, so the day appears beside the times only when the
    /// days disagree.
    /// </summary>
    public string? InvoiceTimes => Match.Line is not { } line
        ? null
        : (Match.State == AgencyLineState.DayDiffers ? AgencyInvoiceRules.Day(line.Start) + " · " : string.Empty)
          + AgencyInvoiceRules.Times(line.Start, line.End);

    /// <summary>
    /// Null parts are dropped before joining. A line with no sleepover and no person shows its
    /// hours alone.
    /// </summary>
    public string? InvoiceMeta => Match.Line is not { } line
        ? null
        : string.Join(" · ", new[] { AgencyInvoiceRules.Hours(line.Hours), line.Sleepover ? "overnight with a sleepover" : null, line.Person }
          .Where(x => x is not null));

    /// <summary>
    /// Unlike InvoiceTimes this never returns null. A missing shift shows fixed text instead.
    /// </summary>
    public string RosterTimes => Match.Shift is not { } shift
        ? "Nothing rostered"
        : (Match.State == AgencyLineState.DayDiffers ? AgencyInvoiceRules.Day(shift.Start) + " · " : string.Empty)
          + AgencyInvoiceRules.Times(shift.Start, shift.End);

    public string? RosterMeta => Match.Shift is not { } shift
        ? null
        : AgencyInvoiceRules.Hours(shift.Hours) + " · " + AgencyInvoiceRules.ShiftName(shift);

    /// <summary>
    /// Changed and Added produce a sentence only when a line exists. Otherwise they fall through to
    /// null, as Open does.
    /// </summary>
    public string? Result => Resolution switch
    {
        AgencyLineResolution.Changed when Match.Line is { } line =>
            $"The shift becomes {AgencyInvoiceRules.Day(line.Start)}, {AgencyInvoiceRules.Times(line.Start, line.End)} on save.",
        AgencyLineResolution.Added when Match.Line is { } line =>
            $"A shift is added for {AgencyInvoiceRules.Day(line.Start)}, {AgencyInvoiceRules.Times(line.Start, line.End)} on save.",
        AgencyLineResolution.Accepted => "Accepted as it is, under the invoice's note.",
        AgencyLineResolution.Left     => "Left as it is, for the next invoice.",
        _                             => null,
    };
}
