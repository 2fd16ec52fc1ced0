using System.Globalization;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Dashboards;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Raldalio.Core.Payroll;
using Raldalio.Core.Time;
using EvtaRel.UI.Payroll;

namespace EvtaRel.UI.Manager;
/// <summary>
/// Another design of the card reads, moved aside from AreaCardReads.9.cs: a LevelAsync that answers figures for
/// another product's cards (sessions, plannable, applications, marketing consent over GetMyTeamAsync,
/// GetStaffApplicationsAsync, GetDashboardAsync) and for cards the figure dispatcher already reads (payroll, forms,
/// feedback); and payroll reads over client calls this program does not have (GetPayFileRunsAsync,
/// GetPayChangesAsync, GetHolidayConflictsAsync, GetPayExpensesAsync, weekend forms). The built LevelAsync is in
/// AreaCardReads.9.cs; the payroll cards are read in AreaCardReads.Payroll.cs.
/// </summary>
public sealed partial class AreaCardReads {

	public async Task<AreaLevel> LevelAsync(string card, string part, IRaldalioApiClient api, DashboardScope? scope = null) {
		if (scope is null) throw new ArgumentNullException(nameof(scope), @"A card's read must be told whose cards it is answering for.");
		// Both checks run before the card is looked at, so even an unknown card throws when the
		// scope or its id is missing.
		if (scope.MyId is null) throw new ArgumentNullException(nameof(scope), @"A card's read has nobody to count: the scope carries no id to count for.");

		DateTime? week = Week(part);
		switch (card) {
			case "to-approve":
				var sessions = await Shared("my-team", api.GetMyTeamAsync);
				// An empty or missing team list does not narrow anything: every submitted session
				// counts. A list with ids keeps only the sessions whose staff id is in it.
				var waiting = sessions?.Where(s => s.Status == SessionStatus.Submitted && (TeamIdsNow is not { Length: > 0 } teamIds || teamIds.Contains(s.Staff.Id))).ToList();
				// A null list means the read failed, so the card shows no figure and the Unknown
				// line. That is different from an empty list, which shows "0". The warning is on
				// only when at least one session is waiting.
				return new AreaLevel(waiting is null ? "" : N(waiting.Count), waiting is null ? Unknown : PlaceWaiting(waiting.Count, TeamIdsNow!), waiting is { Count: > 0 });

			case "plannable":
				var resource = await Shared("my-resource", api.GetMyResourceAsync);
				// Only members whose StatusFlag is exactly -1 are counted. A null resource list
				// leaves the card blank.
				var plannable = resource?.Where(m => m.StatusFlag == -1).ToArray();
				return new AreaLevel(plannable is null ? "" : N(plannable.Length), plannable is null ? Unknown : plannable.Length == 0 ? "Everyone on your team has a session for today." : plannable.Length + " of your people are on duty without one.", plannable is { Length: > 0 });

			case "team-cancellations":
				var team = await Shared("my-team", api.GetMyTeamAsync);
				var cancellations = team?.Count(s => s.Status == SessionStatus.CancelledPunitive);
				// The count is null only when the team read failed. Zero still gives a figure and
				// a line, with the warning off. When exactly one session exists, the line says
				// "session was" without a total.
				return cancellations is null
					? new AreaLevel("", Unknown, false)
					: new AreaLevel(N(cancellations.Value), cancellations == 0
						? "No punitive cancellations today."
						: cancellations + " of today's " + (team!.Count == 1 ? "session was" : team.Count + " sessions were") + " cancelled punitively.", cancellations > 0);

			// The part must parse as yyyy-MM-dd. Otherwise week is null, and .Value throws before
			// any roster is asked for.
			case "roster-cancellations":
				// Not today's team, and no "my-team" here either. What went bad about
				// a roster is asked of the roster itself, and for its own Monday — the
				// card's .part is how the service decides.
				return await RosterCancellationsLevelAsync(api, week!.Value);

			case "applications":
				var applications = await Shared("staff-applications", api.GetStaffApplicationsAsync);
				return applications is null
					? new AreaLevel("", Unknown, false)
					: new AreaLevel(N(applications.Count), applications.Count == 0 ? "No one is waiting on their application." : applications.Count + " " + (applications.Count == 1 ? "person has" : "people have") + " still to finish their application.", applications.Count > 0);

			case "marketing-consent":
				var marketing = await Shared("staff-applications", api.GetStaffApplicationsAsync);
				// A null answer or either literal placeholder counts as no preference. Any other
				// text counts as answered.
				var pending = marketing?.Where(a => a.MarketingConsent is null or "No answer" or "No reply").ToList();
				// pending is null exactly when marketing is null, so the null check on marketing
				// also covers the pending! below.
				return marketing is null
					? new AreaLevel("", Unknown, false)
					: new AreaLevel(N(pending!.Count), pending.Count == 0 ? "Every applicant has answered the marketing question." : pending.Count + " have no marketing preference on their record.", pending.Count > 0);

			case "payroll-new-staff":
				return await PayrollNewStaffLevelAsync(api, week);

			case "pay-chase":
				// This uses the same "dashboard" key as the hours-trend and balances cards, so
				// these cards share one dashboard read.
				var chases = await Shared<DashboardResponseDto?>("dashboard", api.GetDashboardAsync);
				return chases is null
					? new AreaLevel("", Unknown, false)
					: new AreaLevel(N(chases.ClaimChases), chases.ClaimChases == 0
						? "No shifts have been waiting more than a day."
						: chases.ClaimChases + " " + (chases.ClaimChases == 1 ? "shift has" : "shifts have") + " been waiting more than a day to be paid.", chases.ClaimChases > 0);

			case "payroll-hours-trend":
				// Pay.Payday's warning, read from the dashboard so the tile and this
				// panel say the same thing.
				var payday = await Shared<DashboardResponseDto?>("dashboard", api.GetDashboardAsync);
				return payday is null
					? new AreaLevel("", Unknown, false)
					: new AreaLevel(N(payday.CapacityDays), $"{N(payday.CapacityDays)} {(payday.CapacityDays == 1 ? "day" : "days")} at or above capacity in the last week.", payday.CapacityDays > 0);

			case "payroll-balances-watch":
			case "payroll-pay-changes":
			case "payroll-cash-outs":
			case "payroll-holidays":
			case "payroll-expenses":
			case "payroll-compare":
			case "payroll-codes":
			case "payroll-approved-late":
			case "payroll-leave":
			case "payroll-pay-queries":
				// The card name passes through unchanged. ReadPayroll maps each name to its own
				// read.
				return await ReadPayroll(card, api);

			case "expenses-to-approve":
			case "pay-queries-to-approve":
			case "ideas-to-decide":
				return await ReadForms(card, api);

			case "feedback-done":
				return await FeedbackDoneAsync(api);

			case "feedback-considering":
				return await FeedbackConsideringAsync(api);

			case "not-working-open":
				return await FeedbackOpenAsync(api, FeedbackKind.NotWorking);

			case "idea-states":
				return await FeedbackOpenAsync(api, FeedbackKind.IdeaSuggestion);

			case "question-states":
				return await FeedbackOpenAsync(api, FeedbackKind.Question);

			case "some-questions":
				return await FeedbackQuestionsAsync(api);

			case "feedback-to-action":
				return await FeedbackToActionAsync(api);
		}

		// A card name that no case matches gets a blank figure and the Unknown line, never an
		// exception.
		return new AreaLevel("", Unknown, false);
	}

