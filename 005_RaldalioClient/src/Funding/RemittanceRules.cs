using System.Globalization;
using System.Text;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Funding;

/// <summary>
/// What the finance officer reads when working out what they have been paid, and the shape of the
/// payment advice they send back. A claim accepted with <c>DatePaid</c> absent has been accepted
/// but not paid, and sits in "waiting" with the rest.
/// </summary>
public static class RemittanceRules
{
	/// <summary>
	/// Compares calendar days only, so a period starting and ending on the same day is valid and
	/// the time of day is ignored.
	/// </summary>
	public static bool Backwards(DateTime from, DateTime to) => to.Date < from.Date;

	/// <summary>
	/// A claim with no date paid is always listed, whatever the period, so unpaid claims stay
	/// visible while the officer moves the dates.
	/// </summary>
	public static bool Listed(DateTime? paid, DateTime from, DateTime to) =>
		paid is null || (paid.Value.Date >= from.Date && paid.Value.Date <= to.Date);

	/// <summary>
	/// Both ends are inclusive by calendar day: a claim paid at any time on the last day of the
	/// period is on the remittance.
	/// </summary>
	public static bool OnRemittance(ServiceClaimStatus status, DateTime? paid, DateTime from, DateTime to) =>
		status == ServiceClaimStatus.Accepted
		&& paid is { } p
		&& p.Date >= from.Date
		&& p.Date <= to.Date;

	public static (int OnRemittance, int Rejected, int Waiting) Count(
		IEnumerable<FundingClaimRowDto> listed, DateTime from, DateTime to)
	{
		var onRemittance = 0;
		var rejected = 0;
		var waiting = 0;
		// The order of the tests matters: a claim on the remittance is never also counted as
		// returned or waiting. A rejected claim with no date paid counts as waiting, and an
		// accepted claim paid outside the period is counted nowhere.
		foreach (var c in listed)
			if (OnRemittance(c.Status, c.DatePaid, from, to)) onRemittance++;
			else if (c.Status == ServiceClaimStatus.Rejected && c.DatePaid is not null) rejected++;
			else if (c.DatePaid is null) waiting++;
		return (onRemittance, rejected, waiting);
	}

	public static IReadOnlyList<FundingFigure> Figures(
		IEnumerable<FundingClaimRowDto> listed, DateTime from, DateTime to)
	{
		decimal paid = 0, waiting = 0, rejected = 0;
		// Uses the same tests in the same order as Count, so each total matches its count; keep
		// the two in step.
		foreach (var c in listed)
			if (OnRemittance(c.Status, c.DatePaid, from, to)) paid += c.Amount;
			else if (c.Status == ServiceClaimStatus.Rejected && c.DatePaid is not null) rejected += c.Amount;
			else if (c.DatePaid is null) waiting += c.Amount;
		// A zero total is shown muted. A non-zero returned total carries no tone, unlike paid and
		// not yet paid.
		return
		[
			new("Paid", FundingText.Cents(paid), paid == 0 ? "muted" : "good"),
			new("Not yet paid", FundingText.Cents(waiting), waiting == 0 ? "muted" : "warn"),
			new("Returned", FundingText.Cents(rejected), rejected == 0 ? "muted" : null),
		];
	}

	/// <summary>The figures above, in the words of the small figure beside the section heading.</summary>
	public static string Chip((int OnRemittance, int Rejected, int Waiting) counts) =>
		string.Join(" · ", new[]
		{
			$"{counts.OnRemittance} paid",
			counts.Rejected > 0 ? $"{counts.Rejected} returned" : null,
			counts.Waiting > 0 ? $"{counts.Waiting} not yet paid" : null,
		}.Where(s => s is not null));

	/// <summary>What this figure is drawn from, said over the totals.</summary>
	public static string TotalNote(DateTime from, DateTime to) =>
		$"claims for this contractor, paid {FundingText.Day(from)} to {FundingText.Day(to)} or not yet paid";

	/// <summary>What the list says about the chosen period and what the payment advice will cover.</summary>
	public static string Say(bool backwards, int onRemittance, decimal totalIncGst, DateTime from, DateTime to) =>
		backwards ? "The end date is before the start date, so this is not a period. Move one of them."
		: onRemittance == 0 ? $"Nothing was paid to this contractor between {FundingText.Day(from)} and {FundingText.Day(to)}, so there is no payment advice to produce. Change the period above."
		: $"The payment advice covers the {FundingText.Plural(onRemittance, "claim", "claims")} paid between {FundingText.Day(from)} and {FundingText.Day(to)} — {FundingText.Cents(totalIncGst)} including GST. Anything not paid in that range is not on it, and stays on this list.";

