using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Core.Funding;

/// <summary>
/// The rules of payee payment-channel review. One static source both applications read
/// — the reviewing manager, the submitter watching their record, and the claim form that cannot
/// name a payee until they are approved — so a button, a badge and a save can never disagree about
/// what must happen next.
///
/// The constants are the values stored on <c>PaymentDocument.Category</c>,
/// <c>PaymentReviewEvent.Check</c> and <c>ClientPaymentSettings.PaymentEntity</c>: changing one
/// orphans what was filed against it.
/// </summary>
public static class PaymentReviewRules {
	// --- What each payee kind must produce ---

	/// <summary>Stored on <c>PaymentDocument.Entity</c>.</summary>
	public const string PaymentEntity = "PaymentInformation";
	public const string BankProofCategory = "PayeeBankProof";
	public const string FirstInvoiceCategory = "PayeeFirstInvoice";
	public const string DeclarationCategory = "PayeeDeclaration";
	public const string AgreementCategory = "PayeeAgreement";

	/// <summary>
	/// What a payee must hand over by kind. A declaration keeps an independent contractor's payee
	/// record able to answer for itself if an audit comes — the open debate ends at the mode.
	/// An agreement is kept where one exists but is not demanded.
	/// </summary>
	public static IReadOnlyList<RequiredDocument> Documents(PayeeKind? kind, bool isSelf) {
		// The payee's own account needs only bank proof; kind is ignored here.
		if (isSelf) return [new RequiredDocument(BankProofCategory, "Bank proof", true)];

		var list = new List<RequiredDocument> {
			new(BankProofCategory, "Bank proof", true),
			new(FirstInvoiceCategory, "First invoice", true)
		};
		// A support worker working as a contractor files the declaration and payment rides on it;
		// an employee's pay is their wage, so it is for contractors only.
		if (kind == PayeeKind.IndependentContractor)
			list.Add(new(DeclarationCategory, "Support worker declaration", true));
		// Added last and marked not required, so it appears for every non-self kind without
		// blocking the review.
		list.Add(new(AgreementCategory, "Agreement or other document", false));
		return list;
	}

	// --- Who the payment goes into, and whose name is on it -------------------------------

	/// <summary>
	/// Words that say nothing about whose account this is. Stripped before comparing, because
	/// "J &amp; S Holdings Ltd" and "J and S Holdings" are the same payee and the obvious difference
	/// between them is exactly the noise.
	/// </summary>
	private static readonly HashSet<string> Filler = new(StringComparer.Ordinal) {
		"ltd", "limited", "trust", "company", "co", "the", "nz", "new", "zealand"
	};

	/// <summary>
	/// Is the account in somebody else's name? Compared word by word on what remains, not the
	/// whole string, so a surname with the initials in another order is one name and not two.
	///
	/// <para>
	/// A trading name, a married name and a trust account are all legitimate, and so is payment
	/// redirection — the change an attacker makes so that future invoices go to them while the
	/// claim still looks like the client's payment. The check asks the payee; it does not refuse.
	/// </para>
	/// </summary>
	public static bool AccountNameDiffers(string payeeName, string accountName) {
		HashSet<string> payee = SignificantWords(payeeName);
		HashSet<string> account = SignificantWords(accountName);
		// Both sides must keep at least one significant word, so an empty or all-filler name never
		// counts as differing. Any one shared word is enough to call them the same: "Smith J"
		// against "J Smith Trust" leaves {smith} on each side and does not differ.
		return payee.Count > 0 && account.Count > 0 && !account.Overlaps(payee);
	}

	/// <summary>
	/// Every character that is not a letter or digit becomes a space, so "J&amp;S" splits into "j"
	/// and "s". Words of two letters or fewer are then dropped with the filler, which means
	/// initials never decide a match: "J &amp; S Holdings Ltd" leaves only {holdings}.
	/// </summary>
	private static HashSet<string> SignificantWords(string name) {
		string spaced = new string((name ?? string.Empty).ToLowerInvariant()
			.Select(ch => char.IsLetterOrDigit(ch) ? ch : ' ').ToArray());
		// Null reads as empty and yields no words, which the caller treats as "does not differ".
		return spaced.Split(' ', StringSplitOptions.RemoveEmptyEntries)
			.Where(w => w.Length > 2 && !Filler.Contains(w))
			.ToHashSet(StringComparer.Ordinal);
	}

