/*
 * Renders the suggested-staff dialog for an appointment and reports a pick or a close to the
 * parent through callbacks. The parent drives it with Open, Busy and the Suggested list.
 * BuildRenderTree writes the markup by hand, with RenderHeader and RenderRow filling parts of the
 * same tree. After each render, OnAfterRenderAsync compares Open and Busy with their values from
 * the previous render. It uses that to focus the panel when the dialog opens, to attach a
 * JavaScript keyboard walker once ranking has finished, and to release the walker when the dialog
 * closes. ReleaseWalkAsync and DisposeAsync free the JavaScript references and ignore interop
 * failures.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

public class SuggestedStaff : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Number of rows shown before the list is expanded; with 7 suggestions, 4 rows show and the
    /// toggle reads "Show all 7".
    /// </summary>
    private const int Collapsed = 4;

    /// <summary>
    /// Captured during render: _panel receives focus on opening, and _list is the container handed
    /// to walkList.
    /// </summary>
    private ElementReference _panel, _list;
    /// <summary>
    /// The imported roster-drawer module, loaded on first need and reused; it is disposed only in
    /// DisposeAsync.
    /// </summary>
    private IJSObjectReference? _js;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    /// <summary>
    /// Handle returned by walkList; at most one is held, and it is cleared by ReleaseWalkAsync.
    /// </summary>
    private IJSObjectReference? _walk;
    /// <summary>
    /// _all expands the list and is reset on each opening; _wasOpen and _wasBusy hold the Open and
    /// Busy values seen at the end of the previous OnAfterRenderAsync.
    /// </summary>
    private bool _all, _wasOpen, _wasBusy;

    [Parameter] public bool Open { get; set; }
    [Parameter] public IReadOnlyList<ApptSuggestedStaffDto> Suggested { get; set; } = [];
    /// <summary>
    /// Receives the WorkerId of the row whose button was pressed.
    /// </summary>
    [Parameter] public EventCallback<int> OnAssign { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public bool Busy { get; set; }
    // Shown in bold at the head of the list when set.
    [Parameter] public string? For { get; set; }
    // Labels the pick buttons "Swap in" instead of "Assign".
    [Parameter] public bool Swap { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A closed dialog renders nothing, so the captured element references are used only while
        // Open is true.
        if (!Open) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abk-sgx");

        // Backdrop: clicking outside the panel closes it.
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "abk-sgxs");
        builder.AddAttribute(5, "aria-label", "Close suggestions");
        // A tabindex of -1 keeps the backdrop out of the Tab order, so keyboard users reach only
        // the panel's own controls.
        builder.AddAttribute(6, "tabindex", "-1");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n        ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "abk-sgxp");
        builder.AddAttribute(11, "role", "dialog");
        builder.AddAttribute(12, "aria-modal", "true");
        builder.AddAttribute(13, "aria-label", "Suggested staff");
        builder.AddAttribute(14, "tabindex", "-1");
        builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // Stops the keydown from bubbling, so Escape and other keys inside the panel don't reach
        // handlers on enclosing elements.
        builder.AddEventStopPropagationAttribute(16, "onkeydown", true);
        builder.AddElementReferenceCapture(17, r => _panel = r);

        // RenderHeader continues the sequence numbers from 18 to 27, so each source position keeps
        // a fixed, unique sequence number for Blazor's diffing.
        RenderHeader(builder);
        builder.AddMarkupContent(28, "\r\n            ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "abk-sgxb");
        builder.AddElementReferenceCapture(31, r => _list = r);

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "abk-sgh");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "abk-sgt");
        if (!string.IsNullOrEmpty(For))
        {
            builder.OpenElement(36, "b");
            builder.AddContent(37, For);
            builder.CloseElement();
        }
        builder.AddMarkupContent(38, "<span class=\"abk-k\">Ranked by how well they know the client, then free time and hours</span>");
        builder.CloseElement();
        builder.CloseElement();

        // Busy takes precedence: while ranking runs, neither the rows nor the expand toggle are
        // shown.
        if (Busy)
        {
            builder.OpenComponent<DsStateLoading>(39);
            builder.AddComponentParameter(40, "Label", "Ranking the staff");
            builder.CloseComponent();
        }
        else if (Suggested.Count == 0)
        {
            builder.AddMarkupContent(41, "<span class=\"abk-k\" role=\"status\">No one is free at this time</span>");
        }
        else
        {
            // Searched over the whole list, not just the visible rows, so in collapsed mode a
            // first free entry beyond row 4 means no visible button gets the "fill" style.
            var firstFree = Suggested.FirstOrDefault(s => s.Free);
            foreach (var s in Suggested.Take(_all ? Suggested.Count : Collapsed))
                RenderRow(builder, s, firstFree);
        }

        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "abk-sgf");
        // The toggle appears only when there is something hidden, that is, when there are more
        // than Collapsed suggestions.
        if (!Busy && Suggested.Count > Collapsed)
        {
            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "type", "button");
            builder.AddAttribute(96, "class", "abk-add");
            // The handler is created on this component, so the flip of _all triggers a re-render
            // with the new row count.
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _all = !_all; }));
            builder.AddContent(98, _all ? "Show fewer" : "Show all " + Suggested.Count);
            builder.CloseElement();
        }
        builder.AddMarkupContent(99, "<span class=\"abk-k\">Visible to managers · nothing is assigned until you pick</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "abk-sgxh");
        builder.AddMarkupContent(20, "<b>Suggested staff</b>\r\n                ");
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "type", "button");
        builder.AddAttribute(23, "class", "abk-ib");
        builder.AddAttribute(24, "aria-label", "Close");
        builder.AddAttribute(25, "title", "Close");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        builder.AddMarkupContent(27, "✕");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderRow(RenderTreeBuilder builder, ApptSuggestedStaffDto s, ApptSuggestedStaffDto? firstFree)
    {
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "abk-sgr");
        // An empty value marks a free row and "no" marks an unavailable one, for styling.
        builder.AddAttribute(44, "data-t", s.Free ? "" : "no");

        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "class", "abk-av");
        builder.AddAttribute(47, "aria-hidden", "true");
        builder.AddContent(48, DrawerSearch.Initials(s.Name));
        builder.CloseElement();
        builder.AddMarkupContent(49, "\r\n                            ");

        builder.OpenElement(50, "span");
        builder.AddAttribute(51, "class", "abk-sgn");
        builder.OpenElement(52, "span");
        builder.AddAttribute(53, "class", "abk-sgnm");
        builder.OpenElement(54, "b");
        builder.AddContent(55, s.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n                                ");
        builder.OpenElement(57, "span");
        builder.AddAttribute(58, "class", "abk-sgw");
        // Joins whichever of Position and Tier are not blank, for example "Nurse · Senior", just
        // "Nurse", or an empty string.
        builder.AddContent(59, string.Join(" · ", new[] { s.Position, s.Tier }.Where(x => !string.IsNullOrWhiteSpace(x))));
        builder.CloseElement();
        builder.AddMarkupContent(60, "\r\n                                ");
        builder.OpenElement(61, "span");
        builder.AddAttribute(62, "class", "abk-sgc");
        // The status chip comes from NotFree and NeedsReason, not from Free. NotFree text wins
        // over "Free only with a reason", which wins over "Free".
        if (!string.IsNullOrEmpty(s.NotFree))
        {
            builder.OpenElement(63, "span");
            builder.AddAttribute(64, "class", "abk-cp");
            builder.AddAttribute(65, "data-t", "n");
            builder.AddContent(66, s.NotFree);
            builder.CloseElement();
        }
        else if (s.NeedsReason)
        {
            builder.AddMarkupContent(67, "<span class=\"abk-cp\" data-t=\"i\">Free only with a reason</span>");
        }
        else
        {
            builder.AddMarkupContent(68, "<span class=\"abk-cp\" data-t=\"y\">Free</span>");
        }
        // The offer chip is shown in addition to the status chip, not instead of it.
        if (s.Placement == ApptPlacement.Offer)
        {
            builder.AddMarkupContent(69, "<span class=\"abk-cp\" data-t=\"i\">Goes as an offer</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n                            ");

        builder.OpenElement(71, "span");
        builder.AddAttribute(72, "class", "abk-sgm");
        builder.OpenElement(73, "span");
        builder.AddAttribute(74, "class", "abk-k");
        builder.AddContent(75, s.Hours);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(s.Travel))
        {
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "abk-k");
            builder.AddContent(78, s.Travel);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Only rows with Free set get an active button; the others get a disabled one, which the
        // walker's selector skips.
        if (s.Free)
        {
            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "type", "button");
            builder.AddAttribute(81, "class", "abk-btn abk-use");
            // Compared by reference, so only the exact first free entry is highlighted, even if
            // another entry holds equal values.
            builder.AddAttribute(82, "data-t", ReferenceEquals(s, firstFree) ? "fill" : "");
            builder.AddAttribute(83, "aria-label", (Swap ? "Swap in " : "Assign ") + s.Name);
            // The lambda captures this row's entry, so each button reports its own WorkerId.
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAssign.InvokeAsync(s.WorkerId)));
            builder.AddContent(85, Swap ? "Swap in" : "Assign");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "type", "button");
            builder.AddAttribute(88, "class", "abk-btn abk-use");
            builder.AddAttribute(89, "disabled");
            builder.AddAttribute(90, "aria-label", s.Name + " is not free");
            builder.AddContent(91, "Not free");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task KeyAsync(KeyboardEventArgs e)
    {
        // Only Escape is handled here; other keys are left to the focused element and the walker.
        if (e.Key == "Escape") await OnClose.InvokeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // Runs once per opening, on the render where Open first appears true.
            if (Open && !_wasOpen)
            {
                _all = false;
                await _panel.FocusAsync(preventScroll: true);
            }
            // Attach the keyboard walker over the usable buttons once the list has actually rendered.
            if (Open && (!_wasOpen || _wasBusy != Busy) && !Busy)
            {
                // Reached when the dialog has just opened while not busy, or when Busy has just
                // changed back to false while open; an open that starts busy attaches the walker
                // on the later render where Busy clears.
                _js ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");
                // Any earlier walker is released first, so the old list's walker never keeps
                // running alongside the new one.
                await ReleaseWalkAsync();
                // Only enabled pick buttons are included, so focus moves between rows that can be
                // assigned.
                _walk = await _js.InvokeAsync<IJSObjectReference>("walkList", _list, ".abk-use:not([disabled])");
            }
            // Closing drops the walker because the list element is no longer rendered.
            if (!Open && _wasOpen) await ReleaseWalkAsync();
        }
        // Harmless fall-through when JS interop is unavailable (SSR, render
        // mode transition) — the drawer still opens; focus is just skipped.
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
        // Recorded after the try, so a failed interop call still counts as handled and is not
        // retried until the next transition.
        _wasOpen = Open;
        _wasBusy = Busy;
    }

    /// <summary>
    /// Calls the walker's own dispose function, then releases the .NET reference; it returns at
    /// once when no walker is attached.
    /// </summary>
    private async Task ReleaseWalkAsync()
    {
        // Detach the walker before awaiting disposal, so a re-render during that await
        // can't fire a second dispose on an already-disposed reference.
        var walk = _walk;
        _walk = null;
        if (walk is null) return;
        try { await walk.InvokeVoidAsync("dispose"); await walk.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Releases the walker before the module that created it, then the module itself when it was
    /// ever imported.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseWalkAsync();
        try { if (_js is not null) await _js.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }
}
