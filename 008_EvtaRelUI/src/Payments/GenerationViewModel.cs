using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Payments;

/// <summary>
/// One pass of generated claims, as a row on the runs page.
/// </summary>
public sealed class GenerationPassRow
{
    /// <summary>
    /// Every display string, tone and sort key is worked out once here from the pass, so the row
    /// never changes after it is built.
    /// </summary>
    public GenerationPassRow(GenerationPassDto source)
    {
        Source = source;

        Reference = source.Reference;
        ReferenceSub = "run by " + FundingText.Or(source.CommittedByName);

        Kind = source.KindLabel;

        // A pass whose watermark did not roll on reads as created but not marked and takes the
        // caution tone; a rolled one reads as created in the good tone.
        WatermarkHeld = !source.WatermarkRolled;
        Status = WatermarkHeld ? "Created, not marked" : "Created";
        Tone = WatermarkHeld ? FundingTone.Warn : FundingTone.Good;

        var claims = source.ClaimCount;
        Claims = claims.ToString("N0");

        Total = FundingText.Cents(source.Total);

        var skipped = source.SkippedCount;
        // Three states, not two: null means the count was never recorded, zero means nothing was
        // left out, and any other number is shown with digit grouping.
        Skipped = skipped is null
            ? "Not recorded"
            : skipped == 0 ? "None" : skipped.Value.ToString("N0");
        // Minus one sorts an unrecorded count below a recorded zero, so "Not recorded" rows sit
        // after "None" rows.
        SkippedSort = skipped ?? -1;
        // A pass that starts and ends on the same calendar day shows as a single day; the time of
        // day is ignored in the comparison.
        Period = source.PeriodStart.Date == source.PeriodEnd.Date
            ? FundingText.Day(source.PeriodStart)
            : FundingText.Range(source.PeriodStart, source.PeriodEnd);
        PeriodSort = FundingText.Ordinal(source.PeriodStart);

        Committed = FundingText.Stamp(source.CommittedAt);
        CommittedSub = FundingText.Or(source.CommittedByName);
        CommittedSort = FundingText.Ordinal(source.CommittedAt);

        Migrated = source.Migrated;
    }

    public GenerationPassDto Source { get; }
    public int Id => Source.Id;

    /// <summary>
    /// Whether the pass was migrated rather than created here.
    /// </summary>
    public bool Migrated { get; }

    /// <summary>
    /// The pass was created but its watermark was not rolled on.
    /// </summary>
    public bool WatermarkHeld { get; }

    public string Reference { get; }
    public string ReferenceSub { get; }
    public string Kind { get; }
    public string Status { get; }
    public FundingTone Tone { get; }
    public string Claims { get; }
    public decimal ClaimsSort => Source.ClaimCount;
    public string Total { get; }
    public decimal TotalSort => Source.Total;

    public string Skipped { get; }
    public int SkippedSort { get; }
    public string Period { get; }
    public int PeriodSort { get; }
    public string Committed { get; }
    public string CommittedSub { get; }
    public int CommittedSort { get; }
}

/// <summary>
/// Where a client's row opens, for the runs pages whose first cell is the
/// client's name.
/// </summary>
public static class GenerationRowLinks
{
    /// <summary>The title on the client's name, so it reads as a link.</summary>
    public const string FundingTitle = "Open this client's Funding tab";

    /// <summary>The route to the client's Funding tab.</summary>
    public static string FundingRoute(int clientId) => $"/people/{clientId}?tab=funding";
}

