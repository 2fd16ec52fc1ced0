/*
 * Builds the printable sheet requests for the client funding panes, turning grid rows and claim
 * figures that have already been loaded into RecordExportRequest values. Prints says whether a
 * pane, or the ledger under a given reading, has a sheet, and Source and Title give the key and
 * heading that go with it. NotReady, DidNotLoad and StillReading cover a pane with nothing to
 * print. Each other builder sets its own figures, columns, rows, footer, count noun and footnote.
 * Every member is static and keeps no state, so calls can come in any order.
 */
using ValraNix.DocumentStorage;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Profile;
using Raldalio.Core.Funding;
using LedgerRules = Raldalio.Client.Funding.FundingText;

namespace EvtaRel.UI.Profile;

// The printable sheets for the funding panes: one per pane that has some money in it.
// Figures are printed ex GST, as the panes print them.
public static class FundingExportSheets
{
	/// <summary>
	/// Fixed wording for a pane whose data has not arrived yet, with no pane name in it.
	/// </summary>
	public const string StillReading = "This pane is still being read, so there is nothing to print yet. Close this and export again in a moment.";

	// The ledger prints one of three sheets, picked by the reading it is on.
	public static bool Prints(string pane, string reading) => pane switch
	{
		"information" or "deposits" or "payments" or "planned" => true,
		"ledger" => reading is "statement" or "admin" or "accrual",
		_ => false
	};

	/// <summary>
	/// The ledger is keyed by its reading, not by the pane, so the statement, administration and
	/// accrual sheets for one document get different keys: ("ledger", "admin", 42) gives
	/// "admin:42", while ("deposits", anything, 42) gives "deposits:42".
	/// </summary>
	public static string Source(string pane, string reading, int documentId)
		=> pane == "ledger" ? $"{reading}:{documentId}" : $"{pane}:{documentId}";

	/// <summary>
	/// Any pane not named here, the ledger included, falls through to the reading, so an unknown
	/// reading, or "statement", gets "Funding statement".
	/// </summary>
	public static string Title(string pane, string reading) => pane switch
	{
		"information" => "Funding summary",
		"deposits" => "Deposit statement",
		"payments" => "Payment information",
		"planned" => "Planned purchases",
		_ => reading switch
		{
			"admin" => "Administration",
			"accrual" => "Accrual statement",
			_ => "Funding statement"
		}
	};

	// The sheet for a pane that printed none: the title and line still say what it was meant to
	// be, and the footnote says why it is empty.
	public static RecordExportRequest NotReady(string title, string line, string source, string why) => new(RecordExportKind.Sheet)
	{
		SheetTitle = title,
		Line = line,
		Source = source,
		Footnote = why
	};

	/// <summary>
	/// The name is put in as given at the front of the sentence, so "Deposits" reads "Deposits did
	/// not load, so there is nothing to print…".
	/// </summary>
	public static string DidNotLoad(string what) => what + " did not load, so there is nothing to print. Try again on the pane, then export.";