	/// <summary>
	/// The line the reviewing manager reads. Deliberately not alarmist: the most common reason an
	/// account is in someone else's name is that it should be, and an alarm every time teaches
	/// people to wave it through.
	/// </summary>
	public static string AccountNameLine(string payee, string accountName) =>
		$"This account is in the name of {accountName}, not {payee}. Common enough — a trading name, a married name, a trust account — and also what a redirected invoice looks like. Approving is yours; confirming with them first is the check above.";

	// --- The review checks ----------------------------------------------------------------

	public const string CheckInvoiceNamesClient = "invoice-names-client";
	public const string CheckFieldsFilled = "fields-filled";
	public const string CheckBankMatchesProof = "bank-matches-proof";
	/// <summary>
	/// The check keys are stored on PaymentReviewEvent.Check and matched against ticks, so renaming
	/// one makes earlier ticks stop counting.
	/// </summary>
	public const string CheckPurchaseFits = "purchase-fits";
	public const string CheckCompanyExists = "company-exists";
	public const string CheckDeclarationAttached = "declaration-attached";
	public const string CheckNewProofMatches = "new-proof-matches";
	public const string CheckPayeeAskedForChange = "payee-asked";
	public const string CheckAccountHolderConfirmed = "account-holder-confirmed";

	public const string PhoneConfirmLabel = "Confirmed by phone with the payee";
	public const string PhoneConfirmHint = "You phoned them on the number already on their record and they confirmed this change. The reviewer sees it in your name.";
	public const string PhoneCheckMeta = "Phone them on the number already on their record, not one given with the change";

	/// <summary>
	/// What a reviewing manager attests to. Each one is a judgement neither system makes, so the
	/// ticking — and who did it — is the record that the judgement was exercised. Derived from what
	/// the payee gave us and what they are asking for; the reviewer confirms it, they do not
	/// fabricate it.
	/// </summary>
	public static IReadOnlyList<ReviewCheck> Checks(PaymentReviewSubject subject) {
		// The static list is copied so the account-holder check can be inserted without touching
		// the list the other overload returns.
		List<ReviewCheck> checks = [.. Checks(subject.Status, subject.Kind)];
		if (subject.Status != PaymentReviewStatus.Reverification
			&& AccountNameDiffers(subject.PayeeName, subject.AccountName)) {
			// Placed where the attestation belongs: with the checks about the account, which the
			// match check opens.
			int at = checks.FindIndex(c => c.Key == CheckBankMatchesProof) + 1;
			// If the bank-match check were absent FindIndex gives -1 and the insert lands at 0.
			// Every non-reverification list built below contains it, so in practice this goes
			// directly after the bank-match check.
			checks.Insert(at, new ReviewCheck(CheckAccountHolderConfirmed,
				subject.PayeeName.Trim() + " has confirmed they want payment into this account",
				$"It is in the name of {subject.AccountName.Trim()}, not theirs. Ask them, do not assume.", null));
		}
		return checks;
	}

	/// <summary>The static part, for a queue row that has the kind but not the account.</summary>
	public static IReadOnlyList<ReviewCheck> Checks(PaymentReviewStatus status, PayeeKind? kind) {
		// A bank account change re-checks only the new account. The kind-specific checks and the
		// name comparison above do not apply, which is why the first overload also skips
		// reverification.
		if (status == PaymentReviewStatus.Reverification)
			return [
				new ReviewCheck(CheckNewProofMatches, "The new account name and number match the new bank proof",
					"Read them against the document, character by character", "Bank proof"),
				new ReviewCheck(CheckPayeeAskedForChange, "The payee confirmed by phone that the change came from them",
					PhoneCheckMeta, null)
			];
		// Same words as KindLabel; the two switches must stay in step.
		string kindWord = kind switch {
			PayeeKind.Company => "Company",
			PayeeKind.IndependentContractor => "Independent contractor",
			PayeeKind.PayrollBureau => "Payroll bureau",
			_ => "Payee"
		};
		return [
			new ReviewCheck(CheckInvoiceNamesClient, "The first invoice names this client and these details",
				"Payee name, IRD or GST number and account as recorded", "First invoice"),
			new ReviewCheck(CheckFieldsFilled, "Every field this kind of payee needs is filled",
				kindWord + " — identity, contact, address, account", null),
			new ReviewCheck(CheckBankMatchesProof, "The account name and number match the bank proof",
				"Read them against the document, character by character", "Bank proof"),
			new ReviewCheck(CheckPurchaseFits, "What is being bought fits the purchasing guidelines",
				"And does not put the service authorisation at risk of overspend", null),
			// A support worker working as a contractor files a declaration; every other payee is
			// checked against the register.
			kind == PayeeKind.IndependentContractor
				? new ReviewCheck(CheckDeclarationAttached, "The signed support worker declaration is attached",
					"And says they are permitted to work in NZ as a contractor", "Declaration")
				: new ReviewCheck(CheckCompanyExists, "The company exists",
					"Companies Register or Charities Register, with the number and date", null)
		];
	}

