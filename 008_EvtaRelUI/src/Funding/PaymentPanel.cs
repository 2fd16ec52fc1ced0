/*
 * Builds a read-only view of one payment information record from a single FundingPaymentRowDto,
 * with every value worked out once in the constructor and exposed through get-only properties. The
 * record falls into groups: arrangement rows, bank rows, IRD rows, the payee's own record, and the
 * submit, return, approval and GST/Finance lines. Rows are CorrectableField entries, and only
 * those given a key from the constants below can be corrected. The Arrangement and Bank keys
 * change this client's arrangement, while the PayeeRecord keys change the payee's own record for
 * every client. An account-name mismatch line is produced only when the payee is not the client
 * being reimbursed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Funding
{
	/// <summary>
	/// One payment information record, opened — read against the record of the
	/// person a disclosure went to, its bank account and the rate, frequency and
	/// reference the client's arrangement with them carries, with the submitter's
	/// return reason, what Finance answered when asked, and the reviewer's
	/// decision beside them.
	///
	/// <para>
	/// The rate, the account and the reference belong to <b>this client's
	/// arrangement</b> with the provider, so the corrections behind them are scoped
	/// to the client and say so — the same record is not edited for every service
	/// the client uses it for.
	/// </para>
	/// </summary>
	public sealed class PaymentPanel
	{
		/// <summary>
		/// Keys for the corrections scoped to the client, used on the Arrangement and Bank rows.
		/// </summary>
		public const string PurposeKey = "purpose";
		public const string RateKey = "rate";
		public const string FrequencyKey = "frequency";
		public const string AccountNameKey = "acctName";
		public const string AccountKey = "account";
		public const string ParticularsKey = "particulars";
		public const string CodeKey = "code";
		public const string ReferenceKey = "reference";

		/// <summary>
		/// Keys tagging the correctable rows that PayeeRecordFields builds for the payee's own
		/// record.
		/// </summary>
		public const string CompanyNameKey = "company";
		public const string FirstNameKey = "first";
		public const string LastNameKey = "last";
		public const string PhoneKey = "phone";
		public const string EmailKey = "email";

		/// <summary>The chip the Record correcting foot opens with.</summary>
		public const string ScopeChip = "Scoped to the client";

		/// <summary>The foot that explains that scope, in full, beside the chip.</summary>
		public const string ScopeNote =
			"The rate, the account and the reference belong to this client's arrangement with the payee. " +
			"The record is the client's, not a service line's or a service authorisation's, so it is the same on every one of them the client has.";

		/// <summary>
		/// The foot below the correcting fields.
		/// </summary>
		public const string CorrectionFoot =
			"A correction is saved to the record and clears the checks read against it — a tick given before the change was about a different value. " +
			"The submitter is not sent back for a transposed digit.";

		/// <summary>
		/// PayeeOwnName is set early because Subject, the mismatch line, FinanceMeta, PayeeMeta and
		/// both feet read it later in this constructor.
		/// </summary>
		public PaymentPanel(FundingPaymentRowDto p)
		{
			Source = p;
			// For example, client "Ana" and payee "Kiri" give the title "Ana → Kiri".
			Title = p.ClientName + " → " + p.PayeeName;
			// The funded-lines part is added only when ClientServiceCodes has non-whitespace text.
			Subline = "Payment information record · " + p.PurposeDisplay
				+ (string.IsNullOrWhiteSpace(p.ClientServiceCodes) ? string.Empty : " · the client's funded lines: " + p.ClientServiceCodes);

			Record = p.PayeeRecord;
			string own = p.PayeeRecord?.OwnName;
			// Falls back to PayeeName when there is no payee record or its OwnName is null or
			// empty.
			PayeeOwnName = own is { Length: > 0 } ? own : p.PayeeName;

			Subject = new PaymentReviewSubject(
				p.ReviewStatus, p.PayeeKind, p.GstRegistered,
				PayeeOwnName, p.BankAccountName, p.ClientName);

			// The four flags are always present, in this order: review status with its tone,
			// payment route, GST, and IRD split. Only the IRD flag gets the Warn tone, when PayIrd
			// is set.
			var flags = new List<PanelFlag>
			{
				new(p.ReviewStatusDisplay, FundingText.PaymentReviewTone(p.ReviewStatus)),
				new(p.PayDirect ? "Paid direct" : "Through the provider"),
				new(p.GstRegistered ? "GST claimed" : "GST not claimed"),
				new(p.PayIrd ? "Part paid to IRD" : "All paid to the contractor", p.PayIrd ? FundingTone.Warn : FundingTone.Neutral),
			};
			// A fifth flag is added, with the Warn tone, only for an archived record.
			if (p.IsArchived) flags.Add(new PanelFlag("Retired", FundingTone.Warn));
			Flags = flags;

			// -- Arrangement card: what was claimed. The purpose, the rate, the
			//    frequency and the paid-direct tick belong to this client's
			//    arrangement with the provider, so they are scoped to the client.
			var arrangement = new List<CorrectableField>();
			// Rows built with Key: null have no correction key, so they cannot be corrected
			// here. The keyed rows are the corrections scoped to the client.
			if (p.Description is { Length: > 0 } description)
				arrangement.Add(new CorrectableField(new PanelField("Description", description), Key: null, Raw: ""));
			// Shows PayeeKindDisplay when it is non-empty and the record is not a
			// self-reimbursement; otherwise it shows TypeDisplay.
			arrangement.Add(new CorrectableField(
				new PanelField("Type",
					p.PayeeKindDisplay is { Length: > 0 } kind && !p.IsSelfReimbursement ? kind : p.TypeDisplay),
				Key: null, Raw: ""));
			// The review rule is listed only once the status is outside review, as decided by
			// PaymentReviewRules.InReview.
			if (!InReviewStatus(p.ReviewStatus))
				arrangement.Add(new CorrectableField(new PanelField("Claims reviewed", p.ReviewRuleDisplay), Key: null, Raw: ""));

			arrangement.Add(new CorrectableField(
				new PanelField("Funding purpose", p.PurposeDisplay),
				PurposeKey, p.PurposeDisplay));
			// A positive rate is displayed through FundingText.Cents and given the raw value
			// "0.00", so 12.5 becomes "12.50". A zero or negative rate displays "As claimed" with
			// an empty raw value.
			arrangement.Add(new CorrectableField(
				new PanelField("Rate",
					p.Rate > 0 ? FundingText.Cents(p.Rate) : "As claimed", p.Rate > 0, p.Rate <= 0),
				RateKey, p.Rate > 0 ? p.Rate.ToString("0.00") : string.Empty));
			// The display comes from FrequencyDisplay, while the raw correction value is the
			// string form of Frequency.
			arrangement.Add(new CorrectableField(new PanelField("Frequency", p.FrequencyDisplay),
				FrequencyKey, p.Frequency.ToString()));
			arrangement.Add(new CorrectableField(
				new PanelField("Paid direct", p.PayDirect ? "Yes" : "No — the client pays first"),
				Key: null, Raw: ""));
			arrangement.Add(new CorrectableField(
				new PanelField("GST claimed", GstClaimedValue(p)),
				Key: null, Raw: ""));
			// The id is shown in a monospace font and has no key, so it is never correctable.
			arrangement.Add(new CorrectableField(new PanelField("Record id", p.Id.ToString(), Mono: true),
				Key: null, Raw: ""));
			Arrangement = arrangement;

			// -- The bank account the payment goes to. Scoped to the client too:
			//    it is the account this arrangement pays into.
			Bank = new[]
			{
				new CorrectableField(PanelField.Of("Account name", p.BankAccountName),
					AccountNameKey, p.BankAccountName ?? string.Empty),
				new CorrectableField(PanelField.Of("Bank account", p.BankAccount, mono: true),
					AccountKey, p.BankAccount ?? string.Empty),
				new CorrectableField(PanelField.Of("Particulars", p.Particulars, mono: true),
					ParticularsKey, p.Particulars ?? string.Empty),
				new CorrectableField(PanelField.Of("Code", p.Code, mono: true),
					CodeKey, p.Code ?? string.Empty),
				new CorrectableField(PanelField.Of("Reference", p.Reference, mono: true),
					ReferenceKey, p.Reference ?? string.Empty),
			};

			// A reimbursement is paid to the client, so the name does not signal.
			NameMismatchLine = !p.IsSelfReimbursement
				&& PaymentReviewRules.AccountNameDiffers(PayeeOwnName, p.BankAccountName)
					? PaymentReviewRules.AccountNameLine(PayeeOwnName, p.BankAccountName!.Trim())
					: null;

			// -- Review ----------------------------------------------------
			ReviewStatus = p.ReviewStatus;
			Kind = p.PayeeKind;
			// The documents asked for depend on both the payee kind and whether this is a
			// self-reimbursement.
			RequiredDocuments = PaymentReviewRules.Documents(p.PayeeKind, p.IsSelfReimbursement);

			// The submitter.
			SubmittedBy = FundingText.Or(p.SubmittedByName);
			// Initials and the full name are taken from the same submitter name, through
			// FundingText.
			SubmittedAbbr = FundingText.Initials(p.SubmittedByName);
			SubmittedFirst = FirstWord(p.SubmittedByName, "the submitter");
			// Reads "submitted this change" while awaiting recheck, and "submitted this record" in
			// every other status.
			SubmittedLine = FundingText.Or(p.SubmittedByName) + " submitted this "
				+ (p.ReviewStatus == PaymentReviewStatus.AwaitingRecheck ? "change" : "record");
			// The stamp and its " · " separator are added only when SubmittedOn has a value.
			SubmittedMeta = (p.SubmittedOn is { } sOn ? FundingText.Stamp(sOn) + " · " : string.Empty)
				+ "from the client's Funding tab";
			SubmitNote = p.SubmitNote ?? string.Empty;

			// One joined string.
			ReturnedLine = !p.WasReturnedBefore ? null
				: $"Returned {(p.ReturnedOn is { } rOn ? FundingText.Stamp(rOn) : "earlier")} by {FundingText.Or(p.ReturnedByName)} — “{p.ReturnReason}”"
					+ (p.ReviewStatus is PaymentReviewStatus.AwaitingReview or PaymentReviewStatus.AwaitingRecheck
						&& p.SubmittedOn is { } sub && p.ReturnedOn is { } ret && sub > ret
						? $" Resubmitted {FundingText.Stamp(sub)}." : string.Empty);
			// Set only for a Rejected record, and null in every other status. Without a ReturnedOn
			// it reads "earlier".
			ReturnedReading = p.ReviewStatus != PaymentReviewStatus.Rejected ? null
				: $"Returned {(p.ReturnedOn is { } rdOn ? FundingText.Stamp(rdOn) : "earlier")} by {FundingText.Or(p.ReturnedByName)}.";
			ReturnReason = p.ReturnReason ?? string.Empty;
			// Null when no phone confirmation time is recorded.
			PhoneConfirmedMeta = p.PhoneConfirmedOn is { } pOn
				? PaymentReviewRules.PhoneConfirmedMeta(p.PhoneConfirmedByName, FundingText.Stamp(pOn))
				: null;

			// Set only when the record is Approved and ApprovedOn is present. The review rule
			// display is lower-cased to fit mid-sentence.
			ApprovedLine = p.ReviewStatus == PaymentReviewStatus.Approved && p.ApprovedOn is { } aOn
				? $"Approved {FundingText.Stamp(aOn)} by {FundingText.Or(p.ApprovedByName)} · {p.ReviewRuleDisplay.ToLowerInvariant()} reviewed before payment"
				: null;

			ProposedAddressee = p.InvoiceAddressee;
			ProposedRule = p.ReviewRule;
			ProposedLimit = p.ReviewLimit;
			// A record with no review period is treated as per quarter.
			ProposedPeriod = p.ReviewPeriod ?? ClaimReviewPeriod.PerQuarter;
			GstClaimed = p.GstRegistered;
			// For example, "a, b,,a" gives the set {"a","b"}: entries are trimmed, empty entries
			// are dropped, duplicates merge, and matching is case-sensitive. A null input gives an
			// empty set.
			AssertedChecks = (p.ChecksAsserted ?? string.Empty)
				.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
				.ToHashSet(StringComparer.Ordinal);

			// Awaiting GST takes precedence over every other case, whatever GstRegistered holds.
			bool waiting = p.ReviewStatus == PaymentReviewStatus.AwaitingGst;
			// The cases are checked in order: with Finance, not claimed, claimed but not
			// confirmed, and confirmed by a name with an optional stamp.
			GstRead = waiting ? "Requested — with Finance"
				: !p.GstRegistered ? "Not claimed"
				: p.GstConfirmedByName is null ? "Claimed"
				: "Confirmed by " + p.GstConfirmedByName
					+ (p.GstConfirmedOn is { } gOn ? ", " + FundingText.Stamp(gOn) : string.Empty);
			// Uses the same waiting check first, then depends on GstRegistered alone.
			GstSource = waiting ? "Approval waits for their answer."
				: p.GstRegistered ? "On this payment information record for " + p.PayeeName + "."
				: "Request GST claimed from the decision row if this is one the provider can claim the GST on.";
			FinanceQuestion = $"Can the provider claim the GST on payments to {p.PayeeName} for {p.ClientName}?";
			FinanceMeta = "Asked by " + FundingText.Or(p.FinanceSentByName)
				+ (p.FinanceSentOn is { } fOn ? " " + FundingText.Stamp(fOn) : string.Empty)
				+ " · read against " + PayeeOwnName + "’s IRD number and the first invoice";

			// Shows the formatted IRD number when AsIrdPrints returns any text, and falls back to
			// the first invoice otherwise.
			string ird = IrdNumberRules.AsIrdPrints(p.PayeeRecord?.IrdNumber);
			FinanceAgainst = ird is { Length: > 0 } ? "IRD " + ird : "First invoice";

			// Both values come from who sent the question to Finance and when, not from the GST
			// confirmation fields.
			CheckedBy = FundingText.Or(p.FinanceSentByName);
			CheckedOn = p.FinanceSentOn is { } cOn ? FundingText.Stamp(cOn) : null;

			// -- IRD payment -----------------------------------------------
			PayIrd = p.PayIrd;
			// A positive percentage is formatted with "0.##", so 12.5 gives "12.5%" and 10 gives
			// "10%". Zero or below reads "Not recorded".
			Ird = new[]
			{
				new PanelField("Portion to IRD",
					p.IrdPercentage > 0 ? p.IrdPercentage.ToString("0.##") + "%" : "Not recorded",
					p.IrdPercentage > 0, p.IrdPercentage <= 0),
				PanelField.Of("Code", p.IrdCode, mono: true),
				PanelField.Of("Particulars", p.IrdParticulars, mono: true),
			};

			// -- Payee record ----------------------------------------------
			Payee = p.PayeeName;
			PayeeAbbr = FundingText.Initials(p.PayeeName);
			// A self-reimbursement is described as the client, and any other payee as coming from
			// their own shared record.
			PayeeMeta = p.IsSelfReimbursement
				? "The client, paid back for what they have already paid"
				: "From " + PayeeOwnName + "'s own record — the same on every client they are paid for";
			// No contractor id is exposed for a self-reimbursement, even if the row carries one.
			ContractorId = p.IsSelfReimbursement ? null : p.ContractorId;
			// The payee record's company flag wins, and PayeeIsOrganisation is used only when
			// there is no record.
			IsCompany = p.PayeeRecord?.IsCompany ?? p.PayeeIsOrganisation;

			// With no payee record this is an empty list rather than null.
			PayeeRecord = p.PayeeRecord is { } r ? PayeeRecordFields(r, p.GstRegistered) : [];
			PayeeRecordFoot = $"From {PayeeOwnName}'s own record — the same on every client "
				+ "they are paid for. The IRD number and GST claimed are not corrected here: one is the key they were checked on, the other is Finance's answer.";
			PayeeCorrectingFoot = $"This is {PayeeOwnName}'s own record. "
				+ $"A correction here changes it for every client they are paid for, not just {p.ClientName}.";
		}

		private static bool InReviewStatus(PaymentReviewStatus status)
			=> PaymentReviewRules.InReview(status);

		private static string GstClaimedValue(FundingPaymentRowDto p)
			=> !p.GstRegistered ? "No" : "Yes";

		/// <summary>
		/// Returns the first space-separated word, so "Mere Tane" gives "Mere". An empty or
		/// all-space name gives the fallback.
		/// </summary>
		private static string FirstWord(string? name, string fallback)
			=> (name ?? fallback).Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? fallback;

		/// <summary>
		/// Builds one of two layouts, company or individual. In both, the IRD number and GST rows
		/// carry no key, which matches the foot saying they are not corrected here.
		/// </summary>
		private static IReadOnlyList<CorrectableField> PayeeRecordFields(FundingPayeeRecordDto r, bool gstClaimed)
		{
			// Joins first and last name and trims the result, so a missing last name leaves no
			// trailing space.
			string contact = (r.FirstName + " " + r.LastName).Trim();
			// Uses the formatted IRD number when AsIrdPrints returns text, and otherwise shows
			// IrdNumber as stored.
			string ird = IrdNumberRules.AsIrdPrints(r.IrdNumber) is { Length: > 0 } formatted ? formatted : r.IrdNumber;
			// Company layout: the company name falls back to OwnName, and the contact row carries
			// the joined name under FirstNameKey.
			if (r.IsCompany)
				return
				[
					new CorrectableField(new PanelField("Kind", "Company")),
					new CorrectableField(PanelField.Of("Company name", r.CompanyName ?? r.OwnName),
						CompanyNameKey, r.CompanyName ?? r.OwnName),
					new CorrectableField(PanelField.Of("Contact", contact), FirstNameKey, contact),
					new CorrectableField(PanelField.Of("Phone", r.Phone, mono: true),
						PhoneKey, r.Phone ?? string.Empty),
					new CorrectableField(PanelField.Of("Email", r.Email),
						EmailKey, r.Email ?? string.Empty),
					new CorrectableField(PanelField.Of("IRD number", ird, mono: true)),
					new CorrectableField(new PanelField("GST claimed", gstClaimed ? "Yes" : "No")),
				];
			// Individual layout: the name row uses the joined contact, or OwnName when that is
			// empty. It adds contractor permission and police check rows, none of them keyed. A
			// null permission goes through PanelField.Of with null, not "Yes" or "No".
			return
			[
				new CorrectableField(new PanelField("Kind", "Family or individual")),
				new CorrectableField(PanelField.Of("Name", contact.Length > 0 ? contact : r.OwnName),
					FirstNameKey, contact.Length > 0 ? contact : r.OwnName),
				new CorrectableField(PanelField.Of("Phone", r.Phone, mono: true),
					PhoneKey, r.Phone ?? string.Empty),
				new CorrectableField(PanelField.Of("Email", r.Email),
					EmailKey, r.Email ?? string.Empty),
				new CorrectableField(PanelField.Of("IRD number", ird, mono: true)),
				new CorrectableField(new PanelField("GST claimed", gstClaimed ? "Yes" : "No")),
				new CorrectableField(r.PermittedAsContractor is { } permitted
					? new PanelField("Permitted to work in NZ as a contractor", permitted ? "Yes" : "No")
					: PanelField.Of("Permitted to work in NZ as a contractor", null)),
				new CorrectableField(PanelField.Of("Police check", r.PoliceCheck)),
			];
		}

		/// <summary>
		/// Kept so that Id and any later correction can read the original row.
		/// </summary>
		public FundingPaymentRowDto Source { get; }

		public int Id => Source.Id;

		public string Title { get; }

		public string Subline { get; }

		public IReadOnlyList<PanelFlag> Flags { get; }

		public PaymentReviewSubject Subject { get; }

		/// <summary>What was claimed — the purpose, the rate, the frequency and the paid-direct tick, all scoped to the client.</summary>
		public IReadOnlyList<CorrectableField> Arrangement { get; }

		/// <summary>The bank account the payment goes to, scoped to the client with the arrangement.</summary>
		public IReadOnlyList<CorrectableField> Bank { get; }

		public string? NameMismatchLine { get; }

		public PaymentReviewStatus ReviewStatus { get; }

		public PayeeKind? Kind { get; }

		/// <summary>
		/// Evaluated on each read from ReviewStatus, using the same rule as InReviewStatus.
		/// </summary>
		public bool InReview => PaymentReviewRules.InReview(ReviewStatus);

		public IReadOnlyList<RequiredDocument> RequiredDocuments { get; }

		public string SubmittedBy { get; }

		public string SubmittedAbbr { get; }

		public string SubmittedFirst { get; }

		public string SubmittedLine { get; }

		public string SubmittedMeta { get; }

		public string SubmitNote { get; }

		/// <summary>
		/// True for any non-empty note, including one that is only whitespace.
		/// </summary>
		public bool HasSubmitNote => SubmitNote.Length > 0;

		public string? ReturnedLine { get; }

		public string? ReturnedReading { get; }

		public string ReturnReason { get; }

		public string? PhoneConfirmedMeta { get; }

		public string? ApprovedLine { get; }

		public InvoiceAddressee ProposedAddressee { get; }

		public ClaimReviewRule ProposedRule { get; }

		public decimal? ProposedLimit { get; }

		public ClaimReviewPeriod ProposedPeriod { get; }

		public bool GstClaimed { get; }

		public string GstRead { get; }

		public string GstSource { get; }

		public IReadOnlySet<string> AssertedChecks { get; }

		public string CheckedBy { get; }

		public string? CheckedOn { get; }

		public string FinanceQuestion { get; }

		public string FinanceMeta { get; }

		public string FinanceAgainst { get; }

		public bool PayIrd { get; }

		public IReadOnlyList<PanelField> Ird { get; }

		public string Payee { get; }

		public string PayeeOwnName { get; }

		public string PayeeAbbr { get; }

		public string PayeeMeta { get; }

		public bool IsCompany { get; }

		public FundingPayeeRecordDto? Record { get; }

		public IReadOnlyList<CorrectableField> PayeeRecord { get; }

		/// <summary>
		/// The constructor always assigns this, even though the type is nullable.
		/// </summary>
		public string? PayeeRecordFoot { get; }

		public string? PayeeCorrectingFoot { get; }

		/// <summary>
		/// Null for a self-reimbursement or when the row has no contractor id.
		/// </summary>
		public int? ContractorId { get; }
	}
}
