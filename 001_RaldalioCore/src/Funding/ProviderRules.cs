using System.ComponentModel.DataAnnotations;

namespace Raldalio.Core.Funding
{
    /// <summary>
    /// What the provider account says to the organisation that owns it: what it is, when it may
    /// change, and the one place a wording rule lives.
    /// </summary>
    public static class ProviderRules
    {
        /// <summary>The line under the provider account's row.</summary>
        public const string RowSubline = "Provider — on every client";

        /// <summary>The kind the provider account is shown as.</summary>
        public const string Kind = "Provider";

        /// <summary>The note under the provider account's bank details.</summary>
        public const string BankFoot = "Every client's Provider account pays into this account. A claim or credit against it is recorded when Finance adds it, without review.";

        /// <summary>The note under the list of clients the provider account is on.</summary>
        public const string ClientsFoot = "Added to every client's payment information as their Provider account when the client is created or a funded service line is added, and shown there read-only.";

        /// <summary>The refusal when the provider account is added as a payee.</summary>
        public const string AddNeedsManage = "The provider account is added by someone who manages client funding, with Add the provider account on the client's Payment information. It cannot be added as a payee.";

        /// <summary>The refusal when a payee and the provider account are changed into each other.</summary>
        public const string TypeChangeRefused = "A payee cannot be changed into the provider account, or the provider account into a payee. The provider account is written from the provider record.";

        /// <summary>The hint beside a credit's note.</summary>
        public const string CreditNoteHint = "Why the client was overcharged. Staff only — the client sees the credit on their statement, not this.";

        /// <summary>The refusal when a credit has no reason.</summary>
        public const string CreditReasonRequired = "A credit needs its reason — the administration note is what the statement cannot say.";

        /// <summary>The code for credits that add up to more than was paid.</summary>
        public const string CreditsOverTotalCode = "CREDITS_OVER_TOTAL";

        /// <summary>The status line of a credit request.</summary>
        public const string CreditRequestStatusLine = "Waiting for approval";

        /// <summary>The refusal when a requester tries to change a credit.</summary>
        public const string CreditChangeRefusal = "A credit is changed by a reviewer. To change a credit you requested, delete the request and send a new one.";

        /// <summary>
        /// Whether a caller may edit the provider account. Evaluated the same way wherever the
        /// rule is enforced, so the button and the request cannot disagree.
        /// </summary>
        public static bool CanEdit(bool holdsFinance) => holdsFinance;

        /// <summary>
        /// How many clients a provider account reaches. <paramref name="clientsHolding"/> is a
        /// count of clients, not of people, so the wording does not pluralise the client.
        /// </summary>
        public static string ClientCount(int clientsHolding) => $"All {clientsHolding:N0} clients";

        /// <summary>
        /// The provider's bill and statement reference, written from the invoice template and
        /// ignoring the placeholder's case — the invoice writer matches it case-insensitively, so
        /// the two agree on what a template reads. Trimmed, because the stored account number
        /// keeps every space the person typed.
        /// </summary>
        public static string InvoiceReference(string? template, string? clientCode)
            => string.IsNullOrWhiteSpace(template)
                ? string.Empty
                : template.Replace("{client code}", clientCode ?? string.Empty,
                    StringComparison.OrdinalIgnoreCase).Trim();

        /// <summary>
        /// The bank an account number pays into, or null where the text carries no account at all.
        /// </summary>
        /// <remarks>
        /// Read off the bank number the account begins with. The account number stays the figure
        /// on the page; the bank beside it is a reading of it, and an unrecognised number shows
        /// nothing rather than the wrong bank.
        /// </remarks>
        public static string? BankOf(string? accountNumber)
        {
            // Any punctuation in the number is stripped first, so a leading dash or space does not
            // hide the bank prefix.
            var digits = new string((accountNumber ?? string.Empty).Where(char.IsDigit).ToArray());
            // Fewer than two digits cannot name a bank, so the result is null, which is the same
            // as for an unrecognised prefix.
            if (digits.Length < 2)
                return null;
            // Only the first two digits are read; several prefixes map to the same name, and any
            // prefix not listed gives null rather than a guess.
            return digits[..2] switch
            {
                "01" => "ANZ",
                "02" => "BNZ",
                "03" => "Westpac",
                "06" => "ANZ",
                "11" => "ANZ",
                "12" => "ASB",
                "13" => "TSB",
                "15" => "TSB",
                "20" => "ANZ",
                "21" => "ANZ",
                "24" => "ANZ",
                "25" => "ANZ",
                "30" => "HSBC",
                "31" => "Citibank",
                "38" => "Kiwibank",
                "88" => "Bank of China",
                _ => null,
            };
        }

        /// <summary>
        /// Whether a credit may be entered against a claim, decided from the claim's own state:
        /// only a reviewer, and only against a paid claim. Evaluated the same wherever adding or
        /// confirming a credit is decided.
        /// </summary>
        public static bool CanCredit(Enums.ServiceClaimStatus status, bool holdsReview)
            => holdsReview && status == Enums.ServiceClaimStatus.Paid;

