/*
 * Shows a short explanatory panel for the current payroll tab. It picks a title and a list of
 * heading-and-text points from the Tab string and, for the "run" tab, from whether a run is open.
 * Both are worked out again from the parameters on every render. A tab with no points renders no
 * markup at all. Otherwise each point becomes one paragraph inside a DsAbout panel, with a bold
 * heading followed by its text.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The explanatory points shown above a Payroll page, one set per tab. Nothing is
/// shown for a tab that has none.
/// </summary>
public class PayrollAbout : ComponentBase
{
    /// <summary>
    /// Matched by exact, case-sensitive comparison against the keys in the Points switch. Any other
    /// value, including the empty default, yields no points and so nothing is rendered.
    /// </summary>
    [Parameter, EditorRequired] public string Tab { get; set; } = string.Empty;

    /// <summary>True once a pay run is open; the Run tab then explains the run's steps instead of the files made.</summary>
    [Parameter] public bool InRun { get; set; }

    /// <summary>
    /// The "run" tab with an open run gets a fixed title. Otherwise the title is the Label of the
    /// PayrollShape.Tabs entry whose Key equals Tab, falling back to "Payroll" when no entry
    /// matches. For example, Tab "run" with InRun false shows the run tab's own label.
    /// </summary>
    private string Title => (Tab == "run" && InRun)
        ? "The pay run"
        : PayrollShape.Tabs.FirstOrDefault(t => t.Key == Tab)?.Label ?? "Payroll";

    /// <summary>
    /// Arms are tried in order, so the guarded "run" when !InRun arm must stay above the plain
    /// "run" arm, or the list for when no run is open could never be chosen. Because this is a
    /// computed property, each access builds a fresh list, and BuildRenderTree reads it twice per
    /// render.
    /// </summary>
    private IReadOnlyList<(string Head, string Say)> Points => Tab switch
    {
        "readiness" =>
        [
            ("Before the run", "The four things to look at before the fortnight is run."),
            ("What stops it", "One of them stops shifts being paid; the others are yours to decide."),
        ],
        "run" when !InRun =>
        [
            ("Files made", "Every PaySauce file made here, as it was made: the pay period, who made it and when, its lines and totals."),
            ("Download again", "Each file can be downloaded again exactly as it was."),
            ("Made again", "A file made again for the same pay period replaces the earlier one, and both stay listed."),
        ],
        "run" =>
        [
            ("The steps", "The period, the leave, the timesheets, the adjustments, the pay lines, then the file."),
            ("Pay", "Raldalio does not work out the pay: PaySauce does, from its own rates."),
            ("The fortnight",
                "The Monday to Sunday before the Tuesday pay day, from the pay calendar. It is never picked by hand, so a run "
                + "made on a Wednesday pays the same range."),
            ("Leave",
                "Fix changes what the file pays, so it comes before Generate; lines made first are made again. Calculating "
                + "creates a missing balance, backdated to the staff member's start."),
            ("Pay lines",
                "The file is made from the run, not from the grid. Searching, sorting or grouping changes only what you read."),
            ("Cash-outs",
                "The file never carries a cash-out: payroll keys it into PaySauce. One approved after the run is closed "
                + "waits for the next run. Back pay and backfills are keyed straight into PaySauce."),
            ("The file", "Made from the server's own lines for the fortnight and named for the period it pays."),
            ("Closing", "Wait until PaySauce has taken the file. Closing marks the run's expense claims paid and moves the payroll lock date."),
        ],
        "balances" =>
        [
            ("Balances", "Every staff member's annual, sick and alternative leave."),
            ("Leave taken", "Counts from each balance's watermark, the day the last pay run worked it out to, and is not yet taken off."),
            ("Who is listed", "Staff still employed on the first day of the fortnight that ended most recently. Somebody who has left is not listed."),
        ],
        "locking" =>
        [
            ("Awaiting review", "Shifts not yet approved in the fortnights whose pay has not started, across the whole organisation."),
            ("When a shift is paid", "Once it is approved in Variance review, or approved automatically. The file waits while shifts are awaiting review, so chase these with their team leaders."),
            ("Paid shifts only", "A shift that pays nobody does not hold the file back. The counts match the Readiness tab's."),
            ("No check-out", "A shift with no check-out has no suggestion: open it in Variance review and decide it there."),
            ("Lock date", "Decisions on shifts up to this day are locked. Making the pay file moves it to the fortnight's last day, which locks that fortnight's decisions. It is read here, never moved."),
        ],
        "holidays" =>
        [
            ("Worked or Taken", "Mark each shift on a public holiday before its pay run. No decision pays ordinary time, with no holiday rate and no alternative day."),
            ("Sleepovers", "A sleepover running into a holiday is paid as worked, unless it is marked Taken."),
            ("Not a holiday", "A shift marked Worked or Taken on an ordinary day would be paid as a holiday, so its file waits until the mark is cleared."),
            ("Mondayised", "A Saturday or Sunday holiday moves to the Monday (or Tuesday) for staff who would not work that day. Mark the Monday shifts whose holiday is the Monday."),
            ("Taken", "Leaves the shift on the roster and opens nothing on Cover. If somebody else works the holiday, book them as usual."),
            ("History", "Every decision is a History row on the shift, shown on the roster as PH Worked or PH Taken. Once a shift's pay has started, its decision is locked."),
            ("Calendar", "The holidays pay, claims and the roster read. A national holiday missing from it is an ordinary day until it is added."),
        ],
        "compare" =>
        [
            ("What is compared", "Each staff member's pay lines against the fortnight before, made exactly as the PaySauce file is made."),
            ("Who is listed", "Only staff whose figures differ, the largest difference in hours first. Open a row for both fortnights' lines."),
            ("Salaried staff", "Left out: their pay does not follow their hours."),
            ("Cash-outs", "Read from the leave ledger. The file never carries them: they are keyed into PaySauce by hand."),
        ],
        "rates" =>
        [
            ("What it is", "Raldalio's copy of the rate PaySauce pays each staff member by the hour. PaySauce still pays people; nothing here changes it."),
            ("What it is for", "A shift approved late goes on the fortnight's file as pay arrears in dollars: its hours at the rate of the day it was worked."),
            ("Bring in from PaySauce", "Takes PaySauce's Employee Details export, matched on the alpha ID. It is read first, and saved only when you say."),
            ("A new rate", "Starts on its day and the old one is kept, so a shift worked before it is paid at the rate held then."),
            ("Salary", "A salaried staff member has no rate: PaySauce alone holds their pay."),
        ],
        _ => (IReadOnlyList<(string, string)>)[],
    };

    /// <summary>
    /// The tree is built by hand with literal sequence numbers, so Blazor's diff can match elements
    /// across renders. The loop body reuses sequence numbers 4 to 9 on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no points the component emits nothing, not even an empty DsAbout wrapper.
        if (Points.Count == 0)
            return;

        // DsAbout receives three things: the fixed kicker, the computed title, and the points as
        // its child content.
        builder.OpenComponent<DsAbout>(0);
        builder.AddComponentParameter(1, "Kicker", "Payroll");
        builder.AddComponentParameter(2, "Title", Title);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            // Each point's Head and Say tuple elements are deconstructed into head and say.
            foreach (var (head, say) in Points)
            {
                // Each point renders as a paragraph of class "dnote" holding a bold element of
                // class "ds-about-h" with the heading, followed directly by the text. No separator
                // is inserted between the heading and the text.
                content.OpenElement(4, "p");
                content.AddAttribute(5, "class", "dnote");
                content.OpenElement(6, "b");
                content.AddAttribute(7, "class", "ds-about-h");
                content.AddContent(8, head);
                content.CloseElement();
                content.AddContent(9, say);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }
}