	/// <summary>
	/// A verification stamp wins over every status. Otherwise a document is "To verify" only while
	/// required and under review, and the verify action is offered only to a reviewer on a status a
	/// manager decides, so a document on a record with Finance shows as open but cannot be
	/// verified.
	/// </summary>
	public static DocumentState DocumentStateOf(
		bool required, PaymentReviewStatus status, bool viewerReviews,
		DateTime? verifiedOn, string verifiedBy, string uploadedMeta) {
		if (verifiedOn != null) {
			// With no verifier name the line ends at the date rather than showing an empty
			// separator.
			string who = string.IsNullOrWhiteSpace(verifiedBy) ? string.Empty : $" · {verifiedBy}";
			return new DocumentState(VerifiedLabel, "good",
				"Verified " + verifiedOn.Value.ToStamp("d MMM yyyy") + who, false);
		}
		// Optional documents and records outside review show "On file" with no tone.
		bool open = required && InReview(status);
		return new DocumentState(open ? ToVerifyLabel : OnFileLabel,
			open ? "warn" : null, uploadedMeta, open && viewerReviews && ManagerDecides(status));
	}

	/// <summary>
	/// Extra keys in the asserted set are ignored; only the keys this subject's checks require
	/// matter, so a tick left over from an earlier list of checks neither helps nor blocks.
	/// </summary>
	public static bool AllChecked(PaymentReviewSubject subject, IEnumerable<string> asserted) {
		HashSet<string> ticked = asserted.ToHashSet(StringComparer.Ordinal);
		return Checks(subject).All(c => ticked.Contains(c.Key));
	}

	/// <summary>
	/// True while the record is still under review: awaiting the manager, awaiting Finance, or a
	/// changed bank account awaiting verification.
	/// </summary>
	public static bool InReview(PaymentReviewStatus status) =>
		status is PaymentReviewStatus.PendingReview or PaymentReviewStatus.AwaitingFinance or PaymentReviewStatus.Reverification;

	/// <summary>
	/// Who can decide what happens next on this record. A manager answers a submission, and answers
	/// a changed bank account awaiting verification from the same queue.
	/// </summary>
	public static bool ManagerDecides(PaymentReviewStatus status) =>
		status is PaymentReviewStatus.PendingReview or PaymentReviewStatus.Reverification;

	/// <summary>
	/// An invoice cannot be addressed to the provider on a payment to a payee who is not a company
	/// — only a company can invoice, and only where the provider is claiming the GST on the
	/// client's behalf. The condition that decides it is <see cref="PayeeKind"/>, so it is here
	/// next to the gate it feeds, not copied into the page that draws the radio.
	/// </summary>
	public static bool ProviderAddresseeRefused(PaymentReviewSubject subject, InvoiceAddressee addressee) =>
		addressee == InvoiceAddressee.Provider && subject.Kind != PayeeKind.Company;

	/// <summary>
	/// Addressed to the provider with the GST not yet claimed — the checks may pass, but the
	/// record waits on Finance rather than on Approve.
	/// </summary>
	public static bool ProviderRequestPending(PaymentReviewSubject subject, InvoiceAddressee addressee) =>
		addressee == InvoiceAddressee.Provider && !subject.GstClaimed;

	/// <summary>
	/// Approve is offered only once every check is done, the addressee and the GST are settled, and
	/// the reviewer is allowed to decide.
	/// </summary>
	public static bool CanApprove(PaymentReviewSubject subject, IEnumerable<string> asserted, InvoiceAddressee addressee) =>
		ManagerDecides(subject.Status) && AllChecked(subject, asserted)
		&& !ProviderAddresseeRefused(subject, addressee)
		&& !ProviderRequestPending(subject, addressee);

