/*
 * Shows a signed-in worker the shifts that need cover and lets them answer offers, ask for shifts,
 * or take back an ask, rendered by hand in BuildRenderTree. OnInitializedAsync registers the page
 * and its unsaved note, then calls LoadAsync. LoadAsync runs ReadOpenShiftsAsync through the kept
 * loader and sets _gated, _cover or _failure, and these choose between the gate note, the error
 * card, the loading state and the list. A card button calls OpenCompose, which sets _act and
 * _composeFor so that card shows the note box. SendAsync or WithdrawAsync then hand a call to
 * WriteAsync, which holds _busyKey while it runs, sets _said or _problem, and flags focus for
 * OnAfterRenderAsync.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.OpenShifts;

/// <summary>
/// Available shifts. A support worker sees shifts a client needs covered, answers an offer the
/// team leader has made them, and may ask for a shift themselves. An ask records interest, for
/// the team leader to give or decline.
/// </summary>
[Route("/appointments/open-shifts")]
[Layout(typeof(AppLayout))]
public class OpenShiftsPage : ComponentBase, IDisposable
{
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// The last list that loaded. It is null before the first load and after a gate. A failed
    /// reload leaves it set, so the old list keeps showing and the error card is not drawn.
    /// </summary>
    private ApptMyCoverDto? _cover;
    /// <summary>
    /// Set when ReadOpenShiftsAsync reports a gate or the API answers Forbidden or NotFound. Render
    /// checks it before everything else.
    /// </summary>
    private bool _gated;
    private string? _failure;
    /// <summary>
    /// Key of the card whose note box is open, or null when no box is open. Only one key is held,
    /// so opening a box on another card moves the box there.
    /// </summary>
    private string? _composeFor;
    /// <summary>
    /// Accept and Decline belong to offer cards and Ask belongs to open-shift cards. Render matches
    /// on both this and _composeFor, so a key on both lists opens the box only in the section that
    /// fits the act.
    /// </summary>
    private OpenShiftWords.Act? _act;
    private string? _note;
    /// <summary>
    /// Captured from the textarea in Compose and focused after a box opens, when _focusNote is set.
    /// </summary>
    private ElementReference _noteBox;
    private bool _focusNote;
    /// <summary>
    /// Key of the shift whose write is in flight. While it is set, every action button is disabled
    /// and the note box is read-only, so only one write runs at a time.
    /// </summary>
    private string? _busyKey;
    /// <summary>
    /// Outcome of the last write, shown in the answer region. OpenCompose and WriteAsync clear it
    /// together with _problem.
    /// </summary>
    private string? _said;
    private string? _problem;
    /// <summary>
    /// Registration with the editor registry for the unsaved note. Dispose releases it.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// Captured on the answer region, which is always rendered, so it can be focused after a write
    /// even when it was empty before.
    /// </summary>
    private ElementReference _answerBox;
    private bool _focusAnswer;

    /// <summary>
    /// Created on first use from the injected provider. This is lazy because the property-injected
    /// Provider is not set yet when field initialisers run.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// Optional cascading values. Every use is null-conditional, so the page still works without a
    /// tracker or a window lifetime.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private PageHistory Pages { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// The sequence numbers are fixed literals, one per call site. Blazor uses them to match frames
    /// between renders, so each must stay constant and unique within its fragment. The loops reuse
    /// the same numbers on every pass, which Blazor diffs by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost appt aos");
        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "calendar");
        builder.AddComponentParameter(4, "Title", "Available shifts");
        // The meta line is the counts text, plus " · " and the window only when Window has
        // non-whitespace text. Before any load it is null.
        builder.AddComponentParameter(5, "Meta", _cover is { } shown
            ? OpenShiftWords.Counts(shown) + (string.IsNullOrWhiteSpace(shown.Window) ? "" : " · " + shown.Window)
            : null);
        builder.AddAttribute(6, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<DsButtonControl>(7);
            // The back label comes from page history, and "Roster" is passed in for it.
            actions.AddComponentParameter(8, "Label", Pages.BackLabel("Roster"));
            actions.AddComponentParameter(9, "Size", "band");
            actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, Back));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n\r\n    ");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "centre-body");
        // The states are checked in order: gate, then failure only when nothing has loaded, then
        // loading while _cover is null, then the list.
        if (_gated)
        {
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "class", "rsh-gate");
            builder.AddContent(16, "Available shifts are not switched on for you.");
            builder.CloseElement();
        }
        else if (_failure is { } failure && _cover is null)
        {
            builder.OpenComponent<DsStateInlineError>(17);
            builder.AddComponentParameter(18, "Title", "Available shifts did not load");
            builder.AddComponentParameter(19, "Message", failure);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(21, "button");
                retry.AddAttribute(22, "class", "pctl");
                retry.AddAttribute(23, "type", "button");
                // Try again calls LoadAsync directly. LoadAsync clears _failure and _gated before
                // it reads again.
                retry.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(25, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_cover is not { } cover)
        {
            builder.OpenComponent<DsStateLoading>(26);
            builder.AddComponentParameter(27, "Lines", 5);
            builder.AddComponentParameter(28, "Label", "Loading available shifts");
            builder.CloseComponent();
        }
        else
        {
            // The ask section and the empty check both use this filtered list. The offers come
            // straight from cover.Offers.
            var open = OpenShiftWords.OpenOnly(cover);
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "aos-wrap");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "aos-note");
            builder.AddMarkupContent(33, "<b>How available shifts work</b>\r\n                    ");
            builder.OpenElement(34, "span");
            builder.AddContent(35, "Asking for a shift does not make it yours. Your team leader gives each shift, thinking of skills, experience and what the client needs, and lets you know if it is yours.");
            builder.CloseElement();
            builder.CloseElement();

            if (cover.NoHomeAddress)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "aos-note");
                builder.OpenElement(38, "b");
                builder.AddContent(39, "Shifts in every area are listed");
                builder.CloseElement();
                builder.AddMarkupContent(40, "\r\n                        ");
                builder.OpenElement(41, "span");
                builder.AddContent(42, "Your record has no home address, so shifts are not narrowed to your area. Ask your manager to add your address.");
                builder.CloseElement();
                builder.CloseElement();
            }

            // tabindex -1 lets code focus this region after a write without putting it in the tab
            // order. The status and alert roles on its children announce the outcome.
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "aos-answer");
            builder.AddAttribute(45, "tabindex", "-1");
            builder.AddElementReferenceCapture(46, value => _answerBox = value);
            if (_said is { } said)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "aos-said");
                builder.AddAttribute(49, "role", "status");
                builder.AddContent(50, said);
                builder.CloseElement();
            }
            if (_problem is { } problem)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "aos-bad");
                builder.AddAttribute(53, "role", "alert");
                builder.AddMarkupContent(54, "<b>That did not go through.</b> ");
                builder.AddContent(55, problem);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The empty note appears only when there are no offers and no open shifts.
            if (cover.Offers.Count == 0 && open.Count == 0)
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "aos-empty");
                builder.OpenElement(58, "b");
                builder.AddContent(59, "No available shifts right now");
                builder.CloseElement();
                builder.AddMarkupContent(60, "\r\n                        ");
                builder.OpenElement(61, "span");
                builder.AddContent(62, "When a shift you could take needs cover, it is listed here, and offers made to you come first.");
                builder.CloseElement();
                builder.CloseElement();
            }

            if (cover.Offers.Count > 0)
            {
                builder.OpenComponent<DsCardHead>(63);
                builder.AddComponentParameter(64, "Title", "Offered to you");
                builder.AddComponentParameter(65, "Count", (int?)cover.Offers.Count);
                builder.AddComponentParameter(66, "Size", "body");
                builder.CloseComponent();
                builder.AddMarkupContent(67, "\r\n                    ");
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "aos-list");
                for (var index = 0; index < cover.Offers.Count; index++)
                {
                    var offer = cover.Offers[index];
                    // This id ties the card's aria-labelledby to the h3 rendered by Head. The
                    // "aos-offer-" and "aos-open-" prefixes keep ids unique across the two lists.
                    var headId = $"aos-offer-{index}";
                    builder.OpenElement(70, "article");
                    builder.AddAttribute(71, "class", "aos-card");
                    builder.AddAttribute(72, "data-offer", "1");
                    builder.AddAttribute(73, "aria-labelledby", headId);
                    builder.AddContent(74, Head(offer, headId));
                    // The deadline chip is drawn only when OfferLeft has text, for example "Answer
                    // within " followed by that text.
                    if (offer.OfferLeft is { Length: > 0 } left)
                    {
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "aos-state");
                        builder.OpenComponent<DsChip>(77);
                        builder.AddComponentParameter(78, "Label", "Answer within " + left);
                        builder.AddComponentParameter(79, "Tone", "warn");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.AddContent(80, Facts(offer));
                    // An offer card shows the note box only when its key is open with Accept or
                    // Decline. An Ask on the same key shows nothing here.
                    if (_composeFor == offer.Key && _act is { } answer && answer != OpenShiftWords.Act.Ask)
                    {
                        builder.AddContent(81, Compose(offer, answer));
                    }
                    else
                    {
                        builder.OpenElement(82, "span");
                        builder.AddAttribute(83, "class", "aos-acts");
                        builder.OpenElement(84, "button");
                        builder.AddAttribute(85, "type", "button");
                        builder.AddAttribute(86, "class", "aos-btn");
                        builder.AddAttribute(87, "data-t", "fill");
                        // Disabled while any write is in flight or while the kept loader is
                        // updating, so a click never acts on a list that is changing.
                        builder.AddAttribute(88, "disabled", _busyKey is not null || Kept.Updating);
                        builder.AddAttribute(89, "aria-label", "Yes, I can take the " + OpenShiftWords.TitleOf(offer) + " shift on " + OpenShiftWords.When(offer));
                        // offer is declared inside the loop body, so each lambda captures its own
                        // card rather than the last one.
                        builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCompose(OpenShiftWords.Act.Accept, offer)));
                        builder.AddContent(91, "Yes, I can take it");
                        builder.CloseElement();
                        builder.AddMarkupContent(92, "\r\n                                        ");
                        builder.OpenElement(93, "button");
                        builder.AddAttribute(94, "type", "button");
                        builder.AddAttribute(95, "class", "aos-btn");
                        builder.AddAttribute(96, "disabled", _busyKey is not null || Kept.Updating);
                        builder.AddAttribute(97, "aria-label", "No, I cannot take the " + OpenShiftWords.TitleOf(offer) + " shift on " + OpenShiftWords.When(offer));
                        builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCompose(OpenShiftWords.Act.Decline, offer)));
                        builder.AddContent(99, "No, I cannot take it");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (open.Count > 0)
            {
                builder.OpenComponent<DsCardHead>(100);
                builder.AddComponentParameter(101, "Title", "Available shifts you could ask for");
                builder.AddComponentParameter(102, "Count", (int?)open.Count);
                builder.AddComponentParameter(103, "Size", "body");
                builder.CloseComponent();
                builder.AddMarkupContent(104, "\r\n                    ");
                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "aos-list");
                for (var index = 0; index < open.Count; index++)
                {
                    var shift = open[index];
                    var headId = $"aos-open-{index}";
                    // The hand chosen for the shift decides which control the card shows when its
                    // note box is closed.
                    var hand = OpenShiftWords.HandOf(shift);
                    builder.OpenElement(107, "article");
                    builder.AddAttribute(108, "class", "aos-card");
                    builder.AddAttribute(109, "aria-labelledby", headId);
                    builder.AddContent(110, Head(shift, headId));
                    if (shift.Asked)
                    {
                        builder.OpenElement(111, "span");
                        builder.AddAttribute(112, "class", "aos-state");
                        builder.OpenComponent<DsChip>(113);
                        builder.AddComponentParameter(114, "Label", "You asked for this shift");
                        builder.AddComponentParameter(115, "Tone", "good");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.AddContent(116, Facts(shift));
                    // The note box opens on an open-shift card only for an Ask on this key.
                    if (_composeFor == shift.Key && _act == OpenShiftWords.Act.Ask)
                    {
                        builder.AddContent(117, Compose(shift, OpenShiftWords.Act.Ask));
                    }
                    else
                    {
                        // Ask shows the ask button, and Withdraw shows the take-back button.
                        // WithdrawBlocked shows the server's reason, or nothing when the reason is
                        // empty. Any other hand shows a fixed line saying the shift cannot be
                        // asked for.
                        switch (hand)
                        {
                            case OpenShiftWords.Hand.Ask:
                                builder.OpenElement(118, "span");
                                builder.AddAttribute(119, "class", "aos-acts");
                                builder.OpenElement(120, "button");
                                builder.AddAttribute(121, "type", "button");
                                builder.AddAttribute(122, "class", "aos-btn");
                                builder.AddAttribute(123, "data-t", "fill");
                                builder.AddAttribute(124, "disabled", _busyKey is not null || Kept.Updating);
                                builder.AddAttribute(125, "aria-label", "Ask for the " + OpenShiftWords.TitleOf(shift) + " shift on " + OpenShiftWords.When(shift));
                                builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCompose(OpenShiftWords.Act.Ask, shift)));
                                builder.AddContent(127, "Ask for this shift");
                                builder.CloseElement();
                                builder.CloseElement();
                                break;
                            case OpenShiftWords.Hand.Withdraw:
                                builder.OpenElement(128, "span");
                                builder.AddAttribute(129, "class", "aos-acts");
                                builder.OpenElement(130, "button");
                                builder.AddAttribute(131, "type", "button");
                                builder.AddAttribute(132, "class", "aos-btn");
                                builder.AddAttribute(133, "disabled", _busyKey is not null || Kept.Updating);
                                // A null value drops the attribute, so only the card being sent is
                                // marked busy.
                                builder.AddAttribute(134, "aria-busy", _busyKey == shift.Key ? "true" : null);
                                builder.AddAttribute(135, "aria-label", "Take back my ask for the " + OpenShiftWords.TitleOf(shift) + " shift on " + OpenShiftWords.When(shift));
                                // Taking back an ask goes straight to the write, with no note box.
                                builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WithdrawAsync(shift)));
                                builder.AddContent(137, _busyKey == shift.Key ? "Taking it back…" : "Take back my ask");
                                builder.CloseElement();
                                builder.CloseElement();
                                break;
                            case OpenShiftWords.Hand.WithdrawBlocked:
                                if (shift.WithdrawBlocked is { Length: > 0 } blocked)
                                {
                                    builder.OpenElement(138, "span");
                                    builder.AddAttribute(139, "class", "aos-k");
                                    builder.AddContent(140, blocked);
                                    builder.CloseElement();
                                }
                                break;
                            default:
                                builder.OpenElement(141, "span");
                                builder.AddAttribute(142, "class", "aos-k");
                                builder.AddContent(143, "You cannot ask for this shift now.");
                                builder.CloseElement();
                                break;
                        }
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The freshness registration is made before the first load, so the Loaded call inside
    /// LoadAsync reaches it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Pages.Here(Nav.Uri, "Available shifts");
        // The tracker reports something unsaved only while a box is open and the note has
        // non-whitespace text. Otherwise it returns null. Without a window lifetime it gets a
        // default token.
        _tracked = Editors.Track(() =>
        {
            if (_composeFor is null || string.IsNullOrWhiteSpace(_note)) return null;
            return "Available shift note";
        }, Lifetime?.Closed ?? default);
        // ??= keeps the page from registering twice if this runs again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// Picks up an ask or an offer made since this page loaded, without taking the screen away from
    /// someone mid way through asking for a shift.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // A refresh is skipped while a note box is open or a write is in flight. This keeps the
        // list steady under the user.
        if (_composeFor is not null || _busyKey is not null) return;
        await LoadAsync();
        // InvokeAsync runs the re-render on the component's dispatcher, because this callback
        // comes from the tracker rather than from a UI event.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // Both flags are reset before each read, so a retry or refresh starts clean. _cover is
        // left alone so the old list stays visible while the read runs.
        _failure = null;
        _gated = false;
        try
        {
            // Only a worker with appointments switched on, who is not a client, sees the list.
            await Kept.RunAsync(
                key: $"roster.open-shifts",
                fetch: ReadOpenShiftsAsync,
                onLoaded: read => { _gated = read.Gated; _cover = read.Cover; if (!read.Gated) _freshnessSource?.Loaded(); },
                changed: StateHasChanged, onFail: null);
        }
        catch (ApiException ex) when (ex.StatusCode is System.Net.HttpStatusCode.Forbidden
                                       or System.Net.HttpStatusCode.NotFound)
        {
            // Switched off for this account, or not allowed -- a clean note, not an error card.
            _cover = null;
            _gated = true;
        }
        catch (Exception ex)
        {
            // Any other failure becomes a message. It shows only if no list has loaded yet.
            _failure = ex.ToUserMessage();
        }
    }

    private sealed record OpenShiftsRead(bool Gated, ApptMyCoverDto? Cover);

    /// <summary>
    /// Permissions are read first. When they gate the user, the list call is never made and the
    /// read returns a null cover.
    /// </summary>
    private async Task<OpenShiftsRead> ReadOpenShiftsAsync()
    {
        var perms = await Api.GetCurrentUserPermissionsAsync();
        if (!perms.AppointmentsOn || perms.IsClient)
            return new OpenShiftsRead(true, null);
        var cover = await Api.GetMyOpenShiftsAsync();
        return new OpenShiftsRead(false, cover);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render but does nothing unless a focus flag is set. If both flags
        // are set, the note box wins.
        if (!_focusNote && !_focusAnswer) return;
        // The note box to write in when asking, the answer live region to hear when it is done.
        var where = _focusNote ? _noteBox : _answerBox;
        // The flags are cleared before the await, so a render that happens during focusing does
        // not focus again.
        _focusNote = _focusAnswer = false;
        // Focus is best effort. A JS error, a lost circuit or an element reference that cannot be
        // used is ignored.
        try { await where.FocusAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Goes back through page history, with "/appointments" as the fallback path.
    /// </summary>
    private void Back() => Pages.Back("/appointments");

    // ---- small fragments ----

    private RenderFragment Head(ApptOpenShiftDto shift, string id) => builder =>
    {
        // The h3 carries the id that the card's aria-labelledby points to. The priority chip uses
        // the "bad" tone when BadgeTone returns "danger" and "warn" for anything else.
        builder.OpenElement(144, "span");
        builder.AddAttribute(145, "class", "aos-ch");
        builder.OpenElement(146, "h3");
        builder.AddAttribute(147, "class", "aos-ct");
        builder.AddAttribute(148, "id", id);
        builder.AddContent(149, OpenShiftWords.TitleOf(shift));
        builder.CloseElement();
        if (shift.PriorityBadge is { Length: > 0 } badge)
        {
            builder.OpenComponent<DsChip>(150);
            builder.AddComponentParameter(151, "Label", badge);
            builder.AddComponentParameter(152, "Tone", OpenShiftWords.BadgeTone(badge) == "danger" ? "bad" : "warn");
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    private RenderFragment Facts(ApptOpenShiftDto shift) => builder =>
    {
        // When and hours always appear. Support, Where, Client and Note appear only when they have
        // a value.
        builder.OpenElement(153, "dl");
        builder.AddAttribute(154, "class", "aos-facts");
        builder.AddMarkupContent(155, "<dt>When</dt>\r\n            ");
        builder.OpenElement(156, "dd");
        builder.AddContent(157, OpenShiftWords.When(shift));
        builder.AddMarkupContent(158, " · ");
        builder.AddContent(159, OpenShiftWords.Hours(shift.Hours));
        builder.CloseElement();
        // Category may return null, and then the Support row is left out.
        if (OpenShiftWords.Category(shift) is { } category)
        {
            builder.AddMarkupContent(160, "<dt>Support</dt>\r\n                ");
            builder.OpenElement(161, "dd");
            builder.AddContent(162, category);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(shift.Suburb))
        {
            builder.AddMarkupContent(163, "<dt>Where</dt>\r\n                ");
            builder.OpenElement(164, "dd");
            builder.AddContent(165, shift.Suburb);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(shift.ClientGender))
        {
            builder.AddMarkupContent(166, "<dt>Client</dt>\r\n                ");
            builder.OpenElement(167, "dd");
            builder.AddContent(168, shift.ClientGender);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(shift.Note))
        {
            builder.AddMarkupContent(169, "<dt>Note</dt>\r\n                ");
            builder.OpenElement(170, "dd");
            builder.AddAttribute(171, "class", "aos-pre");
            builder.AddContent(172, shift.Note);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private RenderFragment Compose(ApptOpenShiftDto shift, OpenShiftWords.Act act) => builder =>
    {
        // Computed once per render. It drives aria-invalid, the counter text and whether Send is
        // enabled, so all three agree.
        var fits = OpenShiftWords.NoteFits(_note);
        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "aos-compose");
        builder.AddAttribute(175, "role", "group");
        builder.AddAttribute(176, "aria-label", OpenShiftWords.ComposeTitle(act));
        builder.OpenElement(177, "b");
        builder.AddContent(178, OpenShiftWords.ComposeTitle(act));
        builder.CloseElement();
        builder.AddMarkupContent(179, "\r\n            ");
        builder.OpenElement(180, "span");
        builder.AddAttribute(181, "class", "aos-k");
        builder.AddContent(182, OpenShiftWords.ComposeLine(act));
        builder.CloseElement();
        builder.AddMarkupContent(183, "\r\n            ");
        builder.AddMarkupContent(184, "<label class=\"aos-lab\" for=\"aos-note\">Note for your team leader (optional)</label>\r\n            ");
        builder.OpenElement(185, "span");
        builder.AddAttribute(186, "class", "aos-box");
        builder.OpenElement(187, "textarea");
        builder.AddAttribute(188, "id", "aos-note");
        builder.AddAttribute(189, "class", "aos-ta");
        builder.AddAttribute(190, "rows", "3");
        builder.AddAttribute(191, "maxlength", 550);
        builder.AddAttribute(192, "spellcheck", "true");
        builder.AddAttribute(193, "lang", "en-NZ");
        // Read-only while a write is in flight, so the note cannot change after it has been sent.
        builder.AddAttribute(194, "readonly", _busyKey is not null);
        builder.AddAttribute(195, "aria-invalid", fits ? null : "true");
        builder.AddAttribute(196, "aria-describedby", "aos-note-count");
        builder.AddAttribute(197, "value", BindConverter.FormatValue(_note));
        // The binder writes _note on every keystroke. SetUpdatesAttributeName tells the renderer
        // that the browser already updates value, so the caret is not reset.
        builder.AddAttribute(198, "oninput", EventCallback.Factory.CreateBinder(this, (Action<string?>)(value => _note = value), _note));
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(199, value => _noteBox = value);
        builder.CloseElement();
        builder.AddMarkupContent(200, "\r\n                ");
        builder.OpenComponent<DsGrammar>(201);
        builder.AddComponentParameter(202, "Value", _note);
        builder.AddComponentParameter(203, "Label", "Note for your team leader");
        builder.AddComponentParameter(204, "Disabled", _busyKey is not null);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(205, "\r\n            ");
        builder.OpenElement(206, "span");
        builder.AddAttribute(207, "class", "aos-k");
        builder.AddAttribute(208, "id", "aos-note-count");
        builder.AddAttribute(209, "data-bad", fits ? null : "1");
        // The count is the length of NoteOf(_note), or 0 when that is null. Once the note no
        // longer fits, the count is replaced with the limit message.
        builder.AddContent(210, fits
            ? $"{OpenShiftWords.NoteOf(_note)?.Length ?? 0} of 500 characters"
            : "A note can be 500 characters at most.");
        builder.CloseElement();
        builder.AddMarkupContent(211, "\r\n            ");
        builder.OpenElement(212, "span");
        builder.AddAttribute(213, "class", "aos-acts");
        builder.OpenElement(214, "button");
        builder.AddAttribute(215, "type", "button");
        builder.AddAttribute(216, "class", "aos-btn");
        // A decline is styled as a danger action, and accept and ask as fill.
        builder.AddAttribute(217, "data-t", act == OpenShiftWords.Act.Decline ? "danger" : "fill");
        // Send is disabled while a write runs or while the note does not fit.
        builder.AddAttribute(218, "disabled", _busyKey is not null || !fits);
        builder.AddAttribute(219, "aria-busy", _busyKey == shift.Key ? "true" : null);
        builder.AddAttribute(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
        builder.AddContent(221, _busyKey == shift.Key ? "Sending…" : OpenShiftWords.SendWords(act));
        builder.CloseElement();
        builder.AddMarkupContent(222, "\r\n                ");
        builder.OpenElement(223, "button");
        builder.AddAttribute(224, "type", "button");
        builder.AddAttribute(225, "class", "aos-btn");
        builder.AddAttribute(226, "disabled", _busyKey is not null);
        // Cancel is disabled while busy, and CloseCompose checks the same thing itself.
        builder.AddAttribute(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCompose));
        builder.AddContent(228, "Cancel");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    // ---- the questions ----

    /// <summary>Open the note box for an ask or an answer to an offer.</summary>
    private void OpenCompose(OpenShiftWords.Act act, ApptOpenShiftDto shift)
    {
        // Opening a box replaces any box already open, clears the note and the last outcome, and
        // flags the note box for focus after render.
        _act = act;
        _composeFor = shift.Key;
        _note = null;
        _said = _problem = null;
        _focusNote = true;
    }

    private void CloseCompose()
    {
        // Closing is refused during a write. The last outcome is left showing.
        if (_busyKey is not null) return;
        _act = null;
        _composeFor = null;
        _note = null;
    }

    /// <summary>
    /// The answer to an offer, or an ask for a shift. The decision is the team leader's: an ask
    /// records interest.
    /// </summary>
    private async Task SendAsync()
    {
        // These guards repeat the button's conditions, because a click can arrive after state has
        // moved on. With no act, no open key, a write in flight or a note too long, nothing is
        // sent.
        if (_act is not { } act || _composeFor is not { } key || _busyKey is not null
         || !OpenShiftWords.NoteFits(_note)) return;
        // NoteOf turns the raw text into the note that is sent.
        var note = OpenShiftWords.NoteOf(_note);
        // Accept and Decline answer the offer, with Yes true only for Accept. Ask sends an ask for
        // the open shift.
        await WriteAsync(key, act, () => act != OpenShiftWords.Act.Ask
            ? Api.AnswerOpenShiftOfferAsync(new ApptMyCoverAnswerRequest { Key = key, Yes = act == OpenShiftWords.Act.Accept, Note = note })
            : Api.AskForOpenShiftAsync(new ApptMyCoverRequest { Key = key, Note = note }));
    }

    /// <summary>Withdraw an ask that has not been decided yet.</summary>
    private Task WithdrawAsync(ApptOpenShiftDto shift) =>
        WriteAsync(shift.Key, null, () => Api.WithdrawOpenShiftAskAsync(new ApptMyCoverRequest { Key = shift.Key }));

    /// <summary>
    /// Send the write and put its result in words, with the live region announcing it.
    /// </summary>
    private async Task WriteAsync(string key, OpenShiftWords.Act? act, Func<Task<ApptMyCoverResultDto>> write)
    {
        // Marks the key busy and clears the last outcome before the write starts.
        _busyKey = key;
        _said = _problem = null;
        try
        {
            var result = await write();
            // A problem from the server leaves the box and the note open so the user can change
            // them. Only a clean result closes the box and clears the note.
            if (result.Problem is { Length: > 0 } problem)
                _problem = problem;
            else
            {
                _said = OpenShiftWords.Done(act, result.Repeated);
                _act = null;
                _composeFor = null;
                _note = null;
            }
            // The answer carries the fresh list when it has one; otherwise the list is read again.
            if (result.Cover is { } cover)
            {
                _cover = cover;
                _freshnessSource?.Loaded();
            }
            else
            {
                // Busy is cleared before the reload, so any render during it no longer shows this
                // card as sending.
                _busyKey = null;
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            // A thrown error is shown as a problem and the box stays open.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // Busy is cleared on every path. Focus moves to the answer region only when there is
            // an outcome to announce.
            _busyKey = null;
            _focusAnswer = _said is not null || _problem is not null;
        }
    }
}
