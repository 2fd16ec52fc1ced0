using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Funding.Invoicing;

namespace EvtaRel.UI.Payments;

/// <summary>
/// One row on the funding section's Runs page: a claim file sent to one
/// funder, or the change report that reversed a funder's rejections.
/// </summary>
public sealed class InvoiceRunRow
{
    //: No figure rather than $0.00, which stands for a batch costed at
    //: nothing and is a claim about the claims.
    const string EmDash = "—";

    public InvoiceRunRow(InvoiceRunDto source)
    {
        Source = source;

        Reference = source.Reference;
        ReferenceSub = string.IsNullOrEmpty(source.FunderInvoiceNumber)
            ? "no funder number"
            : source.FunderInvoiceNumber;

        Stream = source.StreamLabel;
        Status = source.StatusLabel;

        // A change report always takes the neutral tone whatever its status; only claim files take
        // their tone from the status.
        Tone = source.Origin == InvoiceRunOrigin.Report
            ? FundingTone.Neutral
            : source.Status switch
            {
                InvoiceRunStatus.Cancelled => FundingTone.Muted,
                InvoiceRunStatus.TakenBack => FundingTone.Bad,
                _ => FundingTone.Good,
            };

        var count = source.LineCount;
        Lines = count.ToString("N0");
        //: The noun follows the run's stream: claims or charges.
        var noun = InvoiceRules.LineNoun(source.Stream);
        // Only a count of exactly one keeps the noun singular, so zero reads as plural ("0
        // claims").
        LinesSub = source.LineCount == 1 ? noun : noun + "s";

        //: Only runs that carry an invoiced figure show one; the rest get an
        //: em-dash and sort below every run with a number.
        CarriesInvoiced = InvoiceRules.CarriesInvoicedFigure(source.Origin);
        Invoiced = CarriesInvoiced
            ? FundingText.Cents(source.Total)
            : EmDash;
        // Minus one keeps runs with no figure below a run invoiced at zero when sorting, while the
        // sum takes zero so totals are unchanged.
        InvoicedSort = CarriesInvoiced ? source.Total : -1m;
        InvoicedSum = CarriesInvoiced ? source.Total : 0m;

        Period = FundingText.Range(source.PeriodStart, source.PeriodEnd);
        PeriodSort = FundingText.Ordinal(source.PeriodStart);

        InvoicedOn = source.InvoicedAt is { } at
            ? FundingText.Stamp(at)
            : "Not invoiced";
        InvoicedOnSub = source.InvoicedAt is null
            ? string.Empty
            : FundingText.Or(source.InvoicedByName);
        // A run never invoiced sorts as 0, ahead of every invoiced date.
        InvoicedOnSort = source.InvoicedAt is { } d
            ? FundingText.Ordinal(d)
            : 0;

        IsReport = source.Origin == InvoiceRunOrigin.Report;
    }

    public InvoiceRunDto Source { get; }
    public int Id => Source.Id;

    /// <summary>
    /// A change report rather than a claim file.
    /// </summary>
    public bool IsReport { get; }

    /// <summary>
    /// Whether <see cref="Invoiced"/> holds a real figure rather than the
    /// em-dash, so totals do not sum the em-dash as $0.
    /// </summary>
    public bool CarriesInvoiced { get; }

    public string Reference { get; }
    public string ReferenceSub { get; }
    public string Stream { get; }
    public string Invoiced { get; }
    public decimal InvoicedSort { get; }
    public decimal InvoicedSum { get; }
    public string Status { get; }
    public FundingTone Tone { get; }
    public string Lines { get; }
    public string LinesSub { get; }
    public decimal LinesSort => Source.LineCount;
    public string Period { get; }
    public int PeriodSort { get; }
    public string InvoicedOn { get; }
    public string InvoicedOnSub { get; }
    public int InvoicedOnSort { get; }
}