	/// <summary>
	/// Request GST claimed is offered only while this record is awaiting review, the GST has not
	/// been claimed yet, and the addressee makes it possible.
	/// </summary>
	public static bool CanRequestGst(PaymentReviewSubject subject, InvoiceAddressee addressee) =>
		subject.Status == PaymentReviewStatus.PendingReview && !subject.GstClaimed
		&& !ProviderAddresseeRefused(subject, addressee);

	/// <summary>Every review but a bank account re-verification covers the payment settings.</summary>
	public static bool HasSettings(PaymentReviewStatus status) =>
		status != PaymentReviewStatus.Reverification;

	/// <summary>
	/// The bar: a return, a decline and a refusal each say what the submitter must correct,
	/// in words, so they fix it without a phone call.
	/// </summary>
	public const int ReasonMinimumLength = 12;

	public const string ReasonRequired = "A reason is required — it is what they fix.";

	/// <summary>
	/// Whitespace is trimmed before counting, so padding cannot reach the minimum; null counts as
	/// empty and fails.
	/// </summary>
	public static bool ReasonIsEnough(string reason) => (reason ?? string.Empty).Trim().Length >= ReasonMinimumLength;

	/// <summary>The line under the checks that says what still stands between the reviewer and Approve.</summary>
	public static string GateLine(PaymentReviewSubject subject, IEnumerable<string> asserted, InvoiceAddressee addressee) {
		// Finance status comes first, so the count of checks left is never shown while the record
		// sits with Finance.
		if (subject.Status == PaymentReviewStatus.AwaitingFinance)
			return "With Finance. Approval waits for their answer on the GST.";
		IReadOnlyList<ReviewCheck> checks = Checks(subject);
		HashSet<string> ticked = asserted.ToHashSet(StringComparer.Ordinal);
		// With three checks ticked out of six this reads "3 of 6 checks still to do". The count
		// follows the same Checks(subject) as AllChecked, so the line and CanApprove agree.
		int left = checks.Count(c => !ticked.Contains(c.Key));
		if (left > 0)
			return $"{left} of {checks.Count} checks still to do before Approve appears";
		// Same order as CanApprove's conditions, so the line names the first thing actually
		// blocking Approve.
		if (ProviderAddresseeRefused(subject, addressee))
			return "Only a company can invoice the provider — address it to " + (subject.ClientName ?? "the client") + " to approve this";
		if (ProviderRequestPending(subject, addressee))
			return "Every check is done — Request GST claimed, and Finance approves it";
		return "Every check is done — Approve is yours";
	}

	/// <summary>The note under the addressee choice when the invoice is addressed to the provider.</summary>
	public static string ProviderFoot(PaymentReviewSubject subject, InvoiceAddressee addressee) {
		// Null names fall back to generic words so the note still reads as a sentence.
		string payee = subject.PayeeName ?? "This payee";
		string client = subject.ClientName ?? "the client";
		if (ProviderAddresseeRefused(subject, addressee))
			return payee + " is not a company, so this invoice cannot be addressed to the provider. Only a company can invoice the provider, and only where the provider claims the GST on the client's behalf. Address it to " + client + ".";
		// Reached only for a company addressed to the provider, because the refusal above covers
		// every other kind.
		if (!subject.GstClaimed)
			return $"Addressed to the provider, which is a request for the provider to claim the GST. Finish your checks, then Request GST claimed — the record stays in this list for Finance to approve. {payee} must have a signed third-party agreement where {client} manages their own supports through them.";
		return "Addressed to the provider, and Finance has approved the GST claim on these payments.";
	}

	/// <summary>"Claims to X for Y" — the review rule in words.</summary>
	public static string ProtocolSentence(ClaimReviewRule rule, decimal? limit, ClaimReviewPeriod? period, string payee, string client) => rule switch {
		ClaimReviewRule.OverLimit => limit is decimal value && value > 0
			? $"Claims to {payee} for {client} over ${value:N0} in any {PeriodNoun(period ?? ClaimReviewPeriod.Fortnight)} are reviewed before they are paid. Anything under goes straight to the payment queue."
			: $"Claims to {payee} for {client} over a threshold are reviewed before they are paid — set the amount and the period.",
		ClaimReviewRule.NoFurtherReview => $"No claim to {payee} for {client} is reviewed. They go straight to the payment queue.",
		_ => $"Every claim to {payee} for {client} is reviewed before it is paid."
	};

