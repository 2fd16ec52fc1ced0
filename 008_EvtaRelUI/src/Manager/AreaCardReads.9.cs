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

	/// <summary>The level behind a card's part, for the cards that have one (DashboardAreaCards.HasLevel); null for any other card.</summary>
	public async Task<AreaLevel?> LevelAsync(string card, string part, IRaldalioApiClient api, DashboardScope? scope = null) {
		DateTime? week = Week(part);
		switch (card) {
			// The part must parse as yyyy-MM-dd. Otherwise week is null, and .Value throws before
			// any roster is asked for.
			case "roster-cancellations":
				// Not today's team, and no "my-team" here either. What went bad about
				// a roster is asked of the roster itself, and for its own Monday — the
				// card's .part is how the service decides.
				return await RosterCancellationsLevelAsync(api, week!.Value);
		}

		return null;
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

	/// <summary>
	/// Cash-outs waiting to go to pay, one row for each staff member's request.
	/// </summary>
	async Task<AreaFigure> PayrollCashOutsAsync(IRaldalioApiClient api) {
		var cashouts = await Shared("pay-cashouts", () => api.GetPayRunCashOutsAsync());
		// Each cash-out becomes one row, in the order the service returned them.
		var rows = cashouts.Select(c => new AreaRow(c.Name, $"{c.TypeName} · {c.AmountWords}")).ToList();

		return new AreaFigure(
			$"{N(cashouts.Count)} {Plural(cashouts.Count, "cash-out", "cash-outs")}",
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
