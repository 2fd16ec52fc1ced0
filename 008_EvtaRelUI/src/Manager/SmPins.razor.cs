/*
 * Shows the clients that have pinned journal entries or notes, and lets the user unpin them. It
 * renders a card head with a back button. Under it comes either an empty message, or a listbox of
 * clients beside a pane listing the selected client's pinned items, grouped by kind. Selection
 * lives in `_picked`, and `Picked` resolves it against the current client list on every render.
 * Unpinning calls the API, edits `Pins.Items` and `Pins.Clients` in place instead of reloading,
 * and then raises `OnChanged`. `_busy` blocks overlapping unpins, and `_error` carries a failure
 * message into a flash shown below everything.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

public class SmPins : ComponentBase
{
    /// <summary>
    /// Used only by `UnpinAsync`, to clear the pin on the server.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// When the cascaded value is true, the card head gets a null title and only shows its hint and
    /// back button.
    /// </summary>
    [CascadingParameter(Name = "DashAreaHosted")] public bool Hosted { get; set; }
    /// <summary>
    /// `UnpinAsync` changes its `Items` and `Clients` lists directly, so what this component shows
    /// after an unpin comes from local edits rather than a fresh read.
    /// </summary>
    [Parameter, EditorRequired] public CaseloadPinsDto Pins { get; set; } = new();
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Client id set by clicking a client; it may be null, or name a client no longer in the list,
    /// and `Picked` handles both.
    /// </summary>
    private int? _picked;
    /// <summary>
    /// True while an unpin call is in flight; it disables every Unpin button and makes further
    /// clicks return at once.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Message from the last failed unpin; each new attempt clears it before calling the API.
    /// </summary>
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0,"div");
        __builder.AddAttribute(1, "class", "smp");

        __builder.OpenComponent<DsCardHead>(2);
        // A null title when hosted, otherwise a fixed heading.
        __builder.AddComponentParameter(3, "Title", Hosted ? null : "Pinned for assessments");
        __builder.AddComponentParameter(4, "Level", 0);
        __builder.AddComponentParameter(5, "Hint", SmPinWords.Sub(Pins));
        __builder.AddComponentParameter(6, "Rule", true);
        __builder.AddComponentParameter(7, "Class", "smp-head");
        __builder.AddAttribute(8, "Lead", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(9, "button");
            __builder2.AddAttribute(10, "type", "button");
            __builder2.AddAttribute(11, "class", "jr-back");
            __builder2.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
            __builder2.AddContent(13, "← Your team");
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();

        if (Pins.Clients.Count == 0)
        {
            __builder.AddMarkupContent(14, "<div class=\"jr-empty\"><b>Nothing pinned</b><span>Pin a journal entry or a note and it waits here for that client\'s next assessment.</span></div>");
        }
        else
        {
            // Read once per render, so the highlighted list entry and the detail pane always
            // describe the same client.
            var picked = Picked;
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "smp-split");

            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "smp-list");
            __builder.AddAttribute(19, "role", "listbox");
            __builder.AddAttribute(20, "aria-label", "Clients with pins");

            foreach (PinnedClientDto client in Pins.Clients)
            {
                // For example, with `Picked` resolving to client 7, only the button whose
                // `ClientId` is 7 gets `aria-selected` true and `data-on` "1".
                bool on = picked is not null && client.ClientId == picked.ClientId;
                __builder.OpenElement(21, "button");
                __builder.AddAttribute(22, "type", "button");
                __builder.AddAttribute(23, "class", "smp-client");
                __builder.AddAttribute(24, "role", "option");
                __builder.AddAttribute(25, "aria-selected", on ? "true" : "false");
                __builder.AddAttribute(26, "data-on", on ? "1" : "0");
                // The click only stores the id; the event callback then re-renders, and `Picked`
                // picks it up.
                __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picked = client.ClientId));
                __builder.OpenElement(28, "b");
                __builder.AddContent(29, client.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(30, "\r\n                        ");
                __builder.OpenElement(31, "span");
                // Passing null leaves the attribute out, so only overdue clients carry
                // `data-soon`.
                __builder.AddAttribute(32, "data-soon", client.AssessmentOverdue ? "1" : null);
                __builder.AddContent(33, SmPinWords.Review(client, Today));
                __builder.CloseElement();
                __builder.AddMarkupContent(34, "\r\n                        ");
                __builder.OpenElement(35, "span");
                // Counts this client's pins by scanning all items for each client button.
                __builder.AddContent(36, SmPinWords.Count(Pins.Items.Count(i => i.AboutId == client.ClientId)));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();

            if (picked is not null)
            {
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "smp-x");

                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "smp-xh");
                __builder.OpenElement(41, "span");
                __builder.AddAttribute(42, "class", "smp-titles");
                __builder.OpenElement(43, "span");
                __builder.AddAttribute(44, "class", "smp-title");
                __builder.AddContent(45, picked.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(46, "\r\n                            ");
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "smp-sub");
                __builder.AddContent(49, SmPinWords.Since(picked));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(50, "\r\n                        ");
                __builder.OpenElement(51, "a");
                __builder.AddAttribute(52, "class", "jr-link");
                __builder.AddAttribute(53, "href", $"/people/{picked.ClientId}?tab=plan");
                __builder.AddContent(54, "Open plan");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.AddMarkupContent(55, "\r\n                    ");
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "class", "smp-xb");
                // Only the picked client's items are passed to `SmPinWords.Groups`, which yields
                // (kind, rows) pairs; each pair becomes a label followed by its rows.
                foreach ((string kind, List<CaseloadFeedItemDto> rows) g in SmPinWords.Groups(Pins.Items.Where(i => i.AboutId == picked.ClientId)))
                {
                    __builder.OpenElement(58, "div");
                    __builder.AddAttribute(59, "class", "smp-grp");
                    __builder.OpenElement(60, "span");
                    __builder.AddAttribute(61, "class", "jr-k");
                    __builder.AddContent(62, g.kind);
                    __builder.CloseElement();
                    foreach (CaseloadFeedItemDto item in g.rows)
                    {
                        __builder.OpenElement(63, "div");
                        __builder.AddAttribute(64, "class", "smp-item");
                        __builder.OpenElement(65, "span");
                        __builder.AddAttribute(66, "class", "smp-item-t");
                        __builder.OpenElement(67, "span");
                        __builder.AddAttribute(68, "class", "jr-row jr-tight");
                        __builder.OpenElement(69, "span");
                        __builder.AddAttribute(70, "class", "jr-badge");
                        __builder.AddAttribute(71, "data-k", "kind");
                        __builder.AddContent(72, item.Kind);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(73, "\r\n                                                ");
                        __builder.OpenElement(74, "span");
                        __builder.AddAttribute(75, "class", "jr-meta");
                        __builder.AddContent(76, SmPinWords.Meta(item));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(77, "\r\n                                            ");
                        __builder.OpenElement(78, "span");
                        __builder.AddAttribute(79, "class", "jr-text jr-small");
                        __builder.AddContent(80, SmPinWords.Text(item));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // The button appears only where `SmPinWords.MayUnpin` allows it for this
                        // item, given `Pins.ReviewsJournals`.
                        if (SmPinWords.MayUnpin(item, Pins.ReviewsJournals))
                        {
                            __builder.OpenElement(81, "button");
                            __builder.AddAttribute(82, "type", "button");
                            __builder.AddAttribute(83, "class", "jr-pin");
                            __builder.AddAttribute(84, "data-on", "1");
                            __builder.AddAttribute(85, "aria-pressed", "true");
                            __builder.AddAttribute(86, "disabled", _busy);
                            __builder.AddAttribute(87, "title", "Take it off what the next assessment reads");
                            // The lambda captures this loop's item, so each button unpins its own
                            // entry.
                            __builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnpinAsync(item)));
                            __builder.AddContent(89, "Unpin");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // Rendered outside the empty/split branch, so a failure still shows even after the last
        // client has left the list.
        if (_error is not null)
        {
            __builder.OpenElement(90, "div");
            __builder.AddAttribute(91, "class", "jr-flash");
            __builder.AddAttribute(92, "data-k", "bad");
            __builder.AddAttribute(93, "aria-live", "polite");
            __builder.OpenElement(94, "span");
            __builder.AddAttribute(95, "class", "jr-grow");
            __builder.AddContent(96, _error);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    private static DateTime Today => Raldalio.Core.Time.NzClock.Today;

    /// <summary>
    /// Falls back to the first client when nothing matches `_picked`. For example, `_picked` = 7
    /// after client 7's last pin was removed selects `Clients[0]`; it is null only when there are
    /// no clients.
    /// </summary>
    private PinnedClientDto? Picked =>
        Pins.Clients.FirstOrDefault(c => c.ClientId == _picked) ?? Pins.Clients.FirstOrDefault();

    /// <summary>
    /// Unpins the entry and drops it from the live list without re-reading;
    /// a client with nothing left pinned leaves the list too.
    /// </summary>
    private async Task UnpinAsync(CaseloadFeedItemDto item)
    {
        // A second click during a call returns without doing anything.
        if (_busy) return;
        _busy = true; _error = null;
        try
        {
            // Only the kind "Note" goes to the note endpoint; every other kind is treated as a
            // journal entry, and false clears the pin.
            if (item.Kind == "Note") await Api.PinNoteAsync(item.Id, false);
            else await Api.PinJournalAsync(item.Id, false);

            // Reached only after the API call succeeds; if it throws, both lists stay as they were
            // and the message goes to `_error`.
            Pins.Items.Remove(item);
            // When the client has no items left, it is removed from `Clients`; `Picked` then moves
            // to the first remaining client, or the empty message shows.
            if (Pins.Items.All(i => i.AboutId != item.AboutId))
                Pins.Clients.RemoveAll(c => c.ClientId == item.AboutId);

            // The parent is told after the local lists are updated; an exception from its handler
            // also ends up in `_error`.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _error = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