	/// <summary>
	/// Any rule other than the enum's zero value counts as set by hand, so the zero value must stay
	/// the default rule.
	/// </summary>
	public static string ProtocolChip(ClaimReviewRule rule) =>
		rule != default(ClaimReviewRule) ? "Set by hand" : "Default";

	/// <summary>The review state a record is left in after an edit.</summary>
	public static PaymentReviewStatus AfterEdit(PaymentReviewStatus current, bool bankChanged, bool reviewRuleChanged = false, bool returnedFromReverification = false) => current switch {
		PaymentReviewStatus.Approved => bankChanged ? PaymentReviewStatus.Reverification
			: reviewRuleChanged ? PaymentReviewStatus.PendingReview
			: PaymentReviewStatus.Approved,
		PaymentReviewStatus.Reverification => PaymentReviewStatus.Reverification,
		PaymentReviewStatus.Returned when returnedFromReverification => PaymentReviewStatus.Reverification,
		_ => PaymentReviewStatus.PendingReview
	};

	/// <summary>
	/// Whether the latest return (or Finance decline) answered a bank account change rather than a
	/// submission. Reads the events newest first.
	/// </summary>
	public static bool ReturnedFromReverification(IEnumerable<PaymentReviewEventKind> newestFirst) {
		// Skips everything newer than the latest Returned or FinanceDeclined. From there back, the
		// first deciding event settles it: a bank change means the return answered a
		// reverification, while a submission, an approval or a rule change means it answered a
		// submission. Other kinds are passed over.
		bool returned = false;
		foreach (PaymentReviewEventKind kind in newestFirst) {
			if (!returned) {
				returned = kind is PaymentReviewEventKind.Returned or PaymentReviewEventKind.FinanceDeclined;
				continue;
			}
			switch (kind) {
				case PaymentReviewEventKind.BankChanged:
					return true;
				case PaymentReviewEventKind.Submitted:
				case PaymentReviewEventKind.Approved:
				case PaymentReviewEventKind.ReviewRuleChanged:
					return false;
			}
		}
		// No return at all, or a return with nothing deciding before it, counts as a submission.
		return false;
	}

	/// <summary>A phone confirmation counts only if it was made on or after the submission it confirms.</summary>
	public static bool PhoneConfirmationCounts(DateTime confirmedOn, DateTime? submittedOn) =>
		submittedOn == null || confirmedOn >= submittedOn.Value;

	/// <summary>
	/// A blank name is attributed to the submitter rather than left empty.
	/// </summary>
	public static string PhoneConfirmedMeta(string by, string on) =>
		"Confirmed by phone by " + (string.IsNullOrWhiteSpace(by) ? "the submitter" : by) + ", " + on;

	// --- Workspace wording (the labels the people doing it read) ---------------

	public const string VerifiedLabel = "Verified", ToVerifyLabel = "To verify", OnFileLabel = "On file";

	/// <summary>
	/// Shown for a required document that has not been uploaded.
	/// </summary>
	public const string MissingLabel = "Missing";

	public const string AddresseeRule = "Every invoice is addressed to the client unless Finance has approved otherwise. Only a company can invoice the provider, and only where the provider is claiming the GST on the client's behalf — where a client manages their own supports through that company, they must have signed a third-party agreement.";

	public const string ProtocolFoot = "Whatever this says, a claim still comes back for review if the bank details on the invoice differ from this record, proof of payment is missing where the client paid first, or it looks like one already claimed.";

	public const string ReturnedEditLine = "Edit it from the client's Funding tab. Saving sends it back for review.";

	/// <summary>
	/// What the review answered about a payee, in the words the people doing the work read.
	/// </summary>
	public static string Label(PaymentReviewStatus status) => status switch {
		PaymentReviewStatus.PendingReview => "Awaiting review",
		PaymentReviewStatus.AwaitingFinance => "Awaiting finance",
		PaymentReviewStatus.Returned => "Returned",
		PaymentReviewStatus.Approved => "Approved",
		PaymentReviewStatus.Reverification => "Re-verification",
		_ => status.ToString()
	};