        /// <summary>
        /// The reason a credit may not exceed the claim it reverses.
        /// </summary>
        public static string OverCapRefusal(decimal paidTotal)
            => $"A credit cannot be for more than the claim it reverses — ${paidTotal:N2} was paid.";

        /// <summary>
        /// The reason a credit's amount is refused, or null where the amount fits: nothing or
        /// less to credit, or more than was paid.
        /// </summary>
        public static string? CapRefusal(decimal amountToCredit, decimal paidTotal)
        {
            // Zero and negative amounts are refused before the cap check, so OverCapRefusal is
            // only ever given a positive amount.
            if (amountToCredit <= 0)
                return "The amount to credit reads like 184.00.";
            // An amount equal to the paid total passes; only a strictly larger one is refused.
            return amountToCredit > paidTotal ? OverCapRefusal(paidTotal) : null;
        }

        /// <summary>
        /// The reason credits against a claim may not exceed what was paid on it. Names the dollars
        /// of headroom left when there is any, with the count of claims when the refusal
        /// aggregates more than one.
        /// </summary>
        public static string? TotalCapRefusal(decimal amountToCredit, decimal paidTotal, decimal alreadyCredited, int paidClaims = 1)
        {
            // With nothing credited yet there is no aggregate refusal, so a first credit is
            // bounded by CapRefusal alone; a later one is refused only when the running total is
            // strictly over the paid total.
            if (alreadyCredited <= 0 || amountToCredit + alreadyCredited <= paidTotal)
                return null;
            // Clamped at zero, because earlier credits can already exceed the paid total, and a
            // negative headroom would read as a negative dollar figure.
            var headroom = Math.Max(0m, paidTotal - alreadyCredited);
            var remains = headroom == 0 ? "so nothing more can be credited." : $"so at most ${headroom:N2} can be credited.";
            // A count of zero or below is worded as a single claim, so the plural message only
            // appears for two or more claims.
            return paidClaims <= 1
                ? $"The credits against a claim cannot add up to more than it. ${paidTotal:N2} was paid and ${alreadyCredited:N2} is already credited, {remains}"
                : $"The credits against this payee's claims for this service period and purpose cannot add up to more than was paid on them. "
                  + $"${paidTotal:N2} was paid on {paidClaims} claims and ${alreadyCredited:N2} is already credited against them, {remains}";
        }

        /// <summary>
        /// The review status a credit enters with, decided from whether its claim was paid to the
        /// provider rather than to the client. A client payment's credit is held for review; a
        /// provider claim's credit is not held.
        /// </summary>
        public static Enums.ClaimReviewStatus CreditRoute(bool paidToProvider)
            => paidToProvider ? Enums.ClaimReviewStatus.None : Enums.ClaimReviewStatus.PendingReview;

        /// <summary>
        /// The lifecycle status line a confirmation form shows for a credit of the given payment
        /// route. A client payment's credit is held and reviewed; a provider claim's credit is
        /// recorded as paid when it is added.
        /// </summary>
        public static string CreditStatusLine(bool paidToProvider)
            => paidToProvider ? "Paid — recorded on Add" : "Awaiting review";

        /// <summary>
        /// The status note beside that line. Where the credit lands differs: a provider credit is
        /// deducted from the next invoice at once, while any other is shown for its review first.
        /// </summary>
        public static string CreditStatusHint(bool paidToProvider)
            => paidToProvider
                ? "A credit against the provider is paid as the claim was, so it comes off the next invoice."
                : "Becomes Credit when a reviewer confirms it, as the claim it reverses was.";

        /// <summary>
        /// The reason a credit is parked on the review queue, naming the claim it reverses.
        /// </summary>
        public static string CreditHoldReason(string reference)
            => $"Credit against claim {reference} — reviewed as the claim it reverses was";

        /// <summary>
        /// Whether a credit a caller may not enter directly lands on the reviewer's queue as a
        /// request rather than being refused outright.
        /// </summary>
        public static bool IsRequest(bool holdsReview, bool holdsRequest) => !holdsReview && holdsRequest;

        /// <summary>
        /// The queue line for a credit request.
        /// </summary>
        public static string CreditRequestHoldReason(string reference)
            => $"Credit requested against claim {reference}. Approve it to apply the credit, or return it with a reason.";

        /// <summary>
        /// The lifecycle status note for a credit request, read from where it will land once approved.
        /// </summary>
        public static string CreditRequestStatusHint(bool paidToProvider)
            => paidToProvider
                ? "A reviewer approves it in Funding › Review. Approved, it is paid as the claim was, so it comes off the next invoice."
                : "A reviewer approves it in Funding › Review. Approved, it becomes Credit, as the claim it reverses was.";

        /// <summary>
        /// Whether a held claim goes back to paid once its review clears: only a credit (a
        /// negative amount) that was paid before it was held.
        /// </summary>
        public static bool ClearsToPaid(decimal amount, Enums.ServiceClaimStatus? statusBeforeReview)
            => amount < 0 && statusBeforeReview == Enums.ServiceClaimStatus.Paid;
    }
}
