using System.Globalization;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Staffing;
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
/// Reads the numbers behind the manager's cards that the dashboard doesn't
/// already carry.
///
/// Each card has a key. A card without one gets nothing here, and its detail
/// is only what the dashboard itself came with.
///
/// A read that fails says so rather than letting one broken card leave the
/// whole page in the wrong.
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

	/// <summary>A week's Monday as the cards and the routes write it.</summary>
	internal static string WeekPart(DateTime week) =>
		week.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

	/// <summary>Which roster this Monday's card reads. 21 May 2026's Monday is "2026-05-18".</summary>
	static DateTime? Week(string part) =>
		DateTime.TryParseExact(part, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : null;

	/// <summary>
	/// A week's roster for today's team.
	///
	/// The team is the same everywhere a card's numbers are read, and it is allowed in
	/// this one too: a trust card is read while the user's team is marked
	/// active. Same care as every other card read: the .part names the week it
	/// answers for, but an estate's pay week is fixed by the database, and who
	/// is read right now is today's team.
	/// </summary>
	internal static string TeamRosterFor(DateTime week) =>
		$"/appointments?from={WeekPart(week)}&to={WeekPart(week.AddDays(6))}"
		+ (TeamIdsNow is { Length: > 0 } teamIds ? "&team=" + string.Join(",", teamIds) : "");

	/// <summary>
	/// A payroll card's figure, its part, and the report to open when it is
	/// opened. The service works out how far the run has gone, as of right now,
	/// from what has been paid there, so every estate gets the same answer.
	/// </summary>
	Task<AreaFigure?>? ReadPayroll(string card, IRaldalioApiClient api) =>
		card switch {
			"payroll-codes" => PayCodesAsync(api),
			"payroll-approved-late" => ApprovedLateAsync(api),
			"payroll-leave" => PayRunLeaveAsync(api),
			"payroll-expenses" => PayrollExpensesAsync(api),
			"payroll-cash-outs" => PayrollCashOutsAsync(api),
			"payroll-holidays" => PayrollHolidaysAsync(api),
			"payroll-compare" => PayCompareAsync(api),
			"payroll-hours-trend" => HoursTrendAsync(api),
			"payroll-balances-watch" => BalancesWatchAsync(api),
			"payroll-pay-changes" => PayChangesAsync(api),
			"payroll-new-staff" => PayrollNewStaffAsync(api),
			"payroll-pay-queries" => PayrollPayQueriesAsync(api),
			"expenses-to-approve" => FormsToApproveAsync(api, "expense"),
			"pay-queries-to-approve" => FormsToApproveAsync(api, "payquery"),
			"my-pay-queries" => PayQueriesAsync(api),
			"my-expenses" => ExpenseClaimsAsync(api),
			_ => null
		};

	/// <summary>
	/// Which pay run a payroll card reads.
	///
	/// Once the pay file for the current run has been made, that run is over,
	/// and the following fortnight is the one read instead.
	/// </summary>
	async Task<PayRunPeriodDto> PayRunPeriodAsync(IRaldalioApiClient api) {
		// Under the shared "pay-run" key, every payroll card in one pass sees the same current
		// run.
		var p = await Shared("pay-run", () => api.GetPayRunPeriodAsync());
		// Once the pay file is made, the earliest nearby fortnight that starts after this one is
		// read instead. If there is no later fortnight, the finished run is kept.
		if (p.FileMade is not null) {
			var next = p.Nearby.Where(f => f.Start > p.Fortnight.Start).OrderBy(f => f.Start).FirstOrDefault();
			// The key carries the start date, for example "pay-run-20260601", so each fortnight is
			// cached apart from the current run.
			if (next is not null) p = await Shared("pay-run-" + next.Start.ToString("yyyyMMdd"), () => api.GetPayRunPeriodAsync(next.Start));
		}

		return p;
	}

	/// <summary>The run a card's clicked to read, in the page the card leads to.</summary>
	static string? OnFortnight(string card, PayRunPeriodDto p) {
		// A card with no home page gets no link. A home that already has a query gets
		// "&fortnight=…", for example "/payroll/codes?x=1&fortnight=2026-05-18". Otherwise it gets
		// "?fortnight=…".
		string? page = DashboardCards.Find(card)?.Home;
		return page is null ? null : $"{page}{(page.Contains('?') ? '&' : '?')}fortnight={p.Fortnight.Start:yyyy-MM-dd}";
	}

	/// <summary>
	/// A problem, shown as a row with the staff member, the day and what is wrong.
	/// </summary>
	static AreaRow ProblemRow(PayRunProblemDto x, bool warn) => new(x.StaffName, Day(x.Start) + " · " + x.What, warn);

	async Task<AreaFigure> PayCodesAsync(IRaldalioApiClient api) {
		var p = await PayRunPeriodAsync(api);
		// Duplicate code lines are left out of the figure on purpose. They are listed, but with
		// the warning off, and they sort after every other problem. Inside each group, rows run by
		// start.
		int missing = p.ShiftsWithNoPayCode + p.LeaveWithNoPayCode + p.RetiredCodeLines;
		// The card warns only when PayRunChecks reports code rules. The missing count alone does
		// not turn the warning on.
		bool rules = PayRunChecks.CodeRules(p).Count > 0;
		return new AreaFigure(
			N(missing),
			missing == 0
				? "The pay codes are ready for " + p.Fortnight.Label + "."
				: Plural(missing, "pay code problem", "pay code problems") + " for " + p.Fortnight.Label + ".",
			rules
		) {
			Counts = [
				new("shifts with no code", N(p.ShiftsWithNoPayCode), p.ShiftsWithNoPayCode > 0),
				new("leave with no code", N(p.LeaveWithNoPayCode), p.LeaveWithNoPayCode > 0),
				new("retired code lines", N(p.RetiredCodeLines), p.RetiredCodeLines > 0),
				new("duplicate code lines", N(p.DuplicateCodeLines), false)
			],
			Rows = p.Problems
				.Where(x => x.Check is "no-pay-code" or "leave-no-pay-code" or "retired-code" or "duplicate-code")
				.OrderBy(x => x.Check == "duplicate-code")
				.ThenBy(x => x.Start)
				.Select(x => ProblemRow(x, x.Check != "duplicate-code"))
				.ToList(),
			Empty = "Every shift and leave has a pay code.",
			Go = OnFortnight("payroll-codes", p)
		};
	}

	async Task<AreaFigure> ApprovedLateAsync(IRaldalioApiClient api) {
		var p = await PayRunPeriodAsync(api);
		// This card never warns. Its rows are listed by start.
		return new AreaFigure(
			N(p.ApprovedLate),
			p.ApprovedLate == 0
				? "Nothing was approved late for " + p.Fortnight.Label + "."
				: Plural(p.ApprovedLate, "shift", "shifts") + " to key into PaySauce by hand for " + p.Fortnight.Label + ".",
			false
		) {
			Rows = p.Problems.Where(x => x.Check == "approved-late").OrderBy(x => x.Start).Select(x => ProblemRow(x, false)).ToList(),
			Empty = "Nothing was approved late.",
			Go = OnFortnight("payroll-approved-late", p)
		};
	}

	async Task<AreaFigure> PayRunLeaveAsync(IRaldalioApiClient api) {
		var p = await PayRunPeriodAsync(api);
		int problems = p.LeaveOverADay + p.LeaveWithNoPayCode;
		// A null row count means a run from the old system, and that run gets its own line. Zero
		// means not processed. When there are rows but no processed time, the line says
		// "Processed" without a day.
		string progress = p.LeaveProcessedRows is not { } done ? "Leave is not counted for a run read from the old system."
			: done == 0 ? "Leave for " + p.Fortnight.Label + " is not processed yet."
			: p.LeaveProcessedAt is { } at ? $"Processed {Day(at)}, {at:h:mmtt}, {Plural(done, "row", "rows")}."
			: "Processed, " + Plural(done, "row", "rows") + ".";
		// The warning is on when leave is unprocessed (exactly zero rows) or when any leave
		// problem exists. A null row count alone does not warn.
		return new AreaFigure(N(problems), progress, p.LeaveProcessedRows == 0 || problems > 0) {
			Counts = [
				new("over a day", N(p.LeaveOverADay), p.LeaveOverADay > 0),
				new("no pay code", N(p.LeaveWithNoPayCode), p.LeaveWithNoPayCode > 0)
			],
			Rows = p.Problems
				.Where(x => x.Check is "leave-over-a-day" or "leave-no-pay-code")
				.OrderBy(x => x.Start)
				.Select(x => ProblemRow(x, true))
				.ToList(),
			Empty = "No leave stops the pay.",
			Go = OnFortnight("payroll-leave", p)
		};
	}

	/// <summary>What the feedback pipeline actioned in the last 60 days.</summary>
	async Task<AreaFigure> FeedbackDoneAsync(IRaldalioApiClient api) {
		// The list is sorted newest first, so sixtyDays[0] is the latest actioned item. The 60-day
		// cut-off compares against UTC now, and items without ModifiedAt fall back to SentAt.
		var sixtyDays = (await FeedbackReportsAsync(api))
			.OrderByDescending(f => f.Stage == FeedbackStage.Actioned ? f.ModifiedAt ?? f.SentAt : f.SentAt)
			.Where(f => f.Stage == FeedbackStage.Actioned && (f.ModifiedAt ?? f.SentAt) >= DateTime.UtcNow.AddDays(-60))
			.ToList();

		AreaFigure result = new(N(sixtyDays.Count), sixtyDays.Count == 0
				? "Nothing has been actioned in the last 60 days yet."
				: $"{Plural(sixtyDays.Count, "one", $"The last {N(sixtyDays.Count)}")} went {Day(sixtyDays[0].ModifiedAt ?? sixtyDays[0].SentAt)}.",
				false
				);
		result.Rows = sixtyDays
			.Select(f => new AreaRow($"#{f.Id} {FeedbackText.KindLabel(f.Kind)} · {f.Screen ?? "No screen given"}", FeedbackClip(FeedbackText.Title(f.Heading, f.Words)) + " · went " + Day(NzClock.ToNz(f.ModifiedAt ?? f.SentAt)) + " · answer sent " + (f.ResponseSentAt is null ? "not yet" : Day(NzClock.ToNz(f.ResponseSentAt.Value)))))
			.ToList();
		result.Empty =  "Nothing has been actioned in the last 60 days yet.";

		return result;
	}

	/// <summary>Read the feedback that is in Considering now, from when it
	/// started. One list to work through rather than three to search.</summary>
	async Task<AreaFigure> FeedbackConsideringAsync(IRaldalioApiClient api) {
		// Oldest first, so considering[0] is the one that has waited longest. The summary's
		// "Waiting since" is that date, shown in NZ time.
		var considering = (await FeedbackReportsAsync(api))
			.Where(r => r.Stage == FeedbackStage.Considering)
			.OrderBy(r => r.ModifiedAt ?? r.SentAt)
			.ToList();

		return new AreaFigure(N(considering.Count),
			considering.Count == 0 ? "Nothing is waiting for your decision."
				: "Waiting since " + Day(NzClock.ToNz(considering[0].ModifiedAt ?? considering[0].SentAt)) + ".",
		false) { Counts = [
				new("ideas", N(considering.Count(r => r.Kind == FeedbackKind.IdeaSuggestion)), false),
				new("not working", N(considering.Count(r => r.Kind == FeedbackKind.NotWorking)), false),
				new("questions", N(considering.Count(r => r.Kind == FeedbackKind.Question)), false)
				],
			Rows = considering.Select(r =>
				new AreaRow($"#{r.Id} {FeedbackText.KindLabel(r.Kind)} · {r.Screen ?? "No screen given"}",
					FeedbackClip(FeedbackText.Title(r.Heading, r.Words)) + " · considering since " + Day(NzClock.ToNz(r.ModifiedAt ?? r.SentAt))
				)).ToList(),
			Empty ="Nothing is waiting for your decision."
		};

	}

	async Task<AreaFigure> FeedbackQuestionsAsync(IRaldalioApiClient api) {
		// This list is newest first, so the summary date is the latest question to arrive. These
		// dates are not passed through NzClock.
		var waiting = (await FeedbackReportsAsync(api))
			.Where(r => r.Stage == FeedbackStage.Considering && r.Kind == FeedbackKind.Question)
			.OrderByDescending(r => r.ModifiedAt ?? r.SentAt)
			.ToList();

		return new AreaFigure(
			N(waiting.Count),
			waiting.Count == 0
				? "No questions answered."
				: "Waiting since " + Day(waiting[0].ModifiedAt ?? waiting[0].SentAt) + ".",
			false
		) {
			Rows = waiting.Select(r =>
				new AreaRow(
					$"#{r.Id} {FeedbackText.KindLabel(r.Kind)} · {r.Screen ?? "No screen given"}",
					FeedbackClip(FeedbackText.Title(r.Heading, r.Words)) + " · considering since " + Day(r.ModifiedAt ?? r.SentAt)
				)).ToList(),
			Empty = "Nothing is waiting for your decision."
		};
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
		var near = rows?.Where(r => r.TypeKey == SystemForms.Weekend && PayFormOpen(r) && r.WeekStart == fortnight).ToList();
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
			Rows = near?.Select(r => new AreaRow(r.AuthorName + " · " + r.WeekLabel + (PayFormWith(r) is { } where ? " · " + where : ""), payCodes == 0 ? "No pay codes missing." : "Nothing is paid until the codes are right."))
				.ToList() ?? [], Empty = "No employees have started yet."
		};
	}

	async Task<AreaFigure> PayCompareAsync(IRaldalioApiClient api) {
		var comparison = await Shared("pay-compare", () => api.GetPayComparisonAsync());

		// Flagged rows with no reasons come first, because false sorts before true. Within each
		// group, the largest absolute hours difference leads.
		var flagged = comparison.Rows
			.Where(r => r.Flag != 0)
			.OrderBy(r => r.Reasons.Count > 0)
			.ThenByDescending(r => Math.Abs(r.HoursDifference))
			.ToList();

		string summary = $"Hours {PayComparisonWords.Hours(comparison.ThisSide.Total.Hours)} against {PayComparisonWords.Hours(comparison.LastSide.Total.Hours)} last fortnight.";

		// The figure reads "flagged of compared", for example "3 of 40". The warning is on only
		// when a flagged row has no reason given.
		return new AreaFigure(N(flagged.Count) + " of " + N(comparison.StaffCompared), summary, flagged.Any(r => r.Reasons.Count == 0)) {
			Counts = [
				new("flagged", N(flagged.Count), false),
				new("waiting for approval", N(comparison.ThisSide.Waiting), comparison.ThisSide.Waiting > 0),
				new("still to happen", N(comparison.ThisSide.NotYetDone), false)
			],
			Rows = flagged.Select(r => new AreaRow(
				r.Name,
				$"{PayComparisonWords.SignedHours(r.HoursDifference)} ({PayComparisonWords.Percent(r.HoursPercent)}) · {PayComparisonWords.Reasons(r.Reasons)}",
				r.Reasons.Count == 0
			)).ToList(),
			Empty = "Nobody's hours changed by a fifth or more."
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
			Plural(late.Count, "claim", "claims"),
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
	/// Cash-outs waiting to go to pay, one row for each staff member's request.
	/// </summary>
	async Task<AreaFigure> PayrollCashOutsAsync(IRaldalioApiClient api) {
		var cashouts = await Shared("pay-cashouts", () => api.GetPayRunCashOutsAsync());
		// Each cash-out becomes one row, in the order the service returned them.
		var rows = cashouts.Select(c => new AreaRow(c.Name, $"{c.TypeName} · {c.AmountWords}")).ToList();

		return new AreaFigure(
			Plural(cashouts.Count, "cash-out", "cash-outs"),
			cashouts.Count == 0
				? "Nothing is waiting."
				: $"{(cashouts.Count == 1 ? "One" : N(cashouts.Count))} cash-out{(cashouts.Count == 1 ? " is" : "s are")} waiting to go to pay.",
			cashouts.Count > 0
		) {
			Counts = [new("waiting", N(cashouts.Count), cashouts.Count > 0)],
			Rows = rows,
			Empty = "Nothing is waiting.",
			Go = "/payroll/cash-outs"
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
			Plural(rows.Count, "holiday", "holidays"),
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
			Plural(expenses.Count, "expense", "expenses"),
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

	/// <summary>The forms list the offices payroll cards already read, fetched
	/// once for all of them rather than once per card.</summary>
	Task<List<FormListRowDto>?> PayFormsListAsync(IRaldalioApiClient api) =>
		Shared("forms-list", api.GetFormsAsync);

	/// <summary>Waiting on another staff member short of the payroll or a
	/// full manager.</summary>
	static bool PayFormOpen(FormListRowDto r) =>
		r.State is FormRecordState.AtWorker or FormRecordState.AwaitingSignOff;

	/// <summary>Who is holding a pay form right now.</summary>
	static string? PayFormWith(FormListRowDto r) =>
		r.WaitingOn is { Length: > 0 } waiter ? "with " + waiter : null;
}