/// <summary>
/// One entered appointment, on the expansion under a pass row. Carries the
/// <see cref="GenerationLineDto"/> unchanged so the page can open the shared
/// form for the selected appointment without looking the line up again.
/// </summary>
public sealed class GenerationLineRow
{
    /// <summary>
    /// The covered span shows only when both ends are present; with either end missing the cell is
    /// empty and sorts as DateTime.MinValue, ahead of every dated line.
    /// </summary>
    public GenerationLineRow(GenerationLineDto source)
    {
        Source = source;

        Client = source.ClientName;
        ClientSub = source.DocumentCode ?? string.Empty;

        var start = source.LineStart;
        var end = source.LineEnd;
        Covers = start.HasValue && end.HasValue
            ? start.Value.Date == end.Value.Date
                ? FundingText.Day(start.Value)
                : FundingText.Range(start.Value, end.Value)
            : string.Empty;
        CoversSort = start ?? DateTime.MinValue;
        // A missing earlier-weeks count counts as zero, so the line reads as covering last week
        // only.
        var reach = source.EarlierWeeks ?? 0;
        EarlierWeeks = reach;
        Reach = reach > 0 ? "Includes earlier weeks" : "Last week only";
        // The singular case is spelled out so one earlier week never reads "1 earlier weeks"; 3
        // gives "includes 3 earlier weeks".
        CoversSub = reach switch
        {
            0 => "last week",
            1 => "includes 1 earlier week",
            _ => $"includes {reach} earlier weeks",
        };

        Appointments = source.AppointmentCount ?? 0;

        // OverSub stays empty unless an over-by amount is present; an amount of zero still
        // produces the note.
        OverSub = source.OverBy is { } over
            ? "▲ over by " + FundingText.Cents(over)
            : string.Empty;

        ServiceLine = source.ServiceLine;
        Workings = source.Workings;

        Amount = FundingText.Cents(source.Amount);
        // Lines not yet committed say so under the amount, so a proposed figure is not read as one
        // already claimed.
        AmountSub = source.Committed
            ? string.Empty
            : "proposed, not committed";
    }

    /// <summary>
    /// The line this row shows.
    /// </summary>
    public GenerationLineDto Source { get; }
    public int? ClientId => Source.ClientId;
    public int Id => Source.Id;
    public int? ServiceLineId => Source.ServiceLineId;

    public string Client { get; }
    public string ClientSub { get; }
    public string Covers { get; }
    public string CoversSub { get; }
    public DateTime CoversSort { get; }
    public string Reach { get; }
    //: The number the Reach label is built from, kept as its own sortable
    //: cell.
    public int EarlierWeeks { get; }
    public int Appointments { get; }
    public string OverSub { get; }
    /// <summary>Over the service authorisation: the line carries an over-by amount.</summary>
    public bool IsOver => Source.OverBy != null;
    public string ServiceLine { get; }
    public string Workings { get; }
    public string Amount { get; }
    public string AmountSub { get; }
    public decimal AmountSort => Source.Amount;
}

/// <summary>
/// A line left out of a run, shown beside the claims the run did create, so
/// the page accounts for every client on the file.
/// </summary>
public sealed class GenerationSkipRow
{
    public GenerationSkipRow(GenerationSkipDto source)
    {
        Source = source;
        Id = source.ClientId;
        Client = source.ClientName;
        ServiceLine = source.ServiceLine;
        Reason = source.Reason;

        // Only hand-made or already-claimed refusals get a note and by-line; other skips leave
        // Note and NoteMeta null.
        if (source.ByHand || source.MarkedAsClaimed)
        {
            var who = FundingText.Or(source.MarkedByName);
            // An empty note falls back to the reason, so the cell always has words when this
            // branch runs.
            Note = string.IsNullOrEmpty(source.Note) ? source.Reason : source.Note;
            // This exact reason text marks a hand exclusion; any other reason is worded as a mark.
            NoteMeta = source.Reason == "Left out of this run"
                ? "Left out by " + who
                : "Marked by " + who;
        }

        FixSurface = source.FixSurface;
    }

    /// <summary>
    /// A choice made this session, before the next run is built. There is no
    /// saved row for it, so the answer shows inside the group that is about
    /// to become that row, tagged <see cref="IsPendingMark"/> so the clerk can
    /// see it is not on the file until the run is rebuilt.
    /// </summary>
    public GenerationSkipRow(
        GenerationLineDto line, string note, string markedBy)
        : this(line, "Marked as already claimed", note,
               $"Marked by {markedBy}")
    {
    }

    /// <summary>
    /// A pending mark, either way. <paramref name="reason"/> is what the
    /// saved refusal will read ("Marked as already claimed" or "Left out of
    /// this run"), so the tag here and the row the next build produces look
    /// like the same refusal.
    /// </summary>
    public GenerationSkipRow(
        GenerationLineDto line, string reason, string note, string who)
    {
        // The line is rebuilt into the skip shape the next build will save, so the pending row and
        // the saved one read alike.
        Source = new GenerationSkipDto
        {
            ClientId = line.ClientId ?? 0,
            ClientName = line.ClientName,
            ServiceLine = line.ServiceLine,
            ServiceLineId = line.ServiceLineId,
            Reason = reason,
            MarkedAsClaimed = reason == "Marked as already claimed",
            ByHand = true,
            Note = note,
        };

        // Negative and outside the Source.Id space, so a pending row can
        // never be mistaken for a saved one when a choice is made about it.
        Id = -(line.ServiceLineId ?? line.Id);
        // Id here comes from the service line, or the line when that is absent; a missing client
        // id becomes 0.
        Client = line.ClientName;
        ServiceLine = line.ServiceLine;
        Reason = reason;
        // A null note falls back to the reason, matching how a saved refusal with no note reads.
        Note = note ?? reason;
        NoteMeta = $"{who} · happens when you create the claims";
        IsPendingMark = true;
    }

