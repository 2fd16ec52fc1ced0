using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

/// <summary>One invoice, laid against the roster. The matching of its lines to the roster's shifts
/// is computed here.</summary>
public sealed class AgencyRosterCheckState
{
    private readonly DateTime _now;

    public AgencyRosterCheckState(AgencyRosterDto roster, AgencyInvoiceReading reading,
        DateTime from, DateTime to, DateTime now, string reference,
        IReadOnlyList<AgencyRosterLineDto>? saved = null, string? note = null,
        AgencyManualAnswer manual = AgencyManualAnswer.Unanswered)
    {
        _now = now;
        AgencyId = roster.AgencyId;
        AgencyName = roster.AgencyName;
        ClientId = roster.ClientId;
        ClientName = roster.ClientName;
        Reference = reference;
        From = from.Date;
        To = to.Date;
        Reading = reading;
        Note = note ?? string.Empty;
        Manual = manual;
        Shifts = roster.Shifts;

        // Each DTO shift is copied into the matcher's own shape, keeping its key, id, times and
        // who invoiced it, so the matcher never sees the DTO type.
        var grid = roster.Shifts
            .Select(s => new AgencyRosterShift(s.Key, s.ShiftId, s.Start, s.End, s.InvoicedBy))
            .ToList();

        // The unnormalised from and to go to the matcher, while From and To keep only the date;
        // the filters below compare whole days.
        Match = AgencyRosterMatcher.Match(reading.Lines, grid, from, to);
        // Row ids are "L" plus the line's position among the matched lines, and "X" for the
        // leftover shifts, so the two lists never share an id.
        Lines = Match.Lines.Select((m, i) => new AgencyRosterRow("L" + i, m, now)).ToList();
        Extras = Match.Extras.Select((m, i) => new AgencyRosterRow("X" + i, m, now)).ToList();
        // These are the period's shifts another invoice already claimed. ManualShifts takes the
        // rest of the same days, so between them every shift in the period is counted once.
        HeldElsewhere = roster.Shifts.Where(s =>
            s.InvoicedBy is not null && s.Start.Date >= From && s.Start.Date <= To).ToList();

        if (saved is null)
            return;

        // When a roster was opened again, the decisions taken on it are put back where they were:
        // the same invoice line accepted once, and the same roster shift left for the next invoice once.
        foreach (var kept in saved)
        {
            if (kept.Resolution == AgencyLineResolution.Accepted
                && kept.InvoiceStart is { } s0 && kept.InvoiceEnd is { } e0)
            {
                // Only open rows qualify, so an accepted row is skipped next time round; two saved
                // acceptances with the same start and end land on two different lines.
                var row = Lines.FirstOrDefault(r => r.Open && r.Match.Line!.Start == s0
                                                         && r.Match.Line!.End == e0);
                if (row is not null) { row.Resolution = AgencyLineResolution.Accepted; continue; }
            }

            if (kept.Resolution == AgencyLineResolution.NotYet && kept.ShiftId is { } id)
            {
                // Unlike acceptances, this does not check whether the row is still undecided, so a
                // second saved entry for the same shift id lands on the same row again.
                var row = Extras.FirstOrDefault(r => r.Match.Shift?.ShiftId == id);
                if (row is not null) row.Resolution = AgencyLineResolution.NotYet;
            }
        }
    }

    public int AgencyId { get; }
    public string AgencyName { get; }
    public int ClientId { get; }
    public string ClientName { get; }
    public string Reference { get; }
    public DateTime From { get; }
    public DateTime To { get; }
    public AgencyInvoiceReading Reading { get; }
    public AgencyMatch Match { get; }

    /// <summary>Every shift of the client's with this agency, whether or not the invoice agrees
    /// with it. Used for ticking the invoice by hand.</summary>
    public IReadOnlyList<AgencyRosterShiftDto> Shifts { get; }

    public IReadOnlyList<AgencyRosterRow> Lines { get; }
    public IReadOnlyList<AgencyRosterRow> Extras { get; }
    public IReadOnlyList<AgencyRosterShiftDto> HeldElsewhere { get; }

    /// <summary>What the worker wrote about any difference accepted with a note.</summary>
    public string Note { get; set; }

