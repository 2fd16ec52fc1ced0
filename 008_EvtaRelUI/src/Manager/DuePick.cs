using System.Security.Claims;
using Raldalio.Application;
using Raldalio.Core;
using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>
/// A quick-pick on the due-date editor. A pick without a date matches an empty
/// due date; otherwise the day part of the date and the "by" flag must match.
/// </summary>
public sealed record DuePick(string Label, DateTime? Date, bool By = false) {
	public bool IsPicked(DateTime? date, bool by) {
		// With no date on the pick, only an empty due date matches, whatever the "by" flag says.
		if (Date is not { } d)
			return date is null;
		// Only the argument is cut to its day; the pick's Date is compared whole.
		return date is { } x && x.Date == d && by == By;
	}
}
