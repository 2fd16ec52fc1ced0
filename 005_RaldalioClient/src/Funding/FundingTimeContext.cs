namespace Raldalio.Client.Funding;

/// <summary>One choice in the claim section's period control - a key to remember it
/// by, and the words ("Last 30 days", "This financial year to date") it is shown as.
///
/// <para>The label lives next to the key rather than in the control's markup, so the
/// menu and what <c>Bounds</c> derives its dates from cannot drift apart - adding
/// another period is one line here, and the control draws it.</para></summary>
public sealed record ClaimPeriodOption(string Key, string Label);

/// <summary>Turns a period key into an inclusive date range for the claims history.
///
/// <para>The financial year boundaries come from <c>FundingText.FinancialYearStart</c>.</para></summary>
public static class ClaimPeriods
{
    // What the page opens on and what an unreadable period collapses to: every
    // claim paid this financial year.
    public const string Default = "fy";

    /// <summary>
    /// Both ends of every range are inclusive. "lastfy" runs from one year before this financial
    /// year's start to the day before that start. Unknown keys, including Default itself, fall
    /// through to this financial year to date.
    /// </summary>
    public static (DateTime From, DateTime To) Bounds(string key, DateTime today) => key switch
    {
        // Last complete financial year.
        "lastfy" => (FundingText.FinancialYearStart(today).AddYears(-1),
                     FundingText.FinancialYearStart(today).AddDays(-1)),
        "90" => (today.AddDays(-90), today),
        "30" => (today.AddDays(-30), today),
        "12m" => (today.AddMonths(-12), today),
        _ => (FundingText.FinancialYearStart(today), today),
    };


    /// <summary>The choices the control offers, in the order it offers them.</summary>
    public static readonly IReadOnlyList<ClaimPeriodOption> Options = new[]
    {
        new ClaimPeriodOption("fy", "This financial year to date"),
        new ClaimPeriodOption("lastfy", "Last financial year"),
        new ClaimPeriodOption("90", "Last 90 days"),
        new ClaimPeriodOption("30", "Last 30 days"),
        new ClaimPeriodOption("12m", "Last 12 months"),
    };

}