    /// <summary>The manual tick, however it was made. Matching supersedes it.</summary>
    public AgencyManualAnswer Manual { get; set; }

    /// <summary>Whether the invoice's lines were read, so a difference could be worked out at all.</summary>
    public bool HasLines => Reading.HasLines;

    /// <summary>The roster's shifts in the period that no invoice has mentioned yet: the ones the
    /// worker can tick to say they match.</summary>
    public IReadOnlyList<AgencyRosterShiftDto> ManualShifts =>
        Shifts.Where(s => s.InvoicedBy is null && s.Start.Date >= From && s.Start.Date <= To)
              .OrderBy(s => s.Start)
              .ToList();

    /// <summary>
    /// A line is open while it differs and is undecided; a line that agrees with the roster is
    /// never counted here.
    /// </summary>
    public int OpenDifferences => Lines.Count(r => r.Open);

    /// <summary>Whether a saved line's state counts against the claim: the states a match row
    /// reads as differing.</summary>
    public static bool CountsAgainst(AgencyLineState state) => new AgencyMatchRow(state, null!, null!).Differs;
    /// <summary>
    /// Extras are left out, so leaving a shift for the next invoice never counts as dealt with.
    /// </summary>
    public int DealtWith => Lines.Count(r => r.Match.Differs && !r.Open);

    public DateTime Now => _now;

    /// <summary>The small line under the title.</summary>
    public string Sub => $"{AgencyName} shifts for {ClientName}, {From:dd/MM} to {To:dd/MM}";

    /// <summary>The word that colours the row, the way the queue colours everything else.</summary>
    public string Tone => this switch
    {
        _ when !HasLines && Manual == AgencyManualAnswer.Matches => "ok",
        _ when !HasLines && Manual == AgencyManualAnswer.DoesNotMatch => "warn",
        _ when !HasLines => "none",
        _ when OpenDifferences > 0 => "warn",
        _ when DealtWith > 0 => "done",
        _ => "ok"
    };

    /// <summary>The front of the card: what was found, first.</summary>
    public string Lead => !HasLines
        ? Manual switch
          {
              AgencyManualAnswer.Matches => "✓ Ticked as matching the roster",
              AgencyManualAnswer.DoesNotMatch => "▲ Ticked as not matching the roster",
              _ => "Could not read the invoice's lines"
          }
        : OpenDifferences > 0 ? "▲ Does not match the roster"
        : DealtWith > 0 ? "✓ Every difference dealt with"
        : Extras.Count > 0 ? "✓ Matches, with shifts left over"
        : "✓ Matches the roster";

    /// <summary>The headline count of matched lines.</summary>
    public string Big => AgencyInvoiceRules.MatchCount(Match.Matched, Lines.Count);

    /// <summary>The breakdown under the count.</summary>
    public IReadOnlyList<string> Counts
    {
        get
        {
            // Lines that differ and lines with no rostered shift are counted together as "differ";
            // lines not on the roster are counted separately.
            int unmatched = Lines.Count(r => r.Open && r.Match.State is AgencyLineState.DiffersFromRoster
                or AgencyLineState.NoRosteredShift);
            int notRostered = Lines.Count(r => r.Open && r.Match.State == AgencyLineState.NotRostered);

            var list = new List<string>();
            // Only nonzero counts appear, so a clean invoice gives an empty list.
            if (unmatched > 0) list.Add(unmatched == 1 ? "1 differs" : $"{unmatched} differ");
            if (notRostered > 0) list.Add($"{notRostered} not on the roster");
            if (Extras.Count > 0) list.Add($"{Extras.Count} rostered, not invoiced");
            if (DealtWith > 0) list.Add($"{DealtWith} dealt with");
            return list;
        }
    }

    /// <summary>The hours, with the difference made plain.</summary>
    public string HoursLine =>
        "Invoiced " + AgencyInvoiceRules.Hours(Match.InvoicedHours) +
        " · rostered " + AgencyInvoiceRules.Hours(Match.RosteredHours);

