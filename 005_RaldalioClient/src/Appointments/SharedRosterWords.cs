using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using System;
using System.Linq;

namespace Raldalio.Client.Appointments;

/// <summary>What a shared shift is called and who is in it, in one place for every surface that names one, so the card, the list and the grid say the same thing.</summary>
public static class SharedRosterWords
{
    /// <summary>The name for a shift that carries no client and no type to name it by.</summary>
    public const string ShiftHeading = "Shift";

    /// <summary>The name for blocked-out time.</summary>
    public const string PlannedHeading = "Blocked-out time";

    /// <summary>
    /// The day, then the owner only when there is one, so no dangling separator appears.
    /// </summary>
    public static string Eyebrow(DateTime start, string owner)
        => DetailWords.Day(start) + (string.IsNullOrWhiteSpace(owner) ? "" : " · " + owner);

    /// <summary>Who it is for: one named client is the title, several make a shared shift, and clients without names are counted.</summary>
    public static string Title(ApptShiftCardDto c, ApptKindDto kind)
    {
        // The count includes unnamed clients, so one named client plus one unnamed one already
        // makes a shared shift.
        var count = c.Clients.Count + c.OtherClients;
        // With two or more clients and none named, the unnamed wording is used instead of "Shared
        // shift".
        if (count >= 2) return c.Clients.Count > 0
            ? "Shared shift · " + count + " clients"
            : RosterShareRules.Unnamed(count);
        if (c.Clients.Count == 1) return c.Clients[0].ClientName;
        if (c.OtherClients == 1) return RosterShareRules.Unnamed(1);
        // With no clients, the shift falls back to its type's name, then to "Shift" when there is
        // no type.
        return kind?.Name ?? ShiftHeading;
    }

    /// <summary>
    /// Empty parts, such as a missing type, are dropped so the joined line has no empty segments.
    /// </summary>
    public static string Sub(ApptShiftCardDto c, ApptKindDto kind)
        => string.Join(" · ", new[] { RosterView.Span(c.Start, c.End), DetailWords.Dur(c.Start, c.End), kind?.Name }.Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>One row of a shift's detail table.</summary>
    public sealed record Line(string Label, string Value);

    public static System.Collections.Generic.IReadOnlyList<Line> Rows(ApptShiftCardDto c, ApptKindDto kind)
    {
        // With no worker, the row reads as an open shift.
        var rows = new System.Collections.Generic.List<Line> { new("Who", c.WorkerName ?? "Open shift") };
        var count = c.Clients.Count + c.OtherClients;
        if (count > 0)
        {
            var names = string.Join(", ", c.Clients.Select(v => v.ClientName));
            // Named clients come first and unnamed ones are appended as "others". With no names,
            // only the unnamed wording appears.
            rows.Add(new(count == 1 ? "Client" : "Clients", c.Clients.Count == 0 ? RosterShareRules.UnnamedRow(c.OtherClients) : c.OtherClients > 0 ? names + " · " + DetailRows.Others(c.OtherClients) : names));
        }
        if (kind?.Name is { Length: > 0 } k) rows.Add(new("Type", k));
        // A series with no repeat description still reads "Repeats". Only a shift without a series
        // is "One-off".
        rows.Add(new("Repeats", c.SeriesId.HasValue ? c.Repeats is { Length: > 0 } r ? r : "Repeats" : "One-off"));
        if (RosterView.OutcomeWords(c) is { } out_) rows.Add(new("What happened", out_));
        return rows;
    }

    /// <summary>The sub-line of a planned interval: its times, its length, and that it is blocked-out time.</summary>
    public static string PlannedSub(ApptPlannedTimeDto p) => RosterView.Span(p.Start, p.End) + " · " + DetailWords.Dur(p.Start, p.End) + " · Blocked-out time";

    /// <summary>
    /// The owner may be null, giving a "Who" row with no value.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<Line> PlannedRows(string? owner) =>
    [
        new Line("Who", owner), new Line("State", "Planned · not recorded"),
    ];
}
