namespace Raldalio.Client.Funding;

using Raldalio.Application.DTOs.Funding;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

/// <summary>
/// The words on the payments workspace: status labels, tile headings, readings of
/// dates and the lines that explain a direct credit. These are pure functions over
/// the read and the clock. They make no request, touch no file and change no state.
/// </summary>
public static class PaymentsText
{
    // ---------------------------------------------------------------- shared words

    public static string BankPaymentStatus(DirectCreditStatus status) => status switch
    {
        DirectCreditStatus.Open => "Draft",
        DirectCreditStatus.FileMade => "Exported",
        _ => "Paid"
    };

    /// <summary>
    /// The six tiles over the claim rows. Each shows how many rows are in the state,
    /// the money under it or a word for none, what the state means, and the state the
    /// tile filters to.
    /// </summary>
    public static IReadOnlyList<PaymentTile> Tiles(IReadOnlyList<FundingClaimRowDto> rows, DateTime today)
    {
        // Each tile's list is filtered separately; a row whose state is none of the six, such as
        // Denied or Paid, appears on no tile.
        List<FundingClaimRowDto> InState(PaymentQueueState state) => rows.Where(r => r.Payment.State == state).ToList();
        var pending = InState(PaymentQueueState.Pending);
        var awaitingReview = InState(PaymentQueueState.AwaitingReview);
        var confirmed = InState(PaymentQueueState.Confirmed);
        var onHold = InState(PaymentQueueState.Held);
        var future = InState(PaymentQueueState.Scheduled);
        var nonPayable = InState(PaymentQueueState.NotPayable);
        // Future rows asked for ahead are those already pre-reviewed, shown as a suffix on the
        // tile's amount.
        var futureCleared = future.Count(r => r.Status == ServiceClaimStatus.PreReviewed);
        var cleared = pending.Count(r => r.ReviewStatus == ClaimReviewStatus.Approved);
        var awaitingFinance = awaitingReview.Count(r => r.ReviewStatus == ClaimReviewStatus.FinanceReview);
        // Counts holds whose look-again date is reached by the shared rule; Tone below treats only
        // a date strictly before today as bad, so a hold due today can be counted here yet still
        // show as a warning.
        var lookAgainDue = onHold.Count(r => PaymentQueueRules.LookAgainDue(r.Payment.HoldLookAgainOn, today));

        // Tile order here is the order shown; each tile's last field is the state its click
        // filters to.
        return
        [
            new("Pending", pending.Count,
                pending.Count > 0 ? FundingText.Cents(Total(pending)) + (cleared > 0 ? $" · {cleared} cleared" : string.Empty) : "nothing pending",
                "Waiting to be confirmed — either the rule for whoever is paid called for no review, or a manager has cleared it. The row says which, with who and when.",
                FundingTone.Neutral, PaymentQueueState.Pending),
            new("Awaiting review", awaitingReview.Count,
                awaitingReview.Count > 0 ? FundingText.Cents(Total(awaitingReview)) + (awaitingFinance > 0 ? $" · {awaitingFinance} Finance" : string.Empty) : "nothing waiting",
                "Nobody has reviewed these yet. Funding › Review holds the same rows; whoever reaches one first reviews it.",
                FundingTone.Warn, PaymentQueueState.AwaitingReview),
            new("Confirmed", confirmed.Count,
                confirmed.Count > 0 ? FundingText.Cents(Total(confirmed)) + " ready to pay" : "nothing confirmed",
                "What a new direct credit will take",
                FundingTone.Good, PaymentQueueState.Confirmed),
            new("On hold", onHold.Count,
                onHold.Count > 0 ? FundingText.Cents(Total(onHold)) + (lookAgainDue > 0 ? $" · {lookAgainDue} to look at" : string.Empty) : "nothing held",
                "Sent back to Funding › Review with a reason and a name, for a manager to chase — released, it returns to the stage it was held at",
                FundingTone.Warn, PaymentQueueState.Held),
            new("Future", future.Count,
                future.Count > 0 ? FundingText.Cents(Total(future)) + (futureCleared > 0 ? $" · {futureCleared} asked ahead" : string.Empty) : "nothing ahead",
                "Pending for a later period: the service period has not ended. Confirming one pays it in advance; it becomes Pending on its own once the period ends.",
                FundingTone.Neutral, PaymentQueueState.Scheduled),
            new("Not confirmable", nonPayable.Count,
                nonPayable.Count != 0 ? $"{nonPayable.Count} {(nonPayable.Count == 1 ? "credit" : "credits")}" : "none",
                "Credits: money coming back onto what is left to spend. No bank row, nothing to confirm.",
                FundingTone.Neutral, PaymentQueueState.NotPayable)
        ];
    }

