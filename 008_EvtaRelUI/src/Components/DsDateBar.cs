using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Appointments;

namespace EvtaRel.UI.Components;

/// <summary>
/// The date bar: the view's own line above the grid. It states the date, steps
/// back and forward, and offers the way back to today when the view is elsewhere.
/// </summary>
public class DsDateBar : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Captured on each render; used both as the focus landing's scope and as the element the
    /// centring script watches.
    /// </summary>
    private ElementReference _root;

    private KeyboardLanding _landing;

    private IJSObjectReference _centring;
    /// <summary>
    /// Set before the import is tried, so a failed or disconnected import is not retried on every
    /// later render.
    /// </summary>
    private bool _watchAsked;

    /// <summary>What the cluster states, between the steps.</summary>
    [Parameter] public string DateLabel { get; set; } = "";
    /// <summary>The step back, named for what it leads to.</summary>
    [Parameter] public string PrevLabel { get; set; } = "";
    /// <summary>The step forward.</summary>
    [Parameter] public string NextLabel { get; set; } = "";
    /// <summary>Whether the step buttons are shown.</summary>
    [Parameter] public bool Arrows { get; set; } = true;
    /// <summary>Small words beside the date, when there are any.</summary>
    [Parameter] public string Caption { get; set; }
    /// <summary>Steps the cluster, -1 or +1, whatever it counts in.</summary>
    [Parameter] public EventCallback<int> OnStep { get; set; }
    /// <summary>Extra links shown with the date, before the way back to today.</summary>
    [Parameter] public RenderFragment Links { get; set; }
    /// <summary>Whether the window shows somewhere other than today — the line offers the way back only when it can be needed.</summary>
    [Parameter] public bool AwayFromToday { get; set; }
    /// <summary>The way back. Run through the keyboard landing, so focus returns to where it was.</summary>
    [Parameter] public EventCallback OnToday { get; set; }
    /// <summary>Content at the far end of the line, after the arrows.</summary>
    [Parameter] public RenderFragment Right { get; set; }
    /// <summary>Shown in place of the date label when given.</summary>
    [Parameter] public RenderFragment Name { get; set; }
    /// <summary>A full-width line under the bar.</summary>
    [Parameter] public RenderFragment Under { get; set; }
    /// <summary>Content at the start of the bar.</summary>
    [Parameter] public RenderFragment Left { get; set; }
    /// <summary>Marks the bar as flat for its styles.</summary>
    [Parameter] public bool Flat { get; set; }
    /// <summary>A guided-tour target on the cluster's own line.</summary>
    [Parameter] public string Tour { get; set; }
    /// <summary>A guided-tour target on the date the cluster states.</summary>
    [Parameter] public string DateTour { get; set; }
    /// <summary>The extra CSS class on the bar itself.</summary>
    [Parameter] public string Class { get; set; }

    /// <summary>Plain attributes the page wants on the bar's own div.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> Extra { get; set; }

    [Inject] private IJSRuntime Js { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The class is joined without a null check, so a missing Class leaves a trailing space in
        // the attribute.
        builder.AddAttribute(1, "class", "ds-datebar " + Class);
        // Styles read this to tell a bar with no content at its start.
        builder.AddAttribute(2, "data-nosubj", Left == null ? "1" : "0");
        // A null value makes Blazor leave the attribute out, so data-flat appears only when Flat
        // is set.
        builder.AddAttribute(3, "data-flat", Flat ? "1" : null);
        builder.AddAttribute(4, "data-tour", Tour);
        builder.AddMultipleAttributes(5, Extra);
        builder.AddElementReferenceCapture(6, element => _root = element);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "ds-datebar-left");
        builder.AddContent(9, Left);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "ds-datebar-date");
        builder.AddAttribute(13, "data-tour", DateTour);

        if (Arrows)
        {
            // The side step repeats the arrow's action with a text label. It is hidden from
            // assistive technology and left out of tab order, so keyboard and screen-reader users
            // meet each step only once, on the arrow.
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "ds-datebar-side");
            builder.AddAttribute(17, "tabindex", "-1");
            builder.AddAttribute(18, "aria-hidden", "true");
            builder.AddAttribute(19, "title", "Previous");
            // Both buttons on one side send the same step, -1 here and +1 on the far side.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStep.InvokeAsync(-1)));
            builder.AddContent(21, PrevLabel);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n            ");

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "ds-datebar-arrow");
            builder.AddAttribute(26, "aria-label", "Previous: " + PrevLabel);
            builder.AddAttribute(27, "title", PrevLabel);
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStep.InvokeAsync(-1)));
            builder.AddMarkupContent(29, "‹");
            builder.CloseElement();
        }

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "ds-datebar-c");

        if (Name != null)
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "ds-datebar-name");
            // The name or date is announced politely when it changes, so stepping is heard without
            // moving focus.
            builder.AddAttribute(34, "aria-live", "polite");
            builder.AddContent(35, Name);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(36, "b");
            builder.AddAttribute(37, "aria-live", "polite");
            builder.AddContent(38, DateLabel);
            builder.CloseElement();
        }

        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", "ds-datebar-cap");

        if (!string.IsNullOrEmpty(Caption))
        {
            builder.OpenElement(41, "i");
            builder.AddContent(42, Caption);
            builder.CloseElement();
        }

        builder.AddContent(43, Links);

        // The way back is rendered only while the view is away from today, so after it is used the
        // button vanishes with the re-render. Focus therefore has to be placed again.
        if (AwayFromToday)
        {
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "ds-datebar-link");
            // Runs through TodayAsync rather than straight to OnToday, so the focus landing is set
            // up first.
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TodayAsync));
            builder.AddContent(48, "Go to today");
            builder.CloseElement();
        }

        // Closes the caption span and then the centre span; the next arrows sit outside both,
        // which the fallback selector depends on.
        builder.CloseElement();
        builder.CloseElement();

        if (Arrows)
        {
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "ds-datebar-arrow");
            builder.AddAttribute(52, "aria-label", "Next: " + NextLabel);
            builder.AddAttribute(53, "title", NextLabel);
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStep.InvokeAsync(1)));
            builder.AddMarkupContent(55, "›");
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n            ");

            builder.OpenElement(57, "button");
            builder.AddAttribute(58, "type", "button");
            builder.AddAttribute(59, "class", "ds-datebar-side");
            builder.AddAttribute(60, "tabindex", "-1");
            builder.AddAttribute(61, "aria-hidden", "true");
            builder.AddAttribute(62, "title", "Next");
            builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStep.InvokeAsync(1)));
            builder.AddContent(64, NextLabel);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (Right != null)
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "ds-datebar-right");
            builder.AddContent(67, Right);
            builder.CloseElement();
        }

        if (Under != null)
        {
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "ds-datebar-under");
            builder.AddContent(70, Under);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task TodayAsync()
    {
        // Where focus lands once the view has moved, in order of preference.
        // The landing is set before the view is told to go to today, so it
        // survives the re-render that follows.
        (_landing ??= new KeyboardLanding(Js)).On(
            ".ds-datebar-cap > [aria-haspopup]",
            ".ds-datebar-c + .ds-datebar-arrow",
            ".ds-datebar-arrow");

        await OnToday.InvokeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Lands the focus once the re-render triggered by the way back has happened, scoped to
        // this bar's root.
        if (_landing is { Waiting: true })
        {
            await _landing.LandAsync(_root);
        }

        // The centring watch is needed only when there is a line under the bar, and is started at
        // most once per component.
        if (Under != null && _centring is null && !_watchAsked)
        {
            _watchAsked = true;

            try
            {
                // The module reference is disposed at the end of this block; only the watcher it
                // returns is kept.
                await using var module = await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/datebar.js");

                _centring = await module.InvokeAsync<IJSObjectReference>("watch", _root);
            }
            catch (JSDisconnectedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (JSException)
            {
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The landing is disposed before the watcher, and each is disposed only if it was ever
        // created.
        if (_landing != null)
        {
            await _landing.DisposeAsync();
        }

        if (_centring != null)
        {
            try
            {
                // The script's own dispose runs first to stop the watch, then the reference is
                // released. Either call can fail once the circuit is gone, and that failure is
                // swallowed.
                await _centring.InvokeVoidAsync("dispose");
                await _centring.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (JSException)
            {
            }
        }
    }
}
