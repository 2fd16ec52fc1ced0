namespace Raldalio.Core.Funding
{
    /// <summary>Where a claim is routed as it is added: for staff review or straight through.</summary>
    public static class ClaimRoutingRules
    {
        /// <summary>The refusal when a reimbursement-type claim has nothing attached to show it was paid.</summary>
        public const string ProofOfPaymentRefusal =
            "Proof of payment is required for this payee. The client has paid this already, so the claim pays them back. "
            + "Attach a copy of the bank transaction showing the client's name and the payment, or a receipt showing it was paid.";

        /// <summary>
        /// The refusal when the claim is in the claimant's own records — their own receipts or
        /// reimbursement, which the remote writer may enter on their behalf. Staff and carers
        /// have no upload affordance there, so the client-shaped wording sent them nowhere; a
        /// remote reader would not recognise their own record as "the client".
        /// </summary>
        public const string ProofOfPaymentRefusalOwnRecord =
            "Proof of payment is required for this payee. You have paid this already, so the claim pays you back. "
            + "Attach a copy of the bank transaction showing your name and the payment, or a receipt showing it was paid.";

        public const string NoProofReason = "No proof of payment attached — this payee is not paid direct";
        public const string EveryClaimReason = "Every claim to this payee is reviewed before payment";
        public const string ReverificationReason = "The payee's bank account changed — direct claims wait until the new account is verified";
        public const string BankDiffersReason = "Bank account on the invoice differs from the approved record";
        public const string SomeoneElseReason = "The invoice is addressed to someone who is neither the client nor the provider";

        /// <summary>
        /// Whether a claim needs proof of payment attached.
        /// <para>
        /// A Client account paid direct, and a provider account, are paid where the invoice says
        /// they are, so there should be no receipt to attach. Every other payee — one-off,
        /// reimbursement, wage reimbursement, received funding, and a Client account not
        /// authorised to be paid direct — pays someone the client has already paid, so the claim
        /// must show proof of that payment.
        /// </para>
        /// </summary>
        public static bool ProofOfPaymentRequired(
            Enums.PaymentInformationType type, bool payDirect)
            => PaymentTypeRules.IsReimbursementLike(type) || !payDirect;

        /// <summary>
        /// Whether a claim needs proof of payment attached, given what it is for.
        /// <para>
        /// The wage-reimbursement waiver reads what it is for, not what the entry is. It applies to
        /// the standard wage-reimbursement payee type AND to a manually-entered one-off payment
        /// bearing the wage-reimbursement purpose — they are the same kind of payment to a reviewer,
        /// and must be treatable in the same way. Everything else on the reimbursement-like side of
        /// the split (an actual reimbursement, received funding) keeps its receipt requirement.
        /// </para>
        /// </summary>
        public static bool ProofOfPaymentRequired(
            Enums.PaymentInformationType type, bool payDirect, Enums.FundingPurpose purpose)
            => ProofOfPaymentRequired(type, payDirect) && !WaivesProofOfPayment(type, purpose);

        /// <summary>
        /// Whether the wage-reimbursement proof-of-payment waiver applies to this claim.
        /// The one shared definition behind both the backend gate and the client UI, so they cannot disagree.
        /// </summary>
        public static bool WaivesProofOfPayment(
            Enums.PaymentInformationType type, Enums.FundingPurpose purpose)
            => purpose == Enums.FundingPurpose.WageReimbursement && PaymentTypeRules.IsReimbursementLike(type);

        /// <summary>The per-period limit reason, naming the budgeted figure when there is one.</summary>
        public static string OverLimitReason(decimal limit, Enums.ClaimReviewPeriod period,
            decimal periodTotal, DateTime periodStart)
            => $"Over the ${limit:N0} per {PaymentReviewRules.PeriodNoun(period)} limit for this payee — "
                + $"${periodTotal:N0} claimed in the {PaymentReviewRules.PeriodNoun(period)} from {periodStart:d MMM}";

        /// <summary>The saved note when an entered claim would have been held and was not.</summary>
        public static string ClearedOnEntryNote(string wouldHaveHeld)
            => wouldHaveHeld is { Length: > 0 } reason
                ? $"Entered by a reviewer, so not held for review. It would have been held: {reason}"
                : "Entered by a reviewer, so not held for review";

        /// <summary>The reason a claim is held because its invoice number is already on a claim to the payee.</summary>
        public static string DuplicateReason(string reference)
            => $"Likely duplicate — invoice number {reference} is already claimed to this payee";

        /// <summary>Whether a hold reason is the duplicate screen's, for the message that explains it.</summary>
        public static bool IsDuplicateReason(string? reason)
            => reason?.StartsWith("Likely duplicate", StringComparison.Ordinal) == true;

        /// <summary>
        /// The bounds of the period containing a date: the calendar week (Monday to Sunday),
        /// fortnight (from a Monday every other week), or month (from the first of it).
        /// </summary>
        public static (DateTime Start, DateTime EndExclusive) PeriodWindow(
            Enums.ClaimReviewPeriod period, DateTime date)
        {
            var day = date.Date;
            switch (period)
            {
                case Enums.ClaimReviewPeriod.Week:
                {
                    // The day-of-week value has Sunday as 0, so adding 6 and taking mod 7 gives
                    // days since Monday: Sunday steps back 6, Monday 0, Wednesday 2.
                    var start = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));   // Monday
                    return (start, start.AddDays(7));
                }
                case Enums.ClaimReviewPeriod.Fortnight:
                {
                    // Snap to the Monday of the week first, so the week count from the epoch is
                    // always a whole number and the fortnight starts on a Monday.
                    var monday = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
                    // Moving this epoch by one week would shift every fortnight boundary, so a
                    // period total already recorded against a start date would no longer line up.
                    var epoch = new DateTime(2024, 1, 1);                       // a Monday
                    // The fortnights run two weeks at a time from the epoch. The week count is
                    // floored and its parity taken as a true modulo, so a date before the epoch
                    // falls in the right fortnight as well.
                    var weeks = (int)Math.Floor((monday - epoch).TotalDays / 7);
                    // A plain % keeps the sign of a negative week count, so -3 % 2 is -1; adding 2
                    // and taking % 2 again turns that into 1, giving a parity of 0 or 1 either
                    // way.
                    var weekInPair = ((weeks % 2) + 2) % 2;
                    // Stepping back by the parity lands on the first week of the pair. For weeks =
                    // 5, weekInPair = 1 and the start is epoch + 28 days; for weeks = -3,
                    // weekInPair = 1 and the start is epoch - 28 days.
                    var start = epoch.AddDays((weeks - weekInPair) * 7);
                    return (start, start.AddDays(14));
                }
                default:
                {
                    // Any day of the month maps to the first, and AddMonths(1) gives the first of
                    // the next month as an exclusive end, so month lengths and leap years need no
                    // handling.
                    var start = new DateTime(day.Year, day.Month, 1);
                    return (start, start.AddMonths(1));
                }
            }
        }

        /// <summary>
        /// The reason a claim is held for review, or null when none applies. Order matters: a
        /// payee under new-account reverification holds before anything else, then missing
        /// proof, then a duplicate invoice number, then mandatory review, then the limit.
        /// </summary>
        public static string? HoldReason(
            Enums.PaymentReviewStatus payeeStatus,
            Enums.ClaimReviewRule rule,
            decimal? limit,
            Enums.ClaimReviewPeriod period,
            decimal thisClaimExcludingGst,
            decimal alreadyClaimedInPeriod,
            DateTime periodStart,
            bool proofRequired,
            bool proofAttached,
            bool duplicateReference,
            string? reference)
        {
            // Reverification comes first, so a payee whose account has changed is held for that
            // reason even when proof is missing or the claim is a duplicate.
            if (payeeStatus == Enums.PaymentReviewStatus.Reverification)
                return ReverificationReason;
            if (proofRequired && !proofAttached)
                return NoProofReason;
            // A duplicate flag without a reference is ignored here, because the reason has to
            // quote the invoice number.
            if (duplicateReference && reference is { Length: > 0 })
                return DuplicateReason(reference);
            if (rule == Enums.ClaimReviewRule.EveryClaim)
                return EveryClaimReason;
            // The limit test is only made under the OverLimit rule and with a limit set; a null
            // limit never holds. The sum includes this claim and the test is strictly greater, so
            // with a limit of 500, 300 already claimed and 200 now, the total of 500 is not held,
            // while 201 would be.
            if (rule == Enums.ClaimReviewRule.OverLimit && limit is { } cap
                && alreadyClaimedInPeriod + thisClaimExcludingGst > cap)
            {
                // The figure quoted is the period total including this claim, not the claim on its
                // own.
                return OverLimitReason(cap, period,
                    alreadyClaimedInPeriod + thisClaimExcludingGst, periodStart);
            }
            return null;
        }

        /// <summary>
        /// The reader-facing label for who an invoice is addressed to. Plain words, as the
        /// application serves — never the stored enum name; anything else reads as not recorded.
        /// </summary>
        public static string AddressedToLabel(Enums.InvoiceAddressedTo addressedTo)
            => addressedTo switch
            {
                Enums.InvoiceAddressedTo.Client => "The client",
                Enums.InvoiceAddressedTo.Provider => "The provider",
                Enums.InvoiceAddressedTo.SomeoneElse => "Someone else",
                _ => "Not recorded",
            };

        /// <summary>
        /// The label for the remote reader's own view. "The client" on that row means nothing —
        /// they are the client, looking at what the provider sent them.
        /// </summary>
        public static string AddressedToLabelFor(Enums.InvoiceAddressedTo addressedTo, bool ownRecord)
            => ownRecord && addressedTo == Enums.InvoiceAddressedTo.Client
                ? "You"
                : AddressedToLabel(addressedTo);

        /// <summary>
        /// What was read off an invoice: who it is addressed to, and the bank account on it if any.
        /// </summary>
        public sealed record InvoiceFacts(
            Enums.InvoiceAddressedTo AddressedTo,
            string? BankAccount)
        {
            /// <summary>
            /// "Not examined" as a value, for a caller that has no invoice to supply — a manual
            /// addition, where the reviewer has already described the bill. Carrying this rather
            /// than null keeps the call sites declarative.
            /// </summary>
            public static readonly InvoiceFacts NotRecorded = new(
                Enums.InvoiceAddressedTo.NotRecorded, null);
        }

        /// <summary>
        /// The refusal when an entered invoice names a bank account the payee's record does not
        /// have on file. Null where the invoice cannot disagree with the record — no account read
        /// off it, or no account to disagree with.
        /// </summary>
        public static string? BankMismatchRefusal(string? invoiceAccount, string? approvedAccount, string? payeeName)
        {
            // An account with no digits at all on either side gives no refusal, so a missing or
            // blank account never blocks entry.
            if (BankAccountRules.Digits(invoiceAccount).Length == 0
                || BankAccountRules.Digits(approvedAccount).Length == 0)
                return null;
            if (SameBankAccount(invoiceAccount, approvedAccount))
                return null;

            // A blank or whitespace-only name falls back to generic wording, so the message never
            // reads "'s".
            var whose = string.IsNullOrWhiteSpace(payeeName) ? "the payee's" : $"{payeeName.Trim()}'s";
            return $"The bank account on the invoice ({BankAccountRules.Punctuate(invoiceAccount)}) does not match "
                + $"the one on {whose} payment information ({BankAccountRules.Punctuate(approvedAccount)}). A change "
                + "of bank account must be confirmed and the payment information updated before this claim is added.";
        }

        /// <summary>
        /// The reason an entered claim is held for review from what its invoice says — a bank
        /// account that differs from the approved record, or an invoice addressed to someone
        /// neither the client nor the provider.
        /// </summary>
        public static string? InvoiceHoldReason(InvoiceFacts facts, string? approvedBankAccount)
        {
            var invoiceAccount = facts.BankAccount;
            // Unlike BankMismatchRefusal, this checks only for non-empty text, not digits, so a
            // reading with no digits against a real account compares as different.
            if (invoiceAccount is { Length: > 0 } && approvedBankAccount is { Length: > 0 } account
                && !SameBankAccount(invoiceAccount, account))
            {
                return BankDiffersReason;
            }
            // A bank difference takes precedence; an invoice addressed to someone else is reported
            // only when the accounts agree or one is missing.
            return facts.AddressedTo == Enums.InvoiceAddressedTo.SomeoneElse ? SomeoneElseReason : null;
        }

        /// <summary>
        /// Whether two bank account readings are the same account. Compared as digits rather than
        /// text — the approved record holds dashes while the act of reading produces whatever it
        /// produces.
        /// </summary>
        public static bool SameBankAccount(string? a, string? b)
            => BankDigits(a) == BankDigits(b);

        /// <summary>
        /// Digits of a bank account reading. A fifteen-digit reading carries a two-digit suffix,
        /// so a nought is put before its last two digits to give the sixteen-digit form, and the
        /// two forms of one account compare equal.
        /// </summary>
        private static string BankDigits(string? text)
        {
            // Dashes, spaces and any other non-digits are dropped, so "12-3456-7890123-00" and "12
            // 3456 7890123 00" compare equal.
            var digits = new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
            // For example, the 15 digits 123456789012301 become 1234567890123001; readings of any
            // other length keep their digits unchanged.
            return digits.Length == 15 ? digits[..13] + "0" + digits[13..] : digits;
        }

        /// <summary>
        /// The review route for a claim being entered: held for review with the manager's reason
        /// when there is one, otherwise clear to flow through to payment.
        /// </summary>
        public static ClaimRoute Route(string? managerReason) =>
            managerReason is not null
                ? new ClaimRoute(Enums.ClaimReviewStatus.PendingReview, managerReason)
                : ClaimRoute.Clear;

        /// <summary>The outcome of routing: the review status to set, and the manager's reason (null when clear).</summary>
        public sealed record ClaimRoute(Enums.ClaimReviewStatus Status, string? Reason)
        {
            /// <summary>A claim entered directly into finance: flows through to payment.</summary>
            public static readonly ClaimRoute Clear = new(Enums.ClaimReviewStatus.None, null);
        }

        /// <summary>
        /// A claim's review state over its derived one: while a claim is in review its lifecycle
        /// status reads "On hold" regardless of what it would be underneath.
        /// </summary>
        public static Enums.ServiceClaimStatus Underlying(
            Enums.ClaimReviewStatus review, Enums.ServiceClaimStatus derived) =>
            review is Enums.ClaimReviewStatus.PendingReview or Enums.ClaimReviewStatus.AwaitingFinance
                or Enums.ClaimReviewStatus.Returned
                ? Enums.ServiceClaimStatus.OnHold
                : derived;

        /// <summary>
        /// The single qualifier shown for a claim wherever it appears with its lifecycle status.
        /// A claim on hold, paid or refunded keeps its lifecycle label; otherwise a review state of
        /// its own takes the label. Derived as one rule, so one state is not known by different
        /// words in different places.
        /// </summary>
        public static string DisplayStatus(
            Enums.ClaimReviewStatus review, Enums.ServiceClaimStatus status, string underlyingLabel) =>
            status is Enums.ServiceClaimStatus.OnHold or Enums.ServiceClaimStatus.Paid
                or Enums.ServiceClaimStatus.Refunded
                ? underlyingLabel
                : review switch
                {
                    Enums.ClaimReviewStatus.PendingReview => "Awaiting review",
                    Enums.ClaimReviewStatus.AwaitingFinance => "Awaiting finance",
                    Enums.ClaimReviewStatus.Returned => "Returned",
                    Enums.ClaimReviewStatus.Reviewed => "Reviewed",
                    _ => underlyingLabel,
                };

        /// <summary>Whether a claim sits in the review flow at all.</summary>
        public static bool InReview(Enums.ClaimReviewStatus review) =>
            review is Enums.ClaimReviewStatus.PendingReview or Enums.ClaimReviewStatus.AwaitingFinance;

        /// <summary>
        /// The single source of what an invoice may be addressed to, for every list that offers
        /// the choice.
        /// </summary>
        public static readonly IReadOnlyList<Enums.InvoiceAddressedTo> AddressedToChoices =
        [
            Enums.InvoiceAddressedTo.Client,
            Enums.InvoiceAddressedTo.Provider,
            Enums.InvoiceAddressedTo.SomeoneElse,
        ];
    }
}
