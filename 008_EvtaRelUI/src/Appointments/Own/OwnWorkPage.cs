/*
 * Shows a support worker's shifts, ready-to-invoice total and sent invoices for one client at a
 * time, over a four-week window. Data comes from the API in two steps: the client list first, then
 * the roster for the chosen client and window, kept in private fields that the render method
 * reads. The client picker, the Earlier/Later buttons, Add hours and Send invoice change those
 * fields and then call ReadAsync again, and a sequence counter drops any answer that a newer read
 * has overtaken. Three side panels are always rendered; each is driven by its own request field,
 * which clicking a row sets and closing clears.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>
/// "Your work": a support worker's own side of the roster, for the
/// clients this login belongs to. They look at their shifts, add their
/// own hours where allowed, and send an invoice that lands on the
/// client's To do list. One client on the page at a time, because the
/// roster below is then one client's too.
/// </summary>
[Route("/work")]
[Layout(typeof(AppLayout))]
public class OwnWorkPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Every roster and invoice call on this page goes through this client.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// Cascaded from an ancestor and may be absent, so every use below is null-conditional and the
    /// page works without freshness tracking.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Null until the first client read succeeds. The render method uses that to tell "still
    /// loading" apart from "no clients" (an empty list).
    /// </summary>
    private List<OwnWorkClientDto>? _clients;
    private OwnWorkDto? _work;
    /// <summary>
    /// Zero means no client is chosen. ReadAsync does nothing while it stays zero or below.
    /// </summary>
    private int _clientId;
    /// <summary>
    /// First day of the roster window. ReadAsync asks for this day through the 27 days after it.
    /// </summary>
    private DateTime _from;
    /// <summary>
    /// Page-level error. While set, it replaces the whole body, including the "no clients" note and
    /// the roster.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Number of the invoice just sent, shown as a status note. Changing client or window clears
    /// it.
    /// </summary>
    private string? _sent;
    private string? _sendFailure;
    private bool _sending;
    /// <summary>
    /// These three hold the request for each side panel. A non-null value is what gets handed to
    /// the matching panel, and that panel's OnClose sets it back to null.
    /// </summary>
    private OwnShiftSlide? _shift;
    private OwnBookSlide? _book;
    private OwnInvoiceSlide? _invoice;

    /// <summary>
    /// The roster is read four weeks at a time; Earlier and Later move
    /// by a whole window.
    /// </summary>
    private const int WindowDays = 28;

    /// <summary>
    /// Raised by each ReadAsync call. A response counts only if no later read has started by the
    /// time it arrives.
    /// </summary>
    private int _seq;
    /// <summary>
    /// Registration returned by the freshness tracker. Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// The integer passed with each builder call is a fixed sequence number that the renderer uses
    /// to match elements between renders. They must stay unique and in order, so inserting markup
    /// means renumbering.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(2, "Your work");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "appt own-work");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "own-work-h");
        __builder.AddMarkupContent(8, "<h1>Your work</h1>");
        // Copies of fields taken just before each branch, so a branch tests and uses the same
        // value.
        OwnWorkDto? header;
        string? failure;

        var clients = _clients;

        // The picker only appears with two or more clients. With exactly one there is nothing to
        // choose, and ReadClientsAsync has already selected it.
        if (clients is not null && clients.Count > 1)
        {
            __builder.OpenElement(9, "label");
            __builder.AddAttribute(10, "class", "abk-fr");
            __builder.AddMarkupContent(11, "<span class=\"abk-k\">Client</span>\r\n                ");
            __builder.OpenElement(12, "select");
            __builder.AddAttribute(13, "class", "abk-in");
            // The select's value is bound one way. ClientAsync reads the new choice from the
            // change event.
            __builder.AddAttribute(14, "value", _clientId);
            __builder.AddAttribute(15, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ChangeEventArgs>(this, ClientAsync));
            foreach (var client in _clients)
            {
                __builder.OpenElement(16, "option");
                __builder.AddAttribute(17, "value", client.ClientId);
                __builder.AddContent(18, client.Name);
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The heading details, the window buttons and Add hours wait for a loaded roster. They
        // stay hidden while the first read is running and after a client switch has cleared _work.
        header = _work;

        if (header is not null)
        {
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "abk-k");
            __builder.AddContent(21, header.ClientName);
            __builder.AddMarkupContent(22, " · ");
            __builder.AddContent(23, OwnRosterWords.Period(header.From, header.To));
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\r\n            ");
            __builder.OpenElement(25, "button");
            __builder.AddAttribute(26, "type", "button");
            __builder.AddAttribute(27, "class", "dlink");
            // -1 and +1 are whole windows. StepAsync multiplies them by WindowDays, so Earlier
            // moves _from back 28 days.
            __builder.AddAttribute(28, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => StepAsync(-1)));
            __builder.AddAttribute(29, "aria-label", "Four weeks earlier");
            __builder.AddContent(30, "Earlier");
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\r\n            ");
            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "type", "button");
            __builder.AddAttribute(34, "class", "dlink");
            __builder.AddAttribute(35, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => StepAsync(+1)));
            __builder.AddAttribute(36, "aria-label", "Four weeks later");
            __builder.AddContent(37, "Later");
            __builder.CloseElement();

            // Add hours only shows when the loaded roster says this login may add its own hours.
            if (header.AddsOwnHours)
            {
                __builder.OpenComponent<DsButtonPrimary>(38);
                __builder.AddComponentParameter(39, "Label", "Add hours");
                __builder.AddComponentParameter(40, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, AddHoursAsync)));
                __builder.CloseComponent();
            }
        }

        __builder.CloseElement();
        failure = _failure;

        // The branches run in a fixed order: error first, then loading (clients not read), then no
        // clients, then the roster. So a failed client read shows the error even though _clients
        // was never set.
        if (failure is not null)
        {
            __builder.OpenComponent<DsStateInlineError>(41);
            __builder.AddComponentParameter(42, "Title", "Your work did not load");
            __builder.AddComponentParameter(43, "Message", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(failure));
            __builder.CloseComponent();
        }
        else if (_clients is null)
        {
            __builder.OpenComponent<DsStateLoading>(44);
            __builder.AddComponentParameter(45, "Label", "Loading your work");
            __builder.CloseComponent();
        }
        else if (_clients.Count == 0)
        {
            // Reached when the client read succeeded but returned an empty list. _clientId is then
            // 0, and no roster read happens.
            __builder.AddMarkupContent(46, "<div class=\"empty\"><b>Nothing here</b><span>No client has given you a login for their own roster.</span></div>");
        }
        else
        {
            var work = _work;

            // Clients are known but the roster is not, for example right after a client switch.
            // This shows the same loading state as the first load.
            if (work is not null)
            {
                __builder.OpenElement(47, "section");
                __builder.AddAttribute(48, "class", "abk-cd");
                __builder.AddAttribute(49, "aria-labelledby", "own-shifts");
                __builder.OpenElement(50, "div");
                __builder.AddAttribute(51, "class", "abk-cdh");
                __builder.OpenElement(52, "h2");
                __builder.AddAttribute(53, "class", "abk-cdt");
                __builder.AddAttribute(54, "id", "own-shifts");
                __builder.AddContent(55, "Your shifts with ");
                __builder.AddContent(56, work.ClientFirst);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(57, "\r\n            ");
                __builder.OpenElement(58, "div");
                __builder.AddAttribute(59, "class", "abk-cdb");

                // The empty note checks every shift, but the rows below are drawn only for shifts
                // that carry an Own part.
                if (work.Shifts.Count == 0)
                {
                    __builder.AddMarkupContent(60, "<span class=\"abk-k\">No shifts in these four weeks.</span>");
                }
                else
                {
                    __builder.OpenElement(61, "ul");
                    __builder.AddAttribute(62, "class", "own-list");

                    // The filter means card.Own is never null inside the loop, which is why the
                    // null-forgiving access below is fine.
                    foreach (var card in work.Shifts.Where(s => s.Own is not null))
                    {
                        var own = card.Own!;
                        __builder.OpenElement(63, "li");
                        __builder.AddAttribute(64, "class", "own-row");
                        __builder.OpenElement(65, "button");
                        __builder.AddAttribute(66, "type", "button");
                        __builder.AddAttribute(67, "class", "dlink own-row-n");
                        // Each iteration has its own copy of the foreach variable, so each row's
                        // click opens the panel for that row's shift.
                        __builder.AddAttribute(68, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => _shift = new OwnShiftSlide(own.ShiftId, false)));
                        __builder.AddContent(69, OwnRosterWords.When(card.Start, card.End));
                        __builder.AddMarkupContent(70, " · ");
                        __builder.AddContent(71, own.TypeName);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(72, "\r\n                                ");
                        __builder.OpenElement(73, "span");
                        __builder.AddAttribute(74, "class", "own-row-v");
                        __builder.AddContent(75, OwnRosterWords.Hours(own.Hours));
                        __builder.AddMarkupContent(76, " · ");
                        __builder.AddContent(77, OwnRosterWords.Money(own.Cost));
                        __builder.CloseElement();
                        // A shift that is already on an invoice shows that invoice's number as a
                        // tag.
                        var invoiceNumber = own.InvoiceNumber;

                        if (invoiceNumber is not null)
                        {
                            __builder.OpenElement(78, "span");
                            __builder.AddAttribute(79, "class", "abk-tag");
                            __builder.AddContent(80, invoiceNumber);
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(81, "\r\n        ");
                __builder.OpenElement(82, "div");
                __builder.AddAttribute(83, "class", "own-pane");
                __builder.OpenElement(84, "section");
                __builder.AddAttribute(85, "class", "abk-cd");
                __builder.AddAttribute(86, "aria-labelledby", "own-ready");
                __builder.AddMarkupContent(87, "<div class=\"abk-cdh\"><h2 class=\"abk-cdt\" id=\"own-ready\">Ready to invoice</h2></div>\r\n                ");
                __builder.OpenElement(88, "div");
                __builder.AddAttribute(89, "class", "abk-cdb");

                // With invoicing off for this login, none of the ready total, held note, send
                // button or send result is shown.
                if (!work.SendsInvoices)
                {
                    __builder.OpenElement(90, "span");
                    __builder.AddAttribute(91, "class", "abk-k");
                    __builder.AddContent(92, work.ClientFirst + " has not ticked Send invoices on your login, so your hours are not invoiced from here.");
                    __builder.CloseElement();
                }
                else
                {
                    var ready = work.Ready;

                    if (ready is not null)
                    {
                        __builder.OpenElement(93, "span");
                        __builder.AddAttribute(94, "class", "abk-k");
                        __builder.AddContent(95, OwnRosterWords.Total(ready));
                        __builder.AddContent(96, " for ");
                        __builder.AddContent(97, OwnRosterWords.Period(ready.PeriodFrom, ready.PeriodTo));
                        __builder.CloseElement();
                    }

                    var held = work.ReadyHeld;

                    // A held reason takes the place of the Send button, so sending is not offered
                    // even when a Ready total exists. The button needs both no hold and a Ready
                    // total.
                    if (held is not null)
                    {
                        __builder.OpenElement(98, "p");
                        __builder.AddAttribute(99, "class", "dnote");
                        __builder.AddAttribute(100, "data-tone", "warn");
                        __builder.AddAttribute(101, "role", "note");
                        __builder.AddContent(102, held);
                        __builder.CloseElement();
                    }
                    else if (work.Ready is not null)
                    {
                        __builder.OpenComponent<DsButtonPrimary>(103);
                        // SendAsync sets _sending before its first await. The event callback
                        // renders at that point, so the label and Busy state show while the
                        // request is running.
                        __builder.AddComponentParameter(104, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_sending ? "Sending…" : "Send invoice"));
                        __builder.AddComponentParameter(105, "Busy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_sending));
                        __builder.AddComponentParameter(106, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, SendAsync)));
                        __builder.CloseComponent();
                        __builder.AddMarkupContent(107, "\r\n                            ");
                        __builder.OpenElement(108, "span");
                        __builder.AddAttribute(109, "class", "abk-k");
                        __builder.AddContent(110, "It goes to ");
                        __builder.AddContent(111, work.ClientFirst);
                        __builder.AddContent(112, "'s To do list. Its shifts can be changed again only if ");
                        __builder.AddContent(113, work.ClientFirst);
                        __builder.AddContent(114, " sends it back.");
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddMarkupContent(115, "<span class=\"abk-k\">There are no finished hours to invoice yet.</span>");
                    }

                    // The send result notes render below whichever of held, button or "nothing
                    // ready" was chosen above.
                    var sent = _sent;

                    if (sent is not null)
                    {
                        __builder.OpenElement(116, "p");
                        __builder.AddAttribute(117, "class", "dnote");
                        __builder.AddAttribute(118, "role", "status");
                        __builder.AddContent(119, "Invoice ");
                        __builder.AddContent(120, sent);
                        __builder.AddContent(121, " sent to ");
                        __builder.AddContent(122, work.ClientFirst);
                        __builder.AddContent(123, ".");
                        __builder.CloseElement();
                    }

                    var sendFailure = _sendFailure;

                    if (sendFailure is not null)
                    {
                        __builder.OpenElement(124, "p");
                        __builder.AddAttribute(125, "class", "dnote");
                        __builder.AddAttribute(126, "data-tone", "bad");
                        __builder.AddAttribute(127, "role", "alert");
                        __builder.AddContent(128, sendFailure);
                        __builder.CloseElement();
                    }
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(129, "\r\n            ");
                __builder.OpenElement(130, "section");
                __builder.AddAttribute(131, "class", "abk-cd");
                __builder.AddAttribute(132, "aria-labelledby", "own-invoices");
                __builder.AddMarkupContent(133, "<div class=\"abk-cdh\"><h2 class=\"abk-cdt\" id=\"own-invoices\">Your invoices</h2></div>\r\n                ");
                __builder.OpenElement(134, "div");
                __builder.AddAttribute(135, "class", "abk-cdb");

                // The empty note is shown together with an empty list element, not in place of it.
                if (work.Invoices.Count == 0)
                {
                    __builder.AddMarkupContent(136, "<span class=\"abk-k\">None sent yet.</span>");
                }

                __builder.OpenElement(137, "ul");
                __builder.AddAttribute(138, "class", "own-list");

                foreach (var invoice in work.Invoices)
                {
                    __builder.OpenElement(139, "li");
                    __builder.AddAttribute(140, "class", "own-row");
                    __builder.OpenElement(141, "button");
                    __builder.AddAttribute(142, "type", "button");
                    __builder.AddAttribute(143, "class", "dlink own-row-n");
                    // As with shifts, each row's click captures its own invoice and opens the
                    // invoice panel for that id.
                    __builder.AddAttribute(144, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => _invoice = new OwnInvoiceSlide(invoice.Id)));
                    __builder.AddContent(145, invoice.Number);
                    __builder.AddMarkupContent(146, " · ");
                    __builder.AddContent(147, OwnRosterWords.Money(invoice.Amount));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(148, "\r\n                                ");
                    __builder.OpenElement(149, "span");
                    __builder.AddAttribute(150, "class", "abk-tag");
                    __builder.AddAttribute(151, "data-t", OwnRosterWords.StateTone(invoice));
                    // The tag text is the invoice's stage. The tooltip gives the fuller state as
                    // the worker sees it (asClient false).
                    __builder.AddAttribute(152, "title", OwnRosterWords.State(invoice, asClient: false, mayClaim: true));
                    __builder.AddContent(153, OwnRosterWords.Stage(invoice));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<DsStateLoading>(154);
                __builder.AddComponentParameter(155, "Label", "Loading your work");
                __builder.CloseComponent();
            }
        }

        // The panels are added after the body on every render, whatever branch ran, and their open
        // or closed state comes only from their request fields.
        __builder.OpenComponent<OwnShiftPanel>(156);
        __builder.AddComponentParameter(157, "Request", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<OwnShiftSlide>(_shift));
        // After a change inside the shift panel, the roster is read again so rows, totals and
        // invoice tags show the result.
        __builder.AddComponentParameter(158, "OnClose", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => _shift = null)));
        __builder.AddComponentParameter(159, "OnChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ReadAsync)));
        // The shift panel can pass control to another panel. SlideAsync decides where it goes.
        __builder.AddComponentParameter(160, "OnSlide", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<RosterSlide>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<RosterSlide>(this, SlideAsync)));
        __builder.CloseComponent();
        __builder.AddMarkupContent(161, "\r\n    ");
        __builder.OpenComponent<OwnShiftDrawer>(162);
        __builder.AddComponentParameter(163, "Request", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<OwnBookSlide>(_book));
        __builder.AddComponentParameter(164, "OnClose", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => _book = null)));
        __builder.AddComponentParameter(165, "OnSaved", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<OwnShiftSavedDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<OwnShiftSavedDto>(this, SavedAsync)));
        __builder.CloseComponent();
        __builder.AddMarkupContent(166, "\r\n    ");
        __builder.OpenComponent<OwnInvoicePanel>(167);
        __builder.AddComponentParameter(168, "Request", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<OwnInvoiceSlide>(_invoice));
        // Opened as the worker, not the client, matching the State wording used in the invoice
        // list.
        __builder.AddComponentParameter(169, "AsClient", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
        __builder.AddComponentParameter(170, "OnClose", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => _invoice = null)));
        __builder.AddComponentParameter(171, "OnChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ReadAsync)));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    public void Dispose()
    {
        // Releases the freshness registration, if there is one, so its callback stops refreshing
        // this page once it is gone.
        _freshnessSource?.Dispose();
    }

    protected override async Task OnInitializedAsync()
    {
        // The refresh callback runs the same two-step load as the first load, then asks for a
        // render through InvokeAsync because the trigger may come from outside this component's
        // own event flow.
        _freshnessSource = Freshness?.Register(async () =>
        {
            if (await ReadClientsAsync())
            {
                await ReadAsync();
            }

            await InvokeAsync(StateHasChanged);
        });

        var today = DateTime.Today;
        // Counts back to the Monday of the previous week. (7 + DayOfWeek - 1) % 7 is days since
        // Monday, because Sunday is 0. Wednesday: (7+3-1)%7 = 2, two days back to Monday, then 7
        // more. Sunday: 6 back, then 7. The 28-day window therefore starts a week before the
        // current week.
        _from = today.AddDays(-((7 + (int)today.DayOfWeek - 1) % 7) - 7);

        // The roster is read only once the client list has loaded. On failure _failure is already
        // set and the page shows the error.
        if (await ReadClientsAsync())
        {
            await ReadAsync();
        }
    }

    /// <summary>
    /// The clients this login belongs to, and the first of them chosen
    /// when none is chosen yet.
    /// </summary>
    private async Task<bool> ReadClientsAsync()
    {
        try
        {
            _clients = await Api.GetOwnWorkClientsAsync();
            // A client already chosen is kept across reloads. Otherwise the first in the list is
            // taken, and an empty list leaves 0.
            _clientId = _clientId > 0 ? _clientId : _clients.FirstOrDefault()?.ClientId ?? 0;

            // With no client, ReadAsync returns early and never reports Loaded, so it is reported
            // here.
            if (_clientId <= 0)
            {
                _freshnessSource?.Loaded();
            }

            return true;
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
            return false;
        }
    }

    private async Task ReadAsync()
    {
        if (_clientId <= 0)
        {
            return;
        }

        // Taken before the await. If the worker clicks Later twice quickly, the first response
        // sees a newer _seq and is dropped instead of overwriting the second.
        var seq = ++_seq;

        try
        {
            var work = await Api.GetOwnWorkAsync(_clientId, _from, _from.AddDays(WindowDays - 1));

            // A stale response changes nothing: not the roster, not the error, not the freshness
            // state.
            if (seq != _seq)
            {
                return;
            }

            _work = work;
            // A null roster is treated as a lapsed login for this client, which makes the page
            // error visible. A successful non-null read clears any earlier error.
            _failure = work is null ? "Your login for this client has stopped." : null;
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // A stale failure is dropped too, so an old error cannot hide a newer roster. Because
            // errors are caught here, callers of ReadAsync never see an exception.
            if (seq != _seq)
            {
                return;
            }

            _failure = ex.ToUserMessage();
        }
    }

    private async Task ClientAsync(ChangeEventArgs e)
    {
        // A value that does not parse as an integer is ignored, and the current client stays.
        if (!int.TryParse(e.Value?.ToString(), out var id))
        {
            return;
        }

        _clientId = id;
        // Clearing the roster and all messages makes the page show loading until the new client's
        // roster arrives. The window start _from is kept.
        _work = null;
        _sent = null;
        _sendFailure = null;
        _failure = null;
        await ReadAsync();
    }

    private async Task StepAsync(int pages)
    {
        // The old roster stays visible until the new window's read comes back. Only the send
        // messages are cleared.
        _from = _from.AddDays(pages * WindowDays);
        _sent = null;
        _sendFailure = null;
        await ReadAsync();
    }

    private Task AddHoursAsync()
    {
        // Starts a new entry for today from 9:00 to 11:00 for the chosen client. The drawer opens
        // once this is set.
        _book = new OwnBookSlide(_clientId, Start: DateTime.Today.AddHours(9), End: DateTime.Today.AddHours(11));
        return Task.CompletedTask;
    }

    private Task SlideAsync(RosterSlide slide)
    {
        // Any slide request closes the shift panel. Only a booking request goes on to open the
        // drawer, and other slide types just close it.
        _shift = null;

        if (slide is OwnBookSlide book)
        {
            _book = book;
        }

        return Task.CompletedTask;
    }

    private async Task SavedAsync(OwnShiftSavedDto saved)
    {
        // Closes the drawer before reading again, so the saved hours appear in the roster and in
        // the ready total.
        _book = null;
        await ReadAsync();
    }

    private async Task SendAsync()
    {
        // Guards against a second click while a send is still running, and against sending before
        // a roster has loaded.
        if (_sending || _work is null)
        {
            return;
        }

        // Earlier send results are cleared, so only this attempt's outcome is shown.
        _sending = true;
        _sent = null;
        _sendFailure = null;

        try
        {
            // The invoice number is kept for the status note. The reread then moves its shifts and
            // total from Ready into Your invoices.
            _sent = (await Api.SendOwnInvoiceAsync(_clientId)).Number;
            await ReadAsync();
        }
        catch (Exception ex)
        {
            _sendFailure = ex.ToUserMessage();
        }
        finally
        {
            // Runs on success and failure alike, so the button always becomes usable again.
            _sending = false;
        }
    }
}
