/*
 * Renders the detail panel for one shift seat that needs cover and runs the staffer's steps for
 * finding that cover. The header and fact rows come from CoverBoard helpers applied to Seat. The
 * body shows one of four things: a loading state, a load error with a retry button, the reply form
 * while one worker's answer is being recorded, or the offers, candidates and not-free lists. The
 * footer's bulk button offers or gives the seat through Api and then raises OnChanged so the
 * parent reloads. Focus moves are queued by FocusLater, released either on the next render or, for
 * deferred moves, once OnParametersSet sees a new Candidates instance, and carried out in
 * OnAfterRenderAsync through a CoverFocus helper that DisposeAsync releases.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.CoverTab;

/// <summary>
/// One seat, and the whole of finding it cover. This is where the staffer
/// reads the seat, works out who is free, sends it to them all at once, and
/// sees who is already busy.
/// </summary>
public partial class CoverSeatDetail : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Seat.Key and Seat.Version are sent with every bulk write, and Seat.Key also identifies the
    /// visit opened by OpenVisitAsync.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftCardDto Seat { get; set; } = default!;

    /// <summary>
    /// Null while the candidates are still loading: the page loads the shifts
    /// first so the board appears at once, and the candidates follow. A
    /// staffer can read and open a shift the moment it arrives.
    /// </summary>
    [Parameter] public ApptCoverCandidatesDto? Candidates { get; set; }
    /// <summary>
    /// Centre supplies the viewer's change permission, the kind names, the fallback clock and the
    /// data passed on to the child components.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;

    /// <summary>
    /// The same clock the rest of the page works from. Falls back to the
    /// centre's when left at its default.
    /// </summary>
    [Parameter] public DateTime Now { get; set; }
    /// <summary>
    /// At is passed to CoverOffers, CoverCandidates and CoverGate.OffersOffWithWhy, so every
    /// time-based decision in this panel uses one instant; a Now of DateTime.MinValue (the default)
    /// means Centre.Now is used instead.
    /// </summary>
    DateTime At => Now == default ? Centre.Now : Now;

    /// <summary>
    /// Raised after a successful bulk write or a recorded reply, and passed straight through to the
    /// child components; the deferred focus in RecordedAsync and BulkAsync only fires if the parent
    /// then supplies a new Candidates instance.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>
    /// Raised only by OpenVisitAsync, with a VisitSlide built from this seat's key.
    /// </summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// Raised when a cover write is refused, so a problem can escalate after
    /// too many repeats, the same mechanism the edit flow uses.
    /// </summary>
    [Parameter] public EventCallback<string> OnRefused { get; set; }

    /// <summary>
    /// When set, an inline error with a Try again button is shown, and the loading indicator is
    /// suppressed even while Candidates is still null.
    /// </summary>
    [Parameter] public string? CandidatesProblem { get; set; }
    /// <summary>
    /// Invoked only by the Try again button; nothing in this component clears CandidatesProblem, so
    /// the parent has to reset it.
    /// </summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>Whether this viewer may change cover on this seat.</summary>
    bool CanChange => CoverGate.MayChange(Centre.Viewer.CanChange, Seat, Candidates);

    /// <summary>
    /// Looks up Seat.KindId among Centre.Kinds; if no kind matches, or the match has no name, it
    /// uses "Shift". The result feeds the eyebrow, the title and the bug-report label.
    /// </summary>
    string KindName => Centre.Kinds.FirstOrDefault(k => k.Id == Seat.KindId)?.Name ?? "Shift";

    /// <summary>
    /// Asked only of someone who may change the seat, while no reply is being
    /// recorded and once the candidates have loaded.
    /// </summary>
    CoverBoard.Bulk? Bulk => CanChange && _recording is null && Candidates is { } c
        ? CoverBoard.BulkOf(c) : null;

    /// <summary>
    /// The named person waiting when there is no one to send it to, or null.
    /// </summary>
    string? Waiting => CanChange && _recording is null && Candidates is { } c && Bulk is null
        && !CoverGate.OffersOffWithWhy(c, At)
        && CoverBoard.Waiting(c) is { } w ? w : null;

    (int WorkerId, string Name, bool TurnDown)? _recording;
    /// <summary>
    /// The footer message from the last failed bulk write. It is cleared when a new write starts or
    /// a reply form opens, and it renders with the id acv-foot-problem so focus can be sent to it.
    /// </summary>
    string? _problem;
    /// <summary>
    /// True while a bulk write is in flight. The bulk button gets aria-disabled but stays
    /// clickable, so the early return in BulkAsync is what actually blocks a second write.
    /// </summary>
    bool _busy;

    /// <summary>
    /// Created on the first focus move that is carried out, and disposed in DisposeAsync.
    /// </summary>
    CoverFocus? _focus;
    /// <summary>
    /// The element ids to pass in order to CoverFocus.FirstAsync; every list here runs from the
    /// most specific control down to acv-seat-title as the last entry.
    /// </summary>
    string[]? _focusIds;
    /// <summary>
    /// True while a focus move waits for a new Candidates instance; OnParametersSet turns it into
    /// _focusNow when one arrives.
    /// </summary>
    bool _focusOnData;
    /// <summary>
    /// When true, the next OnAfterRenderAsync performs the focus move and clears this flag.
    /// </summary>
    bool _focusNow;
    /// <summary>
    /// Passed to FirstAsync with the ids; it is true for bulk-write outcomes and false when the
    /// staffer backs out of or finishes the reply form.
    /// </summary>
    bool _focusOnlyIfLost;

    /// <summary>
    /// Watches the data, not the value: the candidates arriving is the moment
    /// focus that waits for the data can move.
    /// </summary>
    ApptCoverCandidatesDto? _seen;

    /// <summary>
    /// Builds three blocks: a header (eyebrow, title, subtitle, record id, priority), a body (fact
    /// rows, seat actions, then loading, error, reply form or candidate lists), and a footer
    /// (problem, notes, buttons).
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "acv-dh");
            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "acv-dhd");
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "acv-deye");
            __builder.AddContent(6, Raldalio.Client.Appointments.CoverBoard.Eyebrow(KindName));
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n        ");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "acv-dtit");
            // tabindex -1 lets the title take focus from code without entering the tab order; it
            // is the last fallback in every focus list in this component.
            __builder.AddAttribute(10, "id", "acv-seat-title");
            __builder.AddAttribute(11, "tabindex", "-1");
            __builder.AddContent(12, Raldalio.Client.Appointments.CoverBoard.Title(Seat, KindName));
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n        ");
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "class", "acv-k");
            __builder.AddContent(16, Raldalio.Client.Appointments.CoverBoard.DetailSub(Seat));
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n        ");
            __builder.OpenComponent<EvtaRel.UI.Components.DsRecordId>(18);
            __builder.AddComponentParameter(19, "Kind", "Shift");
            __builder.AddComponentParameter(20, "Id", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object?>(Seat.ShiftId)));
            // The record id's label combines the same title shown above with the seat's start and
            // end, through FeedbackBugForm.ShiftLabel.
            __builder.AddComponentParameter(21, "Label", (string?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(FeedbackBugForm.ShiftLabel(Raldalio.Client.Appointments.CoverBoard.Title(Seat, KindName), Seat.Start, Seat.End))));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n    ");
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "acv-pr acv-prh");
            // The priority is shown twice: as a key in data-p and as words in the badge text.
            __builder.AddAttribute(25, "data-p", Raldalio.Client.Appointments.CoverBoard.PriorityKey(Seat.CoverPriority));
            __builder.AddContent(26, Raldalio.Client.Appointments.CoverBoard.PriorityWords(Seat.CoverPriority));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n\r\n");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "acv-dbody");
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "acv-fl");
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "acv-fr");
            __builder.AddAttribute(34, "data-wide", "1");
            __builder.AddMarkupContent(35, "<span class=\"acv-k\">Why it is open</span>");
            __builder.OpenElement(36, "span");
            __builder.AddAttribute(37, "class", "acv-v");
            __builder.AddContent(38, Raldalio.Client.Appointments.CoverBoard.Why(Seat));
            __builder.CloseElement();
            __builder.CloseElement();
            // The Clients row appears only when ClientsLine returns a value; Place, Service type
            // and Repeats are always shown.
            string? whose = Raldalio.Client.Appointments.CoverBoard.ClientsLine(Seat);
            if (whose is not null)
            {
                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "acv-fr");
                __builder.AddAttribute(41, "data-wide", "1");
                __builder.AddMarkupContent(42, "<span class=\"acv-k\">Clients</span>");
                __builder.OpenElement(43, "span");
                __builder.AddAttribute(44, "class", "acv-v");
                __builder.AddContent(45, whose);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "acv-fr");
            __builder.AddMarkupContent(48, "<span class=\"acv-k\">Place</span>");
            __builder.OpenElement(49, "span");
            __builder.AddAttribute(50, "class", "acv-v");
            __builder.AddContent(51, Raldalio.Client.Appointments.CoverBoard.Place(Seat));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\r\n        ");
            __builder.OpenElement(53, "div");
            __builder.AddAttribute(54, "class", "acv-fr");
            __builder.AddMarkupContent(55, "<span class=\"acv-k\">Service type</span>");
            __builder.OpenElement(56, "span");
            __builder.AddAttribute(57, "class", "acv-v");
            __builder.AddContent(58, Raldalio.Client.Appointments.CoverBoard.ServiceType(Seat));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n        ");
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "acv-fr");
            __builder.AddAttribute(62, "data-wide", "1");
            __builder.AddMarkupContent(63, "<span class=\"acv-k\">Repeats</span>");
            __builder.OpenElement(64, "span");
            __builder.AddAttribute(65, "class", "acv-v");
            __builder.AddContent(66, Raldalio.Client.Appointments.CoverBoard.Repeats(Seat));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(67, "\r\n\r\n    ");
            // The seat actions are rendered whether or not candidates have loaded, and their
            // OnChanged and OnRefused go straight to the parent.
            __builder.OpenComponent<EvtaRel.UI.Appointments.CoverTab.CoverSeatActions>(68);
            __builder.AddComponentParameter(69, "Seat", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto>(Seat)));
            __builder.AddComponentParameter(70, "CanChange", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(CanChange)));
            __builder.AddComponentParameter(71, "OnChanged", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnChanged))));
            __builder.AddComponentParameter(72, "OnRefused", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnRefused))));
            __builder.CloseComponent();
            // The load error can appear alongside the loading branch below; the check on
            // CandidatesProblem there keeps the spinner from showing at the same time.
            if (CandidatesProblem is { } candidatesProblem)
            {
                __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(73);
                __builder.AddComponentParameter(74, "Title", "Who could take it did not load");
                __builder.AddComponentParameter(75, "Message", (string?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(candidatesProblem)));
                __builder.AddAttribute(76, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    __builder2.OpenElement(77, "button");
                    __builder2.AddAttribute(78, "class", "pctl");
                    __builder2.AddAttribute(79, "type", "button");
                    __builder2.AddAttribute(80, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnRetry.InvokeAsync()));
                    __builder2.AddContent(81, "Try again");
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
            }
            // With candidates loaded there are two branches: while _recording is set, the form
            // replaces all the lists; otherwise offers, candidates and not-free are shown.
            if (Candidates is not {} c)
            {
                if (CandidatesProblem is null)
                {
                    __builder.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(82);
                    __builder.AddComponentParameter(83, "Label", "Working out who is free");
                    __builder.CloseComponent();
                }
            }
            else if (_recording is {} rec)
            {
                // The form's OnChanged is wired to RecordedAsync, not straight to the parent, so
                // the form is closed and deferred focus is queued before the parent reloads;
                // OnBack goes to Back.
                __builder.OpenComponent<EvtaRel.UI.Appointments.CoverTab.CoverInterestForm>(84);
                __builder.AddComponentParameter(85, "Seat", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto>(Seat)));
                __builder.AddComponentParameter(86, "WorkerId", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(rec.WorkerId)));
                __builder.AddComponentParameter(87, "WorkerName", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(rec.Name)));
                __builder.AddComponentParameter(88, "TurnDown", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(rec.TurnDown)));
                __builder.AddComponentParameter(89, "Centre", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto>(Centre)));
                __builder.AddComponentParameter(90, "OnChanged", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, RecordedAsync))));
                __builder.AddComponentParameter(91, "OnBack", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Back))));
                __builder.AddComponentParameter(92, "OnRefused", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnRefused))));
                __builder.CloseComponent();
            }
            else
            {
                // Offers receive the shared At clock and the same CanChange used by the other
                // children, so every part of the panel agrees on permission and time.
                __builder.OpenComponent<EvtaRel.UI.Appointments.CoverTab.CoverOffers>(93);
                __builder.AddComponentParameter(94, "Seat", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto>(Seat)));
                __builder.AddComponentParameter(95, "Offers", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptOfferDto>>((System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptOfferDto>)(c.Offers))));
                __builder.AddComponentParameter(96, "Now", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.DateTime>(At)));
                __builder.AddComponentParameter(97, "CanChange", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(CanChange)));
                __builder.AddComponentParameter(98, "OnChanged", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnChanged))));
                __builder.AddComponentParameter(99, "OnRefused", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnRefused))));
                __builder.CloseComponent();
                __builder.AddMarkupContent(100, "\r\n        ");
                // OnRecord and OnTurnDown open the reply form for that worker through Record and
                // TurnDown, with the turn-down flag false and true respectively.
                __builder.OpenComponent<EvtaRel.UI.Appointments.CoverTab.CoverCandidates>(101);
                __builder.AddComponentParameter(102, "Seat", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto>(Seat)));
                __builder.AddComponentParameter(103, "Candidates", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptCoverCandidatesDto>(c)));
                __builder.AddComponentParameter(104, "Centre", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto>(Centre)));
                __builder.AddComponentParameter(105, "Now", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.DateTime>(At)));
                __builder.AddComponentParameter(106, "CanChange", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(CanChange)));
                __builder.AddComponentParameter(107, "OnChanged", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnChanged))));
                __builder.AddComponentParameter(108, "OnRecord", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Record))));
                __builder.AddComponentParameter(109, "OnTurnDown", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, TurnDown))));
                __builder.AddComponentParameter(110, "OnRefused", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnRefused))));
                __builder.CloseComponent();
                // The not-free section is left out entirely when the list is empty, so its heading
                // id exists only when at least one worker is listed.
                if (c.NotFree.Count > 0)
                {
                    __builder.OpenElement(111, "section");
                    __builder.AddAttribute(112, "class", "acv-sec");
                    __builder.AddAttribute(113, "aria-labelledby", "acv-nf-head");
                    __builder.OpenElement(114, "div");
                    __builder.AddAttribute(115, "class", "acv-sh");
                    __builder.OpenElement(116, "span");
                    __builder.AddAttribute(117, "class", "acv-stt");
                    // Like the title, this heading is focusable from code through tabindex -1.
                    __builder.AddAttribute(118, "id", "acv-nf-head");
                    __builder.AddAttribute(119, "tabindex", "-1");
                    __builder.AddContent(120, "Not free");
                    __builder.CloseElement();
                    __builder.OpenElement(121, "span");
                    __builder.AddAttribute(122, "class", "acv-k");
                    __builder.AddContent(123, c.NotFree.Count);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    foreach (var n in c.NotFree)
                    {
                        // A row gets data-act and a record button only when the viewer may change
                        // cover and CoverBoard.Declined returns true for that worker against the
                        // current offers.
                        bool offered = CanChange
                            && CoverBoard.Declined(n.WorkerId, c.Offers);
                        __builder.OpenElement(124, "div");
                        __builder.AddAttribute(125, "class", "acv-nf");
                        __builder.AddAttribute(126, "data-act", offered ? "1" : null);
                        __builder.OpenElement(127, "span");
                        __builder.AddContent(128, n.Name);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(129, "\r\n                        ");
                        __builder.OpenElement(130, "span");
                        __builder.AddAttribute(131, "class", "acv-k");
                        __builder.AddContent(132, n.Reason);
                        __builder.CloseElement();
                        if (offered)
                        {
                            __builder.OpenElement(133, "button");
                            __builder.AddAttribute(134, "type", "button");
                            __builder.AddAttribute(135, "class", "acv-btn");
                            // This id comes from CoverIds.Record, the same id that Back and
                            // RecordedAsync put first or second in their focus lists, so focus can
                            // return to this row.
                            __builder.AddAttribute(136, "id", CoverIds.Record(n.WorkerId));
                            __builder.AddAttribute(137, "aria-label", "Record what they said: " + (n.Name));
                            // Each foreach iteration has its own n, so every button records the
                            // worker of its own row.
                            __builder.AddAttribute(138, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Record(n.WorkerId)));
                            __builder.AddContent(139, "Record what they said");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(140, "\r\n\r\n");
            __builder.OpenElement(141, "div");
            __builder.AddAttribute(142, "class", "acv-dfoot");
            // Read into locals once, so the notes and buttons below use the same Bulk and Waiting
            // values within one render.
            string? wasWhose = Raldalio.Client.Appointments.CoverBoard.WasWhose(Seat);
            Raldalio.Client.Appointments.CoverBoard.Bulk? bulk = Bulk;
            string? waiting = Waiting;
            // role alert together with tabindex -1 lets the refusal be announced and also used as
            // a focus target after a failed write.
            if (_problem is { } foot)
            {
                __builder.OpenElement(143, "div");
                __builder.AddAttribute(144, "class", "acv-problem");
                __builder.AddAttribute(145, "role", "alert");
                __builder.AddAttribute(146, "id", "acv-foot-problem");
                __builder.AddAttribute(147, "tabindex", "-1");
                __builder.AddContent(148, foot);
                __builder.CloseElement();
            }
            // The notes row is rendered only when there is a previous owner, a give action, or a
            // waiting person to mention.
            if (wasWhose is not null || (bulk is not null && bulk.Give) || waiting is not null)
            {
                __builder.OpenElement(149, "div");
                __builder.AddAttribute(150, "class", "acv-fnotes");
                if (wasWhose is not null)
                {
                    __builder.OpenElement(151, "span");
                    __builder.AddAttribute(152, "class", "acv-k");
                    __builder.AddContent(153, wasWhose);
                    __builder.CloseElement();
                }
                // The notify note appears only when the bulk action gives the seat to one person,
                // not when it offers the seat to several.
                if (bulk is not null && bulk.Give)
                {
                    __builder.OpenComponent<EvtaRel.UI.Appointments.NotifyNote>(154);
                    __builder.AddComponentParameter(155, "Centre", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto>(Centre)));
                    __builder.CloseComponent();
                }
                if (waiting is not null)
                {
                    __builder.OpenElement(156, "span");
                    __builder.AddAttribute(157, "class", "acv-k");
                    __builder.AddContent(158, waiting);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(159, "div");
            __builder.AddAttribute(160, "class", "acv-facts");
            __builder.OpenElement(161, "button");
            __builder.AddAttribute(162, "type", "button");
            __builder.AddAttribute(163, "class", "acv-btn");
            __builder.AddAttribute(164, "data-key", Seat.Key);
            // Opening the shift is always offered, whatever the viewer's permission and whether or
            // not candidates have loaded.
            __builder.AddAttribute(165, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenVisitAsync));
            __builder.AddContent(166, "Open the shift");
            __builder.CloseElement();
            // The bulk button needs Bulk to be non-null, which requires change permission, no
            // reply form open, loaded candidates and a result from BulkOf; its id acv-bulk is the
            // first focus target after a successful write.
            if (bulk is not null)
            {
                __builder.OpenElement(167, "button");
                __builder.AddAttribute(168, "type", "button");
                __builder.AddAttribute(169, "class", "acv-btn");
                __builder.AddAttribute(170, "data-t", "fill");
                __builder.AddAttribute(171, "id", "acv-bulk");
                __builder.AddAttribute(172, "aria-disabled", _busy ? "true" : null);
                // The lambda captures this render's bulk, so a click acts on the action the
                // staffer saw, not on one recomputed at click time.
                __builder.AddAttribute(173, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => BulkAsync(bulk)));
                __builder.AddContent(174, bulk.Label);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
    }

    /// <summary>
    /// Compares by reference, so a parent re-render that passes the same Candidates object changes
    /// nothing. Example: after a successful offer, _focusOnData is true; if the parent passes null
    /// while reloading, _seen becomes null but the move stays pending; when a new object arrives,
    /// _focusNow is set and the next render moves focus.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (ReferenceEquals(Candidates, _seen)) return;

        _seen = Candidates;
        if (_focusOnData && Candidates is not null)
        {
            _focusOnData = false;
            _focusNow = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Done after rendering, so the elements the ids name are on the page.
        if (!_focusNow || _focusIds is not { } ids)
            return;

        // Cleared before awaiting, so each queued focus request is used only once, even if another
        // render finishes during the JavaScript call.
        _focusNow = false;
        // Built on the injected IJSRuntime the first time focus is actually moved.
        _focus ??= new CoverFocus(Js);
        await _focus.FirstAsync(_focusOnlyIfLost, ids);
    }

    /// <param name="onData">Wait for the next data load rather than focusing now.</param>
    /// <param name="onlyIfLost">Steal focus only from a staffer who is reading nothing.</param>
    void FocusLater(bool onData, bool onlyIfLost, params string[] ids)
    {
        // Only records the request; each call replaces any earlier pending one, and the move
        // happens after a later render.
        _focusIds = ids;
        _focusOnlyIfLost = onlyIfLost;
        _focusOnData = onData;
        // An immediate request is released by the render that follows the current event handler; a
        // deferred one waits for OnParametersSet.
        _focusNow = !onData;
    }

    Task OpenVisitAsync() =>
        OnSlide.InvokeAsync(new VisitSlide(Seat.Key, null, VisitStart.None, null));

    /// <summary>
    /// Record and TurnDown differ only in the flag they pass to Open, which the form receives as
    /// TurnDown.
    /// </summary>
    void Record(int workerId) => Open(workerId, false);
    void TurnDown(int workerId) => Open(workerId, true);

    void Open(int workerId, bool turnDown)
    {
        // Finds the name in candidates first, then not-free, then offers, and the first match
        // wins; with no candidates loaded, or no match anywhere, no form opens.
        var name = Candidates?.Candidates.FirstOrDefault(c => c.WorkerId == workerId)?.Name
            ?? Candidates?.NotFree.FirstOrDefault(n => n.WorkerId == workerId)?.Name
                ?? Candidates?.Offers.FirstOrDefault(o => o.WorkerId == workerId)?.Name;
        if (name is null) return;

        // Clears any stale footer refusal; setting _recording also turns Bulk and Waiting to null,
        // which hides the bulk button and the waiting note while the form is open.
        _problem = null;
        _recording = (workerId, name, turnDown);
    }

    /// <summary>
    /// Backs out of the form. Focus goes to the control the person is back on
    /// and to the seat itself: Blazor carries nothing across the swap, and a
    /// screen reader pointed at a removed control says nothing at all.
    /// </summary>
    void Back()
    {
        // Does nothing if no form is open, so a repeated back call cannot queue focus twice.
        if (_recording is not { } rec) return;
        _recording = null;

        // Focus is moved at once because the lists return without a reload. It targets the button
        // the staffer came from (turn-down or record), then the record button, then the candidates
        // heading, then the title.
        FocusLater(false, false,
            rec.TurnDown ? CoverIds.TurnDown(rec.WorkerId) : CoverIds.Record(rec.WorkerId),
            CoverIds.Record(rec.WorkerId), "acv-cands-head", "acv-seat-title");
    }

    /// <summary>
    /// Called after their reply is saved, not when the form closes. The
    /// caller reloads on that call, so focus waits for the new data: focus
    /// aimed at an element that does not yet exist goes to nothing, and a
    /// reader then announces nothing.
    /// </summary>
    async Task RecordedAsync()
    {
        // Same guard as Back: a second save notice after the form has closed is ignored.
        if (_recording is not { } rec) return;
        _recording = null;

        // Queued before OnChanged is raised, so the pending flag is already set if the parent
        // supplies new candidates during that call.
        FocusLater(true, false, CoverIds.Record(rec.WorkerId), CoverIds.Act(rec.WorkerId), "acv-cands-head", "acv-seat-title");
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Sends the seat to everyone who is free, or gives it when one person
    /// is. A refusal is shown in the footer and reported upwards.
    /// </summary>
    async Task BulkAsync(CoverBoard.Bulk bulk)
    {
        // A second click while a write is running returns here without touching _problem.
        if (_busy) return;
        _busy = true;
        _problem = null;

        try
        {
            // A give sends only WorkerIds[0]; an offer sends the whole list. Both carry the
            // Seat.Version this panel rendered.
            string? problem = bulk.Give
                ? (await Api.GiveSeatAsync(new ApptGiveRequest
                {
                    Key = Seat.Key,
                    Version = Seat.Version,
                    WorkerId = bulk.WorkerIds[0]
                })).Problem
                : (await Api.OfferSeatAsync(new ApptOfferRequest
                {
                    Key = Seat.Key,
                    Version = Seat.Version,
                    WorkerIds = bulk.WorkerIds.ToList()
                })).Problem;

            // On success, focus waits for the reload and is taken only from a staffer who has lost
            // it; the parent is then asked to reload.
            if (problem is null)
            {
                FocusLater(true, true, "acv-bulk", "acv-offers-head", "acv-seat-title");
                await OnChanged.InvokeAsync();
                return;
            }

            // A refusal is both kept for the footer and reported through OnRefused, and focus goes
            // at once to the footer message.
            _problem = problem;
            await OnRefused.InvokeAsync(problem);
            FocusLater(false, true, "acv-foot-problem", "acv-seat-title");
        }
        catch (Exception ex)
        {
            // An exception is shown in the footer like a refusal, but OnRefused is not raised for
            // it.
            _problem = ex.ToUserMessage();
            FocusLater(false, true, "acv-foot-problem", "acv-seat-title");
        }
        finally
        {
            // Runs on every path, including the early return after success, so the bulk button is
            // never left marked busy.
            _busy = false;
        }
    }

    /// <summary>
    /// Only releases the CoverFocus helper, and only if a focus move ever created it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_focus is not null) await _focus.DisposeAsync();
    }

    /// <summary>
    /// Used only to build the CoverFocus helper.
    /// </summary>
    [Inject] IJSRuntime Js { get; set; } = default!;
    /// <summary>
    /// Used only by BulkAsync, for the give and offer writes.
    /// </summary>
    [Inject] IRaldalioApiClient Api { get; set; } = default!;
}