    /// <summary>Said under the lines while something is left unanswered.</summary>
    public string? FootLine
    {
        get
        {
            int n = OpenDifferences;
            return n == 0 ? null
                : n == 1 ? "1 difference not dealt with. The claim still adds; it is kept with it."
                : $"{n} differences not dealt with. The claim still adds; they are kept with it.";
        }
    }

    /// <summary>The change offered for every open line at once, where two or more could take it.
    /// Nothing is changed by reading it.</summary>
    public (string Label, Action Apply)? Bulk
    {
        get
        {
            // Adding is offered before changing when both reach two, as a line is not assumed to
            // take only one of them.
            int changes = Lines.Count(r => r.Open && r.CanChange);
            int adds = Lines.Count(r => r.Open && r.CanAdd);
            if (adds >= 2)
                return ($"Add them all as shifts ({adds})", AddAll);
            if (changes >= 2)
                return ($"Change all {changes} to the invoice", ChangeAll);
            return null;
        }
    }

    /// <summary>Leave the roster as it stands and take the invoice's time instead.</summary>
    public void Change(AgencyRosterRow row)
    {
        // A line already decided stays as it is, so ChangeAll and AddAll pass over it and can run
        // in either order.
        if (row.CanChange && row.Open)
            row.Resolution = AgencyLineResolution.Changed;
    }

    /// <summary>Take this line and add it to the roster.</summary>
    public void Add(AgencyRosterRow row)
    {
        if (row.CanAdd && row.Open)
            row.Resolution = AgencyLineResolution.Added;
    }

    /// <summary>Set a shift aside for another invoice: named, not marked done.</summary>
    public void LeaveForNext(AgencyRosterRow row)
    {
        // Only extras (rows with no invoice line) can be set aside, and only while undecided; Undo
        // clears the way back.
        if (!row.IsLine && row.Resolution == AgencyLineResolution.Undecided)
            row.Resolution = AgencyLineResolution.NotYet;
    }

    /// <summary>
    /// This clears whatever resolution the row had, without checking what kind of row it is.
    /// </summary>
    public void Undo(AgencyRosterRow row) => row.Resolution = AgencyLineResolution.Undecided;

    public void ChangeAll()
    {
        foreach (var row in Lines)
            Change(row);
    }

    public void AddAll()
    {
        foreach (var row in Lines)
            Add(row);
    }

    /// <summary>The sentence under the buttons while a note is owed: every difference is covered by it,
    /// so there is no deciding yet.</summary>
    public string? AcceptRefusal =>
        string.IsNullOrWhiteSpace(Note)
            ? "Write the note first: it is kept with the claim and covers every difference accepted."
            : null;

    /// <summary>Accept the remaining differences with a written note.</summary>
    /// <returns>Whether the difference could be accepted; false with a note still owed.</returns>
    public bool AcceptRest()
    {
        // One note covers every line accepted here, so a blank or whitespace-only note stops the
        // whole step and leaves every line open.
        if (AcceptRefusal is not null)
            return false;

        foreach (var row in Lines.Where(r => r.Open))
            row.Resolution = AgencyLineResolution.Accepted;

        return true;
    }

    /// <summary>The one sentence kept with the claim.</summary>
    public string SummaryText
    {
        get
        {
            if (!HasLines)
            {
                return Manual switch
                {
                    AgencyManualAnswer.Matches => "Could not read its lines · ticked as matching the roster",
                    AgencyManualAnswer.DoesNotMatch => "Could not read its lines · ticked as not matching the roster",
                    _ => "Could not read its lines · not ticked"
                };
            }

            // The parts join with " · ", for example "8 of 10 matched · 1 changed to the invoice ·
            // 1 difference not dealt with", with the exact first part coming from MatchCount.
            var parts = new List<string> { Big };
            int changed = Lines.Count(r => r.Resolution == AgencyLineResolution.Changed);
            int added = Lines.Count(r => r.Resolution == AgencyLineResolution.Added);
            int accepted = Lines.Count(r => r.Resolution == AgencyLineResolution.Accepted);

            if (changed > 0) parts.Add($"{changed} changed to the invoice");
            if (added > 0) parts.Add($"{added} added as {(added == 1 ? "a shift" : "shifts")}");
            if (accepted > 0) parts.Add($"{accepted} accepted with a note");
            if (OpenDifferences > 0)
                parts.Add(OpenDifferences == 1 ? "1 difference not dealt with"
                                               : $"{OpenDifferences} differences not dealt with");
            if (Extras.Count > 0)
                parts.Add(Extras.Count == 1 ? "1 rostered shift not on this invoice"
                                            : $"{Extras.Count} rostered shifts not on this invoice");

            return string.Join(" · ", parts);
        }
    }

