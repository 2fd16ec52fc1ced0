/*
 * Renders the held-work list as a slide-out dialog layer, reading all of its content from
 * HeldWorkWatch on each render: rows still waiting, rows that need the user, the set-aside
 * section, and which row, if any, has a standing throw-away ask. User actions call back into the
 * watch (Ask, CancelAsk, KeepOld, ThrowAwayAsync, SendNow, ToggleSetAside, CloseList). The watch's
 * Changed event then re-renders the view. Focus moves are made in OnAfterRenderAsync. It compares
 * the current open and asking state with what the previous render left in _wasOpen and _wasAsking,
 * so focus moves only when that state changes. When Screens.On is false, nothing is rendered and
 * no subscription is made.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// "What is waiting to send" for a computer that can hold work.
///
/// The list is the one place where the held work and its state meet: rows still waiting, rows
/// Raldalio did not take, and rows set aside because they could not be opened.
/// </summary>
/// <remarks>
/// While the list is open this view owns the layer's keyboard: Escape cancels a standing ask first,
/// and otherwise closes the list.
///
/// The panel takes focus when it opens. An ask moves it to Cancel; once the ask ends, focus goes back
/// to the row's throw-away button if that row is still listed, and otherwise to the panel. Panel and
/// ask are <c>tabindex="-1"</c> wrappers, which never enter the tab order. The whole layer is
/// <c>inert</c> while the list is closed.
///
/// Focus by id goes through <c>./_content/EvtaRel.UI/shell.js</c>.
/// </remarks>
public class WaitingToSend : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only to import the shell module whose focusById moves focus to an element by id.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private ConnectionScreens Screens { get; set; } = null!;
    [Inject] private HeldWorkWatch Held { get; set; } = null!;

    /// <summary>
    /// Filled by the element reference capture on the panel div, so it is usable only after a
    /// render has produced the panel. FocusPanelAsync swallows the failure if it is not.
    /// </summary>
    private ElementReference _panel;
    /// <summary>
    /// The list's open state as of the last OnAfterRenderAsync, so the panel takes focus once per
    /// opening rather than on every render.
    /// </summary>
    private bool _wasOpen;
    /// <summary>
    /// The item being asked about as of the last OnAfterRenderAsync. A difference from the current
    /// Held.Asking is what triggers a focus move.
    /// </summary>
    private Guid? _wasAsking;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With screens off, not even the inert wrapper is emitted, so there is no layer in the
        // page at all.
        if (!Screens.On)
            return;

        // While the list is closed the watch is not queried: the collections are empty and
        // asideLine is null. The closed, inert layer then holds only the header and the
        // empty-state line.
        var open = Held.ListOpen;
        var rows = open ? Held.Rows() : Array.Empty<WaitingRow>();
        var needsYou = open ? Held.NeedsYouRows() : Array.Empty<NeedsYouRow>();
        var asideLine = open ? Held.SetAsideLine : null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap hw-slide");
        builder.AddAttribute(2, "data-open", open ? "1" : "0");
        // A boolean attribute value: Blazor writes inert as present when true and omits it when
        // false.
        builder.AddAttribute(3, "inert", !open);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dscrim");
        // Clicking the scrim closes the list the same way the ✕ button and Escape do, including
        // sending focus back to the hw-see element.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "drw hw-drw");
        builder.AddAttribute(10, "role", "dialog");
        builder.AddAttribute(11, "aria-modal", "true");
        builder.AddAttribute(12, "aria-labelledby", "hw-title");
        builder.AddAttribute(13, "tabindex", "-1");
        // Placed on the panel, so an Escape pressed in any focused control inside it reaches
        // OnKeyDown as the event bubbles.
        builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddElementReferenceCapture(15, panel => _panel = panel);

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "dhead");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "dhead-t");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "dhead-n");
        builder.AddAttribute(22, "id", "hw-title");
        builder.AddContent(23, "Waiting to send");
        builder.CloseElement();
        // The disclosure appears only when the watch supplies a line. Its aria-controls names the
        // hw-aside section, which is rendered further down only while SetAsideOpen is true.
        if (asideLine is { } line)
        {
            // It has its own disclosure button rather than styled text. Styling plain text
            // as a link promises nothing a screen reader can use.
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "dhead-s");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "hw-aside-see");
            builder.AddAttribute(29, "aria-expanded", Held.SetAsideOpen ? "true" : "false");
            builder.AddAttribute(30, "aria-controls", "hw-aside");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Held.ToggleSetAside));
            builder.AddContent(32, line);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(33, " ");
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "class", "dhead-x");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "title", "Close");
        builder.AddAttribute(38, "aria-label", "Close");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddContent(40, "✕");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(41, " ");

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "hw-body");

        // Empty both when the list is closed and when nothing is waiting. The Needs you and Set
        // aside sections are built independently, so this line can sit above a Needs you section.
        if (rows.Count == 0)
        {
            // Reachable in normal use, so it is their normal state and said plainly.
            builder.OpenElement(44, "p");
            builder.AddAttribute(45, "class", "hw-none");
            builder.AddContent(46, "Nothing is waiting to send.");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(47, "ul");
            builder.AddAttribute(48, "class", "hw-rows");
            builder.AddAttribute(49, "aria-labelledby", "hw-title");
            foreach (var row in rows)
            {
                builder.OpenElement(50, "li");
                builder.AddAttribute(51, "class", "hw-row");
                // Keying each li by row.Key ties its DOM element to that row across re-renders.
                // When other rows arrive or leave, a focused button or an open ask stays on the
                // right row.
                builder.SetKey(row.Key);
                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "hw-head");
                builder.AddContent(54, row.Head);
                builder.CloseElement();
                builder.AddMarkupContent(55, " ");
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "hw-when");
                builder.AddContent(58, row.When);
                builder.CloseElement();
                // The title attribute repeats the typed text, so the full text can also be read as
                // a tooltip.
                if (row.Typed is { } typed)
                {
                    builder.OpenElement(59, "span");
                    builder.AddAttribute(60, "class", "hw-typed");
                    builder.AddAttribute(61, "title", typed);
                    builder.AddContent(62, typed);
                    builder.CloseElement();
                }
                // Only rows that carry an item id, and for which the watch says the old choice
                // shows, get the old-item line and its actions. The ask, keep, throw-away and
                // focus ids are all keyed on oldId.
                if (row.Item is { } oldId && Held.OldChoiceShows(row))
                {
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "hw-old");
                    builder.AddContent(65, Held.OldLine(row));
                    builder.CloseElement();
                    // While this row is the one being asked about, the ask replaces the action
                    // buttons, so Send now, Keep and Throw away are absent until the ask ends. The
                    // question's wording depends on whether the typed text is still kept with its
                    // form.
                    if (Held.Asking == oldId)
                    {
                        builder.AddContent(66, Ask(oldId,
                            Held.KeptInForm(oldId)
                                ? "Throw this away? It will not be sent. What you typed is still kept with its form on this computer, and stays in this list until you add it again or throw it away there."
                                : "Throw this away? What you typed will be gone from this computer and cannot be brought back.",
                            "Throw away"));
                    }
                    else
                    {
                        // Keep is a plain button; the caution belongs on the one that discards.
                        builder.OpenElement(67, "span");
                        builder.AddAttribute(68, "class", "hw-acts");
                        // Offered only on rows that can send. It is still shown but disabled while
                        // the watch's CanSendNow is false.
                        if (row.CanSend)
                        {
                            builder.OpenElement(69, "button");
                            builder.AddAttribute(70, "type", "button");
                            builder.AddAttribute(71, "class", "pctl");
                            builder.AddAttribute(72, "disabled", !Held.CanSendNow);
                            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Held.SendNow));
                            builder.AddContent(74, "Send now");
                            builder.CloseElement();
                        }
                        builder.OpenElement(75, "button");
                        builder.AddAttribute(76, "type", "button");
                        builder.AddAttribute(77, "class", "pctl");
                        builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepAsync(oldId)));
                        builder.AddContent(79, "Keep");
                        builder.CloseElement();
                        if (Held.DiscardAllowed)
                        {
                            builder.OpenElement(80, "button");
                            builder.AddAttribute(81, "type", "button");
                            builder.AddAttribute(82, "class", "pctl pctl-danger");
                            // The id is built from the item id in "N" format, 32 hex digits
                            // without hyphens. OnAfterRenderAsync rebuilds the same string to put
                            // focus back here after a cancelled ask, so the two formats must
                            // match.
                            builder.AddAttribute(83, "id", "hw-throw-" + oldId.ToString("N"));
                            // Disabled while the row is being sent, so a send in flight cannot be
                            // discarded from here.
                            builder.AddAttribute(84, "disabled", row.Sending);
                            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskAsync(oldId)));
                            builder.AddContent(86, "Throw away");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    // A per-row message from the watch. role=status lets assistive technology
                    // announce it when it changes.
                    if (Held.RowSays(oldId) is { } whyOld)
                    {
                        builder.OpenElement(87, "span");
                        builder.AddAttribute(88, "class", "hw-row-says");
                        builder.AddAttribute(89, "role", "status");
                        builder.AddContent(90, whyOld);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (needsYou.Any())
        {
            // Raldalio could not take these and they are never sent again by themselves. So each
            // says what Raldalio answered, quotes the reference as it now stands so it is
            // verifiable, and offers the one thing the user can do: Discard. Nothing here
            // drives a send, because re-sending what Raldalio refused proves nothing.
            builder.OpenElement(91, "section");
            builder.AddAttribute(92, "class", "hw-sec");
            builder.AddAttribute(93, "aria-labelledby", "hw-needs-title");
            builder.OpenElement(94, "h3");
            builder.AddAttribute(95, "class", "hw-sec-t");
            builder.AddAttribute(96, "id", "hw-needs-title");
            builder.AddContent(97, "Needs you");
            builder.CloseElement();
            builder.AddMarkupContent(98, " ");
            builder.OpenElement(99, "p");
            builder.AddAttribute(100, "class", "hw-sec-s");
            builder.AddContent(101, "Raldalio did not take these. They are not sent again by themselves.");
            builder.CloseElement();
            builder.AddMarkupContent(102, " ");
            builder.OpenElement(103, "ul");
            builder.AddAttribute(104, "class", "hw-rows");
            builder.AddAttribute(105, "aria-labelledby", "hw-needs-title");
            foreach (var need in needsYou)
            {
                builder.OpenElement(106, "li");
                builder.AddAttribute(107, "class", "hw-row");
                // Keyed like the waiting rows, so an ask or focus on one need stays with it when
                // the list shifts.
                builder.SetKey(need.Key);
                builder.OpenElement(108, "span");
                builder.AddAttribute(109, "class", "hw-head");
                builder.AddContent(110, need.Head);
                builder.CloseElement();
                builder.AddMarkupContent(111, " ");
                builder.OpenElement(112, "span");
                builder.AddAttribute(113, "class", "hw-when");
                builder.AddContent(114, need.When);
                builder.CloseElement();
                builder.AddMarkupContent(115, " ");
                builder.OpenElement(116, "span");
                builder.AddAttribute(117, "class", "hw-said");
                builder.AddContent(118, need.Says);
                builder.CloseElement();
                // The reference line is shown only when the need carries one, formatted by
                // HeldWorkEndRules.ReferenceLine.
                if (need.Reference is { } reference)
                {
                    builder.OpenElement(119, "span");
                    builder.AddAttribute(120, "class", "hw-when");
                    builder.AddContent(121, HeldWorkEndRules.ReferenceLine(reference));
                    builder.CloseElement();
                }
                // Once the watch has read the typed content, it is shown in full, with the title
                // only when it is non-blank, or as a cannot-be-shown line when TypedFor returns
                // null. Before that, only the first line, if any, is shown.
                if (Held.TypedRead(need.ItemId))
                {
                    if (Held.TypedFor(need.ItemId) is { } typed)
                    {
                        builder.OpenElement(122, "span");
                        builder.AddAttribute(123, "class", "hw-typed-k");
                        builder.AddContent(124, "What you typed");
                        builder.CloseElement();
                        if (!string.IsNullOrWhiteSpace(typed.Title))
                        {
                            builder.OpenElement(125, "span");
                            builder.AddAttribute(126, "class", "hw-typed-t");
                            builder.AddContent(127, typed.Title);
                            builder.CloseElement();
                        }
                        builder.OpenElement(128, "span");
                        builder.AddAttribute(129, "class", "hw-typed-b");
                        builder.AddContent(130, typed.Body);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(131, "span");
                        builder.AddAttribute(132, "class", "hw-when");
                        builder.AddContent(133, "What you typed cannot be shown just now.");
                        builder.CloseElement();
                    }
                }
                else if (need.FirstLine is { } firstLine)
                {
                    builder.OpenElement(134, "span");
                    builder.AddAttribute(135, "class", "hw-typed");
                    builder.AddAttribute(136, "title", firstLine);
                    builder.AddContent(137, firstLine);
                    builder.CloseElement();
                }
                // Discard is the only action on these rows, and it appears only when discarding is
                // allowed.
                if (Held.DiscardAllowed)
                {
                    if (Held.Asking == need.ItemId)
                    {
                        builder.AddContent(138, Ask(need.ItemId,
                            Held.KeptInForm(need.ItemId)
                                ? "Discard this? It will not be sent. What you typed is still kept with its form on this computer, and stays in this list until you add it again or throw it away there."
                                : "Discard this? What you typed will be gone from this computer and cannot be brought back.",
                            "Discard"));
                    }
                    else
                    {
                        builder.OpenElement(139, "span");
                        builder.AddAttribute(140, "class", "hw-acts");
                        builder.OpenElement(141, "button");
                        builder.AddAttribute(142, "type", "button");
                        builder.AddAttribute(143, "class", "pctl pctl-danger");
                        // Uses the same hw-throw- id pattern as the waiting rows, so the refocus
                        // after a cancelled ask works in either list.
                        builder.AddAttribute(144, "id", "hw-throw-" + need.ItemId.ToString("N"));
                        builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskAsync(need.ItemId)));
                        builder.AddContent(146, "Discard");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                if (Held.RowSays(need.ItemId) is { } whyNeed)
                {
                    builder.OpenElement(147, "span");
                    builder.AddAttribute(148, "class", "hw-row-says");
                    builder.AddAttribute(149, "role", "status");
                    builder.AddContent(150, whyNeed);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // The open check is needed because SetAside is enumerated straight from the watch rather
        // than emptied when closed, and SetAsideOpen can stay set after the list closes.
        if (open && Held.SetAsideOpen)
        {
            builder.OpenElement(151, "section");
            builder.AddAttribute(152, "class", "hw-sec");
            builder.AddAttribute(153, "id", "hw-aside");
            builder.AddAttribute(154, "aria-labelledby", "hw-aside-title");
            builder.OpenElement(155, "h3");
            builder.AddAttribute(156, "class", "hw-sec-t");
            builder.AddAttribute(157, "id", "hw-aside-title");
            builder.AddContent(158, "Set aside");
            builder.CloseElement();
            builder.AddMarkupContent(159, " ");
            builder.OpenElement(160, "p");
            builder.AddAttribute(161, "class", "hw-sec-s");
            builder.AddContent(162, "These could not be opened on this computer, so they cannot be sent. They are kept, not deleted.");
            builder.CloseElement();
            builder.AddMarkupContent(163, " ");
            builder.OpenElement(164, "ul");
            builder.AddAttribute(165, "class", "hw-rows");
            builder.AddAttribute(166, "aria-labelledby", "hw-aside-title");
            // Set-aside entries are not keyed. Each entry is labelled "Change", with its time
            // phrased by HeldWorkEndRules.SetAsideWhen against the watch's UtcNow.
            foreach (var saved in Held.SetAside)
            {
                builder.OpenElement(167, "li");
                builder.AddAttribute(168, "class", "hw-row");
                builder.OpenElement(169, "span");
                builder.AddAttribute(170, "class", "hw-head");
                builder.AddContent(171, "Change");
                builder.CloseElement();
                builder.AddMarkupContent(172, " ");
                builder.OpenElement(173, "span");
                builder.AddAttribute(174, "class", "hw-when");
                builder.AddContent(175, HeldWorkEndRules.SetAsideWhen(saved, Held.UtcNow));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // These three close the body, the panel and the outer wrapper, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes only while screens are on. Dispose removes the handler either way.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Screens.On)
            Held.Changed += OnChanged;
    }

    /// <summary>
    /// Changed may be raised outside the renderer's synchronization context. InvokeAsync moves
    /// StateHasChanged onto it.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Returns a fragment inserted with AddContent, so its sequence numbers belong to its own frame
    /// list. Held.Asking holds a single item id, so at most one ask is rendered, and the fixed
    /// Cancel id hw-ask-cancel stays unique on the page.
    /// </summary>
    private RenderFragment Ask(Guid itemId, string question, string act) => builder =>
    {
        // The group is labelled by its question; Cancel takes the focus once the ask has painted.
        builder.OpenElement(176, "span");
        builder.AddAttribute(177, "class", "hw-ask");
        builder.AddAttribute(178, "role", "group");
        // Each ask's label id includes the item id, so the group's accessible name is its own
        // question.
        builder.AddAttribute(179, "aria-labelledby", $"hw-ask-{itemId:N}");
        builder.OpenElement(180, "span");
        builder.AddAttribute(181, "class", "hw-ask-say");
        builder.AddAttribute(182, "id", $"hw-ask-{itemId:N}");
        builder.AddContent(183, question);
        builder.CloseElement();
        builder.AddMarkupContent(184, " ");
        builder.OpenElement(185, "span");
        builder.AddAttribute(186, "class", "hw-acts");
        builder.OpenElement(187, "button");
        builder.AddAttribute(188, "type", "button");
        builder.AddAttribute(189, "class", "pctl");
        builder.AddAttribute(190, "id", "hw-ask-cancel");
        builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAskAsync));
        builder.AddContent(192, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(193, " ");
        builder.OpenElement(194, "button");
        builder.AddAttribute(195, "type", "button");
        builder.AddAttribute(196, "class", "pctl hw-go");
        builder.AddAttribute(197, "data-tone", "error");
        // The confirming button calls ThrowAwayAsync directly. The end of the ask is noticed by
        // OnAfterRenderAsync when Asking changes, and it then sends focus to the panel because the
        // row is gone.
        builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Held.ThrowAwayAsync(itemId)));
        builder.AddContent(199, act);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The ask opening or closing is only seen once a render has carried it, so focus follows
        // it here rather than where the ask was started or cancelled.
        var asking = Screens.On ? Held.Asking : (Guid?)null;
        // An example trace. When Asking goes from null to X, Cancel takes focus. When X goes back
        // to null after Cancel, row X is still listed and its hw-throw button takes focus. After a
        // throw-away, row X is gone and the panel takes focus. A direct change from X to Y focuses
        // Cancel again.
        if (asking != _wasAsking)
        {
            var before = _wasAsking;
            _wasAsking = asking;
            if (asking != null)
                await FocusAsync("hw-ask-cancel");
            else if (before is { } gone)
            {
                if (Still(gone))
                    await FocusAsync("hw-throw-" + gone.ToString("N"));
                else if (before != null)
                    await FocusPanelAsync(); // the row is gone, and its buttons with it.
            }
        }

        // Handled after the ask, so opening the list ends with focus on the panel. On closing
        // nothing happens here, because CloseAsync has already moved focus to hw-see.
        var open = Screens.On && Held.ListOpen;
        if (open == _wasOpen)
            return;
        _wasOpen = open;
        if (!open)
            return;
        await FocusPanelAsync();
    }

    /// <summary>
    /// Other keys are ignored. Escape first ends a standing ask and closes the list only when there
    /// is none.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key != "Escape")
            return;
        if (Held.Asking != null)
            Held.CancelAsk();
        else
            await CloseAsync();
    }

    /// <summary>
    /// These wrappers return a completed Task to fit the event callback. The re-render that shows
    /// or removes the ask comes from the watch's Changed event.
    /// </summary>
    private Task AskAsync(Guid itemId)
    {
        Held.Ask(itemId);
        return Task.CompletedTask;
    }

    private Task CancelAskAsync()
    {
        Held.CancelAsk();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps the old held item and puts the focus back on the panel, since the row's buttons may
    /// not be there after the next render.
    /// </summary>
    private async Task KeepAsync(Guid itemId)
    {
        // KeepOld is called before the focus move, so the focus is set on a panel that still
        // exists whatever happens to the row.
        Held.KeepOld(itemId);
        await FocusPanelAsync();
    }

    /// <summary>Whether the row the ask was opened on is still in a list, read from the watch's own
    /// state.</summary>
    private bool Still(Guid itemId) =>
        Held.Rows().Any(r => r.Item is { } id && id == itemId) ||
        Held.NeedsYouRows().Any(n => n.ItemId == itemId);

    /// <summary>Focus the panel without scrolling it. A failure is swallowed: focus is a lost
    /// nicety, never a crash.</summary>
    private async Task FocusPanelAsync()
    {
        try
        {
            // The argument is preventScroll, so focusing does not scroll the panel.
            await _panel.FocusAsync(true);
        }
        catch { }
    }

    /// <summary>
    /// A null id does nothing. The module is imported again on each call. JS errors and a dropped
    /// circuit are swallowed, so a lost focus move never fails the calling handler.
    /// </summary>
    private async Task FocusAsync(string? id)
    {
        if (id == null)
            return;
        try
        {
            var js = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            await js.InvokeVoidAsync("focusById", id);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// The list is closed before focus moves to hw-see, an element outside this component.
    /// </summary>
    private async Task CloseAsync()
    {
        Held.CloseList();
        await FocusAsync("hw-see");
    }

    public void Dispose() => Held.Changed -= OnChanged;
}