	/// <summary>
	/// The settled ledger as a statement: allocation figures, an opening row, one row per movement
	/// oldest first, and a closing row whose balance is the pots' SupportLeft.
	/// </summary>
	public static RecordExportRequest Statement(
		ServiceDocumentClaimsDto claims,
		IReadOnlyList<LedgerGridRow> statement,
		string line,
		string source)
	{
		var pots = claims.Pots;
		// The pane lists newest first; the statement reads oldest first.
		var ledger = statement.Reverse().ToList();

		// The opening balance is the closing balance less every movement on the statement.
		var moved = ledger.Sum(r => r.AmountSort);
		// AmountSort is summed with its sign, so movements of −200 and +50 make moved −150, and a
		// closing balance of 500 gives an opening of 650.
		var opening = pots.SupportLeft - moved;

		var figures = new List<ExportFigure>
		{
			new("Annual allocation authorised", LedgerRules.Cents(pots.AnnualAllocation))
		};
		// When administration is withheld this line is left out, because nothing was taken off
		// before the allocation to spend; when it is shown, the set-aside amount gets a leading
		// minus sign.
		if (!claims.AdministrationWithheld)
		{
			figures.Add(new ExportFigure(
				$"Administration at {pots.AdminPercentage:0.##}%",
				"−" + LedgerRules.Cents(pots.AdminSetAside)));
		}
		figures.Add(new ExportFigure("Allocation to spend", LedgerRules.Cents(pots.Spendable)));
		figures.Add(new ExportFigure("Closing balance", LedgerRules.Cents(pots.SupportLeft)));

		var rows = new List<ExportRow>
		{
			new ExportRow([new ExportCell(LedgerRules.Day(claims.StartDate), null), "", "Opening balance", "", "", "", LedgerRules.Cents(opening)]) { Strong = true }
		};
		// Each movement fills the seven columns in order; a GST line shows under the amount only
		// when it ends in " to IRD", and any other GST line is dropped.
		rows.AddRange(ledger.Select(r => new ExportRow([
			r.Paid, r.Kind, r.Counterparty, new(r.Purpose, r.Period), new(r.Reference, r.Note),
			new(r.Amount, r.GstLine is not null && r.GstLine.EndsWith(" to IRD", StringComparison.Ordinal) ? r.GstLine : null),
			r.Balance])));

		// Claims that are pending or future have not moved money yet, so they are not in the rows;
		// the footnote names whichever total is above zero.
		var (pending, future) = ClientFundingRules.Unsettled(claims.SupportClaims);
		var footnote = new List<string>();
		if (pending > 0 || future > 0)
		{
			var not = new List<string>();
			if (pending > 0) not.Add("pending claims of " + LedgerRules.Cents(pending));
			if (future > 0) not.Add("future claims of " + LedgerRules.Cents(future));
			// With pending 120 and future 0, only "pending claims of" followed by Cents(120) is
			// listed; with both above zero the two are joined by " and ".
			footnote.Add("Not on this statement, because nothing has moved yet: " + string.Join(" and ", not) + ". Transactions lists them.");
		}
		if (!claims.AdministrationWithheld)
		{
			footnote.Add("Administration is taken off the allocation before the allocation to spend, so its draws are not on this statement.");
		}

		// Footnote parts are joined with a space, and it is null when neither part applies.
		return new RecordExportRequest(RecordExportKind.Sheet)
		{
			SheetTitle = "Funding statement",
			Line = line,
			Source = source,
			Applied = "Settled movements, oldest first",
			Figures = figures,
			Table = new ExportTable([
				new ExportColumn("Paid", false, true), new ExportColumn("Kind"), new ExportColumn("Paid to"),
				new ExportColumn("Purpose"), new ExportColumn("Reference"),
				new ExportColumn("Amount", Number: true), new ExportColumn("Balance", Number: true)], rows)
			{
				// The closing row shows the signed sum of the movements beside the closing balance.
				Foot = [new ExportRow([
					"", "", "Closing balance", "", "",
					Raldalio.Core.Funding.LedgerRules.Signed(moved, LedgerRules.Cents),
					LedgerRules.Cents(pots.SupportLeft)])],
				Noun = ("movement", "movements"),
				Count = ledger.Count
			},
			Footnote = footnote.Count == 0 ? null : string.Join(" ", footnote)
		};
	}

	// The accrual register as an export, in the same one-row-per-line shape as every other sheet here.
	public static RecordExportRequest Accrual(
		IReadOnlyList<AccrualRow> accrual,
		string source)
	{
		// Totals come from the rows' own sort fields rather than from their Credit/Debit text.
		var credited = accrual.Where(r => r.SignedSort > 0).Sum(r => r.SignedSort);
		// The sum of negative SignedSort values is negated so that debited is positive: rows of
		// +100, −30 and +20 give 120 credited and 30 debited, and Debited then prints with its own
		// minus sign.
		var debited = -accrual.Where(r => r.SignedSort < 0).Sum(r => r.SignedSort);
		// The closing balance is the last row's BalanceSort, which only holds if the rows come
		// oldest first; an empty register gives 0.
		var closing = accrual.Count > 0 ? accrual[^1].BalanceSort : 0m;

		return new RecordExportRequest(RecordExportKind.Sheet)
		{
			SheetTitle = "Accrual statement",
			Source = source,
			Applied = "Every service authorisation and service line, oldest first",
			Figures = new[]
			{
				new ExportFigure("Credited", Raldalio.Client.Funding.FundingText.Cents(credited)),
				new ExportFigure("Debited", "−" + Raldalio.Client.Funding.FundingText.Cents(debited)),
				new ExportFigure("Balance", Raldalio.Client.Funding.FundingText.Cents(closing))
			},
			Table = new ExportTable(
				[
					new ExportColumn("Date", false, true),
					new ExportColumn("Service authorisation"),
					new ExportColumn("Reason"),
					new ExportColumn("Credit", Number: true),
					new ExportColumn("Debit", Number: true),
					new ExportColumn("Balance", Number: true)],
				accrual.Select(r => new ExportRow([
					r.Date, r.Period, r.Reason, r.Credit ?? "—", r.Debit ?? "—", r.Balance])).ToList())
			{
				// No footer when the register is empty, so the empty sheet shows only EmptyLine
				// and not a row of zeros.
				Foot = accrual.Count == 0
					? Array.Empty<ExportRow>()
					: new[] { new ExportRow(["", "", "Balance", Raldalio.Client.Funding.FundingText.Cents(credited), "−" + Raldalio.Client.Funding.FundingText.Cents(debited), Raldalio.Client.Funding.FundingText.Cents(closing)]) },
				Noun = ("movement", "movements"),
				Count = accrual.Count,
				EmptyLine = "Nothing has been set aside or released for this client."
			},
			Footnote = "The accrual is the percentage held back and squared up at the annual reconciliation. " +
				"It is one balance carried across every service authorisation and service line, " +
				"and it sits outside the allocation to spend, so nothing here is on the funding statement."
		};
	}

