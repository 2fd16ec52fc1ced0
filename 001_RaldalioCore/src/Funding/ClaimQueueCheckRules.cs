namespace Raldalio.Core.Funding;

/// <summary>
/// One claim in the queue, as the queue knows it. It holds what the claim is named, the
/// request, the period, how much was invoiced, and whether it has been compared or linked to
/// an approved expense. The payee, the purpose and the paid date are also kept, with the
/// client's fortnight where one is known. <see cref="HasDocument"/> says whether the claim's
/// bill is still there to read.
/// </summary>
public sealed record QueueCheckSubject(int ClaimId, int ClientId, string ClientName, string PayeeKey, string PayeeName,
	string Reference, DateTime Start, DateTime End, decimal Invoiced, bool Compared, bool Linked,
	bool HasDocument = true, string? Purpose = null, DateTime? PaidOn = null, ClientFortnight? Fortnight = null);

/// <summary>
/// One client and one fortnight of theirs. It holds what was claimed in that fortnight, what
/// funding allows for it, and how many claims make up the total.
/// </summary>
public sealed record ClientFortnight(int ClientId, string ClientName, DateTime Start, decimal Claimed,
	decimal Allows, int Claims)
{
	/// <summary>Whether the fortnight's spending goes more than a dollar over what funding allows.</summary>
	public bool IsOver => Claimed > Allows + 1m;

	/// <summary>The over-spent fortnight in one line.</summary>
	public string Short => $"{QueueCheckRules.Money(Claimed)} for the fortnight from {Start.ToString("d MMM yy", NzCulture.Nz)}, over the {QueueCheckRules.Money(Allows)} a fortnight";

	/// <summary>The over-spent fortnight in a sentence, used as the recommendation's reason.</summary>
	public string Why => $"{QueueCheckRules.Money(Claimed)} before GST is claimed for {ClientName} for the fortnight from {Start.ToString("d MMM yy", NzCulture.Nz)}, " +
		$"across {Claims} {(Claims == 1 ? "claim" : "claims")}, over the {QueueCheckRules.Money(Allows)} a fortnight their funding allows.";

	/// <summary>A date's fortnight. The latest-starting period holding the date is found, and the
	/// processing calendar gives the fortnight for it; when no period holds the date, the review
	/// window around it is used. The end returned is exclusive.</summary>
	public static (DateTime Start, DateTime End) PayFortnight(DateTime date, IEnumerable<(DateTime Start, DateTime End)> periods)
	{
		// When periods overlap, the one that starts latest wins. The cast to a nullable tuple lets
		// FirstOrDefault give null instead of a default tuple dated 1 Jan 0001, which would
		// otherwise pass as a found period.
		var pay = periods.Where(p => p.Start.Date <= date.Date && p.End.Date >= date.Date).OrderByDescending(p => p.Start).Select(p => (Nullable<(DateTime Start, DateTime End)>)p).FirstOrDefault();
		if (pay is not { } found)
			return ClaimRoutingRules.PeriodWindow(Raldalio.Core.Enums.ClaimReviewPeriod.Fortnight, date);
		var period = Raldalio.Core.Manager.ProcessingCalendar.PeriodFor(date, found.Start, found.End, 1);
		// The calendar's fortnight end is the last day itself, so one day is added to make the end
		// exclusive like the rest of this method.
		return (period.FortnightStart!.Value, period.FortnightEnd!.Value.AddDays(1)); // exclusive
	}

	/// <summary>What a spendable balance allows in a fortnight: the balance is split evenly over
	/// the authorisation's days, inclusive of both ends, and fourteen of those days are taken.</summary>
	public static decimal AllowsFor(decimal spendable, DateTime authorisationStart, DateTime authorisationEnd)
	{
		// Both ends count, so a period from 1 Jul to 14 Jul is 14 days, not 13. An end before the
		// start would give zero or fewer days, and Math.Max keeps the divisor at one so the sum
		// never divides by zero.
		var days = Math.Max(1, (int)(authorisationEnd.Date - authorisationStart.Date).TotalDays + 1);
		// For a balance of 2,600 over 91 days, 2,600 × 14 / 91 gives 400.00. Multiplying before
		// dividing keeps the decimal exact until the single rounding to cents.
		return Math.Round(spendable * 14m / days, 2, MidpointRounding.AwayFromZero);
	}

	/// <summary>The fortnights that go over, named — deduplicated on client and start so a
	/// fortnight listed twice counts once; null when none go over.</summary>
	public static string? GroupNote(IEnumerable<ClientFortnight> fortnights)
	{
		// OfType drops any null entries in the sequence. Sorting by start makes the first
		// fortnight named the earliest one that goes over.
		var over = fortnights.OfType<ClientFortnight>().Where(f => f.IsOver)
			.DistinctBy(f => (f.ClientId, f.Start)).OrderBy(f => f.Start).ToList();
		return over.Count == 0 ? null
			: "Over the fortnight's amount · " + over[0].Short + (over.Count > 1 ? $" · and {over.Count - 1} more" : string.Empty);
	}
}
