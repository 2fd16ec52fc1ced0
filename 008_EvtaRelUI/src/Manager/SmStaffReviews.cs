/*
 * Renders the staff reviews opened by a dashboard tile as a card of clickable rows, and can export
 * the same rows to an Excel sheet. OnParametersSet keeps the Staff rows that
 * StaffReviewDueWords.Matches accepts for the Filter and today's date, orders them with Urgent,
 * and stores the result in _rows. The header hint, the export, the empty text and the rows all
 * read _rows. Term reshapes the probation wording in the title, the note and the export headers. A
 * row opens its review only when the row allows it, whether by click, Enter or Space.
 */
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Core;
using Raldalio.Core.StaffReviews;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The staff body of reviews, filtered and sorted by urgency.
///
/// <para>Opening a row goes to that person's review, when it is theirs to open.</para>
/// </summary>
public class SmStaffReviews : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>Everyone whose review is due.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<StaffReviewDueRowDto> Staff { get; set; } = [];

    /// <summary>The body a tile opened: <i>now</i>, <i>final</i>, <i>late</i> or <i>soon</i>.</summary>
    [Parameter] public string Filter { get; set; }

    /// <summary>Inside <c>&lt;ManagerDashboard&gt;</c> nothing paints its own heading.</summary>
    [CascadingParameter(Name = "DashAreaHosted")] public bool Hosted { get; set; }

    /// <summary>Unset, there is no <i>← Your team</i> link.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>The organisation's period word — the export's page title and probation columns too.</summary>
    [Parameter] public StaffPeriodTerm Term { get; set; }

    /// <summary>
    /// The open body as Excel: the same members, sorted, with every figure the page speaks — due, the state,
    /// the kind, the probation — and the page's own title and note for the sheet's name and footnote.
    /// Every date is written in the calendar&rsquo;s shape.
    /// </summary>
    private Task<byte[]> ExcelAsync()
    {
        // The columns are built on each export, so the probation headers pick up the current Term.
        // Each column maps a row to its cell value, and dates pass through DateCell.
        IReadOnlyList<GridExportPart<StaffReviewDueRowDto>> columns =
        [
            XlsxSheet.Column<StaffReviewDueRowDto>("Staff member", r => r.Name),
            XlsxSheet.Column<StaffReviewDueRowDto>("Position", r => r.Position),
            XlsxSheet.Column<StaffReviewDueRowDto>("Team", r => r.PrimaryTeamName),
            XlsxSheet.Column<StaffReviewDueRowDto>("Led by", r => r.LeaderName),
            XlsxSheet.Column<StaffReviewDueRowDto>("Review", r => r.ReviewName),
            XlsxSheet.Column<StaffReviewDueRowDto>("Review set", r => r.SetName),
            XlsxSheet.Column<StaffReviewDueRowDto>("Due", r => DateCell(r.DueOn)),
            XlsxSheet.Column<StaffReviewDueRowDto>("When", r => r.DueWord),
            XlsxSheet.Column<StaffReviewDueRowDto>("Due detail", r => r.DueLine),
            XlsxSheet.Column<StaffReviewDueRowDto>("State", r => r.State),
            XlsxSheet.Column<StaffReviewDueRowDto>("Sent", r => r.Sent ? "Yes" : "No"),
            XlsxSheet.Column<StaffReviewDueRowDto>("With the reviewer", r => r.WithReviewer ? "Yes" : "No"),
            XlsxSheet.Column<StaffReviewDueRowDto>(StaffPeriodWords.Apply("Probation", Term), r => r.ProbationWord),
            XlsxSheet.Column<StaffReviewDueRowDto>(StaffPeriodWords.Apply("Probation detail", Term), r => r.ProbationLine),
            XlsxSheet.Column<StaffReviewDueRowDto>(StaffPeriodWords.Apply("Probation ends", Term), r => DateCell(r.ProbationEndsOn)),
        ];
        // The sheet uses the same title as the card and Note as its footnote, and writes _rows in
        // their on-screen order. The result is wrapped in a completed Task because the export
        // button takes an asynchronous builder.
        return Task.FromResult(XlsxSheet.Build(StaffReviewDueWords.Title(Filter, Term), Note, "Staff reviews", columns, _rows));
    }

    /// <summary>A date as the calendar writes it; nothing when there is none.</summary>
    internal static string? DateCell(System.DateTime? d)
        => d?.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// Read from NzClock on every access, so filtering, the late flag and the export file name all
    /// use the clock's current day.
    /// </summary>
    private static System.DateTime Today => NzClock.Today;
    private IReadOnlyList<StaffReviewDueRowDto> _rows = [];

    /// <summary>
    /// Sub receives the filtered count, the total staff count and how many of all staff are
    /// InPeriod, so the hint can set the shown subset against the whole body. It is recomputed on
    /// every read.
    /// </summary>
    private string Note
        => StaffReviewDueWords.Sub(_rows.Count, Staff.Count, Staff.Count(StaffReviewDueWords.InPeriod), Filter, Term);

    /// <summary>
    /// Filtering runs before Urgent, so the ordering sees only matching rows. It reruns on each
    /// parameter set, so a new Filter or Staff list replaces _rows.
    /// </summary>
    protected override void OnParametersSet()
        => _rows = StaffReviewDueWords.Urgent(Staff.Where(r => StaffReviewDueWords.Matches(r, Filter, Today)));

    /// <summary>
    /// Any other Filter, including "now" and null, falls through to the default line.
    /// </summary>
    private string NoneLine => Filter switch
    {
        "final" => StaffReviewDueWords.NoFinal(Term),
        "late" => "No review is past its due date.",
        "soon" => "No review is due in the next 30 days.",
        _ => "No staff in the teams you lead.",
    };

    /// <summary>
    /// There are three cases. An unopenable row in state "nostart" explains the missing start date,
    /// followed by its due line. Any other unopenable row says the reviews are not the viewer's to
    /// open. An openable row names its review in lower case, so a ReviewName of "Annual Review"
    /// reads "Open &lt;name&gt;'s annual review".
    /// </summary>
    private static string Title(StaffReviewDueRowDto r) => !r.CanOpen
        ? r.State == "nostart"
            ? $"{r.Name} has no start date. {r.DueLine}."
            : $"{r.Name}'s reviews are not yours to open"
        : $"Open {r.Name}'s {r.ReviewName.ToLowerInvariant()}";

    private void Open(StaffReviewDueRowDto r)
    {
        // The row stays clickable and focusable even when CanOpen is false, so the guard sits
        // here, and such activations do nothing.
        if (r.CanOpen) Nav.NavigateTo(StaffReviewDueWords.Route(r));
    }

    private void Key(KeyboardEventArgs e, StaffReviewDueRowDto r)
    {
        // A div with role=button gets no keyboard activation from the browser, so Enter and Space
        // are mapped to Open here.
        if (e.Key is "Enter" or " ") Open(r);
    }

    /// <summary>
    /// Sequence numbers run 0–31 here, including 12–22 inside the actions lambda, and 32–69 in
    /// RenderRow. None overlap, so each must stay a fixed, unique literal for the renderer's diff.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var title = StaffReviewDueWords.Title(Filter, Term);

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "gm-ch srl");
        // When hosted there is no visible heading, so the section carries the title through
        // aria-label instead of aria-labelledby; a null value omits either attribute.
        builder.AddAttribute(2, "aria-labelledby", Hosted ? null : "srl-title");
        builder.AddAttribute(3, "aria-label", Hosted ? title : null);

        builder.OpenComponent<DsCardHead>(4);
        builder.AddComponentParameter(5, "Title", Hosted ? null : title);
        builder.AddComponentParameter(6, "Id", "srl-title");
        builder.AddComponentParameter(7, "Size", "body");
        builder.AddComponentParameter(8, "Rule", true);
        builder.AddComponentParameter(9, "Class", "gm-ch-h");
        builder.AddComponentParameter(10, "Hint", Note);
        // This lambda closes over title and _rows and runs when the card head renders it. The
        // Excel button appears only when there is at least one row to export.
        builder.AddAttribute(11, "Actions", (RenderFragment)(head =>
        {
            if (_rows.Count > 0)
            {
                head.OpenComponent<DsExcelButton>(12);
                head.AddComponentParameter(13, "Label", title);
                head.AddComponentParameter(14, "Note", $"{_rows.Count} reviews");
                // The file name is the card title followed by today's date in year-month-day form.
                head.AddComponentParameter(15, "FileName", $"{title} {Today:yyyy-MM-dd}");
                // Build receives the method itself, so the sheet is produced only when the button
                // asks for it.
                head.AddComponentParameter(16, "Build", (Func<Task<byte[]>>)ExcelAsync);
                head.AddComponentParameter(17, "Title", "Export these staff reviews to Excel, with each one's due date, state and probation");
                head.CloseComponent();
            }
            if (OnBack.HasDelegate)
            {
                head.OpenElement(18, "button");
                head.AddAttribute(19, "type", "button");
                head.AddAttribute(20, "class", "jr-back");
                head.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
                head.AddContent(22, "← Your team");
                head.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(23, "\r\n\r\n    ");
        builder.AddMarkupContent(24, "<div class=\"gm-ch-hd srl-hd\" aria-hidden=\"true\"><span>Staff member</span><span>Next review</span><span>Due</span></div>\r\n    ");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "gm-ch-b");
        // The loop below adds nothing when there are no rows, and the empty line's wording depends
        // on Filter through NoneLine.
        if (_rows.Count == 0)
        {
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "gm-ch-e");
            builder.AddMarkupContent(29, "<span class=\"gm-ch-lt\">Nothing in this scope</span>");
            builder.OpenElement(30, "span");
            builder.AddContent(31, NoneLine);
            builder.CloseElement();
            builder.CloseElement();
        }
        foreach (var row in _rows)
            RenderRow(builder, row);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderRow(RenderTreeBuilder builder, StaffReviewDueRowDto row)
    {
        // A row counts as late when it is in its final state or overdue by today's date. This flag
        // drives data-late on the due column only.
        var late = StaffReviewDueWords.IsFinal(row) || StaffReviewDueWords.IsOverdue(row, Today);

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "gm-ch-r srl-r");
        // role and tabindex make the div focusable and announced as a button, and Key supplies the
        // keyboard activation.
        builder.AddAttribute(34, "role", "button");
        builder.AddAttribute(35, "tabindex", "0");
        builder.AddAttribute(36, "title", Title(row));
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(row)));
        builder.AddAttribute(38, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => Key(e, row)));

        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", "gm-ch-w");
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "gm-ch-nm");
        builder.AddContent(43, row.Name);
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n                    ");
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "class", "gm-ch-sb");
        // Position and team are joined with a middle dot after dropping null or blank parts, so a
        // missing team leaves just the position with no stray separator.
        builder.AddContent(47, string.Join(" · ", new[] { row.Position, row.PrimaryTeamName }.Where(s => !string.IsNullOrWhiteSpace(s))));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(48, "\r\n                ");
        builder.OpenElement(49, "span");
        builder.AddAttribute(50, "class", "gm-ch-w");
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "gm-ch-nm srl-kind");
        builder.AddContent(53, row.ReviewName);
        builder.CloseElement();
        // The probation line appears only for InPeriod rows, and its data-late flag marks IsFinal
        // rows only, which is narrower than the due column's test that also counts overdue rows.
        if (StaffReviewDueWords.InPeriod(row))
        {
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "gm-ch-sb");
            builder.AddAttribute(56, "data-late", StaffReviewDueWords.IsFinal(row) ? "1" : null);
            builder.AddContent(57, row.ProbationWord);
            builder.AddMarkupContent(58, " · ");
            builder.AddContent(59, row.ProbationLine);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(60, "\r\n                ");
        builder.OpenElement(61, "span");
        builder.AddAttribute(62, "class", "gm-ch-d");
        builder.AddAttribute(63, "data-late", late ? "1" : null);
        builder.OpenElement(64, "span");
        builder.AddContent(65, row.DueWord);
        builder.CloseElement();
        builder.AddMarkupContent(66, "\r\n                    ");
        builder.OpenElement(67, "span");
        builder.AddAttribute(68, "class", "gm-ch-sb");
        builder.AddContent(69, row.DueLine);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
