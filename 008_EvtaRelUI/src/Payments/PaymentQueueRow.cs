using System.Globalization;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Payments;

/// <summary>What the payment queue's grid shows for one claim, computed once when the page loads it rather than evaluated per cell per
/// sort.</summary>
public sealed class PaymentQueueRow
{
    /// <summary>
    /// The today parameter fixes the waiting, confirmed-caption and tone texts at load time; they
    /// do not change until the row is built again.
    /// </summary>
    public PaymentQueueRow(FundingClaimRowDto source, DateTime today)
    {
        Source = source;
        var payment = source.Payment;

        Client = source.ClientName;
        Code = source.ServiceCode;
        // The queue names who the claim pays, and says so when it is IRD.
        var payee = string.IsNullOrWhiteSpace(source.PayeeName) ? "Nobody recorded to be paid" : source.PayeeName;
        // The IRD prefix goes on after the fallback, so an IRD claim with no payee reads "IRD —
        // Nobody recorded to be paid".
        Payee = source.IrdClaim ? "IRD — " + payee : payee;
        Reference = ClaimRules.Name(source.ReferenceShown, source.Id);
        // IRD and withheld claims owe no file: Files shows a dash, and FilesSort of −1 sorts them
        // before claims with zero files.
        NoFileOwed = source.IrdClaim || payment.Route == DirectCreditRoute.Withheld;
        // Zero reads "0 · none" so a claim that still needs a file stands out from one that needs
        // none.
        Files = NoFileOwed ? "—" : payment.DocumentCount is not 0 and var count ? count.ToString() : "0 · none";
        FilesSort = NoFileOwed ? -1 : payment.DocumentCount;

        Purpose = source.PurposeDisplay;
        RouteWord = ClaimSplitFold.RouteWord(source);
        RouteSub = ClaimSplitFold.RouteSub(source);
        // Amounts use the same cents formatting as the claims list.
        Amount = FundingText.Cents(source.Amount);
        // The amount's second line says where its GST or IRD part sits.
        AmountSub = AmountQualifier(source);
        Period = FundingText.Range(source.ClaimStartDate, source.ClaimEndDate);
        PeriodSort = FundingText.Ordinal(source.ClaimStartDate);
        (Waiting, WaitingSub, var toBePaidOn) = PaymentsText.Waiting(source, today);
        WaitingSort = FundingText.Ordinal(toBePaidOn);
        Entered = FundingText.Stamp(source.CreatedOn);
        EnteredSort = source.CreatedOn;
        EnteredRange = FundingText.EnteredRange(source.CreatedOn);

        Status = payment.StateWord;
        CreditTag = FundingText.CreditTag(source.IsCredit, Status);
        // A confirmed claim says who confirmed it, with any credits taken off it; one asked for ahead says so; anything else reads the
        // queue's own caption.
        StatusSub = payment.State switch
        {
            PaymentQueueState.Confirmed => CreditApplyRules.WithCredit(
                PaymentQueueRules.ConfirmedCaption(payment.ConfirmedByName, source.ClaimEndDate, today),
                source.AppliedToName, source.Amount, source.CreditsApplied, source.CreditsAppliedCount),
            PaymentQueueState.ReviewCorrected => PaymentQueueRules.FutureCaption(source.Status == ServiceClaimStatus.Proposed, source.CreatedByName),
            _ => payment.Caption,
        };

        // Same test as the ReviewCorrected branch of StatusSub, kept as a flag so the page need
        // not repeat it.
        AskedAhead = payment.State == PaymentQueueState.ReviewCorrected && source.Status == ServiceClaimStatus.Proposed;
        ChecksLine = QueueCheckRules.Line(payment.Checks);
        ChecksTitle = QueueCheckRules.LineTitle(payment.Checks);
        Tone = PaymentsText.Tone(payment, today);
    }

    /// <summary>The second line under the queue's amount: the IRD line, the IRD rate and what it is a part of, or how the claim's GST
    /// reads.</summary>
    public static string AmountQualifier(FundingClaimRowDto source)
    {
        // The IRD line is ClaimSplitFold.IrdLine — the same words the claims screen prints.
        if (ClaimSplitFold.IrdLine(source) is { } line) return line;
        // Up to two decimals and no trailing zeros, in the invariant culture: 12.50 prints as
        // 12.5%.
        var rate = source.IrdRate is { } irdRate ? irdRate.ToString("0.##", CultureInfo.InvariantCulture) + "%" : null;
        if (source.IrdClaim)
            return source.PairInvoiced is { } invoiced && rate is not null ? rate + " of " + FundingText.Cents(invoiced) : "paid to IRD";
        if (source.PairClaimId.HasValue && rate is not null) return "their own part · " + rate + " to IRD";
        if (source.GstUnsplit) return "GST not split";
        // Only an explicit false reads "no GST"; an unknown registration (null) still shows the
        // amount before GST.
        return source.PayeeGstRegistered == false ? "no GST" : FundingText.Cents(source.AmountExcludingGst) + " before GST";
    }

    /// <summary>
    /// Derived from the source each time rather than stored, so it uses the same Amount and Gst the
    /// stored strings were built from.
    /// </summary>
    public decimal ExcludingGst => Source.Amount - Source.Gst;

    public decimal GstAmount => Source.Gst;

    /// <summary>What goes to IRD on a split claim — zero on an unsplit one.</summary>
    public decimal ToIrd => Source.IrdPart ?? 0;

    public bool AskedAhead { get; }

    public FundingClaimRowDto Source { get; }

    public int Id => Source.Id;

    public int[] TeamIds => Source.TeamIds;

    public PaymentQueueState State => Source.Payment.State;

    public bool Confirmable => Source.Payment.Confirmable;

    public string Client { get; }

    /// <summary>The claim's service code.</summary>
    public string Code { get; }

    public string Payee { get; }

    /// <summary>The claim's reference, named from the reference shown and its id.</summary>
    public string Reference { get; }

    public string Files { get; }

    public int FilesSort { get; }

    /// <summary>True when this claim never carries a file — an IRD claim, or a withheld one.</summary>
    public bool NoFileOwed { get; }

    /// <summary>True when a file is owed and nothing is attached yet.</summary>
    public bool NothingAttached => !NoFileOwed && Source.Payment.DocumentCount == 0;

    public string Purpose { get; }

    public string RouteWord { get; }

    public string? RouteSub { get; }

    public string Amount { get; }

    public string? AmountSub { get; }

    public decimal AmountSort => Source.Amount;

    public string Period { get; }

    public int PeriodSort { get; }

    public string Waiting { get; }

    public string? WaitingSub { get; }

    public int WaitingSort { get; }

    public string Entered { get; }

    public DateTime EnteredSort { get; }

    public decimal? EnteredRange { get; }

    /// <summary>The state word the cell shows.</summary>
    public string Status { get; }

    public string? CreditTag { get; }

    public string? StatusSub { get; }

    public string? ChecksLine { get; }

    public string? ChecksTitle { get; }

    public FundingTone Tone { get; }
}
