/*
 * A Blazor drawer component that books a new shift, or edits, covers and repeats one that is
 * already booked. Setting the Request parameter opens it: OpenAsync resets state, loads choices,
 * permissions, any draft and any usual type in parallel, then builds _booking, which the child
 * form sections change in place before calling ChangedAsync. ChangedAsync normalises the booking,
 * publishes a draft through OnDraft and schedules a debounced server check, and the result held in
 * _check decides what the form shows and whether Save is offered. The counters _serial, _seq and
 * _suggestSeq let late replies be dropped once a newer open, check or suggestion has started.
 * Closing with unsaved edits goes through a discard prompt held in _asking and _afterDiscard.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>The booking drawer: books a new shift, or edits, covers and repeats one that is booked.</summary>
public partial class AppointmentDrawer : ComponentBase, IAsyncDisposable
{
    private ElementReference _panel;
    private ElementReference _body;
    private KeyboardLanding? _landing;
    private IJSObjectReference? _js;
    private IJSObjectReference? _tabHold;
    /// <summary>
    /// Registered once with the cascading Freshness tracker on the first open; its callback reloads
    /// the choices and re-renders. It is disposed and cleared when the drawer closes.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Registration handle returned by Editors.Track in OnInitialized; released in DisposeAsync.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// Debounce token for the delayed check. Every ScheduleCheck cancels the previous one, and
    /// Reset and DisposeAsync cancel it too, so only the latest pending check runs.
    /// </summary>
    private CancellationTokenSource? _wait;
    /// <summary>
    /// The last Request seen. OnParametersSetAsync compares it by reference, so a parent re-render
    /// with the same request object does not reopen the drawer.
    /// </summary>
    private BookSlide? _for;
    /// <summary>
    /// Raised by each open and each close. Async work captures it and drops its result when it has
    /// changed. It is also the render key of the body, so each open rebuilds the body's child
    /// components.
    /// </summary>
    private int _serial;
    /// <summary>
    /// Raised by each check; only the reply to the newest check is applied.
    /// </summary>
    private int _seq;
    /// <summary>
    /// Raised by each suggestion request and by closing the suggestions, so a late suggestion reply
    /// is dropped.
    /// </summary>
    private int _suggestSeq;
    private BookWho? _who;
    private ApptBookRequest? _booking;
    /// <summary>
    /// A clone of the booking as it was first set up. KeptRows, SwapsWorker, OffWorker, the
    /// worker-only save path and ScopeAsync's recurrence reset all compare against it.
    /// </summary>
    private ApptBookRequest? _opened;
    /// <summary>
    /// The date of the booking's FromDate, or of its Start, at open. It is used as the date of the
    /// "from" scope.
    /// </summary>
    private DateTime _visitDay;
    private ApptBookDraftDto? _draft;
    private ApptBookChoicesDto? _choices;
    private bool _internalNotes;
    private HouseBookSeed? _house;
    /// <summary>
    /// True only for an existing booking whose kind is done at a house; KindsOffered then limits
    /// the kinds to at-house ones.
    /// </summary>
    private bool _atHouse;
    private ApptBookCheckDto? _check;
    private string? _failure;
    private string? _problem;
    private string? _checkFailure;
    private bool _staffOnly;
    private bool _saving;
    private bool _asking;
    private bool _askedShown;
    /// <summary>
    /// Set when DetailWrites.IsStale judges a save problem stale; it shows the "Read it again"
    /// button, which reopens the same seed.
    /// </summary>
    private bool _stale;
    private bool _suggestOpen;
    private bool _suggestBusy;
    /// <summary>
    /// Set on each open and cleared by OnAfterRenderAsync once focus has been placed.
    /// </summary>
    private bool _focusPending;
    /// <summary>
    /// Set for a new booking that was given no end but has a staffed row. After the first check,
    /// FitClickAsync may pull the end in, and any change clears the flag.
    /// </summary>
    private bool _fitting;
    private bool _checking;
    /// <summary>
    /// Whether the kind was supervision at the last change, so ChangedAsync sets up the supervision
    /// rows only when the booking switches into supervision.
    /// </summary>
    private bool _wasSupervision;
    private bool _startGroup;
    /// <summary>
    /// The kind in use before SupervisionAsync switched to supervision; LeaveSupervisionAsync
    /// restores it if that kind still exists.
    /// </summary>
    private int _kindBeforeSupervision;
    /// <summary>
    /// Place chosen by DrawerPlace.StaffOnlyPlace when the booking went staff only. It is kept only
    /// while the booking still uses that place.
    /// </summary>
    private int? _givenOffice;
    /// <summary>
    /// The place id and address in use before the switch to supervision; LeaveSupervisionAsync puts
    /// them back.
    /// </summary>
    private (int? PlaceId, string? Address) _placeBeforeSupervision;
    /// <summary>
    /// What to run if the user confirms the discard prompt: either a close or a move back to the
    /// visit.
    /// </summary>
    private Func<Task>? _afterDiscard;
    /// <summary>
    /// The client whose usual type has been looked up, so ChangedAsync does not look up the same
    /// client again.
    /// </summary>
    private int _usualFor;
    /// <summary>
    /// The kind taken from the usual type. When the kind moves away from it, the note in _kindNote
    /// is dropped.
    /// </summary>
    private int _usualKind;
    private string? _kindNote;
    private string? _suggestedFor;
    /// <summary>
    /// The last draft sent through OnDraft, or null, so EmitDraftAsync sends only when the draft
    /// differs.
    /// </summary>
    private RosterDraft? _sentDraft;
    private OffReason? _offReason;
    private DateTime? _afterTravelStart;
    /// <summary>
    /// Form fingerprint taken at open, after fitting or after-travel moves, after a save and on
    /// discard. HoldsTyping compares the live form with it to decide whether edits are unsaved.
    /// </summary>
    private string _openedAs = "";
    private List<ApptPlaceChoiceDto> _offices = new();
    /// <summary>
    /// Default length for a new booking. OpenAsync replaces it from the PersonalPreferences service
    /// when that service is registered and gives a value.
    /// </summary>
    private TimeSpan _clickLength = ClickLength.Of(120);
    private IReadOnlyList<ApptSuggestedStaffDto> _suggested = Array.Empty<ApptSuggestedStaffDto>();

    [Parameter]
    public BookSlide? Request { get; set; }

    [Parameter]
    [EditorRequired]
    public ApptCentreDto Centre { get; set; } = default!;

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback<ApptBookResultDto> OnSaved { get; set; }

    [Parameter]
    public EventCallback<RosterDraft> OnDraft { get; set; }

    [Parameter]
    public EventCallback<RosterSlide> OnSlide { get; set; }

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    [Inject]
    private IServiceProvider ServiceProvider { get; set; } = default!;

    [Inject]
    private EditorRegistry Editors { get; set; } = default!;

    [Inject]
    private IJSRuntime Js { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        // The outer wrapper is always rendered, and data-open reflects whether a Request is set.
        // data-confirm shows whether the discard prompt is up.
        builder.AddAttribute(2, "data-open", Request is null ? "0" : "1");
        builder.AddAttribute(3, "data-confirm", _asking ? "1" : "0");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dscrim");
        // Clicking the scrim goes through RequestCloseAsync, so unsaved edits raise the discard
        // prompt instead of closing.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");
        builder.OpenElement(8, "aside");
        builder.AddAttribute(9, "class", "drw abk-drw");
        builder.AddAttribute(10, "data-tour", "roster-book");
        builder.AddAttribute(11, "data-wide", "1");
        builder.AddAttribute(12, "role", "dialog");
        builder.AddAttribute(13, "aria-modal", "true");
        builder.AddAttribute(14, "aria-label", DialogName);
        builder.AddAttribute(15, "tabindex", "-1");
        // With no Request the aside stays in the tree but is inert and has no panel content.
        builder.AddAttribute(16, "inert", Request is null);
        builder.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PanelKeyAsync));
        // The captured panel is what the JS module holds tab focus inside, and it takes focus
        // after opening.
        builder.AddElementReferenceCapture(18, value => _panel = value);
        if (Request is not null)
        {
            BuildPanel(builder);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildPanel(RenderTreeBuilder builder)
    {
        // The loading overlay is added on top while a check runs; the form below it is still
        // rendered.
        if (_checking)
        {
            builder.OpenComponent<DsStateLoading>(19);
            builder.AddComponentParameter(20, "Variant", "over");
            builder.AddComponentParameter(21, "Label", "Checking the roster");
            builder.CloseComponent();
        }

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "dhead");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "dhead-t");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "dhead-k");
        builder.AddContent(28, Eyebrow);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n                    ");
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "dhead-n");
        builder.AddContent(32, Title);
        builder.CloseElement();
        if (_booking is { } heading)
        {
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "dhead-s");
            builder.AddContent(35, DrawerTimes.Sub(heading.Start, heading.End));
            builder.CloseElement();
        }
        builder.OpenComponent<DsRecordId>(36);
        builder.AddComponentParameter(37, "Kind", "Shift");
        var key = _booking?.Key;
        // Only keys that start with 's' give a record id, with that first character dropped, so
        // "s42" shows as "42". Any other key, or a new booking, gives null.
        builder.AddComponentParameter(38, "Id", key != null && key.StartsWith('s') ? key.Substring(1) : null);
        builder.AddComponentParameter(39, "Label", _booking is { } labelled ? FeedbackBugForm.ShiftLabel(Title, labelled.Start, labelled.End) : null);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n                ");
        builder.OpenElement(41, "button");
        builder.AddAttribute(42, "type", "button");
        builder.AddAttribute(43, "class", "dhead-x");
        builder.AddAttribute(44, "aria-label", "Close");
        builder.AddAttribute(45, "title", "Close");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
        builder.AddMarkupContent(47, "✕");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "dbody abk");
        builder.AddAttribute(50, "data-tour", "roster-book-body");
        builder.AddAttribute(51, "data-flow", _booking is null ? null : TrailFlow);
        // Keyed by _serial, so opening a different booking gives a fresh body subtree and no child
        // section keeps state from the last one.
        builder.SetKey(_serial);
        builder.AddElementReferenceCapture(52, value => _body = value);
        // An open failure wins over everything. Until a booking is loaded a spinner shows, and
        // only then the scope and form sections.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(53);
            builder.AddComponentParameter(54, "Title", "That shift did not open");
            builder.AddComponentParameter(55, "Message", failure);
            builder.CloseComponent();
        }
        else if (_booking is not { } booking)
        {
            builder.OpenComponent<DsStateLoading>(56);
            builder.AddComponentParameter(57, "Label", "Loading the shift");
            builder.CloseComponent();
        }
        else
        {
            BuildScope(builder, booking);
            BuildForm(builder, booking);
        }
        builder.CloseElement();

        BuildFoot(builder);
    }

    private void BuildScope(RenderTreeBuilder builder, ApptBookRequest booking)
    {
        // Only existing bookings get a scope row. A leave-cover draft takes precedence over the
        // plain series row.
        if (_draft?.LeaveCover is { } cover && !IsNew)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "abk-fr");
            builder.AddAttribute(60, "data-tour", "roster-cover-leave");
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "abk-k");
            builder.AddContent(63, DrawerLeaveCover.OnLeave(cover));
            builder.CloseElement();
            // The question is asked only when DrawerLeaveCover.Asks says the cover can reach more
            // than this shift.
            if (DrawerLeaveCover.Asks(cover))
            {
                builder.AddMarkupContent(64, "<span class=\"abk-k\" id=\"abk-cover\">What are you covering?</span>\r\n                                ");
                builder.OpenComponent<DsSegment>(65);
                builder.AddComponentParameter(66, "Options", new DsSegment.Option[]
                {
                    new DsSegment.Option("this", DrawerLeaveCover.OnlyThis(cover), null, null, false),
                    new DsSegment.Option("through", DrawerLeaveCover.Every(cover), null, null, false),
                });
                builder.AddComponentParameter(67, "Value", booking.Scope == ApptEditScope.Through ? "through" : "this");
                builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    (string v) => ScopeAsync(v == "through" ? ApptEditScope.Through : ApptEditScope.This)));
                builder.AddComponentParameter(69, "Fill", true);
                builder.AddComponentParameter(70, "LabelledBy", "abk-cover");
                builder.CloseComponent();
                // The list of covered shifts appears only for the "through" scope and only once a
                // check has returned at least one. Otherwise a count from DrawerLeaveCover is
                // shown.
                if (booking.Scope == ApptEditScope.Through && _check?.Covers is { Count: > 0 } covers)
                {
                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "abk-chk");
                    builder.AddAttribute(73, "aria-label", "The shifts covered");
                    foreach (var occurrence in covers)
                    {
                        builder.OpenElement(74, "div");
                        builder.AddAttribute(75, "class", "abk-ck");
                        // A covered shift with no note is marked ok; one with a note is marked
                        // warn, and its note is shown as a shift that stays open.
                        builder.AddAttribute(76, "data-t", occurrence.Note == null ? "ok" : "warn");
                        builder.OpenElement(77, "span");
                        builder.AddContent(78, occurrence.Date.ToString("ddd d MMM", RosterView.En));
                        builder.CloseElement();
                        builder.AddMarkupContent(79, "\r\n                                                ");
                        builder.OpenElement(80, "span");
                        builder.AddContent(81, SeriesRules.Span(occurrence.Start, occurrence.End)
                            + (occurrence.Note is { } note ? " · " + DrawerLeaveCover.StaysOpen(note) : ""));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(82, "span");
                    builder.AddAttribute(83, "class", "abk-k");
                    builder.AddContent(84, DrawerLeaveCover.Count(cover));
                    builder.CloseElement();
                }
                if (booking.Scope == ApptEditScope.Through)
                {
                    builder.OpenElement(85, "span");
                    builder.AddAttribute(86, "class", "abk-k");
                    builder.AddContent(87, DrawerLeaveCover.After(cover));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        else if (_draft is { IsSeries: true } draft && !IsNew)
        {
            // A non-null FromWhy disables the "from" option (the option's last argument) and is
            // shown beneath as the reason.
            var fromWhy = FromWhy;
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "abk-fr");
            builder.AddMarkupContent(90, "<span class=\"abk-k\" id=\"abk-scope\">Change</span>\r\n                            ");
            builder.OpenComponent<DsSegment>(91);
            builder.AddComponentParameter(92, "Options", new DsSegment.Option[]
            {
                new DsSegment.Option("this", "This shift", null, null, false),
                new DsSegment.Option("from", DrawerBooking.FromWords(_visitDay), null, fromWhy, fromWhy != null),
            });
            // Any scope other than From or This, such as Through, leaves neither option selected.
            builder.AddComponentParameter(93, "Value",
                booking.Scope == ApptEditScope.From ? "from" : booking.Scope == ApptEditScope.This ? "this" : null);
            builder.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<string>(this,
                (string v) => ScopeAsync(v == "from" ? ApptEditScope.From : ApptEditScope.This)));
            builder.AddComponentParameter(95, "Fill", true);
            builder.AddComponentParameter(96, "LabelledBy", "abk-scope");
            builder.AddComponentParameter(97, "DescribedBy", fromWhy == null ? null : "abk-scope-why");
            builder.CloseComponent();
            if (fromWhy != null)
            {
                builder.OpenElement(98, "span");
                builder.AddAttribute(99, "class", "abk-k");
                builder.AddAttribute(100, "id", "abk-scope-why");
                builder.AddContent(101, DrawerBooking.FromWords(_visitDay) + ": " + fromWhy + ".");
                builder.CloseElement();
            }
            if (draft.Repeats is { Length: > 0 } repeats)
            {
                builder.OpenElement(102, "span");
                builder.AddAttribute(103, "class", "abk-k");
                builder.AddContent(104, repeats);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    private void BuildForm(RenderTreeBuilder builder, ApptBookRequest booking)
    {
        // A problem from the check replaces the whole form, and the method returns before any
        // section is rendered.
        if (_check?.Problem is { } problem)
        {
            builder.OpenElement(105, "p");
            builder.AddAttribute(106, "class", "dnote");
            builder.AddAttribute(107, "data-tone", "bad");
            builder.AddAttribute(108, "role", "alert");
            builder.AddContent(109, problem);
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<BookInstead>(110);
        builder.AddComponentParameter(111, "Booking", booking);
        builder.AddComponentParameter(112, "Check", _check);
        // Sent is true when the seed itself carried a key for the shift this one books instead of.
        builder.AddComponentParameter(113, "Sent", Request?.Seed.InsteadOfKey != null);
        builder.AddComponentParameter(114, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
        builder.CloseComponent();

        // A supervision kind swaps the usual staff section for the supervision one, which can
        // leave supervision through LeaveSupervisionAsync.
        if (IsSupervision)
        {
            builder.OpenComponent<BookSupervisionWho>(115);
            builder.AddComponentParameter(116, "Booking", booking);
            builder.AddComponentParameter(117, "Choices", _choices);
            builder.AddComponentParameter(118, "Check", _check);
            builder.AddComponentParameter(119, "IsNew", IsNew);
            builder.AddComponentParameter(120, "OnLeave", EventCallback.Factory.Create<bool>(this, LeaveSupervisionAsync));
            builder.AddComponentParameter(121, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<BookWho>(122);
            builder.AddComponentParameter(123, "Booking", booking);
            builder.AddComponentParameter(124, "Choices", _choices);
            builder.AddComponentParameter(125, "Check", _check);
            builder.AddComponentParameter(126, "IsNew", IsNew);
            builder.AddComponentParameter(127, "Suggest", Centre.Viewer.CanChange);
            builder.AddComponentParameter(128, "KeptRows", KeptRows);
            builder.AddComponentParameter(129, "SwapsWorker", SwapsWorker);
            builder.AddComponentParameter(130, "StaffOnly", _staffOnly);
            builder.AddComponentParameter(131, "StaffOnlyChanged", EventCallback.Factory.Create<bool>(this, StaffOnlyAsync));
            builder.AddComponentParameter(132, "HomeType", Kind is { DoneAtHome: true, AtHouse: false });
            builder.AddComponentParameter(133, "FromHouse", _house is not null);
            builder.AddComponentParameter(134, "Teaser", Teaser);
            builder.AddComponentParameter(135, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.AddComponentParameter(136, "OnSuggest", EventCallback.Factory.Create(this, SuggestAsync));
            builder.AddComponentParameter(137, "OffersSupervision", OffersSupervision);
            builder.AddComponentParameter(138, "OnSupervision", EventCallback.Factory.Create(this, SupervisionAsync));
            builder.AddComponentParameter(139, "StartAsGroup", _startGroup);
            builder.AddComponentParameter(140, "OffersBlockOut", OffersBlockOut);
            builder.AddComponentParameter(141, "OnBlockOut", EventCallback.Factory.Create(this, BlockOutAsync));
            // The reference is kept so SuggestAsync can close this section's open lists before
            // showing suggestions.
            builder.AddComponentReferenceCapture(142, value => _who = (BookWho)value);
            builder.CloseComponent();
            // The reason picker appears only while OffWorker names a worker who has been taken off
            // this shift.
            if (OffWorker is int off)
            {
                builder.OpenComponent<BookOffReason>(143);
                builder.AddComponentParameter(144, "Name", StaffName(off));
                builder.AddComponentParameter(145, "OffersSick", Centre.Viewer.CanOffSick);
                builder.AddComponentParameter(146, "Value", _offReason);
                builder.AddComponentParameter(147, "ValueChanged", EventCallback.Factory.Create<OffReason?>(this, OffReasonAsync));
                builder.CloseComponent();
            }
        }

        // Per-resident times are shown only for at-house kinds with clients and not staff only.
        // The resident list is passed only when opened from a house, where choices were narrowed
        // to its residents.
        if (Kind is { AtHouse: true } && booking.Clients.Count > 0 && !_staffOnly)
        {
            builder.OpenComponent<BookResidentTime>(148);
            builder.AddComponentParameter(149, "Booking", booking);
            builder.AddComponentParameter(150, "StepMinutes", LengthStep);
            builder.AddComponentParameter(151, "Kinds", (IReadOnlyList<ApptKindDto>)Centre.Kinds);
            builder.AddComponentParameter(152, "Types", (IReadOnlyList<ApptClientShiftTypeDto>)Centre.ClientShiftTypes);
            // _offices holds the offices as loaded, before NarrowToHouse replaced choices.Offices
            // with the house's places.
            builder.AddComponentParameter(153, "Residents", _house is not null ? _choices?.Clients : null);
            builder.AddComponentParameter(154, "Choices", _choices);
            builder.AddComponentParameter(155, "Offices", (IReadOnlyList<ApptPlaceChoiceDto>)_offices);
            builder.AddComponentParameter(156, "ClientName", new Func<int, string>(ClientName));
            builder.AddComponentParameter(157, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.CloseComponent();
        }

        builder.OpenComponent<BookWhat>(158);
        builder.AddComponentParameter(159, "Booking", booking);
        builder.AddComponentParameter(160, "Kinds", KindsOffered);
        builder.AddComponentParameter(161, "StaffOnly", _staffOnly);
        builder.AddComponentParameter(162, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
        builder.AddComponentParameter(163, "Note", _kindNote);
        builder.AddComponentParameter(164, "InternalNotes", _internalNotes);
        builder.CloseComponent();
        builder.AddMarkupContent(165, "\r\n                        ");
        builder.OpenComponent<BookWhere>(166);
        builder.AddComponentParameter(167, "Booking", booking);
        builder.AddComponentParameter(168, "Choices", _choices);
        builder.AddComponentParameter(169, "Draft", _draft);
        builder.AddComponentParameter(170, "StaffOnly", _staffOnly);
        builder.AddComponentParameter(171, "AtHouse", Kind is { AtHouse: true });
        builder.AddComponentParameter(172, "OfficeType", Kind is { StartsAtOffice: true });
        builder.AddComponentParameter(173, "HomeType", Kind is { DoneAtHome: true });
        builder.AddComponentParameter(174, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(175, "\r\n                        ");
        builder.OpenComponent<BookWhen>(176);
        builder.AddComponentParameter(177, "Booking", booking);
        builder.AddComponentParameter(178, "Check", _check);
        builder.AddComponentParameter(179, "Settings", Centre.Settings);
        builder.AddComponentParameter(180, "IsNew", IsNew);
        builder.AddComponentParameter(181, "Kind", Kind);
        builder.AddComponentParameter(182, "OffersTest", OffersTest);
        builder.AddComponentParameter(183, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
        builder.AddComponentParameter(184, "MayRepeat", _draft?.MayRepeat ?? false);
        builder.CloseComponent();

        // Billing appears only when BillingApplies holds. When the kind is unknown, both Billable
        // and Paid are passed as true.
        if (BillingApplies(booking))
        {
            builder.OpenComponent<BookBilling>(185);
            builder.AddComponentParameter(186, "Booking", booking);
            builder.AddComponentParameter(187, "Check", _check);
            builder.AddComponentParameter(188, "Settings", Centre.Settings);
            builder.AddComponentParameter(189, "Billable", Kind?.Billable ?? true);
            builder.AddComponentParameter(190, "Paid", Kind?.Paid ?? true);
            builder.AddComponentParameter(191, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
            builder.CloseComponent();
        }

        builder.OpenComponent<BookChecks>(192);
        builder.AddComponentParameter(193, "Booking", booking);
        builder.AddComponentParameter(194, "Check", _check);
        builder.AddComponentParameter(195, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
        builder.AddComponentParameter(196, "Suggest", Centre.Viewer.CanChange && !IsSupervision);
        builder.AddComponentParameter(197, "OnSuggest", EventCallback.Factory.Create(this, SuggestAsync));
        builder.CloseComponent();

        // A failed check or refresh is shown as a warning under the form; the last good check
        // result stays in use.
        if (_checkFailure is { } checkFailure)
        {
            builder.OpenElement(198, "p");
            builder.AddAttribute(199, "class", "dnote");
            builder.AddAttribute(200, "data-tone", "warn");
            builder.AddAttribute(201, "role", "status");
            builder.AddContent(202, "The checks did not run: ");
            builder.AddContent(203, checkFailure);
            builder.CloseElement();
        }
    }

    private void BuildFoot(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(204, "\r\n            ");
        builder.OpenElement(205, "div");
        builder.AddAttribute(206, "class", "dfoot");
        if (_problem is { } problem)
        {
            builder.OpenElement(207, "p");
            builder.AddAttribute(208, "class", "dnote");
            builder.AddAttribute(209, "data-tone", "bad");
            builder.AddAttribute(210, "role", "alert");
            builder.AddContent(211, problem);
            builder.CloseElement();
        }
        if (_stale)
        {
            builder.OpenElement(212, "div");
            builder.AddAttribute(213, "class", "dfoot-row");
            builder.OpenElement(214, "button");
            builder.AddAttribute(215, "type", "button");
            builder.AddAttribute(216, "class", "dcancel");
            builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadAgainAsync));
            builder.AddContent(218, "Read it again");
            builder.CloseElement();
            builder.CloseElement();
        }
        if (_booking is { } quiet)
        {
            builder.OpenComponent<NoNoticeTick>(219);
            builder.AddComponentParameter(220, "Show", Centre.Viewer.CanChange);
            builder.AddComponentParameter(221, "Value", quiet.NoNotice);
            // The tick writes straight into the booking without ChangedAsync, so no new check or
            // draft follows from it.
            builder.AddComponentParameter(222, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool v) => quiet.NoNotice = v));
            builder.CloseComponent();
        }
        if (_booking?.Clients is { Count: > 0 })
        {
            builder.OpenComponent<NotifyNote>(223);
            builder.AddComponentParameter(224, "Centre", Centre);
            builder.CloseComponent();
        }
        builder.OpenElement(225, "div");
        builder.AddAttribute(226, "class", "dfoot-row");
        builder.OpenElement(227, "span");
        builder.AddAttribute(228, "class", "dstat");
        builder.AddContent(229, FootNote);
        builder.CloseElement();
        builder.AddMarkupContent(230, "\r\n                    ");
        builder.OpenElement(231, "button");
        builder.AddAttribute(232, "type", "button");
        builder.AddAttribute(233, "class", "dcancel");
        builder.AddAttribute(234, "aria-disabled", _saving ? "true" : null);
        builder.AddAttribute(235, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.AddContent(236, "Cancel");
        builder.CloseElement();
        // Save buttons appear only when the check allows a save. Otherwise a Fix button shows the
        // issue count, unless the form is replaced by a check problem or an open failure.
        if (CanSave)
        {
            if (OffersNextDay)
            {
                builder.OpenElement(237, "button");
                builder.AddAttribute(238, "type", "button");
                builder.AddAttribute(239, "class", "dcancel");
                builder.AddAttribute(240, "aria-disabled", _saving ? "true" : null);
                builder.AddAttribute(241, "title", "Save this, then open the same booking on the next day");
                builder.AddAttribute(242, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveThenNextDayAsync));
                builder.AddContent(243, "Save, then next day");
                builder.CloseElement();
            }
            builder.OpenElement(244, "button");
            builder.AddAttribute(245, "type", "button");
            builder.AddAttribute(246, "class", "dsave");
            builder.AddAttribute(247, "data-key", "save");
            builder.AddAttribute(248, "aria-disabled", _saving ? "true" : null);
            builder.AddAttribute(249, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(250, _saving ? "Saving…" : SaveWord);
            builder.CloseElement();
        }
        else if (_check?.Problem == null && _failure == null)
        {
            builder.OpenElement(251, "button");
            builder.AddAttribute(252, "type", "button");
            builder.AddAttribute(253, "class", "dcancel abk-fix");
            // The Fix button is disabled until both a booking and a check result exist.
            builder.AddAttribute(254, "disabled", _booking is null || _check is null);
            builder.AddAttribute(255, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FixAsync));
            builder.AddContent(256, FixWord);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(257, "\r\n            ");
        // The suggestions panel is always rendered; Open and Busy control what it shows.
        builder.OpenComponent<SuggestedStaff>(258);
        builder.AddComponentParameter(259, "Suggested", _suggested);
        builder.AddComponentParameter(260, "Open", _suggestOpen);
        builder.AddComponentParameter(261, "Busy", _suggestBusy);
        builder.AddComponentParameter(262, "For", SuggestFor);
        builder.AddComponentParameter(263, "Swap", HasLead);
        builder.AddComponentParameter(264, "OnAssign", EventCallback.Factory.Create<int>(this, AssignAsync));
        builder.AddComponentParameter(265, "OnClose", EventCallback.Factory.Create(this, CloseSuggestAsync));
        builder.CloseComponent();

        builder.AddMarkupContent(266, "\r\n            ");
        // The discard box is always in the tree. The wrapper's data-confirm attribute reflects
        // _asking, and KeepEditing or DiscardAsync clears it.
        builder.OpenElement(267, "div");
        builder.AddAttribute(268, "class", "dconf");
        builder.OpenElement(269, "div");
        builder.AddAttribute(270, "class", "dconf-box");
        builder.AddAttribute(271, "role", "alertdialog");
        builder.AddAttribute(272, "aria-label", "Discard changes?");
        builder.AddMarkupContent(273, "<span class=\"dconf-t\">Discard changes?</span>\r\n                    ");
        builder.OpenElement(274, "span");
        builder.AddAttribute(275, "class", "dconf-s");
        builder.AddContent(276, IsNew
            ? "Nothing has been booked. What you set here has not been saved."
            : "Nothing has been saved. The shift is as it was.");
        builder.CloseElement();
        builder.AddMarkupContent(277, "\r\n                    ");
        builder.OpenElement(278, "div");
        builder.AddAttribute(279, "class", "dconf-a");
        builder.OpenElement(280, "button");
        builder.AddAttribute(281, "type", "button");
        builder.AddAttribute(282, "class", "dcancel");
        builder.AddAttribute(283, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, KeepEditing));
        builder.AddContent(284, "Keep editing");
        builder.CloseElement();
        builder.AddMarkupContent(285, "\r\n                        ");
        builder.OpenElement(286, "button");
        builder.AddAttribute(287, "type", "button");
        builder.AddAttribute(288, "class", "ddiscard");
        builder.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardAsync));
        builder.AddContent(290, "Discard");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private IReadOnlyList<ApptKindDto> KindsOffered
    {
        get
        {
            // A house seed offers only the house's own kinds. An existing at-house booking offers
            // every at-house kind. Otherwise DrawerKinds.AwayFromHouses picks, given the current
            // kind id, or 0 before loading.
            var house = _house;
            if (house is null)
            {
                if (!_atHouse)
                {
                    return DrawerKinds.AwayFromHouses(Centre.Kinds, _booking?.KindId ?? 0);
                }
                return Centre.Kinds.Where(k => k.AtHouse).ToList();
            }
            return Centre.Kinds.Where(k => house.KindIds.Contains(k.Id)).ToList();
        }
    }

    private int StartStep =>
        _booking?.TestShift ?? false ? 1
        : Centre.Settings.StartStepMinutes <= 0 ? 5
        : Centre.Settings.StartStepMinutes;

    /// <summary>
    /// Length step in minutes: 1 for a test shift, otherwise the setting, with 15 when the setting
    /// is zero or negative. A setting of 30 gives 30; a setting of 0 gives 15.
    /// </summary>
    private int LengthStep =>
        _booking?.TestShift ?? false ? 1
        : Centre.Settings.DurationStepMinutes <= 0 ? 15
        : Centre.Settings.DurationStepMinutes;

    private bool OffersTest
    {
        get
        {
            // Test shifts are offered only for new, non-repeating bookings with at least one
            // client, after choices have loaded.
            if (!IsNew || _booking is not { Recurrence: null } booking || booking.Clients is not { Count: > 0 } || _choices is not { } choices)
            {
                return false;
            }
            // Every client must be flagged as a test client in the choices; a client missing from
            // the choices counts as not a test client.
            return booking.Clients.All(c => choices.Clients.FirstOrDefault(x => x.Id == c.ClientId)?.IsTest ?? false);
        }
    }

    /// <summary>
    /// Least minutes per client when a booking is split: 1 for a test shift, otherwise the group
    /// setting, falling back to LengthStep when that setting is zero or negative.
    /// </summary>
    private int Least =>
        _booking?.TestShift ?? false ? 1
        : Centre.Settings.GroupMinMinutesPerClient <= 0 ? LengthStep
        : Centre.Settings.GroupMinMinutesPerClient;

    /// <summary>
    /// IsNew looks at the loaded booking's key, while IsEdit looks at the seed: a seed with a key
    /// but marked as a copy is never an edit.
    /// </summary>
    private bool IsNew => _booking?.Key == null;

    private bool IsEdit => Request?.Seed is { Key: not null, Copy: false };

    private ApptKindDto? Kind =>
        _booking is { } booking ? Centre.Kinds.FirstOrDefault(k => k.Id == booking.KindId) : null;

    private bool IsSupervision => DrawerSupervision.Is(Kind);

    /// <summary>
    /// Supervision is offered only on new bookings, when a supervision kind exists and at least one
    /// staff choice can supervise.
    /// </summary>
    private bool OffersSupervision =>
        IsNew
        && DrawerSupervision.Kind(Centre.Kinds) is not null
        && (_choices?.Staff.Any(s => s.CanSupervise) ?? false);

    /// <summary>
    /// Blocking out time is offered only on a new booking whose rows are all empty or the viewer,
    /// with at most one staffed row, and only when the viewer is not rostered.
    /// </summary>
    private bool OffersBlockOut =>
        IsNew
        && _booking is { } booking
        && booking.Staff.All(IsEmptyOrViewer)
        && booking.Staff.Count(IsStaffed) <= 1
        && !Centre.Viewer.IsRostered;

    private Task BlockOutAsync()
    {
        var booking = _booking;
        if (booking is null)
        {
            return Task.CompletedTask;
        }
        // Hands the same start and end to the parent as a planned slide; the booking itself is not
        // saved.
        return OnSlide.InvokeAsync(new PlannedSlide(null, booking.Start, booking.End, false));
    }

    /// <summary>
    /// True while the drawer is open, loaded, not saving and the form fingerprint differs from
    /// _openedAs. It drives both the editor tracker and the discard prompt.
    /// </summary>
    private bool HoldsTyping =>
        Request is not null && _booking is not null && !_saving && FormFingerprint.Of(_booking) != _openedAs;

    /// <summary>
    /// Saving needs a check result that allows it and carries no problem; a stale check from an
    /// earlier state still counts until the next one lands.
    /// </summary>
    private bool CanSave => _check is { CanSave: true, Problem: null } && _booking is not null;

    private string SaveWord
    {
        get
        {
            if (IsNew)
            {
                return "Save";
            }
            if (_booking?.Scope != ApptEditScope.Through)
            {
                return "Save changes";
            }
            // The through scope takes its wording from DrawerLeaveCover, given the current check.
            return DrawerLeaveCover.SaveWord(_check);
        }
    }

    private string FixWord
    {
        get
        {
            var check = _check;
            // With no check or no issues, the button reads as the save word. With Issues = 3 it
            // reads "Fix to save · 3 issues", and with 1 it reads "1 issue".
            if (check is null || check.Issues <= 0)
            {
                return SaveWord;
            }
            return "Fix to save · " + check.Issues + (check.Issues == 1 ? " issue" : " issues");
        }
    }

    private string Eyebrow
    {
        get
        {
            // Order matters: a cover of an existing booking is named first, then supervision, then
            // a seed from a resident hold, then a plain new or edited shift.
            if (!IsNew && _draft?.LeaveCover is { } cover)
            {
                return DrawerLeaveCover.Eyebrow(cover);
            }
            if (IsSupervision)
            {
                return IsNew ? "New supervision" : "Edit supervision";
            }
            if (Request?.Seed.FromResidentKey != null)
            {
                return "Add staff";
            }
            return IsNew ? "New shift" : "Edit shift";
        }
    }

    /// <summary>
    /// Edits of a cover booking are recorded in the trail as "Cover shift"; new bookings and all
    /// others use the eyebrow.
    /// </summary>
    private string TrailFlow =>
        EditorTrail.Flow(IsNew || _draft?.LeaveCover is null ? Eyebrow : "Cover shift", null);

    private string Title
    {
        get
        {
            if (_booking is not { } booking)
            {
                return "Shift";
            }
            // A group supervision is titled with the names of workers on the rows
            // DrawerSupervision.Rows picks, skipping rows with no worker.
            if (IsSupervision && DrawerSupervision.Group(booking))
            {
                return DrawerSupervision.GroupTitle(DrawerSupervision.Rows(booking, true)
                    .Select(i => booking.Staff[i].WorkerId)
                    .OfType<int>()
                    .Select(StaffName)
                    .ToList());
            }
            if (IsSupervision)
            {
                return DrawerSupervision.Title(DrawerSupervision.In(booking, 0) is int supervisor ? StaffName(supervisor) : null);
            }
            // A plain shift is titled from its client names and the worker on its first staff row,
            // if any.
            var clients = booking.Clients.Select(c => ClientName(c.ClientId)).ToList();
            return DrawerBooking.Title(clients, booking.Staff.FirstOrDefault()?.WorkerId is int worker ? StaffName(worker) : null);
        }
    }

    private string DialogName => Request is not null ? Eyebrow + " · " + Title : "Shift";

    /// <summary>
    /// A non-null reason means the "from" scope cannot start on the visit day; ScopeAsync refuses
    /// it in that case too.
    /// </summary>
    private string? FromWhy => DrawerBooking.FromWhy(_visitDay, NzClock.Today);

    /// <summary>
    /// Rows kept from the opened booking: none for new bookings or viewers who may delete,
    /// otherwise the opened booking's staff row count.
    /// </summary>
    private int KeptRows => IsNew || Centre.Viewer.CanDelete ? 0 : _opened?.Staff.Count ?? 0;

    /// <summary>
    /// Swapping applies when the drawer was opened on staff, rows are kept, and the opened booking
    /// had exactly one staff row with a worker.
    /// </summary>
    private bool SwapsWorker =>
        Request?.Seed.Focus == BookFocus.Staff
        && KeptRows > 0
        && _opened?.Staff is [{ WorkerId: not null }];

    private string FootNote
    {
        get
        {
            if (_booking is not { } booking)
            {
                return "";
            }
            // Checks are in order, and the first match wins. An existing booking that was not a
            // series but now has a repeat is told it becomes the first shift of it.
            if (IsNew && booking.Recurrence is not null)
            {
                return "Shifts are made from today on";
            }
            if (!IsNew && booking.Scope == ApptEditScope.Through)
            {
                return "The repeat is not changed";
            }
            if (!IsNew && booking.Scope == ApptEditScope.From)
            {
                return "Earlier shifts keep what they had";
            }
            if (!IsNew && _draft is { IsSeries: false } && booking.Recurrence is not null)
            {
                return "This shift becomes the first of the repeat";
            }
            return "";
        }
    }

    private int? OffWorker
    {
        get
        {
            // Only an edit of a non-supervision shift, changing just this shift, that ends after
            // Centre.Now, can take someone off.
            if (!IsEdit || IsSupervision)
            {
                return null;
            }
            if (_booking is not { Scope: ApptEditScope.This } booking || !(booking.End > Centre.Now))
            {
                return null;
            }
            // The opened booking must have had exactly one staff row, with a worker.
            if (_opened?.Staff is not [{ WorkerId: int was }])
            {
                return null;
            }
            // That worker is reported only if no row now holds them. Opened with worker 7 and now
            // holding 9, it returns 7; still holding 7, it returns null.
            return booking.Staff.All(s => s.WorkerId != was) ? was : null;
        }
    }

    private Task OffReasonAsync(OffReason? reason)
    {
        _offReason = reason;
        // Choosing a reason clears the foot problem that asked for one.
        _problem = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Looks the name up in the choices first, then in the last check, and falls back to a generic
    /// phrase.
    /// </summary>
    private string ClientName(int id) =>
        _choices?.Clients.FirstOrDefault(c => c.Id == id)?.Name
        ?? _check?.Clients.FirstOrDefault(c => c.ClientId == id)?.Name
        ?? "A client";

    private string StaffName(int id) =>
        _choices?.Staff.FirstOrDefault(s => s.Id == id)?.Name
        ?? _check?.Workers.FirstOrDefault(w => w.WorkerId == id)?.Name
        ?? "A staff member";

    private bool BillingApplies(ApptBookRequest booking)
    {
        // Billing needs a positive length and at least one client.
        if (!(booking.End > booking.Start) || booking.Clients.Count == 0)
        {
            return false;
        }
        // An at-house booking split into per-client parts has no billing section.
        if (Kind is { AtHouse: true } && DrawerParts.InParts(booking))
        {
            return false;
        }
        // Several clients always bring billing. One client does so only when the kind is billable
        // and more than one row is staffed.
        if (booking.Clients.Count > 1)
        {
            return true;
        }
        return (Kind?.Billable ?? false) && booking.Staff.Count(IsStaffed) > 1;
    }

    protected override void OnInitialized()
    {
        // The editor registry asks this function for a label while edits are unsaved and gets null
        // otherwise. The registration is tied to the window's closing token when one is cascaded.
        _tracked = Editors.Track(
            () => HoldsTyping ? (IsNew ? "New shift" : "Edit shift") : null,
            Lifetime?.Closed ?? default);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Only a new Request object reopens or closes the drawer; anything else is a plain
        // re-render.
        if (ReferenceEquals(Request, _for))
        {
            return;
        }
        _for = Request;
        if (Request is null)
        {
            await ClosedAsync();
            return;
        }
        await OpenAsync(Request.Seed);
    }

    private async Task<bool> InternalNotesHeldAsync()
    {
        // Internal notes need a non-client user with the named permission or administrator rights.
        // Any failure reading permissions gives false.
        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            return !permissions.IsClient && (permissions.HasPermission("APPOINTMENTS_INTERNAL_NOTES") || permissions.IsAdministrator);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private async Task OpenAsync(BookSeed seed)
    {
        // Reset clears the last booking, and the new serial makes every await below drop its
        // result if another open or a close starts meanwhile.
        Reset();
        var serial = ++_serial;
        _focusPending = true;
        // Registered once across opens by ??=, then reused. ClosedAsync disposes it, so the next
        // open registers again.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await RefreshAsync();
            await InvokeAsync(StateHasChanged);
        });

        try
        {
            // With no start in the seed, the booking starts at 9:00 on the day after Centre.Now.
            var at = seed.Start ?? Centre.Now.Date.AddDays(1).AddHours(9);
            var choicesTask = Api.GetAppointmentChoicesAsync(at.Date);
            var notesTask = InternalNotesHeldAsync();
            // The draft is fetched only for a seed with a key; the usual-type lookup runs only for
            // a plain new seed with exactly one client.
            var draftTask = seed.Key != null ? Api.GetAppointmentDraftAsync(seed.Key, seed.Copy) : null;
            Task<DrawerUsual.Usual?>? usualTask = null;
            if (seed is { Key: null, House: null, FromResidentKey: null, Supervision: false } && seed.ClientIds is { Count: 1 } clientIds)
            {
                usualTask = ReadUsualAsync(clientIds[0], at);
            }

            // The four requests run together; OfType drops the ones never started.
            await Task.WhenAll(new Task?[] { choicesTask, draftTask, usualTask, notesTask }.OfType<Task>());
            if (serial != _serial)
            {
                return;
            }

            _choices = await choicesTask;
            _internalNotes = await notesTask;
            _house = seed.House;
            _offices = _choices?.Offices.ToList() ?? new List<ApptPlaceChoiceDto>();
            // _offices is copied before narrowing, so it keeps the full office list while the
            // choices keep only the house's staff, residents and places.
            NarrowToHouse();

            _draft = draftTask is null ? null : await draftTask;
            _clickLength = (ServiceProvider.GetService(typeof(PersonalPreferences)) as PersonalPreferences)?.NewAppointmentLength
                ?? ClickLength.Of(120);

            // The booking comes from the loaded draft, else from repeating the seed's Like booking
            // on this date, else from a fresh booking built from the seed.
            var booking = _draft?.Booking
                ?? (seed.Like is { } like ? DrawerBooking.Again(like, at.Date) : null)
                ?? DrawerBooking.New(at, seed.End, seed.StaffIds, seed.ClientIds, seed.FromResidentKey, _clickLength);
            booking.Overrides ??= new List<ApptOverrideDto>();
            booking.FromHoldKey ??= seed.FromResidentKey;

            // A supervision seed with no kind takes the supervision kind, or else the one kind in
            // the supervision category when there is exactly one.
            if (seed.Supervision && booking.KindId == 0)
            {
                var supervision = DrawerSupervision.Kind(Centre.Kinds);
                if (supervision is not null)
                {
                    booking.KindId = supervision.Id;
                }
                else if (Centre.Kinds.Where(k => k.Category == WorkCategory.Supervision).ToList() is [var only])
                {
                    booking.KindId = only.Id;
                }
            }

            if (!DrawerSupervision.Is(Centre.Kinds.FirstOrDefault(k => k.Id == booking.KindId)))
            {
                DrawerBooking.NormaliseRoles(booking.Staff);
            }

            // A new booking opened from a house takes the house's first kind when it has none, and
            // always takes the house place.
            if (_house is { } seededHouse && seed.Key == null)
            {
                if (booking.KindId == 0 && seededHouse.KindIds.Count > 0)
                {
                    booking.KindId = seededHouse.KindIds[0];
                }
                booking.PlaceId = seededHouse.PlaceId;
            }

            _atHouse = seed.Key != null && Centre.Kinds.FirstOrDefault(k => k.Id == booking.KindId) is { AtHouse: true };
            _booking = booking;

            // The usual type is applied only after _booking is set, because the kinds it may
            // choose from read the current booking.
            if (usualTask is not null && booking.Clients is { Count: 1 } clients)
            {
                TakeUsualType(booking, clients[0].ClientId, await usualTask);
            }

            if (IsSupervision && seed.Key == null)
            {
                DrawerSupervision.Into(booking, _choices?.Staff ?? new List<ApptStaffChoiceDto>(), _choices?.Offices.FirstOrDefault()?.Id);
                if (!seed.End.HasValue)
                {
                    booking.End = booking.Start + ClickLength.Supervision(_clickLength);
                }
            }

            // The baseline clone and fingerprint are taken here, so a moved time or an added part
            // below counts as an unsaved change.
            _wasSupervision = IsSupervision;
            _opened = DrawerBooking.Clone(booking);
            _openedAs = FormFingerprint.Of(booking);
            _visitDay = (booking.FromDate ?? booking.Start).Date;

            if (seed is { Key: not null, Copy: false, Moved: true } && seed.Start is { } movedStart && seed.End is { } movedEnd)
            {
                DrawerBooking.Move(booking, movedStart, movedEnd);
                DrawerSplit.Refit(booking, LengthStep, Least);
            }

            if (seed.Key != null && seed.AddPart is { } part && _atHouse)
            {
                DrawerParts.Add(booking, part.ClientId, part.Start, part.End, part.TypeId);
                booking.FromHoldKey = seed.FromResidentKey;
            }

            // && binds first: staff only when an existing or house booking has no clients, or
            // whenever the kind is supervision.
            _staffOnly = (seed.Key != null || _house is not null) && booking.Clients.Count == 0 || IsSupervision;
            // Fitting the end is tried only for a new booking with no end given, a staffed row and
            // no supervision.
            _fitting = seed.Key == null && !seed.End.HasValue && booking.Staff.Any(IsStaffed) && !IsSupervision;
            // The asked start is kept so the check can later push the start past the lead's
            // travel.
            _afterTravelStart = seed is { Key: null, StartAfterTravel: true } ? booking.Start : null;

            if (seed.Key == null && seed.InsteadOfKey is { } insteadOf)
            {
                booking.InsteadOfKey = insteadOf;
                // A seed that names the booking it replaces marks that question as already
                // answered.
                booking.InsteadAnswered = true;
            }

            _freshnessSource?.Loaded();
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // A missing booking gets a fixed message; other errors get a user message. Either way
            // only while this open is still current.
            if (serial == _serial)
            {
                _failure = "It is not one you can change.";
            }
        }
        catch (Exception e)
        {
            if (serial == _serial)
            {
                _failure = e.ToUserMessage();
            }
        }

        // Only a current open with a booking goes on to publish its draft and run the first check.
        if (serial != _serial || _booking is null)
        {
            return;
        }
        await EmitDraftAsync();
        await CheckNowAsync();
    }

    private void Reset()
    {
        // The pending check is cancelled. _serial, _house, _sentDraft, _offices and the captured
        // JS references are left as they are.
        _wait?.Cancel();
        _booking = _opened = null;
        _draft = null;
        _choices = null;
        _check = null;
        _failure = _problem = _checkFailure = null;
        _staffOnly = _saving = _asking = _askedShown = _stale = _suggestOpen = _suggestBusy = _fitting = _wasSupervision = _startGroup = _checking = _atHouse = false;
        _kindBeforeSupervision = 0;
        _afterTravelStart = null;
        _placeBeforeSupervision = default;
        _afterDiscard = null;
        _usualFor = _usualKind = 0;
        _kindNote = null;
        _suggested = Array.Empty<ApptSuggestedStaffDto>();
        _suggestedFor = null;
        _openedAs = "";
        _offReason = null;
    }

    private async Task ClosedAsync()
    {
        Reset();
        // Bumping the serial makes any open, check or lookup still in flight drop its result.
        _serial++;
        _freshnessSource?.Dispose();
        _freshnessSource = null;
        // With Request now null, this sends a null draft if one had been sent.
        await EmitDraftAsync();
    }

    private void NarrowToHouse()
    {
        var house = _house;
        // Narrows the choices object in place; RefreshAsync calls it again after each reload so
        // the house limits survive.
        if (house is not null && _choices is { } choices)
        {
            choices.Staff = choices.Staff.Where(s => house.StaffIds.Contains(s.Id)).ToList();
            choices.Clients = choices.Clients.Where(c => house.ResidentIds.Contains(c.Id)).ToList();
            // The house's own places are used when it has any, otherwise a single house place
            // built from the seed.
            choices.Offices = house.Places is { Count: > 0 } places
                ? places.ToList()
                : new List<ApptPlaceChoiceDto>
                {
                    new ApptPlaceChoiceDto { Id = house.PlaceId, Name = house.PlaceName, Address = house.PlaceAddress, Kind = ApptPlaceKind.House },
                };
        }
    }

    private async Task RefreshAsync()
    {
        var booking = _booking;
        if (booking is null)
        {
            return;
        }
        // A reply that arrives after another open or close is dropped.
        var serial = _serial;
        try
        {
            var choices = await Api.GetAppointmentChoicesAsync(booking.Start.Date);
            if (serial != _serial)
            {
                return;
            }
            _choices = choices;
            _offices = choices?.Offices.ToList() ?? new List<ApptPlaceChoiceDto>();
            // A house booking keeps its choices narrowed to the house, as on open.
            NarrowToHouse();
            _freshnessSource?.Loaded();
        }
        catch (Exception e)
        {
            if (serial == _serial)
            {
                // A failed reload is reported as a check failure and the old choices stay. The
                // check below runs in either case.
                _checkFailure = e.ToUserMessage();
            }
        }
        await CheckNowAsync();
    }

    private async Task ReadAgainAsync()
    {
        if (Request is { } request)
        {
            await OpenAsync(request.Seed);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // The module is imported once, on the first render. If the import fails, _js stays
                // null and later calls skip JS or fall back to plain focus.
                _js = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");
                _tabHold = await _js.InvokeAsync<IJSObjectReference>("holdTab", _panel);
            }
            catch (JSException)
            {
            }
            catch (JSDisconnectedException)
            {
            }
        }

        // Focus follows the prompt: into its Keep editing button when it opens, back to Save or
        // Fix when it closes. _askedShown makes this run once per change.
        if (_asking != _askedShown)
        {
            _askedShown = _asking;
            try
            {
                if (_js is not null)
                {
                    await _js.InvokeVoidAsync("focusFirst", _panel, _asking ? ".dconf .dcancel" : ".dfoot .dsave, .dfoot .abk-fix");
                }
            }
            catch (JSException)
            {
            }
            catch (JSDisconnectedException)
            {
            }
        }

        // A landing requested after a failed save moves focus onto the foot once the foot is
        // rendered.
        if (_landing is { Waiting: true } landing)
        {
            await landing.LandAsync(_panel);
        }

        if (!_focusPending || Request is null)
        {
            return;
        }

        if (Request.Seed.Focus == BookFocus.Staff)
        {
            // With staff focus, it waits through renders until the booking has loaded or failed,
            // and then focuses the first staff field, or the panel if opening failed.
            if (_booking is null && _failure is null)
            {
                return;
            }
            _focusPending = false;
            try
            {
                if (_js is not null && _failure is null)
                {
                    await _js.InvokeVoidAsync("focusFirst", _body, "[data-focus-staff]");
                }
                else
                {
                    await _panel.FocusAsync(true);
                }
            }
            catch (JSException)
            {
            }
            catch (JSDisconnectedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            return;
        }

        _focusPending = false;
        try
        {
            await _panel.FocusAsync(true);
        }
        catch (InvalidOperationException)
        {
        }
        catch (JSException)
        {
        }
    }

    private async Task ChangedAsync()
    {
        var booking = _booking;
        if (booking is null)
        {
            return;
        }
        // Any user change ends end-fitting, so a later check does not shorten a shift the user has
        // touched.
        _fitting = false;

        // Switching into supervision sets up its rows and makes the booking staff only; leaving is
        // handled by LeaveSupervisionAsync.
        if (IsSupervision && !_wasSupervision)
        {
            DrawerSupervision.Into(booking, _choices?.Staff ?? new List<ApptStaffChoiceDto>(), _choices?.Offices.FirstOrDefault()?.Id);
            _staffOnly = true;
        }
        _wasSupervision = IsSupervision;
        if (!IsSupervision)
        {
            DrawerBooking.NormaliseRoles(booking.Staff);
        }

        if (_givenOffice is int office)
        {
            // The office given for staff only is kept while the booking still uses it;
            // StaffOnlyPlace is asked again with it. Any other place drops it.
            _givenOffice = booking.PlaceId == office ? DrawerPlace.StaffOnlyPlace(booking, _choices, Kind, office) : null;
        }

        // A test flag no longer offered, for example after a non-test client was added, is
        // cleared.
        if (booking.TestShift && !OffersTest)
        {
            booking.TestShift = false;
        }

        DrawerRepeats.DropIfCannot(booking, Kind, _draft?.IsSeries ?? false);

        // At-house kinds keep per-client parts filled; any other kind clears each client's own
        // times, type and place.
        if (Kind is { AtHouse: true })
        {
            DrawerParts.Fill(booking);
        }
        else
        {
            foreach (var client in booking.Clients.Where(HasPartTimes))
            {
                client.Start = null;
                client.End = null;
                client.ClientShiftTypeId = null;
                client.PlaceId = null;
            }
        }

        // The split is refitted after every change, using the length step and the per-client
        // minimum.
        DrawerSplit.Refit(booking, LengthStep, Least);
        _problem = null;
        _stale = false;
        if (_kindNote != null && booking.KindId != _usualKind)
        {
            _kindNote = null;
        }

        // A new single-client booking with no kind, no house and not staff only looks up that
        // client's usual type in the background, once per client.
        if (IsNew && _house is null && !_staffOnly && booking.KindId == 0
            && booking.Clients is [var only] && only.ClientId != _usualFor)
        {
            _ = UsualTypeLaterAsync(booking, only.ClientId);
        }

        // The draft is sent first; the check then waits 250 ms so fast edits share one request.
        await EmitDraftAsync();
        ScheduleCheck();
    }

    private async Task<DrawerUsual.Usual?> ReadUsualAsync(int clientId, DateTime at)
    {
        try
        {
            // Reads the client's roster from 56 days before the date to 14 days after it. Any
            // failure gives no usual type.
            var roster = await Api.GetRosterAsync(at.Date.AddDays(-56), at.Date.AddDays(14), ApptRosterScope.Clients, null, [clientId], clientId);
            return DrawerUsual.Of(roster.Shifts, clientId, at, Centre.Kinds);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void TakeUsualType(ApptBookRequest booking, int clientId, DrawerUsual.Usual? usual)
    {
        // The client is recorded even when no kind fits, so the lookup is not repeated for that
        // client.
        _usualFor = clientId;
        if (DrawerUsual.TypeFor(booking, usual, DrawerKinds.Offered(KindsOffered, booking, _staffOnly).ToList()) is not int kindId)
        {
            return;
        }
        booking.KindId = kindId;
        _usualKind = kindId;
        _kindNote = DrawerUsual.TypeNote(ClientName(clientId));
    }

    private async Task UsualTypeLaterAsync(ApptBookRequest booking, int clientId)
    {
        _usualFor = clientId;
        var serial = _serial;
        var usual = await ReadUsualAsync(clientId, booking.Start);
        // The reply is used only if the same open and booking object are current, the kind is
        // still unset and the same single client remains.
        if (serial != _serial || !ReferenceEquals(_booking, booking) || booking.KindId != 0
            || booking.Clients is not [var only] || only.ClientId != clientId)
        {
            return;
        }
        TakeUsualType(booking, clientId, usual);
        if (booking.KindId == 0)
        {
            return;
        }
        // A kind was set, so the change path and a re-render run on the component's dispatcher.
        await InvokeAsync(async () =>
        {
            await ChangedAsync();
            StateHasChanged();
        });
    }

    private async Task SupervisionAsync()
    {
        var booking = _booking;
        if (booking is null || DrawerSupervision.Kind(Centre.Kinds) is not { } supervision)
        {
            return;
        }
        // The kind and place in use are kept so leaving supervision can restore them.
        _kindBeforeSupervision = booking.KindId;
        _placeBeforeSupervision = (booking.PlaceId, booking.PlaceAddress);
        booking.KindId = supervision.Id;
        // A new booking still at its opened times and at the default length is stretched to the
        // supervision length; times the user chose are kept.
        if (IsNew && _opened is { } opened && booking.Start == opened.Start && booking.End == opened.End
            && booking.End - booking.Start == _clickLength)
        {
            booking.End = booking.Start + ClickLength.Supervision(_clickLength);
        }
        await ChangedAsync();
    }

    private async Task LeaveSupervisionAsync(bool group)
    {
        var booking = _booking;
        if (booking is null)
        {
            return;
        }
        // The worker found at supervision position 0, else at position 1, becomes the single lead
        // row.
        var supervised = DrawerSupervision.In(booking, 0) ?? DrawerSupervision.In(booking, 1);
        // The earlier kind is restored only if it still exists and is not a supervision kind;
        // otherwise the kind is cleared.
        booking.KindId = Centre.Kinds.Any(k => k.Id == _kindBeforeSupervision && !DrawerSupervision.Is(k)) ? _kindBeforeSupervision : 0;
        booking.Staff = supervised is int worker
            ? new List<ApptBookStaffDto> { new ApptBookStaffDto { WorkerId = worker, Role = BookingRole.Lead, Billable = true } }
            : new List<ApptBookStaffDto>();
        (booking.PlaceId, booking.PlaceAddress) = _placeBeforeSupervision;
        _staffOnly = false;
        _startGroup = group;
        await ChangedAsync();
    }

    private async Task ScopeAsync(ApptEditScope scope)
    {
        var booking = _booking;
        // Choosing the scope already in force does nothing.
        if (booking is null || booking.Scope == scope)
        {
            return;
        }
        // The "from" scope is refused while FromWhy gives a reason.
        if (scope == ApptEditScope.From && FromWhy != null)
        {
            return;
        }
        booking.Scope = scope;
        // Each scope change starts from the opened repeat again, as a copy, so edits to the live
        // booking's repeat do not carry across scopes.
        booking.FromDate = scope == ApptEditScope.From ? _visitDay : null;
        booking.Recurrence = _opened?.Recurrence is { } recurrence ? Copy(recurrence) : null;
        await ChangedAsync();
    }

    /// <summary>
    /// Copies the opened repeat's fields into a new object, so the live booking does not share the
    /// repeat with _opened.
    /// </summary>
    private static ApptRecurrenceDto Copy(ApptRecurrenceDto r) => new()
    {
        RuleType = r.RuleType,
        Interval = r.Interval,
        WeekDays = r.WeekDays,
        DayOfMonth = r.DayOfMonth,
        WeekOfMonth = r.WeekOfMonth,
        Month = r.Month,
        EndDate = r.EndDate,
        Count = r.Count,
    };

    private async Task StaffOnlyAsync(bool staffOnly)
    {
        var booking = _booking;
        if (booking is null)
        {
            return;
        }
        _staffOnly = staffOnly;
        if (staffOnly)
        {
            // Going staff only removes every client. A kind that requires clients is replaced by
            // the first kind needing none, else the first where clients are optional, else none.
            booking.Clients.Clear();
            if (Kind is { ClientRule: WorkClientRule.Required })
            {
                booking.KindId = (Centre.Kinds.FirstOrDefault(k => k.ClientRule == WorkClientRule.None)
                    ?? Centre.Kinds.FirstOrDefault(k => k.ClientRule == WorkClientRule.Optional))?.Id ?? 0;
            }
            _givenOffice = DrawerPlace.StaffOnlyPlace(booking, _choices, Kind, _givenOffice);
        }
        else
        {
            // Leaving staff only clears the place if it is one of the offices, and forgets the
            // given office.
            if (_choices?.Offices.Any(o => o.Id == booking.PlaceId) ?? false)
            {
                booking.PlaceId = null;
            }
            _givenOffice = null;
        }
        await ChangedAsync();
    }

    private void ScheduleCheck()
    {
        // The previous delay is cancelled and its token source disposed before the new one
        // replaces it.
        _wait?.Cancel();
        _wait?.Dispose();
        var wait = _wait = new CancellationTokenSource();
        _ = CheckLaterAsync(wait.Token);
    }

    private async Task CheckLaterAsync(CancellationToken token)
    {
        try
        {
            // Three edits within 250 ms cancel the first two delays, so only the last one runs a
            // check.
            await Task.Delay(250, token);
        }
        catch (TaskCanceledException)
        {
            return;
        }
        // The check runs on the component's dispatcher and re-renders afterwards, since this
        // continues off the event that scheduled it.
        await InvokeAsync(async () =>
        {
            await CheckNowAsync();
            StateHasChanged();
        });
    }

    private async Task CheckNowAsync()
    {
        var booking = _booking;
        if (booking is null)
        {
            return;
        }
        // Both counters are captured, so the reply applies only if no newer check and no new open
        // or close came first.
        var seq = ++_seq;
        var serial = _serial;
        _checking = true;
        StateHasChanged();
        try
        {
            // A clone is sent, so later edits to the live booking cannot change the request.
            var check = await Api.CheckAppointmentBookingAsync(new ApptBookCheckRequest { Booking = DrawerBooking.Clone(booking) });
            if (seq != _seq || serial != _serial)
            {
                return;
            }
            _check = check;
            _checkFailure = null;
        }
        catch (Exception e)
        {
            if (seq == _seq && serial == _serial)
            {
                _checkFailure = e.ToUserMessage();
            }
            // A failed check skips the follow-ups below, keeping the last result.
            return;
        }
        finally
        {
            // Only the newest check clears the loading flag; an older one finishing must not hide
            // a newer one's overlay.
            if (seq == _seq && serial == _serial)
            {
                _checking = false;
            }
        }

        // After a good check, end-fitting takes precedence over moving the start past travel.
        if (_fitting)
        {
            await FitClickAsync();
        }
        else if (_afterTravelStart.HasValue)
        {
            await StartAfterTravelAsync();
        }
    }

    private async Task StartAfterTravelAsync()
    {
        var booking = _booking;
        var check = _check;
        if (booking is null || check is null || _afterTravelStart is not DateTime asked)
        {
            return;
        }
        // If the user has moved the start since it was asked, the move past travel is dropped for
        // good.
        if (booking.Start != asked)
        {
            _afterTravelStart = null;
            return;
        }
        if (booking.Staff.FirstOrDefault(IsLead)?.WorkerId is not int lead)
        {
            return;
        }
        var start = check.Workers.FirstOrDefault(w => w.WorkerId == lead)
            ?.Travel.FirstOrDefault(t => t.Side == ApptTravelSide.Before)?.Fix?.Start;
        // The start moves only to a travel fix strictly inside the booking. From 9:00 with a fix
        // at 9:20 it becomes 9:20, then a new check runs and repeats this until no later fix is
        // given.
        if (start is not DateTime travelledStart || travelledStart <= booking.Start || travelledStart >= booking.End)
        {
            return;
        }
        booking.Start = travelledStart;
        _afterTravelStart = travelledStart;
        // The fingerprint is retaken, so the moved start is not counted as an unsaved change.
        _openedAs = FormFingerprint.Of(booking);
        await EmitDraftAsync();
        await CheckNowAsync();
    }

    private async Task FitClickAsync()
    {
        // Runs once per open, because the flag is cleared before any await.
        _fitting = false;
        var booking = _booking;
        var check = _check;
        if (booking is null || check is null || booking.Staff.FirstOrDefault(IsLead)?.WorkerId is not int lead)
        {
            return;
        }

        DateTime? AfterTravelEnd(ApptBookCheckDto c) =>
            c.Workers.FirstOrDefault(w => w.WorkerId == lead)?.Travel.FirstOrDefault(t => t.Side == ApptTravelSide.After)?.Fix?.End;

        bool Clashes(ApptBookCheckDto c) =>
            c.Checks.Any(x => x.Code == ApptCheckCode.Overlap && x.Level == ApptCheckLevel.Error && x.PersonId == lead);

        var serial = _serial;
        // The fingerprint is taken now, so any user edit during the calls below cancels the fit.
        var openedAs = FormFingerprint.Of(booking);
        var end = AfterTravelEnd(check);
        try
        {
            // With no after-travel fix and the lead clashing, a trial at the shortest length finds
            // when the lead must leave.
            if (!end.HasValue && Clashes(check))
            {
                var trial = DrawerBooking.Clone(booking);
                trial.End = trial.Start.AddMinutes(LengthStep);
                var shortCheck = await Api.CheckAppointmentBookingAsync(new ApptBookCheckRequest { Booking = trial });
                var travel = shortCheck.Workers.FirstOrDefault(w => w.WorkerId == lead)
                    ?.Travel.FirstOrDefault(t => t.Side == ApptTravelSide.After);
                // The trial end at that time is used only if it falls inside the booking with no
                // clash and no fix. The fitted end is then its fix end, or the leave time when
                // travel is Ok.
                if (travel?.At is DateTime leaveBy && travel.Fix is null && !Clashes(shortCheck)
                    && leaveBy > booking.Start && leaveBy < booking.End)
                {
                    trial.End = leaveBy;
                    var fittedCheck = await Api.CheckAppointmentBookingAsync(new ApptBookCheckRequest { Booking = trial });
                    var fitted = fittedCheck.Workers.FirstOrDefault(w => w.WorkerId == lead)
                        ?.Travel.FirstOrDefault(t => t.Side == ApptTravelSide.After);
                    end = fitted?.Fix?.End ?? (fitted is { Level: ApptCheckLevel.Ok } ? (DateTime?)leaveBy : null);
                }
            }
        }
        catch (Exception)
        {
            return;
        }

        // The new end must fall strictly inside the booking, in the same open, with the form
        // untouched.
        if (end is not DateTime fittedEnd || fittedEnd <= booking.Start || fittedEnd >= booking.End
            || serial != _serial || FormFingerprint.Of(booking) != openedAs)
        {
            return;
        }
        booking.End = fittedEnd;
        // The opened copy and fingerprint take the fitted end, so fitting is not counted as the
        // user's edit.
        _opened!.End = fittedEnd;
        _openedAs = FormFingerprint.Of(booking);
        await EmitDraftAsync();
        await CheckNowAsync();
    }

    private string? SuggestKey
    {
        get
        {
            var booking = _booking;
            if (booking is null)
            {
                return null;
            }
            // The key joins the first client, start, end, place and address; changing any of them
            // hides an older teaser.
            return string.Join('|',
                booking.Clients.FirstOrDefault()?.ClientId,
                booking.Start.ToString("O"),
                booking.End.ToString("O"),
                booking.PlaceId,
                booking.PlaceAddress);
        }
    }

    private string? Teaser
    {
        get
        {
            // Suggestions are teased only when they were made for the booking as it now is.
            if (_suggestedFor == null || _suggestedFor != SuggestKey)
            {
                return null;
            }
            var top = _suggested.FirstOrDefault(s => s.Free);
            if (top is null)
            {
                return "No one is free at this time";
            }
            // With three free matches, the first free one named Sam gives "Top match Sam · 3
            // free".
            return "Top match " + top.Name + " · " + _suggested.Count(s => s.Free) + " free";
        }
    }

    private string? SuggestFor
    {
        get
        {
            if (_booking is not { } booking || booking.Clients.FirstOrDefault() is not { } client)
            {
                return null;
            }
            return "For " + ClientName(client.ClientId) + " · " + booking.Start.ToString("ddd d MMM", RosterView.En)
                + " " + SeriesRules.Span(booking.Start, booking.End);
        }
    }

    private async Task SuggestAsync()
    {
        var booking = _booking;
        if (booking is null)
        {
            return;
        }
        // The staff section's lists are closed so they do not sit over the suggestions panel.
        _who?.CloseLists();
        _suggestOpen = true;
        _suggestBusy = true;
        var seq = ++_suggestSeq;
        var key = SuggestKey;
        StateHasChanged();
        try
        {
            // The same check endpoint is used with Suggest set; only its suggestion list is kept,
            // not the check itself.
            var check = await Api.CheckAppointmentBookingAsync(new ApptBookCheckRequest { Booking = DrawerBooking.Clone(booking), Suggest = true });
            if (seq != _suggestSeq)
            {
                return;
            }
            _suggested = check.Suggested;
            _suggestedFor = key;
        }
        catch (Exception e)
        {
            if (seq == _suggestSeq)
            {
                _checkFailure = e.ToUserMessage();
            }
        }
        finally
        {
            if (seq == _suggestSeq)
            {
                _suggestBusy = false;
            }
        }
    }

    private async Task AssignAsync(int workerId)
    {
        var booking = _booking;
        if (booking is null)
        {
            return;
        }
        // The worker is placed through DrawerBooking.SwapIn; the panel is closed and the normal
        // change path runs.
        DrawerBooking.SwapIn(booking, workerId);
        await CloseSuggestAsync();
        await ChangedAsync();
    }

    private async Task CloseSuggestAsync()
    {
        _suggestOpen = false;
        // Raising the counter drops any suggestion reply still in flight.
        _suggestSeq++;
        _suggestBusy = false;
        StateHasChanged();
        try
        {
            if (_js is not null)
            {
                // Focus returns to the button that opened the suggestions.
                await _js.InvokeVoidAsync("focusFirst", _body, ".abk-sgbtn");
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// The next-day save is offered only for a new, non-repeating booking not from a hold and not
    /// from a house.
    /// </summary>
    private bool OffersNextDay =>
        IsNew && _booking is { Recurrence: null, FromHoldKey: null } && _house is null;

    private Task SaveAsync() => SaveCoreAsync(false);

    /// <summary>
    /// The next day is opened only if it is still offered when the save runs.
    /// </summary>
    private Task SaveThenNextDayAsync() => SaveCoreAsync(OffersNextDay);

    private async Task SaveCoreAsync(bool nextDay)
    {
        var booking = _booking;
        if (booking is null || _saving)
        {
            return;
        }
        // Without a save-ready check, the call acts as Fix and scrolls to the first issue.
        if (!CanSave)
        {
            await FixAsync();
            return;
        }

        var reason = OffWorker.HasValue ? _offReason : null;
        // Taking a worker off needs a reason before anything is sent.
        if (OffWorker is int off && !reason.HasValue)
        {
            _problem = "Say why " + StaffName(off) + " is coming off this shift.";
            LandOnFoot();
            return;
        }

        _saving = true;
        _problem = null;
        _stale = false;
        try
        {
            var request = DrawerBooking.Clone(booking);
            // The replaced-booking key is sent only when it is the one the check confirmed.
            if (_check?.Instead?.Key != request.InsteadOfKey)
            {
                request.InsteadOfKey = null;
            }
            var needsFullSave = _check?.Checks.Any(c => c.Code == ApptCheckCode.FullSaveNeeded) ?? false;
            var onlyWorker = _opened is not null && DrawerBooking.OnlyWorkerChanged(_opened, request);
            // A worker-only change can use the lighter endpoint unless it uses an open seat,
            // changes the replaced booking or covers through.
            var changeWorker = onlyWorker
                && request.UsesOpenSeatKey == null
                && request.InsteadOfKey == _opened?.InsteadOfKey
                && request.Scope != ApptEditScope.Through;
            if (changeWorker)
            {
                // That endpoint is used for sick or leave, or for a staff-focused open the check
                // did not mark as needing a full save.
                changeWorker = reason is OffReason.Sick or OffReason.Leave
                    || (!needsFullSave && Request?.Seed.Focus == BookFocus.Staff);
            }

            // Sick is refused together with other changes; the user must save the worker change
            // alone first.
            if (reason == OffReason.Sick && !onlyWorker)
            {
                _problem = "Sick changes only the staff member: save that on its own, then change the rest.";
                return;
            }

            ApptBookResultDto result;
            if (changeWorker)
            {
                var change = DrawerBooking.ChangeWorker(request);
                change.OffReason = reason;
                result = await Api.ChangeVisitWorkerAsync(change);
            }
            else
            {
                request.OffReason = reason;
                result = await Api.BookAppointmentAsync(request);
            }

            if (result.Problem is { } problem)
            {
                _problem = problem;
                // A problem from the server keeps the drawer open, may offer a re-read, and runs a
                // fresh check.
                _stale = DetailWrites.IsStale(problem);
                ScheduleCheck();
                return;
            }

            // The saved state becomes the baseline, so closing after the save raises no prompt.
            _openedAs = FormFingerprint.Of(booking);
            _sentDraft = null;
            // The next-day seed repeats a clone of this booking one day later.
            var next = nextDay
                ? new BookSeed { Start = booking.Start.AddDays(1), Like = DrawerBooking.Clone(booking) }
                : null;
            EditorTrail.Saved(Js, TrailFlow);
            // The draft is cleared, then the saved result goes to the parent, then the next day
            // opens if asked.
            await OnDraft.InvokeAsync(null);
            await OnSaved.InvokeAsync(result);
            if (next is not null)
            {
                await OnSlide.InvokeAsync(new BookSlide(next));
            }
        }
        catch (Exception e)
        {
            _problem = e.ToUserMessage();
        }
        finally
        {
            // Saving ends whatever happens, and any problem moves keyboard focus to the foot.
            _saving = false;
            if (_problem != null)
            {
                LandOnFoot();
            }
        }
    }

    private void LandOnFoot()
    {
        (_landing ??= new KeyboardLanding(Js, null)).On(new[] { ".dfoot .dsave", ".dfoot .abk-fix", ".dfoot .dcancel", ".dhead-x" });
    }

    private async Task FixAsync()
    {
        try
        {
            if (_js is not null)
            {
                // Scrolls to the first row the sections mark as needing attention, such as an
                // error or an unanswered question.
                await _js.InvokeVoidAsync("scrollToFirst", _body, new[]
                {
                    ".abk-noc[data-t=\"need\"]",
                    ".abk-tv[data-t=\"error\"]",
                    ".abk-ck[data-t=\"error\"]",
                    ".abk-wc[data-t=\"no\"]",
                    ".abk-ask[data-owed=\"1\"]",
                });
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private Task CancelAsync()
    {
        // Cancel does nothing while a save is in flight.
        if (_saving)
        {
            return Task.CompletedTask;
        }
        // Cancelling an edit goes back to the visit view; cancelling anything else closes. Both
        // ask first if edits are unsaved.
        Func<Task> go = IsEdit
            ? () => OnSlide.InvokeAsync(new VisitSlide(Request!.Seed.Key, Request.Seed.AsClientId, VisitStart.None, null))
            : CloseAsync;
        return AskOrAsync(go);
    }

    private Task RequestCloseAsync() => AskOrAsync(CloseAsync);

    private Task AskOrAsync(Func<Task> go)
    {
        // With nothing unsaved the action runs at once; otherwise it is held until the user
        // confirms the discard.
        if (!HoldsTyping)
        {
            return go();
        }
        _asking = true;
        _afterDiscard = go;
        return Task.CompletedTask;
    }

    private Task CloseAsync()
    {
        _asking = false;
        return OnClose.InvokeAsync();
    }

    private void KeepEditing()
    {
        _asking = false;
        _afterDiscard = null;
    }

    private async Task DiscardAsync()
    {
        // With no held action, a confirmed discard closes.
        var go = _afterDiscard ?? CloseAsync;
        _asking = false;
        _afterDiscard = null;
        if (_booking is not null)
        {
            // The fingerprint is retaken first, so HoldsTyping is false while the held action runs
            // and the editor tracker no longer reports unsaved edits.
            _openedAs = FormFingerprint.Of(_booking);
        }
        await go();
    }

    private async Task PanelKeyAsync(KeyboardEventArgs e)
    {
        if (e.Key != "Escape" || Request is null)
        {
            return;
        }
        // Escape closes the innermost layer: the prompt, then the suggestions, then the drawer
        // through the prompt check.
        if (_asking)
        {
            KeepEditing();
        }
        else if (_suggestOpen)
        {
            await CloseSuggestAsync();
        }
        else
        {
            await RequestCloseAsync();
        }
    }

    private async Task EmitDraftAsync()
    {
        // Only an open, new booking with a positive length gives a draft; anything else sends null
        // to clear it.
        RosterDraft? draft = Request is not null && _booking is { Key: null } booking && booking.End > booking.Start
            ? new RosterDraft(booking.Start, booking.End, DrawerBooking.People(booking))
            : null;
        // Equal times and the same people in the same order count as unchanged. A null draft is
        // unchanged only when null was sent last.
        var same = draft is not null
            ? _sentDraft is { } sent && sent.Start == draft.Start && sent.End == draft.End && sent.People.SequenceEqual(draft.People)
            : _sentDraft is null;
        if (same)
        {
            return;
        }
        _sentDraft = draft;
        await OnDraft.InvokeAsync(draft);
    }

    public async ValueTask DisposeAsync()
    {
        // Stops any pending check and releases the tracker and freshness registration before the
        // JS references.
        _wait?.Cancel();
        _wait?.Dispose();
        _tracked?.Dispose();
        _freshnessSource?.Dispose();
        try
        {
            if (_tabHold is not null)
            {
                // The tab hold is released on the JS side before its reference is disposed; errors
                // from a gone circuit are ignored.
                await _tabHold.InvokeVoidAsync("dispose");
                await _tabHold.DisposeAsync();
            }
            if (_js is not null)
            {
                await _js.DisposeAsync();
            }
            if (_landing is not null)
            {
                await _landing.DisposeAsync();
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// A row counts as empty or the viewer when it has no worker or holds the viewer's own user id.
    /// </summary>
    private bool IsEmptyOrViewer(ApptBookStaffDto s) =>
        !s.WorkerId.HasValue || s.WorkerId == Centre.Viewer.UserId;

    private static bool IsStaffed(ApptBookStaffDto s) => s.WorkerId.HasValue;

    private static bool IsLead(ApptBookStaffDto s) => s.Role == BookingRole.Lead;

    /// <summary>Whether the lead row already has a worker, so a suggestion swaps them.</summary>
    private bool HasLead => _booking?.Staff.Any(s => IsLead(s) && IsStaffed(s)) ?? false;

    /// <summary>Whether a client row carries times, a type or a place of its own.</summary>
    private static bool HasPartTimes(ApptBookClientDto c) =>
        c.Start.HasValue || c.End.HasValue || c.ClientShiftTypeId.HasValue || c.PlaceId.HasValue;
}