	/// <summary>
	/// New staff's open weekend forms for this fortnight, and how many of
	/// their shifts still have no pay code.
	/// </summary>
	async Task<AreaFigure> PayrollNewStaffAsync(IRaldalioApiClient api) {
		var rows = await PayFormsListAsync(api);
		// The fortnight is fetched only when the forms list came back, and it is the current run:
		// this does not step past a run whose file is made.
		var fortnight = rows is not null
			? (await Shared("pay-run", () => api.GetPayRunPeriodAsync()))?.Fortnight.Start : null;

		// Only open weekend forms whose WeekStart equals the current fortnight's start are kept. A
		// failed forms read leaves near null, and no pay-code count is made.
		var near = rows?.Where(r => r.Kind == FormKinds.Weekend && PayFormOpen(r) && r.WeekStart == fortnight).ToList();
		// The count is cached per fortnight. It adds up shifts with a null PayCode across every
		// kept form, and a form that cannot be read adds nothing. With 2 forms of 1 and 3 missing
		// codes, payCodes is 4.
		int payCodes = near is null ? 0 : await Shared("new-staff-paycodes-" + fortnight!.Value.ToString("yyyyMMdd"), async () =>
		{
			int n = 0;
			foreach (var r in near) n += (await api.GetFormAsync(r.Id))?.Shifts?.Count(o => o.PayCode is null) ?? 0; return n;
		});

		return new AreaFigure("", NewStaffLine(near, payCodes), near is { Count: > 0 }) {
			// Every row gets the same second line, because payCodes is a total across all the
			// forms and not a count per form.
			Rows = near?.Select(r => new AreaRow(r.StaffName + " · " + r.WeekLabel + (PayFormWith(r) is { } where ? " · " + where : ""), payCodes == 0 ? "No pay codes missing." : "Nothing is paid until the codes are right."))
				.ToList() ?? [], Empty = "No employees have started yet."
		};
	}