	/// <summary>
	/// A client's own threshold, ready for the table the client lands on — not a pair of
	/// engine-spec controls somewhere under it.
	/// </summary>
	public static string RuleLabel(ClaimReviewRule rule, decimal? limit, ClaimReviewPeriod? period) => rule switch {
		ClaimReviewRule.OverLimit => limit is decimal value
			? $"Over ${value:N0} a {PeriodNoun(period ?? ClaimReviewPeriod.Fortnight)}"
			: "Over a limit",
		ClaimReviewRule.NoFurtherReview => "No further review",
		_ => "Every claim"
	};

	public static string PeriodNoun(ClaimReviewPeriod period) => period switch {
		ClaimReviewPeriod.Week => "week",
		ClaimReviewPeriod.Month => "month",
		_ => "fortnight"
	};

	public static string KindLabel(PayeeKind? kind) => kind switch {
		PayeeKind.Company => "Company",
		PayeeKind.IndependentContractor => "Independent contractor",
		PayeeKind.PayrollBureau => "Payroll bureau",
		_ => "Payee"
	};

	/// <summary>
	/// What the record is waiting on, stated from the record. Beneath a heading that already says
	/// "Pending", this line owes the reviewer the part the heading does not.
	/// </summary>
	public static string WhyWaiting(PaymentReviewStatus status, bool wasReturnedBefore, string? financeReason) => status switch {
		PaymentReviewStatus.AwaitingFinance =>
			string.IsNullOrEmpty(financeReason)
				? "The first invoice is addressed to the provider — GST treatment with Finance"
				: financeReason,
		PaymentReviewStatus.Reverification =>
			"Bank account changed — direct claims wait until the new account is verified",
		_ => wasReturnedBefore
			? "Resubmitted after a return — every check to do again"
			: "New payee — every new record is reviewed before a claim can name it"
	};

	public static string? SubmitterState(PaymentReviewStatus status) => status switch {
		PaymentReviewStatus.Reverification => "Awaiting verification",
		PaymentReviewStatus.PendingReview => "Awaiting approval",
		PaymentReviewStatus.AwaitingFinance => "Awaiting Finance",
		_ => null
	};

	public static string SubmitterKind(PaymentReviewStatus status, bool wasReturnedBefore) =>
		status == PaymentReviewStatus.Reverification ? "Bank account change" :
		wasReturnedBefore ? "Resubmitted after a return" :
		"New or changed payee";

	// --- The approval notification ---------------------------------------------

	/// <summary>
	/// The first day an approval shows on the dashboard, so approvals made before it do not all
	/// arrive at once as news.
	/// </summary>
	public static readonly DateTime SubmitterApprovalsFrom = new(2026, 10, 8);

	/// <summary>
	/// Owed to a seat when their submission was approved by somebody else, on or after
	/// <see cref="SubmitterApprovalsFrom"/>, and they have not seen it since. An approval made by
	/// the submitter themselves, or one without an approval stamp, is owed to nobody.
	/// </summary>
	public static bool ApprovalOwedToSubmitter(int submitterId, int? approverId, DateTime? approvedOn, DateTime? lastSeen) =>
		approvedOn != null && approvedOn >= SubmitterApprovalsFrom && approverId != null && approverId != submitterId
		&& (lastSeen == null || lastSeen < approvedOn);

	// --- The review rule on the payee record's editor (the reconciled wording) ----

	public const string ReviewRuleChangeNote = "Changing how claims to this payee are reviewed sends the record back for review. Until a manager approves it, claims to this payee wait.";
	/// <summary>
	/// These four notes are chosen in pairs by ReviewRuleChangeNoteFor and BankChangeNoteFor; the
	/// OnEntry wording applies only when the person saving approves on entry.
	/// </summary>
	public const string ReviewRuleChangeNoteOnEntry = "You approve payment information, so a change to how claims to this payee are reviewed is approved as you save it.";
	public const string BankChangeNoteOnEntry = "You approve payment information, so a change to the account or its name is approved as you save it.";
	public const string BankChangeNote = "Changing the account or its name sends this record back for review. Until it is approved again, claims to this payee wait.";

	/// <summary>
	/// <paramref name="approvesOnEntry"/>: operators approve what they enter, so a change of the
	/// review rule is approved as it is saved — and the note says so, where a payee can
	/// only say the change goes back for review.
	/// </summary>
	public static string ReviewRuleChangeNoteFor(bool approvesOnEntry) =>
		approvesOnEntry ? ReviewRuleChangeNoteOnEntry : ReviewRuleChangeNote;