	/// <summary>
	/// Lists administration draws against the set-aside, with the percentage, drawn and left
	/// figures taken from the pots, not added up from the rows.
	/// </summary>
	public static RecordExportRequest Administration(
		ServiceDocumentClaimsDto claims,
		IReadOnlyList<FundingClaimRow> draws,
		string line,
		string source)
	{
		var pots = claims.Pots;
		// Newest paid first; draws paid together fall back on when they were entered.
		var ordered = draws
			.OrderByDescending(r => r.PaidSort)
			.ThenByDescending(r => r.EnteredSort)
			.ToList();

		return new RecordExportRequest(RecordExportKind.Sheet)
		{
			SheetTitle = "Administration",
			Line = line,
			Source = source,
			Applied = "Newest first",
			Figures = new[]
			{
				new ExportFigure($"Administration at {pots.AdminPercentage:0.##}%", LedgerRules.Cents(pots.AdminSetAside)),
				new ExportFigure("Drawn so far", LedgerRules.Cents(pots.AdminSpent)),
				new ExportFigure("Left to draw", LedgerRules.Cents(pots.AdminLeft))
			},
			Table = new ExportTable([
				new ExportColumn("Drawn", false, true), new ExportColumn("Period"), new ExportColumn("Paid to"),
				new ExportColumn("Invoice number"), new ExportColumn("Status"),
				new ExportColumn("Administration", Number: true)],
				ordered.Select(r => new ExportRow([
					r.Paid, r.Period, new(r.Payee, r.PayeeSub), r.Reference, r.Status, r.Amount])).ToList())
			{
				// The footer total sums each draw's Counted value, not the Amount text printed in
				// its row, and its first cell carries the draw count.
				Foot = ordered.Count == 0 ? Array.Empty<ExportRow>() : new[]
				{
					new ExportRow([
						RecordExportRules.Counted(("draw", "draws"), ordered.Count), "", "", "", "",
						LedgerRules.Cents(ordered.Sum(r => r.Counted))])
				},
				Noun = ("draw", "draws"),
				Count = ordered.Count,
				EmptyLine = "No administration has been drawn on this service authorisation."
			},
			Footnote = "Administration is drawn from the allocation before the allocation to spend, so it is not a claim against it. A denied draw adds nothing to the total."
		};
	}

	/// <summary>
	/// Takes the deposit figures as handed in and does not work them out again from the movements.
	/// </summary>
	public static RecordExportRequest Deposit(
		IReadOnlyList<DepositGridRow> movements,
		DepositFigures figures,
		string source)
	{
		// The movements are reversed to print oldest first, so they must arrive newest first; this
		// sheet has no footer row.
		return new RecordExportRequest(RecordExportKind.Sheet)
		{
			SheetTitle = "Deposit statement",
			Source = source,
			Applied = "Oldest first",
			Figures = new[]
			{
				new ExportFigure("Deposited", LedgerRules.Cents(figures.Deposited)),
				new ExportFigure("Drawn against support", LedgerRules.Cents(figures.Drawn)),
				new ExportFigure("Unspent", LedgerRules.Cents(figures.Unspent))
			},
			Table = new ExportTable([
				new ExportColumn("Date", false, true), new ExportColumn("What happened"), new ExportColumn("Reference"),
				new ExportColumn("Amount", Number: true), new ExportColumn("Deposit after", Number: true)],
				movements.Reverse().Select(r => new ExportRow([
					r.When, new(r.What, r.Detail), new(r.Reference, r.BankNote), r.Amount, r.Balance])).ToList())
			{
				// The count is the number of movements, with no opening row added.
				Noun = ("movement", "movements"),
				Count = movements.Count,
				EmptyLine = "Nothing has been paid in for this client."
			},
			Footnote = "The client's own money, held against their name and not against a service authorisation, so it is not on the funding statement."
		};
	}

