using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms;

/// <summary>One type in an organisation's register, with what is in its Forms reading.</summary>
public sealed record FormTypeStat(string TypeName, int Count, string Label);

/// <summary>
/// What the Forms area shows: its tabs, its readings of the register, and the words around them.
/// </summary>
public static class FormsCentreRules
{
	public const string FormsTab = "forms";
	public const string SurveysTab = "surveys";
	public const string DesignsTab = "designs";
	public const string HistoryTab = "history";

	/// <summary>The forms in a reading, counted by type, each against how many of that type have been filed.</summary>
	public static IReadOnlyList<FormTypeStat> Stats(IReadOnlyList<FormListRowDto> rows, FormsReading reading)
	{
		// Counts every filed row of each type across the whole register, not just the current
		// reading, so a label can show how many of that type exist.
		var filed = rows.Where(r => r.State != FormRecordState.None).GroupBy(r => r.TypeName).ToDictionary(g => g.Key, g => g.Count());
		return rows
			.Where(r => InReading(r, reading))
			.GroupBy(r => r.TypeName)
			.Select(g =>
			{
				// A type with no filed rows falls back to its own count in the reading, which
				// leaves the label with no "of" part.
				var of = filed.TryGetValue(g.Key, out var n) ? n : g.Count();
				// The "of" part only appears when the reading is narrower than the whole register
				// and the type has more filed forms than the reading holds. Under Everything the
				// two counts are always equal.
				var within = reading != FormsReading.Everything && of > g.Count();   // the register's own figure, where it differs
				return new FormTypeStat(g.Key, g.Count(), within ? $"{g.Key} · of {of}" : g.Key);
			})
			.OrderByDescending(s => s.Count).ThenBy(s => s.TypeName, StringComparer.CurrentCulture)
			.ToList();
	}

	/// <summary>Opens on what is waiting on the viewer, or on everything waiting when nothing is.</summary>
	public static FormsReading DefaultReading(IEnumerable<FormListRowDto> rows) =>
		rows.Any(r => r.OnYou) ? FormsReading.OnYou : FormsReading.Waiting;

	/// <summary>Checked into an open form: with the assessor, or for sign-off.</summary>
	public static bool IsOpen(FormListRowDto r) =>
		r.State is FormRecordState.AtWorker or FormRecordState.AwaitingSignOff;

	/// <summary>
	/// Rows in the None state are never in any reading, so unfiled forms show under no tab. Any
	/// other reading value shows every filed row.
	/// </summary>
	public static bool InReading(FormListRowDto r, FormsReading reading) =>
		r.State != FormRecordState.None && reading switch
		{
			FormsReading.OnYou => r.OnYou,
			FormsReading.Waiting => IsOpen(r),
			_ => true,
		};

	/// <summary>The figures printed over the heading — what the current reading holds, and clicking them reads.</summary>
	public static string StatsNote(FormsReading reading) => reading switch
	{
		FormsReading.OnYou => "Waiting on you, by type, against how many of each have ever been filed. Press one to show only that type.",
		FormsReading.Waiting => "Waiting by type, against how many of each have ever been filed. Press one to show only that type.",
		_ => "Every form by type. Press one to show only that type.",
	};

	/// <summary>The tabs the viewer may reach — Designs and History on the same gates their reads sit under.</summary>
	public static IReadOnlyList<(string Key, string Label, string Icon)> Tabs(FormsViewerDto viewer)
	{
		// Forms is always present and always first. The other tabs follow in a fixed order, and
		// each is only added when the viewer holds that permission.
		var tabs = new List<(string, string, string)> { (FormsTab, "Forms", "form") };
		if (viewer.CanReadSurveys) tabs.Add((SurveysTab, "Surveys", "survey"));
		if (viewer.CanDesign) tabs.Add((DesignsTab, "Designs", "pencil"));
		if (viewer.CanReadHistory) tabs.Add((HistoryTab, "History", "clock"));
		return tabs;
	}

	/// <summary>The right of the meta line — whose forms the register showed, which is all that distinguishes the reaches.</summary>
	public static string MetaLine(string tab, FormsViewerDto? viewer, bool administrator = false) => tab switch
	{
		SurveysTab => "Short surveys sent to clients and staff, and how they were answered",
		DesignsTab => "The questions and steps of every form type. A published change applies to new forms only.",
		HistoryTab => "Every move on a form, and every change to a form design",
		_ => viewer is null ? "" : administrator ? "Every form filed in your organisation"
			: viewer.CanReadAll && viewer.ReadsByWhoSeesWhat ? "Your own forms, any that have come to you, and those of the teams your position can see"
			: viewer.CanReadAll ? "Your own forms, any that have come to you, and those of the teams you lead or cover and the teams below them"
			: "Your own forms, and any that have come to you",
	};

	/// <summary>The line printed under the hand-on list, saying who may take the form.</summary>
	public static string? HandOnNote(FormRecordDto record) =>
		record.HandOnPositionIds is { } allowed
			? "Only people in a more senior position than " + (record.Row.IsMine ? "you" : record.Row.AuthorName) + " are listed, as only they can take it."
			: null;

	/// <summary>How long a row has been waiting, where that is the point of reading it.</summary>
	public static string Age(DateTime? since, DateTime now)
	{
		// A null start date gives an empty string, so WaitLine then begins with a bare " waiting".
		if (since is not { } s) return "";
		// Counts whole calendar days between the two dates, so a form started late yesterday is "1
		// day" even when it is only minutes old. A start date in the future also shows as "today".
		var days = (int)Math.Floor((now.Date - s.Date).TotalDays);
		return days <= 0 ? "today" : days == 1 ? "1 day" : $"{days} days";
	}

	public static string WaitLine(FormListRowDto r, DateTime now) =>
		r.Overdue ? $"Overdue · {Age(r.WaitingSince, now)} waiting" : $"{Age(r.WaitingSince, now)} waiting";

	public static string Note(FormsReading reading) => reading switch
	{
		FormsReading.OnYou => "Forms waiting on you. State is the form's own status: the step it is at while open, how it closed once closed.",
		FormsReading.Waiting => "Forms with somebody still to act on them. State is the form's own status: the step it is at while open, how it closed once closed.",
		_ => "Every form of every type, finished and unfinished. State is the form's own status.",
	};

	public static string EmptyTitle(FormsReading reading) => reading switch
	{
		FormsReading.OnYou => "Nothing is waiting on you",
		FormsReading.Waiting => "Nothing is waiting",
		_ => "No forms",
	};

	public static string EmptyNote(FormsReading reading) => reading switch
	{
		FormsReading.OnYou => "Every form that needs you has been actioned. Waiting shows what is on somebody else.",
		FormsReading.Waiting => "Every form has been actioned. Everything shows the finished ones.",
		_ => "No form has been filed yet. New form starts one.",
	};
}