    /// <summary>
    /// The tone that fits a row's payment state. A hold past its look-again date and a
    /// denial are bad. A hold or a row awaiting review is a warning. A confirmed or
    /// paid row is good.
    /// </summary>
    public static FundingTone Tone(ClaimPaymentDto payment, DateTime today) => payment.State switch
    {
        PaymentQueueState.Held when payment.HoldLookAgainOn is { } t && t.Date < today.Date => FundingTone.Bad,
        PaymentQueueState.Held => FundingTone.Warn,
        PaymentQueueState.Denied => FundingTone.Bad,
        PaymentQueueState.AwaitingReview => FundingTone.Warn,
        PaymentQueueState.Confirmed => FundingTone.Good,
        PaymentQueueState.Scheduled => FundingTone.Info,
        PaymentQueueState.Paid => FundingTone.Good,
        _ => FundingTone.Neutral
    };

    /// <summary>
    /// What a row is waiting on, the period it is for, and the date it has waited since.
    /// </summary>
    public static (string Detail, string Stage, DateTime Since) Waiting(FundingClaimRowDto row, DateTime today)
    {
        var payment = row.Payment;
        var stage = $"for {PeriodShort(row.ClaimStartDate, row.ClaimEndDate)}";

        switch (payment.State)
        {
            case PaymentQueueState.Held:
            {
                var look = LookAgainReading(payment.HoldLookAgainOn, today);
                // The shown date falls back from look-again to held-on to waiting-since, so a hold
                // with no look-again date still sorts by when it was held.
                return (look, stage, payment.HoldLookAgainOn ?? payment.HeldOn ?? payment.WaitingSince);
            }

            case PaymentQueueState.Denied:
                // A missing denial date falls back to the waiting-since date for both the words
                // and the date shown.
                return ("Denied " + FundingText.Stamp(payment.DeniedOn ?? payment.WaitingSince), stage, payment.DeniedOn ?? payment.WaitingSince);

            case PaymentQueueState.Confirmed:
                return ("Confirmed " + FundingText.Stamp(payment.ConfirmedOn ?? payment.WaitingSince), stage, payment.ConfirmedOn ?? payment.WaitingSince);

            // A pending row reads "Cleared" only when a manager approved it and a review date
            // exists; an approved row with no date falls through to its entry date.
            case PaymentQueueState.Pending when row.ReviewStatus == ClaimReviewStatus.Approved && row.DateReviewed is { } cleared:
                return ("Cleared " + FundingText.Stamp(cleared), stage, cleared);

            default:
                return ("Entered " + FundingText.Stamp(row.CreatedOn), stage, row.CreatedOn);
        }
    }

    /// <summary>
    /// What a look-again date says about a held claim: nobody has set one, it is
    /// overdue, it is due today, or it is still ahead.
    /// </summary>
    public static string LookAgainReading(DateTime? lookAgain, DateTime today)
    {
        if (lookAgain is not { } when)
            return "No date set";

        // Whole days between the dates, times of day dropped: a look-again on 10 Jul read on 13
        // Jul gives 3, "Overdue by 3 days"; a negative count means the date is still ahead.
        var late = (today.Date - when.Date).Days;
        return late > 0 ? $"Overdue by {late} {(late == 1 ? "day" : "days")}" :
               late == 0 ? "Due today" : "Due " + FundingText.Day(when);
    }

    /// <summary>
    /// "17 – 31 Jul" for a period. A date in or before 1900 stands for no date, so such
    /// a period is shown as a full range.
    /// </summary>
    public static string PeriodShort(DateTime start, DateTime end)
    {
        // Checked first, so a placeholder year never reaches the short forms below and both ends
        // are shown in full.
        if (start.Year <= 1900 || end.Year <= 1900)
            return FundingText.Range(start, end);

        // A one-day period shows as a single day rather than a range of a day to itself.
        if (start.Date == end.Date)
            return FundingText.Day(start);

        // Across a year end only the full range names both years, so the short forms below are
        // kept to one year.
        if (start.Year != end.Year)
            return FundingText.Range(start, end);

        var culture = NzCulture.Nz;
        // Same month shows the start as its day number alone, "17 – 31 Jul"; different months keep
        // the start's month, "28 Jun – 3 Jul".
        return start.Month != end.Month
            ? start.ToString("d MMM", culture) + " – " + FundingText.Day(end)
            : $"{start.Day} – {FundingText.Day(end)}";
    }

    // ---------------------------------------------------------------- review panel

    /// <summary>
    /// A due-date reading for the detail pane, with the tone it calls for.
    /// </summary>
    public static (string Value, FundingTone Tone) LookAgainFlag(DateTime? lookAgain, DateTime today)
    {
        if (lookAgain is not { } when)
            return ("No date set", FundingTone.Bad);

        var late = (today.Date - when.Date).Days;
        // Same day arithmetic as LookAgainReading, but no date set reads as bad here, since a hold
        // with nothing to chase it is the worst case in the detail pane; the list reading stays
        // neutral words only.
        return late > 0 ? ("Overdue — due " + FundingText.Day(when) + ", " + (late == 1 ? "yesterday" : late + " days ago"), FundingTone.Bad) :
               late == 0 ? ("Due today", FundingTone.Warn)
                         : ("Due " + FundingText.Day(when), FundingTone.Warn);
    }

    // ---------------------------------------------------------------- payments