	/// <summary>
	/// One row per payee in the order given, with the second line of the payee and rate cells taken
	/// from their Sub fields.
	/// </summary>
	public static RecordExportRequest Payees(IReadOnlyList<FundingPaymentRow> payees, string source) => new(RecordExportKind.Sheet)
	{
		SheetTitle = "Payment information",
		Source = source,
		Applied = "Every payee for this client, by name",
		Table = new ExportTable([
			new ExportColumn("Paid to"), new ExportColumn("Account"), new ExportColumn("Purpose"),
			new ExportColumn("Rate", Number: true), new ExportColumn("GST registered"),
			new ExportColumn("Paid direct"), new ExportColumn("Status")],
			payees.Select(r => new ExportRow([
				new(r.Payee, r.PayeeSub), r.AccountType, r.Purpose, new(r.Rate, r.RateSub), r.Gst, r.Direct, r.State])).ToList())
		{
			// The noun pair gives the singular and plural used next to Count.
			Noun = ("payee", "payees"),
			Count = payees.Count,
			EmptyLine = "No payee is recorded for this client."
		},
		Footnote = "Payees are the client's, not any one service authorisation's. Bank account numbers are not printed."
	};

	/// <summary>
	/// Sorted by name without regard to case and under the current culture's rules, so the order
	/// can differ between cultures.
	/// </summary>
	public static RecordExportRequest Planned(IReadOnlyList<PlannedRow> planned, string lineName, string source) => new(RecordExportKind.Sheet)
	{
		SheetTitle = "Planned purchases",
		Line = lineName,
		Source = source,
		Applied = "Every service authorisation on this service line, by name",
		Table = new ExportTable([
			new ExportColumn("Purchase"), new ExportColumn("Category"), new ExportColumn("Life domain"),
			new ExportColumn("Amount", Number: true), new ExportColumn("State"), new ExportColumn("Added", false, true)],
			planned.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase)
				.Select(r => new ExportRow([
					new(r.Name, r.NameSub), r.Category, r.Domain, new(r.Amount, r.AmountSub), r.State, r.Added])).ToList())
		{
			// An empty list prints EmptyLine in place of rows.
			Noun = ("purchase", "purchases"),
			Count = planned.Count,
			EmptyLine = "The plan for this service line has not been broken down into purchases."
		},
		Footnote = "A planned purchase is an intention, not a commitment: nothing here comes off what is left to spend until a claim is made against a service authorisation."
	};

	// Every block of the summary panel, followed by the rates and administration percentages
	// where there are any.
	public static RecordExportRequest Information(
		FundingInformation info,
		IReadOnlyList<RateCard>? rates,
		IReadOnlyList<AdminPercentRow>? adminPercentages,
		string line,
		string source)
	{
		// Each panel block becomes a facts block with its rows kept in order; the later blocks are
		// added after it only when they have entries.
		var blocks = info.Blocks.Select(b => new ExportFacts(
			b.Title,
			b.Rows.Select(r => (r.Label, r.Value)).ToList())).ToList();
		if (info.Purposes.Count > 0)
		{
			blocks.Add(new ExportFacts(
				"Where it went",
				info.Purposes.Select(p => (p.Label, p.Amount + " · " + p.Share)).ToList()));
		}
		// Rates and administration percentages may be null, and the pattern treats null the same
		// as an empty list.
		if (rates is { Count: > 0 })
		{
			blocks.Add(new ExportFacts(
				"Rates",
				rates.Select(r => (r.Label, string.IsNullOrEmpty(r.Note) ? r.Value : r.Value + " · " + r.Note)).ToList()));
		}
		if (adminPercentages is { Count: > 0 })
		{
			// The percentage is the label, and its range and state are the value.
			blocks.Add(new ExportFacts(
				"Administration percentage",
				adminPercentages.Select(a => (a.Percentage, a.Range + " · " + a.State)).ToList()));
		}

		// The figures are the legend entries in order, then the allocation to spend and the pace;
		// this sheet has no table.
		return new RecordExportRequest(RecordExportKind.Sheet)
		{
			SheetTitle = "Funding summary",
			Line = line,
			Source = source,
			Figures = info.Legend.Select(g => new ExportFigure(g.Label, g.Value))
				.Concat(new[] { new ExportFigure("Allocation to spend", info.Budget), new ExportFigure("Pace", info.Status) }).ToList(),
			Facts = blocks,
			Footnote = "These figures count each claim without GST, so an invoice that includes GST reads higher than its claim does here."
		};
	}
}