	/// <summary>The confirmation an officer is owed once the file exists — what it holds and that they can see it.</summary>
	public static string Produced(int onRemittance, decimal totalIncGst) =>
		$"Saved and opened — {FundingText.Plural(onRemittance, "payment", "payments")}, {FundingText.Cents(totalIncGst)} including GST. Print it or attach it to an email; this app cannot send mail yet.";

	/// <summary>The period a remittance starts on — the current month — until the officer moves it.</summary>
	public static (DateTime From, DateTime To) DefaultPeriod(DateTime today)
	{
		// The last day is the first of next month less one day, so month length and leap years
		// need no handling: in February 2024 this gives the 1st to the 29th.
		var firstOfThis = new DateTime(today.Year, today.Month, 1);
		return (firstOfThis, firstOfThis.AddMonths(1).AddDays(-1));
	}

	public sealed record Line(string DatePaid, string Invoice, string Client, decimal AmountIncGst);

	public static (IReadOnlyList<Line> Lines, decimal Total) Build(
		IEnumerable<FundingClaimRowDto> listed, DateTime from, DateTime to)
	{
		// Only claims that pass OnRemittance are kept, so DatePaid is never null when it is read
		// below. Lines come out oldest payment first.
		var lines = listed
			.Where(c => OnRemittance(c.Status, c.DatePaid, from, to))
			.OrderBy(c => c.DatePaid)
			.Select(c => new Line(FundingText.Day(c.DatePaid!.Value), c.Reference is { Length: > 0 } r ? r : "Not recorded", c.ClientName, c.Amount))
			.ToList();
		// The total is summed from the lines, so the advice's total row always agrees with its
		// rows.
		return (lines, lines.Sum(l => l.AmountIncGst));
	}

	/// <summary>A self-contained advice the recipient can read in any browser, print, or attach as-is.</summary>
	public static string Html(string tenantName, string contractorName, DateTime from, DateTime to,
		IReadOnlyList<Line> lines, decimal total)
	{
		// Escapes text for element content only; values here are never placed inside attributes.
		// The ampersand must be replaced first, or the entities added after it would be escaped
		// again.
		string E(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		var sb = new StringBuilder();
		sb.Append("<!doctype html><html><head><meta charset=\"utf-8\"><title>Payment advice</title>");
		sb.Append("<style>body{font-family:Segoe UI,Arial,sans-serif;color:#111;margin:40px auto;max-width:640px}");
		sb.Append("h1{font-size:20px;margin:0 0 2px}p{margin:2px 0;color:#444;font-size:13px}");
		sb.Append("table{width:100%;border-collapse:collapse;margin-top:18px;font-size:13px}");
		sb.Append("th{text-align:left;border-bottom:2px solid #111;padding:6px 8px;font-size:12px}");
		sb.Append("td{border-bottom:1px solid #ddd;padding:6px 8px}");
		sb.Append("td.n,th.n{text-align:right;font-variant-numeric:tabular-nums}");
		sb.Append("tr.t td{border-bottom:none;border-top:2px solid #111;font-weight:700}</style></head><body>");
		sb.Append("<h1>Payment advice</h1>");
		sb.Append($"<p>{E(tenantName)}</p>");
		sb.Append($"<p>To: {E(contractorName)}</p>");
		sb.Append($"<p>Payments made {E(FundingText.Day(from))} to {E(FundingText.Day(to))}</p>");
		sb.Append("<table><tr><th>Date paid</th><th>Invoice</th><th>Client</th><th class=\"n\">Amount with GST</th></tr>");
		foreach (var l in lines)
			sb.Append($"<tr><td>{E(l.DatePaid)}</td><td>{E(l.Invoice)}</td><td>{E(l.Client)}</td><td class=\"n\">{E(FundingText.Cents(l.AmountIncGst))}</td></tr>");
		sb.Append($"<tr class=\"t\"><td colspan=\"3\">Total paid</td><td class=\"n\">{E(FundingText.Cents(total))}</td></tr>");
		sb.Append("</table></body></html>");
		return sb.ToString();
	}

	/// <summary>The name the advice is saved under, with characters a file name cannot hold replaced.</summary>
	public static string FileName(string contractorName, DateTime from, DateTime to)
	{
		// Invariant culture keeps month names the same whatever the machine's language, e.g.
		// "Payment advice X 1 Mar 2024 to 31 Mar 2024.html".
		var name = $"Payment advice {contractorName} {from.ToString("d MMM yyyy", CultureInfo.InvariantCulture)} to {to.ToString("d MMM yyyy", CultureInfo.InvariantCulture)}.html";
		// These are the characters Windows does not allow in file names; each becomes a hyphen.
		// The contractor name is cleaned the same way.
		const string bad = "\"*/:<>?\\|";
		return string.Concat(name.Select(c => bad.Contains(c) ? '-' : c));
	}
}