/// <summary>
/// One line of an invoice run's detail pane: a week of one client's
/// statement, with the funder's answer to that line alongside.
/// </summary>
public sealed class InvoiceLineRow
{
    public InvoiceLineRow(InvoiceLineDto source, InvoiceStream stream)
    {
        Source = source;
        Stream = stream;

        Client = FundingText.Or(source.ClientName);
        ClientSub = source.Nhi ?? string.Empty;
        Subject = source.SubjectLabel ?? string.Empty;
        // Volume is shown to two decimal places in NZ formatting, while the banked hours below use
        // the current culture.
        Days = source.Volume.ToString("N2", Raldalio.Core.NzCulture.Nz);
        var claimCount = source.ClaimCount;
        Claims = claimCount.ToString("N0");
        // Hours over the weekly cap that were banked.
        var banked = source.ExcessHoursBanked;
        decimal bankedSort = banked ?? 0m;
        // Banked hours show only when positive; null, zero or negative read as "None" and sort as
        // that value or zero.
        Excess = banked is { } hr && hr > 0m
            ? hr.ToString("0.0") + " hrs"
            : "None";
        //: Hours this invoicing wrote off, shown ahead of the banked note.
        decimal written = source.BankedHoursWrittenOff ?? 0m;
        if (written > 0m)
        {
            ExcessSub = $"{written:0.00} hrs written off";
        }
        else if (banked is { } h && h > 0m)
        {
            ExcessSub = "over the cap, banked";
        }
        else
        {
            ExcessSub = string.Empty;
        }
        ExcessSort = bankedSort;

        Amount = FundingText.Cents(source.Amount);
        // Precedence: a changed amount shows the old figure first; without one, an over-funding
        // amount is "not invoiced" once someone changed it, else "over the funding".
        AmountSub = source.OriginalAmount is { } was
            ? "was " + FundingText.Cents(was)
              + (source.AmountChangedByName is { Length: > 0 } who
                    ? " · changed by " + who : string.Empty)
              + (source.OverFunding is { } act && act > 0m
                    ? " · " + FundingText.Cents(act) + " not invoiced" : string.Empty)
            : source.OverFunding is { } over && over > 0m && source.AmountChangedByName is not null
                ? FundingText.Cents(over) + " not invoiced"
            : source.OverFunding is { } over2 && over2 > 0m
                ? FundingText.Cents(over2) + " over the funding"
            : string.Empty;

        // Duplicate-stream rejections stay neutral and show the funder's reason; other rejections
        // are bad only while no route is decided and the line has not been sent back.
        var (funder, funderSub, tone) = source.FunderResult switch
        {
            InvoiceMatchResult.InFile => ("Paid", string.Empty, FundingTone.Good),
            InvoiceMatchResult.PaidDifferent => ("Paid differently",
                source.FunderPaid is { } paid
                    ? "paid " + FundingText.Cents(paid) + " · "
                      + FundingText.PaidAgainstInvoiced(source.Amount, paid)
                    : string.Empty,
                FundingTone.Neutral),
            // A duplicate row shows the funder's code and reason in the cell.
            InvoiceMatchResult.Rejected when stream == InvoiceStream.Duplicates =>
                ("Rejected" + (source.FunderCode is { Length: > 0 } dupCode ? " · " + dupCode : string.Empty),
                 source.FunderReason ?? string.Empty,
                 FundingTone.Neutral),
            InvoiceMatchResult.Rejected =>
                ("Rejected" + (source.FunderCode is { Length: > 0 } code ? " · " + code : string.Empty),
                 RejectedSub(source),
                 source.RejectionRoute is null && source.ReinvoicedOn is null
                     ? FundingTone.Bad
                     : FundingTone.Neutral),
            InvoiceMatchResult.NotInFile => ("Not in the file", "may be on the funder's next file", FundingTone.Neutral),
            _ => ("Not answered yet", string.Empty, FundingTone.Neutral),
        };
        Funder = funder;
        FunderSub = funderSub;
        FunderTone = tone;

        //: The week, from what is on the file now, with the earlier dates
        //: when they have been changed.
        Week = FundingText.Range(source.LineStart, source.LineEnd);
        // The earlier week shows only when both original ends are present.
        var tooWere = source.OriginalStart is { } was0 && source.OriginalEnd is { } was1
            ? "was " + FundingText.Range(was0, was1)
              + (source.DatesChangedByName is { Length: > 0 } who1
                    ? " · changed by " + who1 : string.Empty)
            : string.Empty;

        WeekWas = tooWere;
        WeekOverlap = source.DateWarning ?? string.Empty;
        // A date warning wins over the earlier week in the subline; both stay available on their
        // own properties.
        WeekSub = WeekOverlap.Length > 0 ? WeekOverlap : WeekWas;
        DatesSub = source.FromBank
            ? "banked hours"
            : string.Empty;
        ServicePeriod = source.ClaimsFrom is { } claimFrom && source.ClaimsTo is { } claimTo
            ? FundingText.Range(claimFrom, claimTo)
            : "No claim dates";
        ServicePeriodSort = source.ClaimsFrom is { } sp
            ? FundingText.Ordinal(sp)
            : 0;
        FundingPeriod = source.FundingStart is { } periodStart && source.FundingEnd is { } periodEnd
            ? "funding " + FundingText.Range(periodStart, periodEnd)
            : string.Empty;
    }

    /// <summary>
    /// Order matters: the sent-back date leads, then a decided route, then a suggestion, then plain
    /// "To decide".
    /// </summary>
    static string RejectedSub(InvoiceLineDto source)
    {
        //: A re-issued charge carries the date the duplicate left, and that
        //: leads the line.
        if (source.ReinvoicedOn is { Length: > 0 } date)
        {
            return "Sent back on " + date;
        }

        // The decision taken on this bounce, when there is one. A suggestion
        // is marked as one, so nobody reads a guess as a decision already
        // recorded.
        if (source.RejectionRoute is { } route)
        {
            return FunderRejectionRules.State(route);
        }
        return source.SuggestedRoute is { } suggestion
            ? "To decide · suggested: "
                + FunderRejectionRules.State(suggestion).ToLowerInvariant()
            : "To decide";
    }

    public InvoiceLineDto Source { get; }
    /// <summary>
    /// The stream of the run this line belongs to.
    /// </summary>
    public InvoiceStream Stream { get; }
    public int Id => Source.Id;

    public string AmountSub { get; }
    public string Funder { get; }
    public string FunderSub { get; }
    public FundingTone FunderTone { get; }
    public string Week { get; }
    public string WeekSub { get; }
    public string DatesSub { get; }
    public string WeekWas { get; }
    public string WeekOverlap { get; }
    public string ServicePeriod { get; }
    public int ServicePeriodSort { get; }
    public string FundingPeriod { get; }

    /// <summary>
    /// Rejected with no route decided and not sent back.
    /// </summary>
    public bool ToDecide => FunderTone == FundingTone.Bad;

    public int WeekSort => FundingText.Ordinal(Source.LineStart);
    public string Client { get; }
    public string ClientSub { get; }
    public string Subject { get; }
    public string Days { get; }
    public decimal DaysSort => Source.Volume;
    public string Claims { get; }
    public decimal ClaimsSort => Source.ClaimCount;
    public string Excess { get; }
    public string ExcessSub { get; }
    public decimal ExcessSort { get; }
    public string Amount { get; }
    public decimal AmountSort => Source.Amount;
}