    /// <summary>What is kept on the claim's record: what decided it, not a count from the reading.</summary>
    public IReadOnlyList<QueueCheck> Checks()
    {
        var checks = new List<QueueCheck>();

        if (!HasLines)
        {
            // Nothing read: an unticked invoice still asks for a tick, and a tick that it matches records nothing.
            if (Manual == AgencyManualAnswer.Unanswered)
                checks.Add(new QueueCheck("Against the roster",
                    $"The invoice's lines could not be read. Tick whether it matches {AgencyName}'s shifts for {ClientName}."));
            else if (Manual == AgencyManualAnswer.DoesNotMatch)
                checks.Add(new QueueCheck("Against the roster",
                    "Ticked as not matching the roster." + (Note.Trim() is { Length: > 0 } ? " " + Note.Trim() : string.Empty)));
            return checks;
        }

        if (OpenDifferences > 0)
            checks.Add(new QueueCheck("Against the roster",
                AgencyInvoiceRules.Summary(Match) + ". " +
                (OpenDifferences == 1 ? "1 difference is not dealt with." : $"{OpenDifferences} differences are not dealt with.")));

        // A possible duplicate is reported even when every line is dealt with, because it concerns
        // shifts on the roster rather than lines on the invoice.
        int twins = Extras.Count(e => e.Match.State == AgencyLineState.PossibleDuplicate);
        if (twins > 0)
            checks.Add(new QueueCheck("Possible duplicate on the roster",
                twins == 1
                    ? AgencyName + " has two identical shifts for " + ClientName + "; one is not on this invoice."
                    : $"{AgencyName} has {twins} shifts for {ClientName} identical to another; they are not on this invoice."));

        return checks;
    }

    public SaveAgencyRosterCheckRequest ToRequest()
    {
        var request = new SaveAgencyRosterCheckRequest
        {
            AgencyId = AgencyId,
            ClientId = ClientId,
            ReadLines = HasLines,
            ManualAnswer = HasLines ? AgencyManualAnswer.Unanswered : Manual,
            Note = string.IsNullOrWhiteSpace(Note) ? null : Note.Trim(),
            Summary = SummaryText,
            Lines = Lines.Concat(Extras).Select(r => new AgencyRosterLineDto
            {
                State = r.Match.State,
                Resolution = r.Resolution,
                ShiftKey = r.Match.Shift?.Key,
                ShiftId = r.Match.Shift?.ShiftId,
                InvoiceStart = r.Match.Line?.Start,
                InvoiceEnd = r.Match.Line?.End,
                Person = r.Match.Line?.Person,
                Sleepover = r.Match.Line?.Sleepover ?? false,
                RosterStart = r.Match.Shift?.Start,
                RosterEnd = r.Match.Shift?.End
            }).ToList()
        };

        // Shift keys are sent only for a tick that it matches on an unread invoice: the shifts no
        // other invoice has mentioned are the ones that tick covers.
        request.ManualShiftKeys = !HasLines && Manual == AgencyManualAnswer.Matches
            ? ManualShifts.Select(s => s.Key).ToList()
            : new List<string>();
        return request;
    }

    /// <summary>What was kept, read back the other way round.</summary>
    public static AgencyInvoiceReading ReadingOf(AgencyRosterCheckDto saved) =>
        saved.ReadLines
            ? new AgencyInvoiceReading(
                AgencyInvoiceLayout.None,
                saved.Lines.Where(l => l.InvoiceStart is not null && l.InvoiceEnd is not null)
                     .Select(l => new AgencyInvoiceLine(l.InvoiceStart!.Value, l.InvoiceEnd!.Value,
                                                        l.Person, l.Sleepover))
                     .ToList(),
                Array.Empty<string>(), Array.Empty<string>())
            : AgencyInvoiceReading.Nothing;
}
