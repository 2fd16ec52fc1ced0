/*
 * Turns one direct-credit file's DTO into the text, second lines and sort keys its grid row shows,
 * all worked out once in the constructor so the grid only reads stored values. Most columns pair
 * display text with a Sub line and a Sort key, because formatted text such as dates or cents would
 * not sort correctly. When a date is missing, the row shows placeholder words and its sort key is
 * 0.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Payments;

/// <summary>What the direct-credit list's grid shows for one file, computed once when the page loads it rather than evaluated per cell per
/// sort.</summary>
public sealed class DirectCreditRow
{
    public DirectCreditRow(DirectCreditRowDto source)
    {
        Source = source;

        // The open file has no reference until it runs.
        Reference = source.Reference ?? "The open one";
        ReferenceSub = source.Reference is null ? "id issued when it runs" : "run by " + FundingText.Or(source.RanByName);
        // A file with no reference still needs a sort key, so it gets this fixed string instead of
        // null.
        ReferenceSort = source.Reference ?? "DCS-99999999";

        Status = PaymentsText.BankPaymentStatus(source.Status);
        // Open and banked-out files get their own tones, and every other status is muted.
        Tone = source.Status switch
        {
            DirectCreditStatus.Open => FundingTone.Open,
            DirectCreditStatus.BankedOut => FundingTone.Action,
            _ => FundingTone.Muted,
        };

        Lines = source.Lines.ToString("N0");
        LinesSub = FundingText.Plural(source.Claims, "claim", "claims") + " · " + FundingText.Plural(source.BankRows, "bank row", "bank rows");
        Total = FundingText.Cents(source.Total);

        Period = source.ClaimsFrom is { } periodStart && source.ClaimsTo is { } periodEnd
            ? FundingText.Range(periodStart, periodEnd)
            : "Nothing on it yet";
        // The period sorts by its start date alone, and a file with no claims sorts as 0.
        PeriodSort = source.ClaimsFrom is { } sortFrom ? FundingText.Ordinal(sortFrom) : 0;

        File = source.FileMadeOn is { } made ? FundingText.Stamp(made) : "Not made";
        // A file not yet made shows its file name, or nothing if it has none. Once made, it shows
        // who made it instead.
        FileSub = source.FileMadeOn is null ? source.FileName ?? string.Empty : FundingText.Or(source.FileMadeByName);
        FileSort = source.FileMadeOn is { } filed ? FundingText.Ordinal(filed) : 0;
        Ran = source.RanOn is { } banked ? FundingText.Stamp(banked) : "Not paid";
        RanSub = source.RanOn is null ? string.Empty : FundingText.Or(source.RanByName);
        RanSort = source.RanOn is { } paid ? FundingText.Ordinal(paid) : 0;
    }

    public DirectCreditRowDto Source { get; }

    public int Id => Source.Id;

    /// <summary>Whether the file's rows are still there to be added to or taken off.</summary>
    public bool IsOpen => Source.Status != DirectCreditStatus.BankedOut;

    public string Reference { get; }

    public string? ReferenceSub { get; }

    public string ReferenceSort { get; }

    public string Status { get; }

    public FundingTone Tone { get; }

    public string Lines { get; }

    public string? LinesSub { get; }

    /// <summary>
    /// These keys read the raw numbers from Source, so the sort never depends on the formatted
    /// text.
    /// </summary>
    public decimal LinesSort => Source.Lines;

    public string Total { get; }

    public decimal TotalSort => Source.Total;

    public string Period { get; }

    public int PeriodSort { get; }

    public string File { get; }

    public string? FileSub { get; }

    public int FileSort { get; }

    public string Ran { get; }

    public string? RanSub { get; }

    public int RanSort { get; }
}