    public GenerationSkipDto Source { get; }
    public int ClientId => Source.ClientId;
    public int Id { get; }
    public string Note { get; }
    public string NoteMeta { get; }
    public bool IsPendingMark { get; }
    public string Client { get; }
    public string ServiceLine { get; }
    public string Reason { get; }
    public string FixSurface { get; }
}
//: A client's alerts, shown under one header. Grouping is on the client.
public sealed class InvoiceAlertGroup
{
    public List<InvoiceAlertDto> Alerts { get; } = [];

    InvoiceAlertGroup(string? name) { Name = name; }

    /// <summary>Null for the client-less one, which stands alone.</summary>
    public string? Name { get; }

    /// <summary>
    /// A lone card keeps its whole sentence; rewriting it to drop a client's
    /// own name would turn a complete line into a fragment for no gain.
    /// </summary>
    public bool Grouped => Alerts.Count > 1;

    /// <summary>
    /// Groups keep the order their first alert arrived in; a client's later alerts join that group
    /// wherever they appear in the input.
    /// </summary>
    public static List<InvoiceAlertGroup> Group(IEnumerable<InvoiceAlertDto> alerts)
    {
        var groups = new List<InvoiceAlertGroup>();
        var byClient = new Dictionary<int, InvoiceAlertGroup>();

        foreach (var alert in alerts)
        {
            //: Alerts without a client stand alone.
            if (alert.ClientId is { } clientId
                && alert.ClientName is { Length: > 0 } name)
            {
                // Grouping is keyed on the client id, so two clients sharing a name still get
                // separate headers, and the header takes the first alert's name.
                if (!byClient.TryGetValue(clientId, out var found))
                {
                    found = new InvoiceAlertGroup(name);
                    byClient[clientId] = found;
                    groups.Add(found);
                }
                found.Alerts.Add(alert);
                continue;
            }

            groups.Add(new InvoiceAlertGroup(null) { Alerts = { alert } });
        }

        //: Groups holding a serious alert come first.
        return groups.OrderBy(c => c.Alerts.Any(a => a.Serious) ? 0 : 1).ToList();
    }

    /// <summary>
    /// The sentence to show for one alert within its group: the client's own
    /// name stripped off the front, because the header carries it. Only the
    /// lead-in is removed; the rest of the sentence is the rule's own words.
    /// </summary>
    public string Headline(InvoiceAlertDto alert)
    {
        var what = alert.What;
        // The name is stripped only inside a real group, and only when the sentence begins with
        // the exact, case-sensitive name.
        if (!Grouped || Name is not { Length: > 0 } name
            || !what.StartsWith(name, StringComparison.Ordinal))
        {
            return what;
        }

        //: Two shapes carry the name: "Name's …" and "Name: …". The possessive
        //: comes first because a colon never appears inside it, which would
        //: leave a stray "'s" behind.
        var rest = what[name.Length..];
        string remainder;
        if (rest.StartsWith("'s ", StringComparison.Ordinal))
        {
            // Drops the possessive and its space: "Ana's plan lapsed" under Ana's header becomes
            // "Plan lapsed".
            remainder = rest[3..];
        }
        else if (rest.TrimStart().StartsWith(':'))
        {
            // A colon after the name, with or without spaces around it, is dropped along with
            // those spaces.
            remainder = rest.TrimStart()[1..].TrimStart();
        }
        else
        {
            //: A space with no separator (or nothing at all) means the name
            //: was not the lead-in; leave the sentence exactly as it is.
            if (!rest.StartsWith(' '))
            {
                return what;
            }
            remainder = rest.TrimStart();
        }

        // If stripping leaves nothing, the whole sentence stays; otherwise the first letter is
        // capitalised without regard to the culture.
        return remainder.Length == 0
            ? what
            : char.ToUpper(remainder[0], System.Globalization.CultureInfo.InvariantCulture) + remainder[1..];
    }
}