	async Task<AreaFigure?> HoursTrendAsync(IRaldalioApiClient api) {
		// The pay file run shows hours of pay
		var runs = (await Shared("pay-file-runs", () => api.GetPayFileRunsAsync()))?.Runs
			.Where(r => !r.LooksBad && r.Date >= DateTime.UtcNow.AddMonths(-HistoryMonths))
			.OrderBy(r => r.Date)
			.ToList();
		// A failed read of the pay-file runs gives a null figure. An empty list is not the same:
		// it reaches the "no results" figure below.
		if (runs is null) return null;
		// This fortnight's are the one still being keyed in — its hours are
		// not complete yet.
		if (runs.Count > 0) runs.RemoveAt(runs.Count - 1);

		// This also covers the case where the only run in range was the one just removed.
		if (runs.Count == 0) {
			return new AreaFigure("", "No payroll results are recorded yet.", false) { Go = "/payroll/results" };
		}

		const int worked = 2, ratio = 0;
		double sum = 0;
		int counted = 0;
		foreach (var run in runs) {
			if (run.HoursRatio(worked, ratio) is { } value) {
				sum += value;
				counted++;
			}
		}

		// The figure is the mean of each run's ratio, not a ratio of totals. Runs of 1.05 and 0.95
		// give "100%", and an average of exactly 1 reads "ran above".
		return new AreaFigure(counted > 0 ? N(Math.Round(sum / counted * 100)) + "%" : "", counted > 0 ? $"The last {N(counted)} paid-up hours {(sum / counted >= 1 ? "ran above" : "ran below")} what the people worked." : "No time in the Ratio was found for this period.", false) {
			Go = "/payroll/results",
			Rows = runs.Select(r => new AreaRow($"{Day(r.Date)} {AreaLevel.Countdown(DateTime.UtcNow - r.Date.ToUniversalTime())}", r.HoursRatio(worked, ratio) is { } hours ? N(Math.Round(hours * 100)) + "%" : "No time in the Ratio found for this payroll")).ToList(),
			Empty = "No payroll time was recorded yet."
		};
	}

	async Task<AreaFigure?> BalancesWatchAsync(IRaldalioApiClient api) {
		var dashboard = await Shared<DashboardResponseDto?>("dashboard", api.GetDashboardAsync);
		// A failed dashboard read gives a null figure. Otherwise the work passes to the overload
		// that takes the dashboard.
		return dashboard is null ? null : BalancesWatchAsync(dashboard);
	}

	async Task<AreaFigure> PayChangesAsync(IRaldalioApiClient api) {
		var late = await Shared("pay-changes", () => api.GetPayChangesAsync());

		// The verb agrees with the claim count: "is" for exactly one, "are" otherwise, including
		// zero.
		var averages = EvtaRel.UI.Payroll.BaselineWords.AveragesFor(late.Count == 1 ? "is" : "are");

		// The flags are kept here as the service names them, without a second
		// copy of them here whenever the guide changes. They read in the order
		// the service names them.
		var accounts = late.SelectMany(c => c.Kinds).Distinct()
			.OrderBy(kind => PayChanges.Flags.ElementAt(kind))
			.Select(kind => new AreaCount(
				EvtaRel.UI.Payroll.BaselineWords.AccountWord[PayChanges.Flags.ElementAt(kind)].ToLowerInvariant() + " changed",
				N(late.Count(c => c.Kinds.Contains(kind))), false))
			.ToList();

		return new AreaFigure(
			$"{N(late.Count)} {Plural(late.Count, "claim", "claims")}",
			late.Count == 0
				? "No claims entered since the last run had a rate changed in " + averages + "."
				: $"Entered late for {EvtaRel.UI.Payroll.BaselineWords.AveragesFor(late.Count == 1 ? "is" : "are", start: true)} where the rate changed since the last run.",
			false
		) {
			Counts = accounts,
			Rows = late.Select(c => new AreaRow(
				$"{c.Employee} · {c.Payroll} · {c.Mode}",
				"Shift " + c.ShiftDateRange + " · " + EvtaRel.UI.Payroll.BaselineWords.Changed(c.Account) + " by " + EvtaRel.UI.Payroll.BaselineWords.KindClause(c.Kinds)
			)).ToList(),
			Empty = $"No claims entered since the last run had a rate changed in {EvtaRel.UI.Payroll.BaselineWords.AveragesFor(false)}.",
			Go = "/payroll/changes"
		};
	}

