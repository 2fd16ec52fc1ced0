/*
 * A Blazor drawer for one generated support claim line. The header comes straight from the Line
 * parameter. The body is filled by LoadAsync, which fetches either the committed detail (when
 * GenerationLineId is set) or the support-run detail (from Line.ServiceLineId). It turns the
 * result into week and shift rows for two data grids. OnParametersSetAsync starts that load only
 * when the detail id changes, so ordinary parent re-renders neither refetch nor wipe a
 * half-written reason. The foot lets the user mark the line as already claimed with a reason of at
 * least twelve characters, or put it back. Both actions only raise OnMark or OnUnmark, and the
 * parent is expected to feed the result back through MarkedNote and MarkedBy.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Payments;

/// <summary>
/// Builds its render tree by hand. It keeps no marked state of its own: whether the line is marked
/// is read from MarkedNote on every render, and only the parent changes it.
/// </summary>
public class GenerationClaimDetail : ComponentBase
{
    /// <summary>
    /// Used only by LoadAsync, for the committed-detail and support-detail fetches.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The generated claim line behind the drawer.</summary>
    [Parameter, EditorRequired] public GenerationLineDto Line { get; set; } = null!;

    /// <summary>The committed line id when this drawer is opened from the already-made history. Left
    /// null, the drawer works from the serviceLineId it was given — the support run.</summary>
    [Parameter] public int? GenerationLineId { get; set; }

    /// <summary>
    /// Gates both the start-marking button and the put-back button, and together with IsMarked
    /// decides whether the drawer has a foot at all.
    /// </summary>
    [Parameter] public bool CanMark { get; set; }
    /// <summary>
    /// Any non-empty note counts as marked (see IsMarked). After OnMark the drawer shows the marked
    /// state only once the parent passes the note back in.
    /// </summary>
    [Parameter] public string? MarkedNote { get; set; }
    [Parameter] public string? MarkedBy { get; set; }

    /// <summary>
    /// Forwarded unchanged to the drawer's own close.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Raised by SaveMark with the line and the trimmed reason; the drawer clears its own draft
    /// before raising it.
    /// </summary>
    [Parameter] public EventCallback<(GenerationLineDto Line, string Reason)> OnMark { get; set; }
    /// <summary>
    /// Raised from the marked foot's button with the same Line this drawer was given.
    /// </summary>
    [Parameter] public EventCallback<GenerationLineDto> OnUnmark { get; set; }

    // ======================================================================
    //  The drawer
    // ======================================================================

    protected override void BuildRenderTree(RenderTreeBuilder __b)
    {
        // The drawer is always rendered open, so closing is the parent's job, reached through
        // OnClose.
        __b.OpenComponent<DsDrawer>(0);
        __b.AddComponentParameter(1, "Open", true);
        __b.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        __b.AddComponentParameter(3, "Wide", 2);
        __b.AddComponentParameter(4, "Kicker", "Support claim");
        __b.AddComponentParameter(5, "Title", Line.ClientName);
        __b.AddComponentParameter(6, "Subtitle", Subline);
        // The close button and the mark foot exclude each other: ShowClose is false exactly when
        // HasFoot is true.
        __b.AddComponentParameter(7, "ShowClose", !HasFoot);
        __b.AddComponentParameter(8, "Foot", HasFoot ? MarkFoot : null);
        // Passed as a delegate so the drawer reads HoldsTyping whenever it asks, rather than the
        // value at render time. It counts as dirty only while a reason is being written and the
        // trimmed text is not empty.
        __b.AddComponentParameter(9, "DirtyWhen", new Func<bool>(() => HoldsTyping));
        __b.AddComponentParameter(10, "TrackAs", "Mark as already claimed");
        __b.AddComponentParameter(11, "DirtyLine", "Why it is already claimed is not saved.");
        // Head extras: the service line chip, a second chip only while IsMarked holds, then the
        // claim's record id.
        __b.AddAttribute(12, "HeadExtra", (RenderFragment)(__b2 =>
        {
            __b2.OpenElement(13, "span");
            __b2.AddAttribute(14, "class", "pr-title-row");
            __b2.OpenComponent<DsChip>(15);
            __b2.AddComponentParameter(16, "Label", Line.ServiceLine);
            __b2.CloseComponent();
            if (IsMarked)
            {
                __b2.OpenComponent<DsChip>(17);
                __b2.AddComponentParameter(18, "Label", "Marked as already claimed");
                __b2.AddComponentParameter(19, "Tone", "info");
                __b2.CloseComponent();
            }
            __b2.CloseElement();
            __b2.AddMarkupContent(20, "\r\n        ");
            __b2.OpenComponent<DsRecordId>(21);
            __b2.AddComponentParameter(22, "Kind", "Claim");
            __b2.AddComponentParameter(23, "Id", Line.ServiceClaimId);
            __b2.CloseComponent();
        }));
        // Head actions: the claim amount and, below it, how much of that amount predates the last
        // week.
        __b.AddAttribute(24, "HeadActions", (RenderFragment)(__b2 =>
        {
            __b2.OpenElement(25, "span");
            __b2.AddAttribute(26, "class", "gcd-amount");
            __b2.OpenElement(27, "span");
            __b2.AddAttribute(28, "class", "pr-big");
            __b2.AddContent(29, FundingText.Cents(Line.Amount));
            __b2.CloseElement();
            __b2.AddMarkupContent(30, "\r\n            ");
            __b2.OpenElement(31, "span");
            __b2.AddAttribute(32, "class", "fp-k");
            // SplitLine shows "last week only" when EarlierWeeks is null or not above zero.
            // Otherwise it shows Amount minus LastWeekAmount, with a null LastWeekAmount taken as
            // 0: an Amount of 900 with 300 in the last week reads as Cents of 600 plus " from
            // earlier weeks".
            __b2.AddContent(33, SplitLine);
            __b2.CloseElement();
            __b2.CloseElement();
        }));
        __b.AddAttribute(34, "ChildContent", (RenderFragment)(__b2 =>
        {
            // The two record links render in every state, before the loading, failure and detail
            // branches below.
            __b2.OpenComponent<RecordOpen>(35);
            __b2.AddComponentParameter(36, "Kind", "Service line");
            __b2.AddComponentParameter(37, "Id", Line.ServiceLineId);
            __b2.CloseComponent();
            __b2.AddMarkupContent(38, "\r\n        ");
            __b2.OpenComponent<RecordOpen>(39);
            __b2.AddComponentParameter(40, "Kind", "Client");
            __b2.AddComponentParameter(41, "Id", Line.ClientId);
            __b2.CloseComponent();

            // While loading, only the placeholder follows the links. The return leaves this
            // fragment, so no later section is built.
            if (_loading)
            {
                __b2.OpenComponent<DsStateLoading>(42);
                __b2.AddComponentParameter(43, "Lines", 6);
                __b2.AddComponentParameter(44, "Label", "Reading the shifts behind this claim");
                __b2.CloseComponent();
                return;
            }

            // A non-empty failure replaces the whole body with an error and a retry button.
            if (_failure is { Length: > 0 })
            {
                __b2.OpenComponent<DsStateInlineError>(45);
                __b2.AddComponentParameter(46, "Title", "This claim did not load");
                __b2.AddComponentParameter(47, "Message", _failure);
                __b2.AddAttribute(48, "ChildContent", (RenderFragment)(__b3 =>
                {
                    __b3.OpenElement(49, "button");
                    __b3.AddAttribute(50, "class", "pctl");
                    __b3.AddAttribute(51, "type", "button");
                    // Retry re-runs LoadAsync with the current parameters, so it fetches from the
                    // same committed or support source.
                    __b3.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                    __b3.AddContent(53, "Try again");
                    __b3.CloseElement();
                }));
                __b2.CloseComponent();
                return;
            }

            // Reached without a detail when nothing loaded and nothing failed. That includes a
            // line with neither GenerationLineId nor ServiceLineId, because OnParametersSetAsync
            // then matches the null _shown and never loads.
            if (_detail is not { } detail) return;

            // Funding
            __b2.OpenElement(54, "section");
            __b2.AddAttribute(55, "class", "gcd-sec");
            __b2.OpenComponent<DsCardHead>(56);
            __b2.AddComponentParameter(57, "Title", "Funding");
            __b2.AddComponentParameter(58, "Level", 0);
            __b2.AddComponentParameter(59, "Size", "body");
            __b2.AddComponentParameter(60, "Rule", true);
            __b2.AddComponentParameter(61, "Tight", true);
            __b2.CloseComponent();
            // A detail without funding falls to the plain sentence in the else branch instead of
            // the four figures.
            if (detail.Funding is { } funding)
            {
                __b2.OpenElement(62, "span");
                __b2.AddAttribute(63, "class", "fp-k gcd-mono");
                __b2.AddContent(64, funding.AuthorisationLine);
                __b2.CloseElement();
                __b2.AddMarkupContent(65, "\r\n                    ");
                __b2.OpenElement(66, "div");
                __b2.AddAttribute(67, "class", "gcd-cells");
                __b2.OpenElement(68, "span");
                __b2.AddAttribute(69, "class", "gcd-cell");
                __b2.AddMarkupContent(70, "<span class=\"fp-k\">Authorised</span>");
                __b2.OpenElement(71, "span");
                __b2.AddAttribute(72, "class", "gcd-v");
                __b2.AddContent(73, FundingText.Cents(funding.Authorised));
                __b2.CloseElement();
                __b2.CloseElement();
                __b2.AddMarkupContent(74, "\r\n                        ");
                __b2.OpenElement(75, "span");
                __b2.AddAttribute(76, "class", "gcd-cell");
                __b2.AddMarkupContent(77, "<span class=\"fp-k\">Left before this claim</span>");
                __b2.OpenElement(78, "span");
                __b2.AddAttribute(79, "class", "gcd-v");
                __b2.AddContent(80, FundingText.Cents(funding.LeftBefore));
                __b2.CloseElement();
                __b2.CloseElement();
                __b2.AddMarkupContent(81, "\r\n                        ");
                __b2.OpenElement(82, "span");
                __b2.AddAttribute(83, "class", "gcd-cell");
                __b2.AddMarkupContent(84, "<span class=\"fp-k\">This claim</span>");
                __b2.OpenElement(85, "span");
                __b2.AddAttribute(86, "class", "gcd-v");
                __b2.AddContent(87, FundingText.Cents(detail.Amount));
                __b2.CloseElement();
                __b2.CloseElement();
                __b2.AddMarkupContent(88, "\r\n                        ");
                __b2.OpenElement(89, "span");
                __b2.AddAttribute(90, "class", "gcd-cell");
                __b2.OpenElement(91, "span");
                __b2.AddAttribute(92, "class", "fp-k");
                // A negative balance is labelled "Over by" and shown as its absolute value. A
                // LeftAfter of -250.40 reads "Over by" with Cents of 250.40, while a positive one
                // reads "Left after".
                __b2.AddContent(93, funding.LeftAfter < 0m ? "Over by" : "Left after");
                __b2.CloseElement();
                __b2.OpenElement(94, "span");
                __b2.AddAttribute(95, "class", "gcd-v");
                __b2.AddContent(96, FundingText.Cents(Math.Abs(funding.LeftAfter)));
                __b2.CloseElement();
                __b2.CloseElement();
                __b2.CloseElement();
                // The warning needs an overrun strictly beyond FundingPotsTolerance. At -0.50 the
                // cell still says "Over by" but no warning shows; at exactly -1 there is none
                // either; at -1.01 it shows.
                if (funding.LeftAfter < -FundingPotsTolerance)
                {
                    __b2.OpenElement(97, "div");
                    __b2.AddAttribute(98, "class", "fp-foot");
                    __b2.AddAttribute(99, "data-tone", "warn");
                    __b2.AddMarkupContent(100, "<span aria-hidden=\"true\">▲</span>\r\n                            ");
                    __b2.OpenElement(101, "span");
                    __b2.AddContent(102, "This claim is ");
                    // Negated so the sentence states the overrun as a positive amount.
                    __b2.AddContent(103, FundingText.Cents(-funding.LeftAfter));
                    __b2.AddContent(104, " more than the service authorisation has left. It will be created for the full amount and ");
                    __b2.AddContent(105, detail.ClientName);
                    __b2.AddContent(106, "'s funding will show as overspent.");
                    __b2.CloseElement();
                    __b2.CloseElement();
                }
            }
            else
            {
                __b2.AddMarkupContent(107, "<span class=\"fp-k\">The service authorisation holds no amount to measure this claim against.</span>");
            }
            __b2.CloseElement();

            // Rates used
            if (detail.Rates.Count > 0)
            {
                // Only shown when the detail carries rates. Each label and value is printed as the
                // server sent it, with no formatting here.
                __b2.OpenElement(108, "section");
                __b2.AddAttribute(109, "class", "gcd-sec");
                __b2.OpenComponent<DsCardHead>(110);
                __b2.AddComponentParameter(111, "Title", "Rates used");
                __b2.AddComponentParameter(112, "Level", 0);
                __b2.AddComponentParameter(113, "Size", "body");
                __b2.AddComponentParameter(114, "Rule", true);
                __b2.AddComponentParameter(115, "Tight", true);
                __b2.CloseComponent();
                __b2.AddMarkupContent(116, "\r\n                    ");
                __b2.OpenElement(117, "div");
                __b2.AddAttribute(118, "class", "gcd-rates");
                foreach (var rate in detail.Rates)
                {
                    __b2.OpenElement(119, "span");
                    __b2.AddAttribute(120, "class", "gcd-rate");
                    __b2.OpenElement(121, "span");
                    __b2.AddAttribute(122, "class", "fp-k");
                    __b2.AddContent(123, rate.Label);
                    __b2.CloseElement();
                    __b2.OpenElement(124, "span");
                    __b2.AddAttribute(125, "class", "gcd-rv");
                    __b2.AddContent(126, rate.Value);
                    __b2.CloseElement();
                    __b2.CloseElement();
                }
                __b2.CloseElement();
                __b2.AddMarkupContent(127, "\r\n                    ");
                __b2.OpenElement(128, "span");
                __b2.AddAttribute(129, "class", "fp-k");
                __b2.AddContent(130, "From ");
                __b2.AddContent(131, detail.ClientName);
                __b2.AddContent(132, "'s funding record");
                __b2.CloseElement();
                __b2.CloseElement();
            }

            // Week by week
            if (_weeks.Count > 0)
            {
                // The grid needs week rows. With none, a non-empty WeeksNote is shown on its own
                // as a warning line.
                __b2.OpenElement(133, "section");
                __b2.AddAttribute(134, "class", "gcd-sec");
                __b2.OpenComponent<DsCardHead>(135);
                __b2.AddComponentParameter(136, "Title", "Week by week");
                __b2.AddComponentParameter(137, "Level", 0);
                __b2.AddComponentParameter(138, "Size", "body");
                __b2.AddComponentParameter(139, "Rule", true);
                __b2.AddComponentParameter(140, "Tight", true);
                __b2.CloseComponent();
                __b2.AddMarkupContent(141, "\r\n                    ");
                __b2.OpenElement(142, "div");
                __b2.AddAttribute(143, "class", "gcd-grid");
                // The height is 150 plus 36 per row, capped at the given ceiling. Five weeks give
                // 330px; ten weeks would give 510 and are capped at 360px, after which the grid
                // scrolls its own rows.
                __b2.AddAttribute(144, "style", "height:" + GridHeight(_weeks.Count, 360));
                __b2.OpenComponent<DsDataGrid<WeekRow>>(145);
                __b2.AddComponentParameter(146, "StateKey", "payments.generation.detail.weeks");
                __b2.AddComponentParameter(147, "Columns", _weekColumns);
                __b2.AddComponentParameter(148, "Rows", (IReadOnlyList<WeekRow>)_weeks);
                // Week rows have no id of their own, so the key is the position LoadAsync gave
                // each week.
                __b2.AddComponentParameter(149, "RowKey", new Func<WeekRow, object>(r => r.Id));
                __b2.AddComponentParameter(150, "Searchable", false);
                __b2.AddComponentParameter(151, "KeepColumns", true);
                __b2.AddComponentParameter(152, "InitialSort", _weekSort);
                __b2.AddComponentParameter(153, "Note", detail.WeeksNote);
                __b2.AddComponentParameter(154, "TotalNote", "weeks");
                __b2.AddComponentParameter(155, "EmptyTitle", "No weeks");
                __b2.CloseComponent();
                __b2.CloseElement();
                __b2.CloseElement();
            }
            else if (detail.WeeksNote is { Length: > 0 } weeksNote)
            {
                __b2.OpenElement(156, "div");
                __b2.AddAttribute(157, "class", "fp-foot");
                __b2.AddAttribute(158, "data-tone", "warn");
                __b2.AddMarkupContent(159, "<span aria-hidden=\"true\">▲</span>");
                __b2.OpenElement(160, "span");
                __b2.AddContent(161, weeksNote);
                __b2.CloseElement();
                __b2.CloseElement();
            }

            // How it was worked out
            if (detail.Committed && Line.Workings is { Length: > 0 } workings)
            {
                // Needs both a committed detail and non-empty Workings. The workings text comes
                // from the Line parameter, not from the loaded detail.
                __b2.OpenElement(162, "section");
                __b2.AddAttribute(163, "class", "gcd-sec");
                __b2.OpenComponent<DsCardHead>(164);
                __b2.AddComponentParameter(165, "Title", "How it was worked out");
                __b2.AddComponentParameter(166, "Level", 0);
                __b2.AddComponentParameter(167, "Size", "body");
                __b2.AddComponentParameter(168, "Rule", true);
                __b2.AddComponentParameter(169, "Tight", true);
                __b2.CloseComponent();
                __b2.AddMarkupContent(170, "\r\n                    ");
                __b2.OpenElement(171, "span");
                __b2.AddAttribute(172, "class", "gcd-note");
                __b2.AddContent(173, workings);
                __b2.CloseElement();
                __b2.CloseElement();
            }

            if (detail.Committed)
            {
                // Shown for every committed detail, whether or not the workings section above
                // appeared.
                __b2.AddMarkupContent(174, "<div class=\"fp-foot\"><span>This claim has been made, so its figures are the ones committed. No rate card or\r\n                          funding balance is shown — both would read as at today under an amount worked out\r\n                          when the claim was created.</span></div>");
            }

            // Shifts
            __b2.OpenElement(175, "section");
            __b2.AddAttribute(176, "class", "gcd-sec");
            __b2.OpenComponent<DsCardHead>(177);
            __b2.AddComponentParameter(178, "Title", "Shifts");
            __b2.AddComponentParameter(179, "Level", 0);
            __b2.AddComponentParameter(180, "Size", "body");
            __b2.AddComponentParameter(181, "Rule", true);
            __b2.AddComponentParameter(182, "Tight", true);
            __b2.CloseComponent();
            __b2.AddMarkupContent(183, "\r\n                ");
            __b2.OpenElement(184, "div");
            __b2.AddAttribute(185, "class", "gcd-grid");
            // The shifts grid is always rendered once a detail exists, even with no rows, and uses
            // a taller 420px ceiling than the week grid.
            __b2.AddAttribute(186, "style", "height:" + GridHeight(_appointments.Count, 420));
            __b2.OpenComponent<DsDataGrid<AppointmentRow>>(187);
            // Committed and support views use different state keys and column sets, so each keeps
            // its own grid state; only the committed set has the Approved column.
            __b2.AddComponentParameter(188, "StateKey", detail.Committed ? "payments.generation.detail.made-appointments" : "payments.generation.detail.appointments");
            __b2.AddComponentParameter(189, "Columns", detail.Committed ? _committedAppointmentColumns : _appointmentColumns);
            __b2.AddComponentParameter(190, "Rows", (IReadOnlyList<AppointmentRow>)_appointments);
            __b2.AddComponentParameter(191, "RowKey", new Func<AppointmentRow, object>(r => r.Id));
            __b2.AddComponentParameter(192, "SearchPlaceholder", "Search a staff member or a type");
            __b2.AddComponentParameter(193, "KeepColumns", true);
            __b2.AddComponentParameter(194, "InitialSort", _appointmentSort);
            __b2.AddComponentParameter(195, "TotalNote", "shifts");
            __b2.AddComponentParameter(196, "EmptyTitle", "No shifts");
            __b2.CloseComponent();
            __b2.CloseElement();
            __b2.CloseElement();
        }));
        __b.CloseComponent();
    }

    // ======================================================================
    //  The evidence
    // ======================================================================

    /// <summary>One week of the detail, numbered by its place so the grid has a row key.</summary>
    private sealed class WeekRow(int id, GenerationWeekDto source)
    {
        /// <summary>
        /// The index given by LoadAsync, so it is unique within one load.
        /// </summary>
        public int Id { get; } = id;
        public GenerationWeekDto Source { get; } = source;
        /// <summary>
        /// Covers seven days: a week starting on the 3rd reads as the range through the 9th.
        /// </summary>
        public string Week { get; } = FundingText.Range(source.WeekStart, source.WeekStart.AddDays(6));
        /// <summary>
        /// Sorting uses the raw start date, because the formatted range would not sort in date
        /// order.
        /// </summary>
        public DateTime WeekSort => Source.WeekStart;
        public string Appointments => Source.Appointments.ToString("N0");
        public string Hours => Number(Source.Hours);
        /// <summary>
        /// Zero or a negative count both read "None", as do the public holiday and km cells below.
        /// </summary>
        public string Sleepovers => Source.Sleepovers > 0 ? Number(Source.Sleepovers) : "None";
        public string PublicHoliday => Source.PublicHolidayHours > 0 ? Number(Source.PublicHolidayHours) + " hrs" : "None";
        public string Km => Source.Km > 0 ? Number(Source.Km) : "None";
        public string Amount => FundingText.Cents(Source.Amount);
    }

    /// <summary>One shift. A sleepover shows no hour count.</summary>
    private sealed class AppointmentRow(GenerationAppointmentDto source)
    {
        public GenerationAppointmentDto Source { get; } = source;
        public int Id => Source.Id;
        /// <summary>
        /// Date and Time are fixed once at construction from the constructor parameter; the other
        /// properties read Source on each access.
        /// </summary>
        public string Date { get; } = source.Start.ToString("ddd d MMM yy", Nz);
        /// <summary>
        /// Start and end are formatted with the Nz culture and lowercased, joined by an en dash.
        /// </summary>
        public string Time { get; } = source.Start.ToString("h:mmtt", Nz).ToLowerInvariant() + " – " + source.End.ToString("h:mmtt", Nz).ToLowerInvariant();
        /// <summary>
        /// A sleepover shows a dash instead of its hour count, even though its hours still feed the
        /// sort and the column sum.
        /// </summary>
        public string Hours => Source.Sleepover ? "—" : Number(Source.Hours);
        public string Staff => string.IsNullOrWhiteSpace(Source.Staff) ? "Not recorded" : Source.Staff!;
        public string Type => string.IsNullOrWhiteSpace(Source.Type) ? "Not recorded" : Source.Type!;
        public string Km => Source.Km > 0 ? Number(Source.Km) : "—";
        public string Approved => Source.ApprovedAt is { } at ? FundingText.Stamp(at) : "Not recorded";
        /// <summary>
        /// A rule approval reads "by rule at its end". Otherwise the gap counts calendar days from
        /// the shift's end date to the approval date, and only a positive gap is shown: a shift
        /// ending on day 10 and approved on day 12 reads "2 days after the shift". The same day, an
        /// earlier approval or no approval gives an empty string.
        /// </summary>
        public string ApprovedSub => Source.ApprovedByRule
            ? "by rule at its end"
            : Source.ApprovedAt is { } at && (at.Date - Source.End.Date).Days is var d and > 0
                ? d == 1 ? "1 day after the shift" : $"{d} days after the shift"
                : string.Empty;
    }

    /// <summary>
    /// Both grids start ascending on the key of their first column; the keys must match the column
    /// Key values.
    /// </summary>
    private static readonly GridSort _weekSort = new("week", Descending: false);
    private static readonly GridSort _appointmentSort = new("date", Descending: false);

    /// <summary>
    /// Every column pairs a display string (Value) with a raw SortValue, so sorting is numeric or
    /// by date rather than by text. Hours and amount also total their raw values through the given
    /// formatter.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<WeekRow>> _weekColumns = new GridColumn<WeekRow>[]
    {
        new()
        {
            // The week cell adds a "last week" tag when the source week is flagged as the last
            // one.
            Key = "week",
            Label = "Week",
            Width = "minmax(220px,1fr)",
            Value = r => r.Week,
            Mono = true,
            Noun = "week",
            SortValue = r => r.WeekSort,
            Render = r => __b =>
            {
                __b.OpenElement(0, "span");
                __b.AddAttribute(1, "class", "gcd-wk");
                __b.AddContent(2, r.Week);
                if (r.Source.IsLastWeek) __b.AddMarkupContent(3, "<span class=\"fp-k\">last week</span>");
                __b.CloseElement();
            },
        },
        new()
        {
            Key = "appts",
            Label = "Shifts",
            Width = "70px",
            Value = r => r.Appointments,
            Align = "end",
            Mono = true,
            Noun = "shift count",
            SortValue = r => r.Source.Appointments,
        },
        new()
        {
            Key = "hours",
            Label = "Hours",
            Width = "80px",
            Value = r => r.Hours,
            Align = "end",
            Mono = true,
            Noun = "hours",
            SortValue = r => r.Source.Hours,
            Sum = true,
            SumLabel = "hours",
            SumValue = r => r.Source.Hours,
            SumFormat = Number,
        },
        new()
        {
            Key = "sleeps",
            Label = "Sleepovers",
            Width = "100px",
            Value = r => r.Sleepovers,
            Align = "end",
            Mono = true,
            Noun = "sleepovers",
            SortValue = r => r.Source.Sleepovers,
        },
        new()
        {
            Key = "ph",
            Label = "Public holiday",
            Width = "116px",
            Value = r => r.PublicHoliday,
            Align = "end",
            Mono = true,
            Noun = "public holiday hours",
            SortValue = r => r.Source.PublicHolidayHours,
        },
        new()
        {
            Key = "km",
            Label = "Km",
            Width = "70px",
            Value = r => r.Km,
            Align = "end",
            Mono = true,
            Noun = "km",
            SortValue = r => r.Source.Km,
        },
        new()
        {
            Key = "amount",
            Label = "Amount",
            Width = "110px",
            Value = r => r.Amount,
            Align = "end",
            Mono = true,
            Noun = "amount",
            SortValue = r => r.Source.Amount,
            Sum = true,
            SumLabel = "total",
            SumValue = r => r.Source.Amount,
            SumFormat = n => FundingText.Cents(n),
        },
    };

    /// <summary>
    /// The record id column must stay last, because the committed column list is built by inserting
    /// Approved before the final entry.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<AppointmentRow>> _appointmentColumns = new GridColumn<AppointmentRow>[]
    {
        new()
        {
            Key = "date",
            Label = "Date",
            Width = "120px",
            Value = r => r.Date,
            Mono = true,
            Noun = "date",
            SortValue = r => r.Source.Start,
        },
        new()
        {
            Key = "time",
            Label = "Time",
            Width = "140px",
            Value = r => r.Time,
            Mono = true,
            Tone = "muted",
            Sortable = false,
            Noun = "time",
        },
        new()
        {
            Key = "hours",
            Label = "Hours",
            Width = "70px",
            Value = r => r.Hours,
            Align = "end",
            Mono = true,
            Noun = "hours",
            SortValue = r => r.Source.Hours,
            Sum = true,
            SumLabel = "hours",
            SumValue = r => r.Source.Hours,
            SumFormat = Number,
        },
        new()
        {
            Key = "staff",
            FilterSection = "Who",
            Label = "Staff",
            Width = "minmax(120px,1fr)",
            Value = r => r.Staff,
            FilterKind = GridFilterKind.Picker,
            Groupable = true,
            Noun = "staff member",
        },
        new()
        {
            Key = "type",
            FilterSection = "What",
            Label = "Type",
            Width = "minmax(120px,0.8fr)",
            Value = r => r.Type,
            Filter = true,
            Groupable = true,
            Noun = "type",
            AllLabel = "Any type",
            Render = r => __b =>
            {
                // The type cell adds a public holiday chip for shifts flagged as falling on one.
                __b.OpenElement(0, "span");
                __b.AddAttribute(1, "class", "gcd-wk");
                __b.AddContent(2, r.Type);
                if (r.Source.PublicHoliday)
                {
                    __b.OpenComponent<DsChip>(3);
                    __b.AddComponentParameter(4, "Label", "Public holiday");
                    __b.CloseComponent();
                }
                __b.CloseElement();
            },
        },
        new()
        {
            Key = "km",
            Label = "Km",
            Width = "64px",
            Value = r => r.Km,
            Align = "end",
            Mono = true,
            Noun = "km",
            SortValue = r => r.Source.Km,
        },
        GridColumn<AppointmentRow>.RecordId(r => r.Id, "ID", true),
    };

    /// <summary>A made claim's shifts also show when each was approved, placed just before the
    /// record id column.</summary>
    private static readonly IReadOnlyList<GridColumn<AppointmentRow>> _committedAppointmentColumns =
        _appointmentColumns.Take(_appointmentColumns.Count - 1)
            .Concat(new GridColumn<AppointmentRow>[]
            {
                new()
                {
                    // Static fields initialise in textual order, so _appointmentColumns is already
                    // built when this list takes it apart; moving this field above it would find
                    // it null. A missing approval time sorts as DateTime.MinValue, so unrecorded
                    // approvals come first when ascending.
                    Key = "approved",
                    Label = "Approved",
                    Width = "minmax(170px,0.9fr)",
                    Value = r => r.Approved,
                    Sub = r => r.ApprovedSub,
                    Mono = true,
                    Noun = "approved",
                    SortValue = r => r.Source.ApprovedAt ?? DateTime.MinValue,
                },
            })
            .Concat(new[] { _appointmentColumns[^1] })
            .ToList();

    /// <summary>
    /// Used only by the funding warning: an overrun must exceed this amount before the warning line
    /// appears.
    /// </summary>
    private const decimal FundingPotsTolerance = 1m;

    /// <summary>
    /// The detail and row lists are set only by LoadAsync, and the body reads them only once
    /// loading has ended without a failure.
    /// </summary>
    private GenerationClaimDetailDto? _detail;
    private List<WeekRow> _weeks = new();
    private List<AppointmentRow> _appointments = new();

    // ======================================================================
    //  Mark as already claimed
    // ======================================================================

    /// <summary>Whether the reason is being written, and the reason so far. Cancel, a save and a
    /// different line all clear it.</summary>
    private bool _writing;
    /// <summary>
    /// The reason as typed; it is trimmed only when checked or saved.
    /// </summary>
    private string _draft = string.Empty;

    /// <summary>
    /// Whitespace alone does not count as typing, so a blank open box leaves the drawer clean.
    /// </summary>
    private bool HoldsTyping => _writing && _draft.Trim().Length > 0;
    /// <summary>
    /// Any non-empty note means marked, regardless of CanMark.
    /// </summary>
    private bool IsMarked => MarkedNote is { Length: > 0 };
    /// <summary>
    /// Even without CanMark, a marked line keeps its foot so the note and who marked it stay
    /// visible.
    /// </summary>
    private bool HasFoot => IsMarked || CanMark;

    /// <summary>The drawer's foot. Unmarked it carries 'Mark as already claimed'; marked it shows the
    /// note, who marked it, and a way to put the line back in the run.</summary>
    private RenderFragment MarkFoot => __b =>
    {
        // Three states: marked (note and an optional put-back button), idle (one start button),
        // and writing (text box, grammar check and save or cancel).
        __b.OpenElement(0, "div");
        __b.AddAttribute(1, "class", "dfoot");

        if (IsMarked)
        {
            __b.OpenElement(2, "div");
            __b.AddAttribute(3, "class", "gcd-marked");
            __b.OpenElement(4, "span");
            __b.AddAttribute(5, "class", "gcd-marked-body");
            __b.OpenElement(6, "span");
            __b.AddAttribute(7, "class", "gcd-note");
            __b.AddContent(8, MarkedNote);
            __b.CloseElement();
            __b.AddMarkupContent(9, "\r\n                        ");
            __b.OpenElement(10, "span");
            __b.AddAttribute(11, "class", "fp-k");
            __b.AddContent(12, "Marked by ");
            __b.AddContent(13, MarkedBy);
            __b.AddMarkupContent(14, " · happens when you create the claims");
            __b.CloseElement();
            __b.CloseElement();
            // The put-back button needs CanMark as well. It only raises OnUnmark; the marked state
            // stays until the parent clears MarkedNote.
            if (CanMark)
            {
                __b.OpenElement(15, "button");
                __b.AddAttribute(16, "type", "button");
                __b.AddAttribute(17, "class", "fp-btn");
                __b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnUnmark.InvokeAsync(Line)));
                __b.AddContent(19, "Put it back in this run");
                __b.CloseElement();
            }
            __b.CloseElement();
        }
        else if (!_writing)
        {
            __b.OpenElement(20, "div");
            __b.AddAttribute(21, "class", "fp-decide");
            __b.OpenElement(22, "button");
            __b.AddAttribute(23, "type", "button");
            __b.AddAttribute(24, "class", "fp-btn");
            // Opens the writing state with an empty draft.
            __b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartMark));
            __b.AddContent(26, "Mark as already claimed");
            __b.CloseElement();
            __b.CloseElement();
        }
        else
        {
            __b.OpenElement(27, "div");
            __b.AddAttribute(28, "class", "gcd-mark");
            __b.AddMarkupContent(29, "<span class=\"gcd-mark-h\">Mark as already claimed</span>\r\n                    ");
            __b.OpenElement(30, "span");
            __b.AddAttribute(31, "class", "fp-k");
            __b.AddContent(32, MarkLead);
            __b.CloseElement();
            __b.AddMarkupContent(33, "\r\n                    ");
            __b.OpenElement(34, "textarea");
            __b.AddAttribute(35, "class", "gcd-text");
            __b.AddAttribute(36, "rows", "3");
            __b.AddAttribute(37, "placeholder", "Why it is already claimed");
            __b.AddAttribute(38, "aria-label", "Why it is already claimed");
            // A hand-written two-way binding: the value is formatted from _draft, and each input
            // event writes back to _draft. SaveMark's button, the length hint and the grammar
            // check therefore follow every keystroke.
            __b.AddAttribute(39, "value", BindConverter.FormatValue(_draft));
            __b.AddAttribute(40, "oninput", EventCallback.Factory.CreateBinder<string?>(this, __value => _draft = __value!, _draft));
            __b.SetUpdatesAttributeName("value");
            __b.CloseElement();
            __b.AddMarkupContent(41, "\r\n                    ");
            __b.OpenComponent<DsGrammar>(42);
            __b.AddComponentParameter(43, "Value", _draft);
            __b.AddComponentParameter(44, "Label", "Why it is already claimed");
            __b.CloseComponent();
            __b.AddMarkupContent(45, "\r\n                    ");
            __b.OpenElement(46, "div");
            __b.AddAttribute(47, "class", "fp-decide");
            // Save appears only once CanSave holds; until then the hint below takes its place.
            if (CanSave)
            {
                __b.OpenElement(48, "button");
                __b.AddAttribute(49, "type", "button");
                __b.AddAttribute(50, "class", "fp-btn");
                __b.AddAttribute(51, "data-primary", "1");
                __b.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMark));
                __b.AddContent(53, "Mark as already claimed");
                __b.CloseElement();
            }
            __b.OpenElement(54, "button");
            __b.AddAttribute(55, "type", "button");
            __b.AddAttribute(56, "class", "fp-btn");
            __b.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelMark));
            __b.AddContent(58, "Cancel");
            __b.CloseElement();
            __b.AddMarkupContent(59, "\r\n                        <span class=\"pgap\"></span>");
            if (!CanSave)
            {
                __b.OpenElement(60, "span");
                __b.AddAttribute(61, "class", "fp-k");
                __b.AddContent(62, "A note of at least ");
                // This 12 is written separately from CanSave's threshold, so the two must be
                // changed together.
                __b.AddContent(63, 12);
                __b.AddContent(64, " characters");
                __b.CloseElement();
            }
            __b.CloseElement();
            __b.CloseElement();
        }

        __b.CloseElement();
    };

    /// <summary>
    /// The length is counted after trimming: "  duplicate  " is 9 characters and cannot be saved.
    /// </summary>
    private bool CanSave => _draft.Trim().Length >= 12;

    /// <summary>The subtitle as one line: the document code, the period, the shift count and, once the
    /// detail has loaded, the week count.</summary>
    private string? Subline
    {
        // Joins whichever parts exist with " · ". With a document code, a span across two days, 14
        // shifts and a loaded detail of 3 weeks it reads code · range · 14 shifts · 3 weeks. With
        // no parts it is an empty string, not null.
        get
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(Line.DocumentCode)) parts.Add(Line.DocumentCode!);
            if (Line.LineStart is { } a && Line.LineEnd is { } b)
                parts.Add(a.Date == b.Date ? FundingText.Day(a) : FundingText.Range(a, b));
            if (Line.AppointmentCount is { } count)
                parts.Add(count == 1 ? "1 shift" : $"{count:N0} shifts");
            // The weeks count from the detail once it has loaded — before that there is nothing true to add.
            if (_detail is { } detail)
                parts.Add(detail.Weeks.Count == 1 ? "1 week" : $"{detail.Weeks.Count} weeks");
            return string.Join(" · ", parts);
        }
    }

    /// <summary>How much of the amount comes from the weeks before the last one.</summary>
    private string SplitLine => Line.EarlierWeeks is not > 0
        ? "last week only"
        : FundingText.Cents(Line.Amount - Line.LastWeekAmount.GetValueOrDefault()) + " from earlier weeks";

    /// <summary>
    /// A null AppointmentCount reads as 0 shifts in this sentence.
    /// </summary>
    private string MarkLead =>
        $"Takes this claim out of the run and marks its {Line.AppointmentCount.GetValueOrDefault()} shifts as claimed, so they " +
        $"are not picked up again. No claim is created and nothing comes off {Line.ClientName}'s funding. It happens " +
        "when you create the claims, and cannot be undone after that.";

    /// <summary>
    /// The id of the last detail loaded; null until the first load.
    /// </summary>
    private int? _shown;

    /// <summary>Fetches the detail behind the line, whose weeks and shifts are not on the list card.
    /// Runs once per line and again when a different line comes in.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // A committed id wins; the service line id is used only when none was given.
        var detailId = GenerationLineId ?? Line.ServiceLineId;
        // Parent re-renders with the same id, such as after a mark changes MarkedNote, return here
        // without refetching or clearing the draft.
        if (detailId == _shown) return;

        _shown = detailId;
        // A different line drops any half-written reason before its detail loads.
        _writing = false;
        _draft = string.Empty;
        await LoadAsync();
    }

    private string? _failure;
    private bool _loading;

    /// <summary>
    /// Shared by the parameter change and the retry button. It clears any old failure and shows the
    /// loading placeholder before the await. A null result becomes a failure whose message depends
    /// on which source was asked. A thrown exception becomes a user message, and loading always
    /// ends in the finally block.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _failure = null;
        // Renders the placeholder now rather than after the fetch returns.
        StateHasChanged();

        try
        {
            // Picks the committed fetch when GenerationLineId is set, otherwise the support fetch.
            // With neither id there is no call, and the result is null.
            _detail = GenerationLineId is { } generationLineId
                ? await Api.GetCommittedClaimDetailAsync(generationLineId)
                : Line.ServiceLineId is { } serviceLineId
                    ? await Api.GetSupportClaimDetailAsync(serviceLineId)
                    : null;

            // Without GenerationLineId the line came from the support run, so a null result means
            // it has left the run; with one, it means the committed shifts were not kept.
            if (_detail is null)
                _failure = GenerationLineId is null
                    ? "This claim is no longer in the run. Go back and preview again."
                    : "The shifts behind this claim were not recorded. Claims made before 27 September 2026 did not keep them.";
            else
            {
                // Week rows are rebuilt only on success, each numbered by its position in the
                // detail.
                _weeks = _detail.Weeks.Select((w, i) => new WeekRow(i, w)).ToList();
                _appointments = _detail.Appointments.Select(a => new AppointmentRow(a)).ToList();
            }
        }
        catch (Exception ex)
        {
            // The exception is shown only as the message ToUserMessage makes of it.
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _loading = false;
            // The re-render also updates Subline, which counts weeks only once _detail is set.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Starting always begins from an empty reason, even if an earlier one was cancelled.
    /// </summary>
    private void StartMark()
    {
        _writing = true;
        _draft = string.Empty;
    }

    private void CancelMark()
    {
        _writing = false;
        _draft = string.Empty;
    }

    /// <summary>
    /// Rechecks CanSave although the button only shows when it holds. The draft is trimmed and the
    /// foot returns to its idle state before the parent is awaited, so the drawer is no longer
    /// dirty by the time the parent reacts.
    /// </summary>
    private async Task SaveMark()
    {
        if (!CanSave) return;
        var reason = _draft.Trim();
        _writing = false;
        _draft = string.Empty;
        await OnMark.InvokeAsync((Line, reason));
    }

    // ======================================================================
    //  Formatting
    // ======================================================================

    /// <summary>A grid is as many rows tall as it needs, up to a ceiling after which its own rows
    /// scroll. Ninety weeks is not ninety rows of page height.</summary>
    private static string GridHeight(int rows, int max) => $"{Math.Min(max, 150 + rows * 36)}px";

    /// <summary>
    /// The culture used for all date, time and number formatting in the rows.
    /// </summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;

    /// <summary>
    /// Whole values print with no decimals and others with up to two: 7 reads "7", 7.5 reads "7.5"
    /// and 2.333 reads "2.33".
    /// </summary>
    private static string Number(decimal value) =>
        value == decimal.Truncate(value) ? ((long)value).ToString(Nz) : value.ToString("0.##", Nz);
}
