/*
 * Renders and runs a Blazor form that edits a shift whose pay period has closed, building its
 * markup by hand in BuildRenderTree. OnInitialized copies the shift card into private fields and
 * one ClientPick row per client, records that state as a baseline string, and registers with the
 * editor registry so unsaved work can be reported while the hosting panel is open. Change handlers
 * update those fields; start, end and client-outcome changes rerun KeepCuts so each cut stays
 * inside its client's slice. ChangeAsync sends everything with the card's version and a required
 * reason, then hands the server's shift to OnChanged, or shows the problem and calls OnStale when
 * DetailWrites.IsStale says so.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// Changes a shift after its pay period closed: the times, the type, the
/// outcomes and cuts, the km, and a reason for the change.
/// </summary>
public class VisitFenceForm : ComponentBase, IDisposable
{
    /// <summary>
    /// Outcome and cut point picked for one client line of the shift,
    /// with the slice of the shift that line covers.
    /// </summary>
    private sealed class ClientPick
    {
        /// <summary>
        /// Taken from the card in OnInitialized; together with ServiceLineId it identifies the row
        /// in the request.
        /// </summary>
        public int ClientId { get; init; }
        public int? ServiceLineId { get; init; }
        public string Name { get; init; } = "";
        /// <summary>
        /// Null is the "as rostered" choice; worker-side outcomes are never copied here at start.
        /// </summary>
        public VisitOutcome? Outcome { get; set; }
        /// <summary>
        /// Only sent when OutcomeRules.HasCut holds for Outcome; KeepCuts clears it otherwise.
        /// </summary>
        public DateTime? Cut { get; set; }
        /// <summary>
        /// The line's slice as it stood on the card, before any start move; Slice shifts it by how
        /// far the start moved.
        /// </summary>
        public DateTime SliceStart { get; init; }
        public DateTime SliceEnd { get; init; }
    }

    /// <summary>
    /// The form's fields are seeded from it once, in OnInitialized; the key, version, date and
    /// original times are read from it live by the derived properties.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    [Parameter] public ApptCentreDto? Centre { get; set; }
    /// <summary>Called with the shift as the server now holds it.</summary>
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    /// <summary>Called when the shift has moved on the server, so the panel rereads.</summary>
    [Parameter] public EventCallback OnStale { get; set; }
    /// <summary>Called when the form is left.</summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>The panel hosting this form, whose close ends the tracking
    /// of unsaved edits.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Registers this form's unsaved-edit check in OnInitialized; the returned handle is kept in
    /// _tracked.
    /// </summary>
    [Inject] EditorRegistry Editors { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Null means "as it stands"; it starts null even when the drives were entered by hand, so the
    /// manual input stays hidden until picked.
    /// </summary>
    private KmMethod? _kmMethod;
    private ExtraKmDecision? _extra;
    /// <summary>
    /// Kept as the typed text and passed as-is to DetailFenceKm.Request, as is _extraPart.
    /// </summary>
    private string? _kmManual;
    private string? _extraPart;
    /// <summary>
    /// Captured elements used for focus: the start input on first render, then the reason box or
    /// the commit button.
    /// </summary>
    private ElementReference _first;
    private ElementReference _reasonBox;
    private ElementReference _commit;
    /// <summary>
    /// Times of day only; StartAt and EndAt put them back on the card's date.
    /// </summary>
    private TimeSpan _start;
    private TimeSpan _end;
    private int _kindId;
    private VisitOutcome? _worker;
    /// <summary>
    /// Told the busy state on every render and asked after it whether to move focus; ChangeAsync
    /// calls Want when the form stays after a send.
    /// </summary>
    private readonly DetailRefocus _keys = new();
    private List<ClientPick> _clients = [];
    private string? _reason;
    private string? _problem;
    /// <summary>
    /// The Typing string at open or after the last landed change or Back; HoldsTyping compares
    /// against it.
    /// </summary>
    private string? _openedAs;
    /// <summary>
    /// Set for the length of a send; handlers check it, since the buttons only carry aria-disabled
    /// rather than being disabled.
    /// </summary>
    private bool _busy;
    private IDisposable? _tracked;

    /// <summary>Laid out once so the options hold still as
    /// selections move.</summary>
    private static readonly VisitOutcome?[] ClientOutcomes =
    [
        null, VisitOutcome.WorkedActive, VisitOutcome.DidNotAccessProps,
        VisitOutcome.ClientCancelled, VisitOutcome.ClientNoShow,
        VisitOutcome.ClientHospital, VisitOutcome.ClientCut,
    ];

    /// <summary>The outcomes that belong to the worker's side of the shift.</summary>
    private static readonly VisitOutcome?[] WorkerOutcomes =
    [
        null,
        VisitOutcome.DidNotServeFull,
        VisitOutcome.WorkerAbsentProceed,
    ];

    /// <summary>
    /// Choices for the extra-km radios; there is no null entry, so an undecided state can only come
    /// from the card.
    /// </summary>
    private static readonly IReadOnlyList<(ExtraKmDecision?, string)> Extras =
    [
        (ExtraKmDecision.Approve, "Approve all"),
        (ExtraKmDecision.ApprovePartial, "Part"),
        (ExtraKmDecision.Decline, "Decline"),
    ];

    /// <summary>The journey on edit, or null when it does not apply:
    /// a pool car, or no legs driven.</summary>
    private ApptMileageDto? KmShown
    {
        // Pool cars and journeys with no legs hide the km section and send no km choices through
        // DetailFenceKm.Request.
        get
        {
            var m = Detail.Mileage;
            return m is { PoolCar: false, Legs.Count: > 0 } ? m : null;
        }
    }

    /// <summary>A shared shift has one length for all of them, so its end is
    /// read off the start rather than picked, and a line that moves moves every
    /// client on it.</summary>
    private bool Shared => Detail.Card.Clients.Count > 1;

    /// <summary>What the buttons send for aria-disabled, null while free.</summary>
    private string? Busy => _busy ? "true" : null;

    /// <summary>
    /// Always on the card's original start date, since _start is a time of day; a start cannot be
    /// moved onto another day.
    /// </summary>
    private DateTime StartAt => Detail.Card.Start.Date + _start;

    private DateTime EndAt
    {
        get
        {
            // Example: card 09:00 to 11:30, start moved to 10:00, so the end reads 12:30, keeping
            // the 2.5 hour length.
            if (Shared) return StartAt + (Detail.Card.End - Detail.Card.Start);
            var e = Detail.Card.Start.Date + _end;
            // An end at or before the start rolls to the next day: start 22:00, end 02:00 gives
            // 02:00 the day after; an end equal to the start gives a full 24 hours.
            return e > StartAt ? e : e.AddDays(1);
        }
    }

    /// <summary>
    /// The current kind is removed and put back once, either from the centre or as a placeholder,
    /// so the select always has an option matching _kindId; the final sort makes the prepend order
    /// irrelevant. With no centre only that one option appears.
    /// </summary>
    private IEnumerable<ApptKindDto> Kinds =>
        (Centre?.Kinds ?? []).Where(k => k.Id != _kindId).Prepend(
            Centre?.Kinds.FirstOrDefault(k => k.Id == _kindId) ?? new ApptKindDto { Id = _kindId, Name = "This shift type" })
        .OrderBy(k => k.Name, StringComparer.CurrentCulture);

    /// <summary>
    /// A reason, or a change of anything on the form, that leaving would
    /// throw away.
    /// </summary>
    private bool HoldsTyping => !string.IsNullOrWhiteSpace(_reason) || Typing() != _openedAs;

    /// <summary>
    /// Sequence numbers are constant per source position, as Blazor's diffing expects, so the loops
    /// below reuse the same numbers each pass; new elements need their own unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Runs before anything else is drawn so the refocus helper sees the busy state of this
        // render.
        _keys.Drawn(_busy);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "avd-sec avd-form");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // Key presses handled here do not bubble to enclosing elements, so Escape acts on this
        // form alone.
        builder.AddEventStopPropagationAttribute(3, "onkeydown", true);
        builder.AddMarkupContent(4, "<h3 class=\"avd-sh\">Edit after the pay period closed</h3>\r\n    ");
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "avd-k");
        builder.AddContent(7, ReviewList.FencePayLine(Detail));
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "avd-fm");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "avd-inl");
        builder.OpenElement(13, "label");
        builder.AddAttribute(14, "class", "avd-inl");
        builder.AddMarkupContent(15, "<span class=\"avd-k\">Start</span>\r\n                ");
        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "type", "time");
        builder.AddAttribute(18, "class", "avd-fin");
        // The picker steps in 300 seconds, that is five minutes.
        builder.AddAttribute(19, "step", "300");
        builder.AddAttribute(20, "value", Clock(_start));
        builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetStart));
        builder.AddElementReferenceCapture(22, r => _first = r);
        builder.CloseElement();
        builder.CloseElement();
        // A shared shift shows its end as text, read from EndAt, instead of offering an end input.
        if (Shared)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "avd-k");
            builder.AddContent(25, "Ends ");
            builder.AddContent(26, RosterView.Clock(EndAt));
            builder.AddMarkupContent(27, " · a shared shift keeps its length");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(28, "label");
            builder.AddAttribute(29, "class", "avd-inl");
            builder.AddMarkupContent(30, "<span class=\"avd-k\">End</span>\r\n                    ");
            builder.OpenElement(31, "input");
            builder.AddAttribute(32, "type", "time");
            builder.AddAttribute(33, "class", "avd-fin");
            builder.AddAttribute(34, "value", Clock(_end));
            builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetEnd));
            builder.CloseElement();
            builder.CloseElement();
            // Tells the user when EndAt rolled past midnight, as in the 22:00 to 02:00 case.
            if (EndAt.Date > StartAt.Date)
                builder.AddMarkupContent(36, "<span class=\"avd-k\">next day</span>");
        }
        builder.CloseElement();

        builder.AddMarkupContent(37, "\r\n        ");
        builder.OpenElement(38, "label");
        builder.AddAttribute(39, "class", "avd-inl");
        builder.AddMarkupContent(40, "<span class=\"avd-k\">Shift type</span>\r\n            ");
        builder.OpenElement(41, "select");
        builder.AddAttribute(42, "class", "avd-fin avd-grow");
        builder.AddAttribute(43, "value", _kindId.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(44, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetKind));
        foreach (var kind in Kinds)
        {
            builder.OpenElement(45, "option");
            builder.AddAttribute(46, "value", kind.Id.ToString(CultureInfo.InvariantCulture));
            builder.AddContent(47, kind.Tags.Count == 0 ? kind.Name : kind.Name + " (" + string.Join(", ", kind.Tags) + ")");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(48, "\r\n        ");
        builder.OpenElement(49, "label");
        builder.AddAttribute(50, "class", "avd-inl");
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "avd-k");
        builder.AddContent(53, "For ");
        builder.AddContent(54, Detail.Card.WorkerName ?? "the staff member");
        builder.CloseElement();
        builder.AddMarkupContent(55, "\r\n            ");
        builder.OpenElement(56, "select");
        builder.AddAttribute(57, "class", "avd-fin avd-grow");
        builder.AddAttribute(58, "value", Code(_worker));
        // Changing the worker's outcome does not touch any cut list, so KeepCuts is not rerun
        // here.
        builder.AddAttribute(59, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _worker = Outcome(e); }));
        foreach (var o in WorkerOutcomes)
        {
            builder.OpenElement(60, "option");
            builder.AddAttribute(61, "value", Code(o));
            builder.AddContent(62, o is null ? "As rostered" : OutcomeRules.Name(o));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Cut choices are worked out afresh on each render from the current start and end.
        foreach (var pick in _clients)
        {
            var cuts = Cuts(pick);
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "avd-fc");
            builder.OpenElement(65, "b");
            builder.AddContent(66, pick.Name);
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n                ");
            builder.OpenElement(68, "label");
            builder.AddAttribute(69, "class", "avd-inl");
            builder.AddMarkupContent(70, "<span class=\"avd-k\">What happened</span>\r\n                    ");
            builder.OpenElement(71, "select");
            builder.AddAttribute(72, "class", "avd-fin avd-grow");
            builder.AddAttribute(73, "aria-label", "What happened for " + pick.Name);
            builder.AddAttribute(74, "value", Code(pick.Outcome));
            builder.AddAttribute(75, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { SetClientOutcome(pick, Outcome(e)); }));
            foreach (var o in ClientOutcomes)
            {
                builder.OpenElement(76, "option");
                builder.AddAttribute(77, "value", Code(o));
                builder.AddContent(78, OutcomeRules.Name(o));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // The cut picker appears only for an outcome with a cut and when the slice offers at
            // least one point.
            if (OutcomeRules.HasCut(pick.Outcome) && cuts.Count > 0)
            {
                builder.OpenElement(79, "label");
                builder.AddAttribute(80, "class", "avd-inl");
                builder.AddMarkupContent(81, "<span class=\"avd-k\">Cut at</span>\r\n                        ");
                builder.OpenElement(82, "select");
                builder.AddAttribute(83, "class", "avd-fin");
                builder.AddAttribute(84, "aria-label", "Cut at, " + pick.Name);
                // Options carry list indexes, not times; a held cut missing from this render's
                // list gives -1 and an empty value, so no option is shown selected.
                var picked = pick.Cut is { } held ? cuts.IndexOf(held) : -1;
                builder.AddAttribute(85, "value", picked >= 0 ? picked.ToString(CultureInfo.InvariantCulture) : "");
                // The handler captures this render's list, so the index it gets back maps to the
                // same time that was shown.
                builder.AddAttribute(86, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { SetCut(pick, cuts, e); }));
                for (var i = 0; i < cuts.Count; i++)
                {
                    builder.OpenElement(87, "option");
                    builder.AddAttribute(88, "value", i.ToString(CultureInfo.InvariantCulture));
                    builder.AddContent(89, RosterView.Clock(cuts[i]));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (KmShown is { } km)
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "avd-fc");
            builder.AddMarkupContent(92, "<b>Km</b>\r\n                ");
            builder.OpenElement(93, "label");
            builder.AddAttribute(94, "class", "avd-inl");
            builder.AddMarkupContent(95, "<span class=\"avd-k\">The drives</span>\r\n                    ");
            builder.OpenElement(96, "select");
            builder.AddAttribute(97, "class", "avd-fin avd-grow");
            builder.AddAttribute(98, "value", MethodCode(_kmMethod));
            builder.AddAttribute(99, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetKmMethod));
            builder.OpenElement(100, "option");
            // An attribute with no value leaves this option with an empty value, which
            // MethodCode(null) and SetKmMethod both read as "as it stands".
            builder.AddAttribute(101, "value");
            builder.AddMarkupContent(102, "As it stands · ");
            builder.AddContent(103, DetailWords.Km(km.KmPaid));
            builder.AddContent(104, " paid");
            builder.CloseElement();
            // The route option is left out when no method is recorded or the route method is
            // already in use.
            if (km.Method is { } method && method != KmMethod.RouteCalculated)
            {
                builder.OpenElement(105, "option");
                builder.AddAttribute(106, "value", MethodCode(KmMethod.RouteCalculated));
                builder.AddContent(107, "Worked out from the route");
                builder.CloseElement();
            }
            builder.OpenElement(108, "option");
            builder.AddAttribute(109, "value", MethodCode(KmMethod.ManualEntry));
            builder.AddContent(110, "Set by hand");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The manual input shows only once "Set by hand" is the current pick, filled with any
            // figure seeded from the card.
            if (_kmMethod == KmMethod.ManualEntry)
            {
                builder.OpenElement(111, "label");
                builder.AddAttribute(112, "class", "avd-inl");
                builder.AddMarkupContent(113, "<span class=\"avd-k\">Km for the drives</span>\r\n                        ");
                builder.OpenElement(114, "input");
                builder.AddAttribute(115, "class", "avd-fin avd-num");
                builder.AddAttribute(116, "inputmode", "decimal");
                builder.AddAttribute(117, "placeholder", "0.0");
                builder.AddAttribute(118, "value", BindConverter.FormatValue(_kmManual));
                builder.AddAttribute(119, "oninput", EventCallback.Factory.CreateBinder(this, v => _kmManual = v, _kmManual));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }
            // The extra-km decision appears only when extra km was claimed.
            if (km.ExtraKm is { } extraKm && extraKm > 0)
            {
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "avd-xt");
                builder.OpenElement(122, "span");
                builder.AddAttribute(123, "class", "avd-xtt");
                builder.OpenElement(124, "b");
                builder.AddMarkupContent(125, "Extra claimed · ");
                builder.AddContent(126, DetailWords.Km(extraKm));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(127, "\r\n                        ");
                builder.OpenComponent<VisitRadios<ExtraKmDecision?>>(128);
                builder.AddComponentParameter(129, "Label", "The extra km");
                builder.AddComponentParameter(130, "Choices", Extras);
                builder.AddComponentParameter(131, "Value", _extra);
                builder.AddComponentParameter(132, "OnPick", EventCallback.Factory.Create<ExtraKmDecision?>(this, e => { _extra = e; }));
                builder.CloseComponent();
                // Only a partial approval asks for the number of km approved.
                if (_extra == ExtraKmDecision.ApprovePartial)
                {
                    builder.OpenElement(133, "label");
                    builder.AddAttribute(134, "class", "avd-inl");
                    builder.AddMarkupContent(135, "<span class=\"avd-k\">Km approved</span>\r\n                                ");
                    builder.OpenElement(136, "input");
                    builder.AddAttribute(137, "class", "avd-fin avd-num");
                    builder.AddAttribute(138, "inputmode", "decimal");
                    builder.AddAttribute(139, "placeholder", "0.0");
                    builder.AddAttribute(140, "value", BindConverter.FormatValue(_extraPart));
                    builder.AddAttribute(141, "oninput", EventCallback.Factory.CreateBinder(this, v => _extraPart = v, _extraPart));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(142, "label");
        builder.AddAttribute(143, "class", "avd-fl");
        builder.AddMarkupContent(144, "<span class=\"avd-k\">Reason</span>\r\n            ");
        builder.OpenElement(145, "textarea");
        builder.AddAttribute(146, "class", "avd-fin avd-ta");
        builder.AddAttribute(147, "placeholder", "Why it changed: it reads in History beside the change");
        // The browser limits the reason to 500 characters; ChangeAsync trims it before sending.
        builder.AddAttribute(148, "maxlength", "500");
        builder.AddAttribute(149, "value", BindConverter.FormatValue(_reason));
        builder.AddAttribute(150, "oninput", EventCallback.Factory.CreateBinder(this, v => _reason = v, _reason));
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(151, r => _reasonBox = r);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(152, "\r\n        ");
        builder.OpenComponent<DsGrammar>(153);
        builder.AddComponentParameter(154, "Value", _reason);
        builder.AddComponentParameter(155, "Label", "Reason");
        builder.CloseComponent();
        // Shows the last server or exception message; a new send clears it first.
        if (_problem is { } problem)
        {
            builder.OpenElement(156, "div");
            builder.AddAttribute(157, "class", "avd-problem");
            builder.AddAttribute(158, "role", "alert");
            builder.AddContent(159, problem);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(160, "\r\n    ");
        builder.OpenElement(161, "div");
        builder.AddAttribute(162, "class", "avd-facts");
        builder.OpenElement(163, "button");
        builder.AddAttribute(164, "type", "button");
        builder.AddAttribute(165, "class", "dcancel");
        builder.AddAttribute(166, "aria-disabled", Busy);
        builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        builder.AddContent(168, "Back");
        builder.CloseElement();
        builder.AddMarkupContent(169, "\r\n        ");
        builder.OpenElement(170, "button");
        builder.AddAttribute(171, "type", "button");
        builder.AddAttribute(172, "class", "dsave");
        // A blank reason disables the commit button; ChangeAsync repeats the same check.
        builder.AddAttribute(173, "disabled", string.IsNullOrWhiteSpace(_reason));
        builder.AddAttribute(174, "aria-disabled", Busy);
        builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeAsync));
        builder.AddElementReferenceCapture(176, r => _commit = r);
        builder.AddContent(177, "Change and approve again");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Seeds every editable field from the card before the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        var c = Detail.Card;
        _start = c.Start.TimeOfDay;
        _end = c.End.TimeOfDay;
        _kindId = c.KindId;
        // A worker-side outcome seeds the worker select and is blanked on every client row, so
        // those rows start at their null option.
        _worker = OutcomeRules.WorkerSide(c.Outcome) ? c.Outcome : null;
        _clients = c.Clients.Select(v => new ClientPick
        {
            ClientId = v.ClientId,
            ServiceLineId = v.ServiceLineId,
            Name = v.ClientName,
            Outcome = OutcomeRules.WorkerSide(v.Outcome) ? null : v.Outcome,
            Cut = v.CutAt,
            SliceStart = v.Start,
            SliceEnd = v.End,
        }).ToList();
        if (KmShown is { } km)
        {
            _extra = km.ExtraDecision;
            // The approved part is shown only when the saved decision was partial, in the same
            // text form the input later holds.
            _extraPart = km.ExtraDecision == ExtraKmDecision.ApprovePartial && km.ExtraApprovedKm is { } e
                ? DetailWords.Figure(e) : null;
            // Prefilled only for drives already entered by hand, ready if the user picks "Set by
            // hand" again.
            _kmManual = km.Method == KmMethod.ManualEntry && km.ManualKm is { } m
                ? DetailWords.Figure(m) : null;
        }
        // Taken after all seeding so a freshly opened form holds no typing.
        _openedAs = Typing();
        // The registry gets a label while anything would be lost, and null otherwise; the panel's
        // Closed value ends the tracking, with its default used when no panel cascades one.
        _tracked = Editors.Track(() => HoldsTyping ? "Shift change after the pay period closed" : null,
            Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// Ends the registration so a closed form is no longer asked about unsaved edits.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// Focus failures are swallowed so a render never faults over focus.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) { try { await _first.FocusAsync(); } catch { } return; }
        // After later renders focus moves only when the refocus helper asks: to the reason box
        // while it is blank, otherwise to the commit button.
        if (!_keys.Take(_busy)) return;
        try { await (string.IsNullOrWhiteSpace(_reason) ? _reasonBox : _commit).FocusAsync(); }
        catch { }
    }

    /// <summary>Everything on the form that would be lost if it left,
    /// as one string to compare.</summary>
    private string Typing() =>
        string.Join("|", new object?[] { _start, _end, _kindId, _worker, _kmMethod, _kmManual, _extra, _extraPart }
            .Concat(_clients.SelectMany(x => new object?[] { x.Outcome, x.Cut })));

    /// <summary>Option values are the method's number; blank is "as it stands".</summary>
    private static string MethodCode(KmMethod? m) => m is { } v ? ((int)v).ToString(CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// A blank or unparsable value gives null, the "as it stands" option.
    /// </summary>
    private void SetKmMethod(ChangeEventArgs e) =>
        _kmMethod = int.TryParse(e.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? (KmMethod)(byte)v : null;

    /// <summary>The part of the shift a client line covers: the whole shift,
    /// or on a shared shift the line's own slice moved with the start.</summary>
    private (DateTime S, DateTime E) Slice(ClientPick c)
    {
        // A single-client shift's slice is the whole of it, so cuts follow both times.
        if (!Shared) return (StartAt, EndAt);
        // DateTime against DateTime, so equal midnights cancel even when the start
        // crosses one; TimeOfDay subtraction cannot tell a day from zero.
        var d = StartAt - Detail.Card.Start;
        // Example: card starts 09:00 with a line from 09:00 to 10:00; start moved to 09:30 gives d
        // of 30 minutes and a slice from 09:30 to 10:30.
        return (c.SliceStart + d, c.SliceEnd + d);
    }

    /// <summary>The points a client can be cut at within the row's own
    /// slice. The slice's end is left out, since a cut at the close is no cut.</summary>
    private List<DateTime> Cuts(ClientPick c)
    {
        // Whatever AttendanceRules.CutChoices returns is filtered to points before the slice end;
        // an empty result hides the picker and clears the cut in KeepCuts.
        var (s, e) = Slice(c);
        return AttendanceRules.CutChoices(s, e).Where(t => t < e).ToList();
    }

    /// <summary>
    /// Formats a time of day as a 24 hour "HH:mm" for the time inputs.
    /// </summary>
    private static string Clock(TimeSpan t) => new DateTime(1, 1, 1).Add(t).ToString("HH:mm", CultureInfo.InvariantCulture);
    /// <summary>
    /// The enum's number is the option value, so Outcome can parse it back; null becomes the empty
    /// value.
    /// </summary>
    private static string Code(VisitOutcome? o) => o is { } v ? ((int)v).ToString(CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// An empty value fails to parse and gives null, which is the first option of both outcome
    /// lists.
    /// </summary>
    private static VisitOutcome? Outcome(ChangeEventArgs e) =>
        int.TryParse(e.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? (VisitOutcome)(byte)v : null;

    /// <summary>A picker speaks plain text; parsing it once here keeps the
    /// rule with the rest of the time handling.</summary>
    private static bool TryTime(ChangeEventArgs e, out TimeSpan t) => TimeFieldText.TryParse(e.Value?.ToString(), out t);
    /// <summary>
    /// A value that fails to parse keeps the previous time, but the cuts are still rechecked.
    /// </summary>
    private void SetStart(ChangeEventArgs e) { if (TryTime(e, out var t)) _start = t; KeepCuts(); }
    private void SetEnd(ChangeEventArgs e) { if (TryTime(e, out var t)) _end = t; KeepCuts(); }
    /// <summary>
    /// A value that fails to parse leaves the shift type as it was.
    /// </summary>
    private void SetKind(ChangeEventArgs e) { if (int.TryParse(e.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)) _kindId = v; }

    /// <summary>
    /// A new outcome may gain or lose a cut, so every row's cut is rechecked.
    /// </summary>
    private void SetClientOutcome(ClientPick c, VisitOutcome? o)
    {
        c.Outcome = o;
        KeepCuts();
    }

    /// <summary>
    /// Out-of-range or unparsable indexes are ignored, leaving the held cut as it was.
    /// </summary>
    private static void SetCut(ClientPick c, List<DateTime> cuts, ChangeEventArgs e)
    {
        if (int.TryParse(e.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) && i >= 0 && i < cuts.Count)
            c.Cut = cuts[i];
    }

    /// <summary>
    /// Clears the cut where the outcome has none, and moves a cut that no
    /// longer lies in its slice to the last point that does.
    /// </summary>
    private void KeepCuts()
    {
        // Runs after any change that can move slices or the set of cut outcomes.
        foreach (var c in _clients)
        {
            if (!OutcomeRules.HasCut(c.Outcome)) { c.Cut = null; continue; }
            var cuts = Cuts(c);
            // A held cut still on offer stays untouched.
            if (c.Cut is { } held && cuts.Contains(held)) continue;
            // Otherwise it snaps to the latest offered point: with choices 10:00, 10:30 and 11:00
            // and a held 11:30, the cut becomes 11:00.
            c.Cut = cuts.Count == 0 ? null : cuts[^1];
        }
    }

    /// <summary>
    /// Submits the change: the times, the type, the worker's outcome, each
    /// client's outcome and cut, and the km decisions, with the reason.
    /// </summary>
    private async Task ChangeAsync()
    {
        // Guards against a second click or Escape while a send runs, since the buttons stay
        // clickable.
        if (string.IsNullOrWhiteSpace(_reason) || _busy) return;
        _busy = true;
        _problem = null;
        bool landed = false;
        try
        {
            // Cuts are sent only for outcomes that have one, so a stale cut on another outcome
            // never reaches the server.
            var result = await Api.ChangeVisitBehindFenceAsync(new ApptFenceChangeRequest
            {
                Key = Detail.Card.Key,
                // What the server last answered, so an edit over a newer version is turned away.
                Version = Detail.Card.Version,
                Reason = _reason.Trim(),
                Start = StartAt, End = EndAt, KindId = _kindId,
                Outcome = _worker,
                Clients = _clients.Select(c => new ApptFenceClientDto
                {
                    ClientId = c.ClientId, ServiceLineId = c.ServiceLineId,
                    Outcome = c.Outcome,
                    CutAt = OutcomeRules.HasCut(c.Outcome) ? c.Cut : null,
                }).ToList(),
                Km = DetailFenceKm.Request(KmShown, _kmMethod, _kmManual, _extra, _extraPart),
            });
            // A stale answer leaves the message shown and hands control to OnStale; the finally
            // block still clears busy and asks for refocus.
            if (result.Problem is { } p)
            {
                _problem = p;
                if (DetailWrites.IsStale(p)) { await OnStale.InvokeAsync(); return; }
            }
            else if (result.Shift is { } landedShift)
            {
                // The shift as the server wrote it is handed on.
                landed = true;
                // Clearing the reason and resetting the baseline make HoldsTyping false, so the
                // registry no longer reports unsaved edits for work already saved.
                _reason = null;
                _openedAs = Typing();
                await OnChanged.InvokeAsync(landedShift);
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally
        {
            // Runs on every path, including stale answers and exceptions, so the form never stays
            // busy.
            _busy = false;
            // Without a landed change the form stays, so the keyboard comes back to it.
            if (!landed) _keys.Want();
        }
    }

    private Task BackAsync()
    {
        // Leaving mid-send is ignored, so a send never completes against a form already gone.
        if (_busy) return Task.CompletedTask;
        // Leaving on purpose drops the typing, so the registry does not warn about it as the form
        // goes.
        _reason = null;
        _openedAs = Typing();
        return OnBack.InvokeAsync();
    }

    /// <summary>
    /// Escape acts as Back, and likewise does nothing while a send is running.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs e) => e.Key == "Escape" ? BackAsync() : Task.CompletedTask;
}
