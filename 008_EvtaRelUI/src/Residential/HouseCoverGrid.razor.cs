/*
 * Draws a week of house cover as a Blazor render tree, with one row per day. Each row has a header
 * of chips for the gap length, each resident's shortfall and who is away. Below that is a strip of
 * cover runs, where a short run inside a known gap becomes a button, then shift cards packed into
 * lanes per group with client parts laid over them, then an optional residents' row. After the
 * first render a JS module is imported and watches the root element. It calls back into
 * CoverDragAt, CoverDragEnd and CoverClicked with positions as shares of a day, and these snap to
 * quarter or half hours and raise OnCreate. Card clicks raise OnSlide only for cards the signed-in
 * worker may open, and gap clicks raise OnGap with the gap's index.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Client.Residential;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Residential;

/// <summary>A week's cover for a house, day by day: where it is short, the shifts that give it, and residents' own appointments.</summary>
public partial class HouseCoverGrid : ComponentBase, IAsyncDisposable
{
  /// <summary>
  /// Left and Width are percentages of a day, built from minutes divided by 14.4 (1440 minutes is
  /// 100%); CoverDragAt returns it to the JS caller while a drag is in progress.
  /// </summary>
  public sealed record CoverDragBox(double Left, double Width, string Label);

  /// <summary>The days to draw, the current time, and the signed-in worker's id.</summary>
  [Parameter, EditorRequired] public IReadOnlyList<DateTime> Days { get; set; } = [];
  /// <summary>
  /// Decides which day gets the now marker and which cards count as past or running.
  /// </summary>
  [Parameter] public DateTime Now { get; set; }
  /// <summary>
  /// Compared with each card's WorkerId, so a worker can open their own shift even without manage
  /// rights.
  /// </summary>
  [Parameter] public int Me { get; set; }

  /// <summary>
  /// Shifts drawn together in their own lanes, under an optional label. A ghost group's shifts
  /// are named by their place.
  /// </summary>
  public sealed record CoverGroup(string? Label, IReadOnlyList<ApptShiftCardDto> Cards, bool Ghost = false, int? PlaceId = null);

  /// <summary>The groups to draw, in order. <c>null</c> is one unlabelled group from <c>Cards</c>.</summary>
  [Parameter] public IReadOnlyList<CoverGroup>? Groups { get; set; }

  /// <summary>A place's label by its id, naming where a ghost's shift is.</summary>
  [Parameter] public IReadOnlyDictionary<int, string> PlaceLabels { get; set; } = new Dictionary<int, string>();

  /// <summary>Shifts held away, by key; their place is shown as where they are held.</summary>
  [Parameter] public IReadOnlyDictionary<string, int> AwayLanes { get; set; } = new Dictionary<string, int>();
  /// <summary>
  /// Cut to each day with OnDay before drawing, so one list serves the whole week.
  /// </summary>
  [Parameter, EditorRequired] public IReadOnlyList<HouseRosterRules.CoverRun> Runs { get; set; } = [];
  /// <summary>
  /// The position of a gap in this list is the number OnGap raises and Selected is compared with.
  /// </summary>
  [Parameter, EditorRequired] public IReadOnlyList<HouseRosterRules.Gap> Gaps { get; set; } = [];
  /// <summary>
  /// Each resident's shortfalls, clipped to each day and summed per resident name for the warning
  /// chips.
  /// </summary>
  [Parameter] public IReadOnlyList<HouseRosterRules.Shortfall> Shorts { get; set; } = [];
  /// <summary>
  /// The least number of staff on site; it only changes wording, from "Nobody rostered" to "Fewer
  /// than N on the site".
  /// </summary>
  [Parameter] public int Floor { get; set; } = 1;
  /// <summary>
  /// Turns on the shift zone's click and drag; CoverDragEnd and CoverClicked check it again before
  /// raising anything.
  /// </summary>
  [Parameter] public bool CanCreate { get; set; }
  /// <summary>
  /// Looked up by each card's KindId for its colour and name; a missing kind falls back to grey and
  /// "Shift".
  /// </summary>
  [Parameter] public IReadOnlyDictionary<int, ApptKindDto> Kinds { get; set; } = new Dictionary<int, ApptKindDto>();

  /// <summary>The client shift type's name by its id, naming a client's part of a shift.</summary>
  [Parameter] public IReadOnlyDictionary<int, string> ClientShiftTypes { get; set; } = new Dictionary<int, string>();

  /// <summary>The names of those away on a day, shown as chips beside the day.</summary>
  [Parameter] public Func<DateTime, IEnumerable<string>> AwayOn { get; set; } = _ => [];

  /// <summary>Every appointment with no staff, for the row that carries them beneath the shifts.</summary>
  [Parameter] public IReadOnlyList<ApptResidentTimeDto> ResidentTimes { get; set; } = [];

  /// <summary>Raised when a resident's appointment is picked to change it.</summary>
  [Parameter] public EventCallback<ApptResidentTimeDto> OnResidentTime { get; set; }

  /// <summary>
  /// Shows the residents' row even when it has nothing in it, and lets drags and clicks with zone
  /// "res" through.
  /// </summary>
  [Parameter] public bool CanAddResidentTime { get; set; }

  /// <summary>
  /// Read only when Groups is null, as the one unlabelled group.
  /// </summary>
  [Parameter, EditorRequired] public IReadOnlyList<ApptShiftCardDto> Cards { get; set; } = [];
  /// <summary>
  /// Marks the gap button whose index in Gaps equals this value.
  /// </summary>
  [Parameter] public int? Selected { get; set; }
  [Parameter] public EventCallback<int> OnGap { get; set; }
  [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
  [Parameter] public EventCallback<CoverCreate> OnCreate { get; set; }

  /// <summary>A shift or resident appointment to add: its span, whether it is a resident's, and its place.</summary>
  public sealed record CoverCreate(DateTime Start, DateTime End, bool Resident, int? PlaceId);

  /// <summary>
  /// The JS handles below are set only on the first render and stay null if JS could not be
  /// reached; DisposeAsync checks them for that reason.
  /// </summary>
  [Inject] private IJSRuntime Js { get; set; } = default!;
  private ElementReference _root;
  private IJSObjectReference? _module;
  private IJSObjectReference? _watch;
  private DotNetObjectReference<HouseCoverGrid>? _self;

  /// <summary>
  /// The render tree is built by hand. Each sequence number is a fixed constant for its place in
  /// the source, and repeated loop items reuse the same numbers, so the diff can match elements
  /// across renders. Days are told apart by SetKey.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "section");
    builder.AddAttribute(1, "class", "card rs-cv");
    builder.AddAttribute(2, "aria-label", "Cover for the week");
    builder.AddElementReferenceCapture(3, r => _root = r);
    builder.OpenElement(4, "div");
    builder.AddAttribute(5, "class", "rs-cv-head");
    builder.AddMarkupContent(6, "<span class=\"rs-k\">Day</span>\n");
    builder.OpenElement(7, "div");
    builder.AddAttribute(8, "class", "rs-cv-axis");
    builder.AddAttribute(9, "aria-hidden", "true");
    // Nine axis labels at 0, 3, …, 24 hours, placed at 0%, 12.5% … 100%.
    for (int hour = 0; hour <= 24; hour += 3)
    {
      builder.OpenElement(10, "span");
      builder.AddAttribute(11, "style", "left:" + Pct(hour / 24d));
      builder.AddContent(12, SeriesRules.Clock(DateTime.Today.AddHours(hour)));
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
    builder.AddMarkupContent(13, "\n");
    builder.OpenElement(14, "div");
    builder.AddAttribute(15, "class", "scroll");
    foreach (var day in Days)
    {
      // The same joined runs feed both the gap total in the chip and the strip below, so the two
      // always agree.
      var runs = HouseRosterRules.ShortJoined(HouseRosterRules.OnDay(Runs, day));
      var shortMinutes = runs.Where(r => r.Short).Sum(r => r.Minutes);
      // Clips each shortfall that overlaps the day to midnight on both sides. For example, 22:00
      // the day before to 02:00 becomes 00:00–02:00, or 120 minutes. Shortfalls are grouped by
      // resident name, so two residents with the same name would share a chip.
      var shortBy = Shorts
        .Where(s => s.Start < day.AddDays(1) && s.End > day)
        .GroupBy(s => s.Resident.Name)
        .Select(g => (Name: g.Key, Minutes: g.Sum(s => (int)(Clip(s.End, day) - Clip(s.Start, day)).TotalMinutes)))
        .ToList();
      // Groups with no lanes on this day are dropped, so a group label never shows without any
      // cards under it.
      IReadOnlyList<CoverGroup> all = Groups ?? new[] { new CoverGroup(null, Cards) };
      var groups = all
        .Select(g => new { Group = g, Lanes = HouseRosterRules.Lanes(day, g.Cards) })
        .Where(x => x.Lanes.Count > 0)
        .ToList();
      var residentLanes = HouseRosterRules.ResidentLanes(day, ResidentTimes);

      builder.OpenElement(16, "div");
      builder.AddAttribute(17, "class", "rs-cv-day");
      // An exact compare, so only a Day held at midnight can count as today.
      builder.AddAttribute(18, "data-today", day == Now.Date ? "1" : "0");
      builder.SetKey(day);

      builder.OpenElement(19, "div");
      builder.AddAttribute(20, "class", "rs-cv-dl");
      builder.OpenElement(21, "b");
      builder.AddContent(22, day.ToString("ddd d", RosterView.En));
      builder.CloseElement();
      if (shortMinutes > 0)
      {
        builder.OpenComponent<DsChip>(23);
        builder.AddComponentParameter(24, "Label", HouseRosterRules.Length(shortMinutes) + " gap");
        builder.AddComponentParameter(25, "Tone", "bad");
        builder.AddComponentParameter(26, "Title",
          (Floor > 1 ? $"Fewer than {Floor} on the site" : "Nobody rostered") + " for " + HouseRosterRules.Length(shortMinutes) + " of this day");
        builder.CloseComponent();
      }
      else
      {
        builder.OpenComponent<DsChip>(27);
        builder.AddComponentParameter(28, "Label", "Covered");
        builder.AddComponentParameter(29, "Tone", "info");
        builder.CloseComponent();
      }
      foreach (var (name, minutes) in shortBy)
      {
        builder.OpenComponent<DsChip>(30);
        builder.AddComponentParameter(31, "Label", First(name) + " short " + HouseRosterRules.Length(minutes));
        builder.AddComponentParameter(32, "Tone", "warn");
        builder.AddComponentParameter(33, "Title", name + "'s own staff is short for " + HouseRosterRules.Length(minutes) + " of this day");
        builder.CloseComponent();
      }
      foreach (var away in AwayOn(day))
      {
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "rs-chip");
        builder.AddContent(36, away);
        builder.CloseElement();
      }
      builder.CloseElement();
      builder.AddMarkupContent(37, "\n");

      builder.OpenElement(38, "div");
      builder.AddAttribute(39, "class", "rs-cv-lane");
      builder.AddAttribute(40, "data-day", day.ToString("yyyy-MM-dd", RosterView.En));
      // Blazor leaves out attributes whose value is null, so these data attributes only appear
      // when creating is allowed.
      builder.AddAttribute(41, "data-add", CanCreate ? "1" : null);

      builder.OpenElement(42, "div");
      builder.AddAttribute(43, "class", "rs-cv-zone");
      builder.AddAttribute(44, "data-zone", CanCreate ? "shift" : null);
      builder.AddAttribute(45, "title", CanCreate ? "Click or drag across the day to add a shift" : null);
      if (CanCreate)
      {
        builder.AddMarkupContent(46, "<span class=\"dsel rgd-drag\" aria-hidden=\"true\"><span class=\"rgd-dt\"></span></span>");
      }

      builder.OpenElement(47, "div");
      builder.AddAttribute(48, "class", "rs-cv-strip");
      foreach (var run in runs)
      {
        // Short runs are titled at the floor's wording rather than by their own level.
        var title = (run.Short ? LevelWords(default, Floor) : LevelWords(run.Level)) + ", " + SeriesRules.Span(run.Start, run.End);
        // A short run becomes a clickable button only when one gap wholly contains it. Any other
        // short run falls through to a plain span below.
        if (run.Short && GapIndex(run) is { } gap)
        {
          // A run at the enum's default level has no one on site; any other short run has some
          // staff, but too few.
          var word = run.Level == default ? "Nobody" : "Short";
          builder.OpenElement(49, "button");
          builder.AddAttribute(50, "type", "button");
          builder.AddAttribute(51, "class", "rs-cv-seg");
          builder.AddAttribute(52, "data-lv", "none");
          builder.AddAttribute(53, "data-sel", gap == Selected ? "1" : "0");
          builder.AddAttribute(54, "style", Place(day, run.Start, run.End));
          builder.AddAttribute(55, "title", title);
          builder.AddAttribute(56, "aria-label",
            (run.Level == default ? "Nobody rostered" : $"Fewer than {Floor} on the site") + ", " + HouseRosterRules.When(run.Start, run.End));
          builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGap.InvokeAsync(gap)));
          builder.OpenElement(58, "span");
          builder.AddContent(59, word);
          builder.AddMarkupContent(60, " · ");
          builder.AddContent(61, SeriesRules.Span(run.Start, run.End));
          builder.CloseElement();
          builder.CloseElement();
          // Skips the plain span, so a short run is never drawn twice.
          continue;
        }
        builder.OpenElement(62, "span");
        builder.AddAttribute(63, "class", "rs-cv-seg");
        builder.AddAttribute(64, "data-lv", LevelKey(run.Level));
        builder.AddAttribute(65, "style", Place(day, run.Start, run.End));
        builder.AddAttribute(66, "title", title);
        builder.CloseElement();
      }
      builder.CloseElement();

      foreach (var group in groups)
      {
        var ghost = group.Group.Ghost;
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "rs-cv-gp");
        // Ghost groups carry no place on their element; other groups expose their PlaceId.
        builder.AddAttribute(69, "data-place", ghost ? null : group.Group.PlaceId);
        if (group.Group.Label is { } label)
        {
          builder.OpenElement(70, "div");
          builder.AddAttribute(71, "class", "rs-cv-grp");
          builder.AddAttribute(72, "data-ghost", ghost ? "1" : null);
          builder.AddContent(73, label);
          builder.CloseElement();
        }
        foreach (var lane in group.Lanes)
        {
          builder.OpenElement(74, "div");
          builder.AddAttribute(75, "class", "rs-cv-row");
          foreach (var piece in lane)
          {
            var c = piece.Card;
            var kind = Kinds.GetValueOrDefault(c.KindId);
            // Managers can open any card, and a worker can open their own card.
            var opens = c.CanManage || c.WorkerId == Me;
            var past = c.End <= Now;
            // Only a filled shift whose span includes Now counts as running.
            var running = c.WorkerId is not null && c.Start <= Now && c.End > Now;
            // Client parts clipped to this piece, and the stretch of the card free of them where
            // its own words can sit.
            var parts = Within(c, piece).ToList();
            var free = FreeStretch(piece, parts);

            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "type", "button");
            builder.AddAttribute(78, "class", "vc rs-cv-card");
            builder.AddAttribute(79, "data-ghost", ghost ? "1" : null);
            builder.AddAttribute(80, "data-kc", kind?.Colour ?? "grey");
            builder.AddAttribute(81, "data-pay", c.Paid ? "1" : "0");
            builder.AddAttribute(82, "data-past", past ? "1" : "0");
            builder.AddAttribute(83, "data-now", running ? "1" : null);
            builder.AddAttribute(84, "data-rep", c.ChangedFromSeries ? "c" : null);
            builder.AddAttribute(85, "data-key", c.Key);
            // The padding from WordsAt pushes the card's text into its free stretch, so it does
            // not run under the client overlays.
            builder.AddAttribute(86, "style", Place(day, piece.Start, piece.End) + WordsAt(piece, free));
            builder.AddAttribute(87, "aria-disabled", opens ? null : "true");
            builder.AddAttribute(88, "aria-label",
              CardTitle(c, kind)
              + (Held(c) is { } held ? ", held away at " + held : "")
              + string.Concat(parts.Select(v => ", " + PartWords(v) + " " + SeriesRules.Span(v.Start, v.End))));
            builder.AddAttribute(89, "title", "");
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(c, opens)));
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "ln");
            builder.OpenElement(93, "span");
            builder.AddAttribute(94, "class", "tt");
            builder.AddContent(95, c.WorkerName ?? "Open shift");
            builder.CloseElement();
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "tm");
            builder.AddContent(98, SeriesRules.Span(c.Start, c.End));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(99, "\n");
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "kd");
            builder.AddContent(102, Where(c, ghost));
            builder.AddContent(103, KindLine(c, kind, piece));
            builder.CloseElement();
            builder.AddMarkupContent(104, "\n");
            builder.OpenComponent<RosterHoverTemplate>(105);
            builder.AddComponentParameter(106, "Hover", HoverOf(c, kind, ghost));
            builder.AddComponentParameter(107, "Foot", opens ? null : "");
            builder.CloseComponent();
            builder.CloseElement();

            foreach (var part in parts)
            {
              builder.OpenElement(108, "span");
              builder.AddAttribute(109, "class", "rs-cv-res");
              builder.AddAttribute(110, "style", Place(day, part.Start, part.End));
              builder.AddAttribute(111, "aria-hidden", "true");
              builder.OpenElement(112, "span");
              builder.AddAttribute(113, "class", "tt");
              builder.AddContent(114, PartWords(part));
              builder.CloseElement();
              builder.AddMarkupContent(115, "\n");
              builder.OpenElement(116, "span");
              builder.AddAttribute(117, "class", "tm");
              builder.AddContent(118, Where(c, ghost));
              // The worker's first name goes on each part only when parts cover the whole card and
              // there is no free stretch for the card's own words.
              builder.AddContent(119, free is null ? First(c.WorkerName ?? "Open shift") + " · " : "");
              builder.AddContent(120, SeriesRules.Span(part.Start, part.End));
              builder.CloseElement();
              builder.CloseElement();
            }
          }
          builder.CloseElement();
        }
        builder.CloseElement();
      }
      // A day with no lanes in any group still gets a row, so the zone can be clicked.
      if (groups.Count == 0)
      {
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "rs-cv-row rs-cv-empty");
        builder.OpenElement(123, "span");
        builder.AddAttribute(124, "class", "rs-k");
        builder.AddContent(125, CanCreate ? "No shifts · click or drag across the day to add one" : "No shifts");
        builder.CloseElement();
        builder.CloseElement();
      }
      builder.CloseElement();

      // The residents' row is drawn when there is something in it or when appointments can be
      // added there.
      if (residentLanes.Count > 0 || CanAddResidentTime)
      {
        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "rs-cv-zone rs-cv-rs");
        builder.AddAttribute(128, "data-zone", CanAddResidentTime ? "res" : null);
        builder.AddAttribute(129, "title", CanAddResidentTime ? "Click or drag along the residents' row to add an appointment with no staff" : null);
        if (CanAddResidentTime)
        {
          builder.AddMarkupContent(130, "<span class=\"dsel rgd-drag\" aria-hidden=\"true\"><span class=\"rgd-dt\"></span></span>");
        }
        if (residentLanes.Count == 0)
        {
          builder.AddMarkupContent(131, "<div class=\"rs-cv-rsrow\"><span class=\"rs-cv-rsl\">Residents · click or drag here for an appointment with no staff</span></div>");
        }
        foreach (var row in residentLanes)
        {
          builder.OpenElement(132, "div");
          builder.AddAttribute(133, "class", "rs-cv-rsrow");
          foreach (var piece in row)
          {
            var t = piece.Time;
            var words = ResidentWords(t);
            var title = t.Name + ", " + HouseFlows.ResidentTimeLine(t) + (t.Away ? " · changed on their own roster" : " · no staff with them");
            // Only changeable appointments that are not away become buttons. Away ones are
            // read-only and flagged with data-away.
            if (t.CanChange && !t.Away)
            {
              builder.OpenElement(134, "button");
              builder.AddAttribute(135, "type", "button");
              builder.AddAttribute(136, "class", "rs-cv-rw");
              builder.AddAttribute(137, "data-away", "0");
              // Chip gives the label a minimum width equal to the appointment and a maximum that
              // reaches midnight, so short appointments can show their words without going past
              // the end of the day.
              builder.AddAttribute(138, "style", Chip(day, piece.Start, piece.End));
              builder.AddAttribute(139, "title", title);
              builder.AddAttribute(140, "aria-label", "Change " + t.Name + "'s appointment, " + HouseFlows.ResidentTimeLine(t));
              builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnResidentTime.InvokeAsync(t)));
              builder.AddContent(142, words);
              builder.CloseElement();
            }
            else
            {
              builder.OpenElement(143, "span");
              builder.AddAttribute(144, "class", "rs-cv-rw");
              builder.AddAttribute(145, "data-away", t.Away ? "1" : "0");
              builder.AddAttribute(146, "style", Chip(day, piece.Start, piece.End));
              builder.AddAttribute(147, "title", title);
              builder.AddContent(148, words);
              builder.CloseElement();
            }
            builder.OpenElement(149, "span");
            builder.AddAttribute(150, "class", "rs-cv-rc");
            builder.AddAttribute(151, "data-away", t.Away ? "1" : "0");
            // A bar drawn at the appointment's exact extent, next to the label chip.
            builder.AddAttribute(152, "style", Span(day, piece.Start, piece.End));
            builder.AddAttribute(153, "aria-hidden", "true");
            builder.CloseElement();
          }
          builder.CloseElement();
        }
        builder.CloseElement();
      }

      if (day == Now.Date)
      {
        builder.OpenElement(154, "span");
        builder.AddAttribute(155, "class", "rs-cv-now");
        // The marker's position is the hours since midnight as a share of 24.
        builder.AddAttribute(156, "style", "left:" + Pct((Now - day).TotalHours / 24d));
        builder.AddAttribute(157, "aria-hidden", "true");
        builder.CloseElement();
      }
      builder.CloseElement();
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
  }

  /// <summary>
  /// Runs once only. It imports the module and hands it the root element and a .NET reference, so
  /// the JS can call the JSInvokable methods. If JS is disconnected or fails, the errors are
  /// swallowed and the fields stay null, leaving the grid without drag and click creation.
  /// </summary>
  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (!firstRender) { return; }
    try
    {
      _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/house-cover.js");
      _self = DotNetObjectReference.Create(this);
      _watch = await _module.InvokeAsync<IJSObjectReference>("watchCover", _root, _self);
    }
    catch (JSDisconnectedException) { } catch (JSException) { }
  }

  // A drag's edges, as shares of a day, snapped to quarter hours at least a quarter hour apart.
  private static (int From, int To) Snap(double a, double b)
  {
    // Clamps the share to 0–1, turns it into quarter hours out of 96, rounds, then converts to
    // minutes. For example, 0.3 → 28.8 → 29 → 435, and 0.31 → 29.76 → 30 → 450.
    int Q(double share) => (int)Math.Round(Math.Clamp(share, 0.0, 1.0) * 96) * 15;
    var from = Math.Min(Q(a), Q(b));
    var to = Math.Max(Q(a), Q(b));
    // Equal edges are widened to one quarter hour: 720,720 gives 720–735. At midnight the quarter
    // hour is taken from before instead, so 1440,1440 gives 1425–1440 and stays within the day.
    if (to <= from) { return from < 1440 ? (from, from + 15) : (1425, 1440); }
    return (from, to);
  }

  /// <summary>The box and its label while a worker drags along a lane.</summary>
  [JSInvokable]
  public CoverDragBox CoverDragAt(string zone, double a, double b)
  {
    var (from, to) = Snap(a, b);
    var what = zone == "res" ? "Resident appointment" : "New shift";
    // Converts minutes to percent of the day: 435 gives a left of about 30.21%, and 15 minutes
    // gives a width of about 1.04%.
    return new CoverDragBox(from / 14.4, (to - from) / 14.4,
      $"{SeriesRules.Span(DateTime.Today.AddMinutes(from), DateTime.Today.AddMinutes(to))} · {what}");
  }

  /// <summary>A worker drew along a lane: where, and for whom.</summary>
  [JSInvokable]
  public Task CoverDragEnd(string day, string zone, double a, double b, int? place)
  {
    var resident = zone == "res";
    // Checks the permission that matches the zone again, and ignores a day it cannot parse, so
    // such calls finish without raising anything.
    if (!(resident ? CanAddResidentTime : CanCreate)
      || !DateTime.TryParseExact(day, "yyyy-MM-dd", RosterView.En, DateTimeStyles.None, out var date))
    { return Task.CompletedTask; }
    var (from, to) = Snap(a, b);
    // Goes through the component's dispatcher, because this call arrives from JS rather than from
    // a Blazor event.
    return InvokeAsync(() => OnCreate.InvokeAsync(new CoverCreate(date.AddMinutes(from), date.AddMinutes(to),
      resident, resident ? null : place)));
  }

  /// <summary>A worker clicked a lane: a start on the half hour at or before the click.</summary>
  [JSInvokable]
  public Task CoverClicked(string day, string zone, double a, int? place)
  {
    var resident = zone == "res";
    if (!(resident ? CanAddResidentTime : CanCreate)
      || !DateTime.TryParseExact(day, "yyyy-MM-dd", RosterView.En, DateTimeStyles.None, out var date))
    { return Task.CompletedTask; }
    // Floors the click to the half hour: 0.51 → 24.48 → 24 → 720 minutes, which is 12:00. A click
    // at 1.0 would give 1440, so it is clamped to 1410 (23:30) to keep the start on the same day.
    var at = date.AddMinutes(Math.Clamp(Math.Floor(Math.Clamp(a, 0.0, 1.0) * 48) * 30, 0, 1410));
    // Start and End are equal; the length of the new item is left to whoever handles OnCreate.
    return InvokeAsync(() => OnCreate.InvokeAsync(new CoverCreate(at, at, resident, resident ? null : place)));
  }

  /// <summary>
  /// Clamps to 0–1 and writes up to three decimals in the RosterView.En culture: 0.125 gives
  /// "12.5%". A start before midnight is clamped to 0%.
  /// </summary>
  private static string Pct(double f) => (Math.Clamp(f, 0.0, 1.0) * 100).ToString("0.###", RosterView.En) + "%";

  /// <summary>Where a stretch of a day falls on its row, as a left edge and a width.</summary>
  private static string Place(DateTime day, DateTime start, DateTime end)
    => $"left:{Pct((start - day).TotalHours / 24)};width:{Pct((end - start).TotalHours / 24)}";

  /// <summary>
  /// Returns the first gap that wholly covers the run, or null when none does; the run is then
  /// drawn as a plain span.
  /// </summary>
  private int? GapIndex(HouseRosterRules.CoverRun r)
  {
    for (int i = 0; i < Gaps.Count; i++)
    {
      if (Gaps[i].Start <= r.Start && Gaps[i].End >= r.End) { return i; }
    }
    return null;
  }

  /// <summary>
  /// The value for the data-lv attribute. Any level not named, including the default, maps to
  /// "none".
  /// </summary>
  private static string LevelKey(HouseRosterRules.Cover level) => level switch
  { HouseRosterRules.Cover.Awake2 => "two", HouseRosterRules.Cover.Awake1 => "one", HouseRosterRules.Cover.SleepOver => "asleep", _ => "none" };

  /// <summary>A cover level in words, for a stretch's title.</summary>
  public static string LevelWords(HouseRosterRules.Cover level, int floor = 1) => level switch
  {
    HouseRosterRules.Cover.Awake2 => "Two or more awake",
    HouseRosterRules.Cover.Awake1 => "One awake",
    HouseRosterRules.Cover.SleepOver => "Sleepover",
    _ => floor > 1 ? $"Fewer than {floor} on the site" : "Nobody rostered"
  };

  /// <summary>
  /// Min-width is the appointment's span, and max-width is what is left of the day from its start.
  /// </summary>
  private static string Chip(DateTime day, DateTime start, DateTime end)
    => $"left:{Pct((start - day).TotalHours / 24)};"
       + $"min-width:{Pct((end - start).TotalHours / 24)};"
       + $"max-width:{Pct(1 - ((start - day).TotalHours / 24))}";

  /// <summary>
  /// Left and width from the start and span, as in Place.
  /// </summary>
  private static string Span(DateTime day, DateTime start, DateTime end)
    => "left:" + Pct((start - day).TotalHours / 24) + ";width:" + Pct((end - start).TotalHours / 24);
  /// <summary>
  /// An away entry shows only the first name and "away". Otherwise it shows the label, or
  /// "Appointment" when the label is empty, plus the note with its line endings turned to spaces so
  /// it stays on one line.
  /// </summary>
  private static string ResidentWords(ApptResidentTimeDto t) => t.Away
    ? First(t.Name) + " · away"
    : First(t.Name) + " · " + (string.IsNullOrEmpty(t.Label) ? "Appointment" : t.Label)
        + (t.Note is { Length: > 0 } n ? " · " + n.ReplaceLineEndings(" ") : "");

  /// <summary>
  /// Clamps a time into the day from midnight to the next midnight.
  /// </summary>
  private static DateTime Clip(DateTime t, DateTime day) => t < day ? day : t > day.AddDays(1) ? day.AddDays(1) : t;
  /// <summary>
  /// The text before the first space, or the whole name if it has none.
  /// </summary>
  private static string First(string name) => name.Split(' ', 2)[0];

  /// <summary>Where a shift is: where it is held if it is held away, else a ghost's place.</summary>
  private string Where(ApptShiftCardDto c, bool ghost) => AwayLanes.ContainsKey(c.Key)
    ? Held(c) is { } h ? h + " · " : ""
    : ghost && c.PlaceId is { } pl && PlaceLabels.GetValueOrDefault(pl) is { } name ? name + " · " : "";

  /// <summary>Where a shift held away is: its place's name, or else the first part of its address.</summary>
  private string? Held(ApptShiftCardDto c) => AwayLanes.ContainsKey(c.Key)
    ? c.PlaceName is { Length: > 0 } n ? n : c.PlaceAddress?.Split(',')[0].Trim() is { Length: > 0 } a ? a : null
    : null;

  /// <summary>
  /// The "Residential " prefix is dropped from the kind's name. A piece carried over from the day
  /// before says so first. Otherwise a piece that runs on says where it ends. Only when neither
  /// applies does a single client covering the whole shift get named.
  /// </summary>
  private static string KindLine(ApptShiftCardDto c, ApptKindDto? kind, HouseRosterRules.Piece p)
  {
    var what = kind?.Name.Replace("Residential ", "", StringComparison.Ordinal) ?? "Shift";
    if (c.WorkerId is null) { what += " · not filled"; }
    if (c.Outcome is { } o) { what += " · " + OutcomeWord(o); }
    if (p.FromDayBefore) { return what + " · from " + c.Start.ToString("ddd", RosterView.En); }
    if (p.RunsOn) { return what + " · to " + c.End.ToString("ddd", RosterView.En); }
    return c.Clients is [{ } only] && only.Start == c.Start && only.End == c.End
      ? what + " · with " + only.ClientName
      : what;
  }

  /// <summary>
  /// Any outcome not listed here reads as "cancelled".
  /// </summary>
  private static string OutcomeWord(VisitOutcome o) => o switch
  { VisitOutcome.EndedEarly => "ended early", VisitOutcome.LeftEarly => "left early", VisitOutcome.StoodDown => "stood down", VisitOutcome.NotWorked => "not worked", _ => "cancelled" };

  /// <summary>A card's accessible name: who, what kind, when, and what was changed from its series.</summary>
  private static string CardTitle(ApptShiftCardDto c, ApptKindDto? kind)
    => $"{c.WorkerName ?? "Open shift"}, {kind?.Name ?? "shift"}, {HouseRosterRules.When(c.Start, c.End)}"
       + (c.ChangedFromSeries ? " · changed from its repeating shift" + ChangeWords(c) : "");

  /// <summary>What was changed on a shift, or whose it was before it was opened.</summary>
  private static string ChangeWords(ApptShiftCardDto c) => (c.ChangedWhat is { Length: > 0 } w ? ": " + w : null)
       ?? (c.VacatedWorkerName is null ? "" : ": open shift, was " + c.VacatedWorkerName + "'s");
  /// <summary>
  /// Leaves out a client who covers the whole shift without a client shift type, since the card
  /// already stands for that. The remaining lines that overlap the piece are copied into new DTOs
  /// clipped to the piece's edges, so the card's own lines are left unchanged.
  /// </summary>
  private static IEnumerable<ApptVisitLineDto> Within(ApptShiftCardDto c, HouseRosterRules.Piece p) => c.Clients
    .Where(v => (v.Start != c.Start || v.End != c.End || v.ClientShiftTypeId is not null) && v.End > p.Start && v.Start < p.End)
    .Select(v => new ApptVisitLineDto { ClientName = v.ClientName, ClientShiftTypeId = v.ClientShiftTypeId, Start = v.Start < p.Start ? p.Start : v.Start, End = v.End > p.End ? p.End : v.End });

  /// <summary>The first stretch of a card free of client parts that lasts an hour, or else the longest one.</summary>
  private static (DateTime, DateTime)? FreeStretch(HouseRosterRules.Piece p, IReadOnlyList<ApptVisitLineDto> parts)
  {
    // With no parts the words can fill the whole card, so no stretch is returned.
    if (parts.Count == 0) { return null; }
    var free = new List<(DateTime, DateTime)>();
    var at = p.Start;
    foreach (var v in parts.OrderBy(v => v.Start))
    {
      // The cursor only moves forward, so overlapping parts never yield a negative stretch. For
      // example, a piece 08:00–20:00 with parts 09:00–10:00 and 10:30–19:30 gives free stretches
      // 08–09, 10–10:30 and 19:30–20.
      if (v.Start > at) { free.Add((at, v.Start)); }
      if (v.End > at) { at = v.End; }
    }
    if (p.End > at) { free.Add((at, p.End)); }
    if (free.Count == 0) { return null; }
    // In that example 08–09 is picked, as it lasts exactly an hour. When no stretch reaches an
    // hour, FirstOrDefault gives a pair of defaults, and the longest stretch is used instead.
    var best = free.FirstOrDefault(x => x.Item2 - x.Item1 >= TimeSpan.FromHours(1));
    return best.Item1 == default && best.Item2 == default
      ? free.MaxBy(x => x.Item2 - x.Item1)
      : best;
  }

  /// <summary>Padding that keeps a card's words within its free stretch.</summary>
  private static string WordsAt(HouseRosterRules.Piece p, (DateTime Start, DateTime End)? free) => free is { } f && (f.Start != p.Start || f.End != p.End)
    ? $";padding-left:calc({Pct((f.Start - p.Start).TotalHours / 24)} + var(--space-1-5));padding-right:calc({Pct((p.End - f.End).TotalHours / 24)} + var(--space-1-5))"
    : "";

  /// <summary>A card's hover: when it runs, where, whose visits are in it, and how it stands.</summary>
  private RosterHover.Hover HoverOf(ApptShiftCardDto c, ApptKindDto? kind, bool ghost)
  {
    // The rows are built in a fixed order: when, held away or where, each client by start time,
    // whose the open shift was, what changed.
    var shorts = new List<RosterHover.Row>();
    shorts.Add(new("When", $"{c.Start.ToString("ddd d MMM", RosterView.En)}, {RosterView.Span(c.Start, c.End)} ({RosterView.HoursText(RosterView.Hours(c.Start, c.End))})"));
    // A ghost card uses its place label; otherwise the card's own place name is used.
    var where = ghost && c.PlaceId is { } pl && PlaceLabels.GetValueOrDefault(pl) is { } n ? n : c.PlaceName;
    // For a shift held away, the row shows the place name and address together when both exist,
    // else the address, else the name from Held.
    if (Held(c) is { } held) { shorts.Add(new("Held away", c.PlaceAddress is { Length: > 0 } a ? (c.PlaceName is { Length: > 0 } p ? p + ", " + a : a) : held)); }
    else if (!string.IsNullOrEmpty(where)) { shorts.Add(new("Where", where)); }
    foreach (var v in c.Clients.OrderBy(v => v.Start))
    {
      var whole = v.Start == c.Start && v.End == c.End;
      // Each client row is labelled by its client shift type's name, or "With" when there is none;
      // the time is shown only when the client does not cover the whole shift.
      shorts.Add(new(
        (v.ClientShiftTypeId is { } t ? ClientShiftTypes.GetValueOrDefault(t) : null) ?? "With",
        v.ClientName + (whole ? "" : ", " + RosterView.Span(v.Start, v.End))));
    }
    if (c.WorkerId is null && c.VacatedWorkerName is { } gone) { shorts.Add(new("Open", "was " + gone + "'s")); }
    if (c.ChangedFromSeries && c.ChangedWhat is { Length: > 0 } change) { shorts.Add(new("Changed", change)); }
    var outcome = c.Outcome is { } o ? OutcomeWord(o) : c.WorkerId is null ? "Not filled" : null;
    // A recorded outcome reads as done, an open shift as needing attention, and anything else as
    // quiet.
    var tone = c.Outcome is not null ? RosterCardModel.WordTone.Done : c.WorkerId is null ? RosterCardModel.WordTone.Attention : RosterCardModel.WordTone.Quiet;
    return new(c.WorkerName ?? "Open shift", kind?.Name ?? "Shift", null, outcome, tone, kind?.Colour ?? "grey", shorts, false);
  }

  /// <summary>Which shift a client's part of another's belongs to, in the words both sides use.</summary>
  private string PartWords(ApptVisitLineDto v) => v.ClientShiftTypeId is { } t && ClientShiftTypes.GetValueOrDefault(t) is { } shift
    ? shift + " · " + v.ClientName
    : "With " + v.ClientName;

  /// <summary>
  /// Does nothing for cards the worker may not open; otherwise raises OnSlide with a VisitSlide for
  /// the card's key.
  /// </summary>
  private async Task OpenAsync(ApptShiftCardDto c, bool opens)
  {
    if (opens) { await OnSlide.InvokeAsync(new VisitSlide(c.Key)); }
  }

  /// <summary>
  /// The watcher is told to dispose in JS before its handle is released, and then the module is
  /// released. JS errors are swallowed so that the .NET reference is still disposed afterwards.
  /// </summary>
  public async ValueTask DisposeAsync()
  {
    try
    {
      if (_watch is not null) { await _watch.InvokeVoidAsync("dispose"); await _watch.DisposeAsync(); }
      if (_module is not null) { await _module.DisposeAsync(); }
    }
    catch (JSDisconnectedException) { } catch (JSException) { }
    _self?.Dispose();
  }
}