	/// <summary>The same split for the form that creates a payee.</summary>
	public static string NewReviewRuleHint(bool approvesOnEntry) =>
		approvesOnEntry
			? "You approve payment information, so the record starts on the rule you pick here."
			: "The reviewing manager confirms or changes this at approval.";

	/// <summary>
	/// The reconciled sentence for the account fields on the payee record's editor, like
	/// <see cref="ReviewRuleChangeNoteFor"/>.
	/// </summary>
	public static string BankChangeNoteFor(bool approvesOnEntry) =>
		approvesOnEntry ? BankChangeNoteOnEntry : BankChangeNote;

	/// <summary>
	/// The form's one save button, labelled for the review state it leaves the record in.
	/// One button, because what saving means is a property of the record, and
	/// naming it is what makes that true rather than a guess about the reader.
	/// <para>
	/// A person who approves payment information can never make a save leave the record in review:
	/// every state it leaves resolves to approved as the save commits, for an operator
	/// and a client alike — operators approve what they enter, and the change is logged, named and
	/// where restriction says so time-capped. The line says what the rule means for the button,
	/// not a metaphor about a seat.
	/// </para>
	/// </summary>
	public static string? FormSaveLine(PaymentReviewStatus? status, bool createsPayee, bool approvesOnEntry) {
		// An edit to a record still in review sends it to PendingReview again (see AfterEdit), so
		// the line warns that the current review starts over.
		if (status is PaymentReviewStatus.PendingReview or PaymentReviewStatus.AwaitingFinance)
			return approvesOnEntry
				? "You approve payment information, so saving approves it and ends the review in progress"
				: "Saving cancels the review in progress and starts it again";
		if (status == PaymentReviewStatus.Returned)
			return approvesOnEntry
				? "You approve payment information, so saving approves it"
				: "Saving resubmits it for review";
		// A reverification stays in reverification after an edit, so for someone who does not
		// approve on entry there is nothing new to say.
		if (status == PaymentReviewStatus.Reverification)
			return approvesOnEntry ? "You approve payment information, so saving approves it" : null;
		// Approved and any other stored status get no line; only a null status, a record not yet
		// saved, reaches the create wording below.
		if (status != null)
			return null;
		if (createsPayee)
			return approvesOnEntry
				? "Adds the payee and this arrangement. You approve payment information, so it is approved as you add it"
				: "Adds the payee and this arrangement. It goes to a manager for review before a claim can name it";
		return approvesOnEntry
			? "You approve payment information, so this is approved as you add it"
			: "Goes to a manager for review before a claim can name it";
	}

	/// <summary>
	/// Whether the change made to a client's payment settings changed the review rule — the one
	/// edit that goes back for review on an engine-configured record. A changed
	/// rule counts, and so does a changed limit or period under an over-limit rule.
	/// </summary>
	public static bool ReviewRuleChanged(
		ClaimReviewRule wasRule, decimal? wasLimit, ClaimReviewPeriod? wasPeriod,
		ClaimReviewRule rule, decimal? limit, ClaimReviewPeriod? period) {
		// A changed rule always counts, whatever the limit and period.
		if (wasRule != rule)
			return true;
		// Limit and period matter only under OverLimit, so stale values left under another rule
		// never send a record back. A missing period compares as a fortnight, so null against
		// Fortnight is no change. That matches the fortnight the labels show for a missing period.
		return rule == ClaimReviewRule.OverLimit
			&& (wasLimit != limit || (wasPeriod ?? ClaimReviewPeriod.Fortnight) != (period ?? ClaimReviewPeriod.Fortnight));
	}

	/// <summary>
	/// The refusal shown where a claim would name a payee who is not yet approved.
	/// </summary>
	public static string NotApprovedRefusal(string payee, PaymentReviewStatus status) =>
		status == PaymentReviewStatus.AwaitingFinance ? payee + " is with Finance and not yet approved — a claim cannot name them until the record is approved."
		: status == PaymentReviewStatus.Returned ? payee + " was returned for correction and is not approved — a claim cannot name them until a manager approves the record."
		: payee + " is not yet approved — a claim cannot name them until a manager approves the record.";

	/// <summary>How one document reads on the review card.</summary>
	public sealed record DocumentState(string Label, string? Tone, string Meta, bool CanVerify);
}