    /// <summary>The review rule behind a payment, in words.</summary>
    public static string RuleWords(ClaimPaymentDto payment) => RuleWords(payment.ReviewRule, payment.ReviewLimit, payment.ReviewPeriod);

    /// <summary>A review rule, with its limit and period, in words.</summary>
    public static string RuleWords(ClaimReviewRule rule, decimal? limit, ClaimReviewPeriod? period) => rule switch
    {
        ClaimReviewRule.AllClaims => "Every claim",
        ClaimReviewRule.Unlimited => "No further review",
        _ => limit is { } bound ? "Only over " + FundingText.Cents(bound) + " a " + PeriodNoun(period) : "Only over a limit",
    };

    /// <summary>The noun for a limit's period: "week", "fortnight" or "month".</summary>
    public static string PeriodNoun(ClaimReviewPeriod? period) => period switch
    {
        ClaimReviewPeriod.Week => "week",
        ClaimReviewPeriod.Fortnight => "fortnight",
        _ => "month",
    };

    /// <summary>
    /// One claim is written out as "1 claim"; larger counts use thousands separators, 1200 reading
    /// "1,200 claims".
    /// </summary>
    static string Claims(int n) => n == 1 ? "1 claim" : $"{n:N0} claims";

    public static string PoolSuffix(DirectCreditPoolDto pool) => $"{pool.Waiting} · {FundingText.Cents(pool.Total)}";

    public static int PoolCount(IEnumerable<FundingClaimRowDto> confirmedLines) => confirmedLines.Count();

    public static string PoolTitle(DirectCreditPoolDto pool) =>
        $"Opens a direct credit and puts every confirmed claim on it — {pool.Waiting} claims, {FundingText.Cents(pool.Total)} including GST. It stays open until the bank file is made.";

    // ---------------------------------------------------------------- account detail

    /// <summary>The next step for a direct credit, where one is left.</summary>
    public static string? NextAction(DirectCreditStatus status) => status switch
    {
        DirectCreditStatus.Open => "Make the bank file",
        DirectCreditStatus.FileMade => "Run it",
        _ => null
    };

    /// <summary>
    /// The request a run is made from. It uses the bank file's name and claim set where
    /// a file was made, and the record's otherwise.
    /// </summary>
    public static RunDirectCreditRequest RunBase(BankFileDto? made, DirectCreditRecordDto record) => new()
    {
        FileName = made is null ? record.Record.FileName : made.FileName,
        ClaimSetHash = made?.ClaimSetHash ?? record.ClaimSetHash,
    };

    /// <summary>
    /// Flags of zero or below add nothing, so the sentence only appears when at least one thing is
    /// flagged.
    /// </summary>
    public static string MakeFileLine(int bankRows, decimal total, string providerAccount, int flags) =>
        $"The bank file is made from the {bankRows} bank rows on it and totals {FundingText.Cents(total)}. " +
        $"It debits the provider's account, {providerAccount}. Making it pays nobody: the file is carried to the bank." +
        (flags <= 0 ? string.Empty : $" {flags} {(flags == 1 ? "thing is" : "things are")} flagged above; none of them stops the file.");

    public static string RunLine(int claims, int lines) =>
        $"Running it marks all {claims} claims on it Paid, writes today's date and your name onto every one, " +
        $"and issues this direct credit's id and keeps its {lines} lines as the history. It sends nothing: a payment " +
        $"advice is made from the contractor's record. Nothing reverses it.";

    /// <summary>
    /// How many payment advices are ready to send, and how many parties are paid.
    /// </summary>
    public static string AdviceLine(int partiesPaid, int withoutEmail, bool ran, int? ranCount = null)
    {
        // Once run, the count from the run is preferred where given, so the line reports what was
        // paid rather than the live pool; before a run the current count is used.
        var parties = ran ? ranCount ?? partiesPaid : partiesPaid;
        // Clamped at zero so more parties without email than parties paid never shows a negative
        // number ready to send.
        var ready = Math.Max(0, parties - withoutEmail);
        var paid = $"{parties} {(parties == 1 ? "party" : "parties")} paid";
        return ran ? $"{ready} ready to send · {paid}" : $"{ready} to send when it is run · {paid}";
    }

    public static string LadderFoot(DirectCreditRowDto record) => record.Status switch
    {
        DirectCreditStatus.Run =>
            $"Every claim on it carries {FundingText.Day(record.RanOn ?? record.OpenedOn)} as its paid date, written by {record.RanByName ?? "whoever ran it"}, and none of them is in the queue any more. Its payment advices are ready to send.",
        DirectCreditStatus.FileMade =>
            "The file has been made and nothing is paid yet. Running it is the act that marks the claims Paid — and if a claim has been confirmed or taken back since, make the file again first, because the bank gets the file and not this screen.",
        _ =>
            "What is on it is what the queue has confirmed. To take a claim off, take its confirmation back in the queue; to add one, confirm it there.",
    };

    /// <summary>
    /// Sums the claim amounts; an empty set totals zero, though the tiles show a word for none
    /// before reaching it.
    /// </summary>
    internal static decimal Total(IEnumerable<FundingClaimRowDto> set) => set.Sum(r => r.Amount);
}