	/// <summary>
	/// Holiday day rows the office hasn't decided about.
	///
	/// A row was booked on a date the holiday tables don't all recognise,
	/// so nothing could tell holiday pay from an ordinary one. Told here before
	/// payday rather than after, because the file cannot be made until every
	/// row is decided.
	/// </summary>
	async Task<AreaFigure> PayrollHolidaysAsync(IRaldalioApiClient api) {
		var rows = await Shared("payroll-holidays", () => api.GetHolidayConflictsAsync());
		// If the holiday read comes back null, this card shows the hours-trend figure instead.
		if (rows is null) return await HoursTrendAsync(api);

		return new AreaFigure(
			$"{N(rows.Count)} {Plural(rows.Count, "holiday", "holidays")}",
			rows.Count == 0
				? "Every holiday in the run is known to be one."
				: $"{(rows.Count == 1 ? "One holiday" : N(rows.Count) + " holidays")} in the run {(rows.Count == 1 ? "is" : "are")} known to one of the people and not to the rest. One {(rows.Count == 1 ? "decision" : "tick against each")} settles {(rows.Count == 1 ? "it" : "them")}.",
			false
		) {
			Rows = rows.Select(r => new AreaRow(r.Name, $"{Day(r.Date)} · {r.On} · {r.Off}")).ToList(),
			Empty = "Every holiday in the run is known to be one.",
			Go = "/holidays"
		};
	}

	/// <summary>
	/// Approved expenses waiting to be paid, and which they are, grouped by
	/// staff member and week.
	/// </summary>
	async Task<AreaFigure> PayrollExpensesAsync(IRaldalioApiClient api) {
		var expenses = await Shared("pay-expenses", () => api.GetPayExpensesAsync());

		// With no expenses, Rows stays null. Otherwise each row covers one staff member's week and
		// lists that week's amounts and dates together, so 3 expenses across 2 weeks make 2 rows.
		var rows = expenses.Count == 0
		? null
		: expenses.GroupBy(e => (e.StaffName, e.WeekLabel))
			.Select(w => new AreaRow(
				w.Key.StaffName,
				w.Key.WeekLabel + " · "
					+ w.Select(e => new PayrollExpenseLine(Money.For(e.Amount, e.Currency), e.PayCode)).ToPhrase()
					+ " · expense for " + w.Select(e => Day(e.Date)).ToPhrase()
			)).ToList();
		return new AreaFigure(
			$"{N(expenses.Count)} {Plural(expenses.Count, "expense", "expenses")}",
			expenses.Count == 0
				? "Nothing is waiting to be paid."
				: $"{(expenses.Count == 1 ? "One" : N(expenses.Count))} approved expense{(expenses.Count == 1 ? " needs" : "s need")} paying.",
			expenses.Count > 0
		) {
			Counts = [new("to be paid", N(expenses.Count), expenses.Count > 0)],
			Rows = rows,
			Empty = "Nothing is waiting to be paid.",
			Go = "/payroll/expenses"
		};
	}

	/// <summary>Pay queries waiting on someone to approve them, who they wait
	/// on and why.</summary>
	async Task<AreaFigure?> PayrollPayQueriesAsync(IRaldalioApiClient api) {
		var rows = await PayFormsListAsync(api);
		// A failed forms read gives a null figure. Otherwise the work passes to the overload that
		// takes the rows.
		return rows is null ? null : PayrollPayQueriesAsync(rows);
	}
}
