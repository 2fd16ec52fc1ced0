using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Funding;

/// <summary>
/// A shared or individual agency support worker's booked shift. The roster
/// answers "what did the worker work"; it is what an invoice is reconciled
/// against, because the invoice is only what the agency says and the shift
/// is what actually happened.
/// </summary>
/// <param name="Key">Roster row key of the shift</param>
/// <param name="ShiftId">Id of the shift, null when it has none</param>
/// <param name="Start">When the booking starts</param>
/// <param name="End">When the booking ends</param>
/// <param name="InvoicedBy">The carrying agency, null when unassigned</param>
public sealed record AgencyRosterShift(
    string Key,
    int? ShiftId,
    DateTime Start,
    DateTime End,
    string InvoicedBy = null)
{
    /// <summary>The shift length in hours, to two places.</summary>
    public decimal Hours => (decimal)Math.Round((End - Start).TotalHours, 2);
}

/// <summary>
/// One invoice line and its reconciliation. The shift a line stands against
/// is the one that carried its hours; states that found no basis carry
/// Shift null.
/// </summary>
/// <param name="State">How the line stands against the roster</param>
/// <param name="Line">The agency invoice line, null for shifts with no line</param>
/// <param name="Shift">The shift it stands against, null where there is none</param>
/// <param name="DuplicateOf">
/// The shift a line repeats, where the agency billed one shift more than once
/// </param>
public sealed record AgencyMatchRow(
    AgencyLineState State,
    AgencyInvoiceLine Line,
    AgencyRosterShift Shift,
    AgencyRosterShift DuplicateOf = null)
{
    /// <summary>A line that wants correcting before it is paid.</summary>
    public bool Differs => State is AgencyLineState.TimesDiffer
        or AgencyLineState.DifferentDay or AgencyLineState.PossibleDuplicate;
}

/// <summary>
/// An invoice against a roster, worked out. Three pieces beyond the rows
/// the per-file matches give up: the extras pile of shifts that made no
/// invoice line at all, the hours invoiced against the hours rostered, and
/// the duplicates, where the agency billed the same shift more than once.
/// </summary>
/// <param name="Lines">Every invoice line, in line order</param>
/// <param name="Extras">Rostered shifts no invoice line stands against</param>
public sealed record AgencyMatch(
    IReadOnlyList<AgencyMatchRow> Lines,
    IReadOnlyList<AgencyMatchRow> Extras)
{
    /// <summary>Every line that agrees with the roster.</summary>
    public int Matched => Lines.Count(l => l.State == AgencyLineState.Matched);

    /// <summary>Lines that found a shift but not the same hours nor rate.</summary>
    public int Differ => Lines.Count(l =>
        l.State is AgencyLineState.TimesDiffer or AgencyLineState.DifferentDay);

    /// <summary>Lines with no shift under them at all.</summary>
    public int NotOnRoster => Lines.Count(l => l.State == AgencyLineState.NotOnRoster);

    /// <summary>Hours the invoice claims, summed over the rows that carry an invoice line.</summary>
    public decimal InvoicedHours => Lines.Where(l => l.Line is not null)
        .Sum(l => l.Line.Hours);

    /// <summary>Hours the roster says were worked, the extras included.</summary>
    public decimal RosteredHours => Lines.Concat(Extras).Where(l => l.Shift is not null)
        .Sum(l => l.Shift.Hours);
}
