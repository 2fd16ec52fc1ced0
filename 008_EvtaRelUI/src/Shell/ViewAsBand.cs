/*
 * Renders a status band only while ViewAsState reports an active session, and nothing otherwise.
 * The component subscribes to the state's Changed event when initialized and unsubscribes when
 * disposed. Each change clears any shown problem and re-renders the band. The band shows a person
 * or role lead with explanatory text, an optional problem message, and a button. The button calls
 * ViewAsState.StopAsync, and any string that call returns is shown as the problem.
 */
using System;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The <see cref="ViewAsState.IsActive">View as</see> band: the sign that the whole console is
/// currently mirroring somebody else, either a person or a role, with the way back to the
/// administrator's own account.
/// </summary>
public class ViewAsBand : ComponentBase, IDisposable
{
    /// <summary>
    /// Set by injection before OnInitialized runs, which is why null! is used here.
    /// </summary>
    [Inject] private ViewAsState ViewAs { get; set; } = null!;

    /// <summary>
    /// True while a stop is in flight. It switches the button to its disabled "Returning…" state
    /// and blocks a second stop.
    /// </summary>
    private bool _stopping;
    /// <summary>
    /// Message returned by the last stop attempt. Null means no problem element is rendered.
    /// </summary>
    private string? _problem;

    protected override void OnInitialized() => ViewAs.Changed += OnChanged;

    public void Dispose() => ViewAs.Changed -= OnChanged;

    /// <summary>
    /// InvokeAsync moves the update onto the renderer's dispatcher, since the event can be raised
    /// from outside it.
    /// </summary>
    private void OnChanged() => InvokeAsync(() => { _problem = null; StateHasChanged(); });

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Returning before opening any element leaves the band out of the markup entirely.
        if (!ViewAs.IsActive) return;

        var person = ViewAs.Mode == ViewAsMode.Person;

        // Each sequence number is fixed to its call site, so the renderer can diff by position.
        // The person branch (8–18) and the role branch (19–26) use separate ranges.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mx-band");
        // A person is a warning, a role an info.
        __builder.AddAttribute(2, "data-tone", person ? "warning" : "info");
        __builder.AddAttribute(3, "role", "status");
        __builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n        ");
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "mx-band-word");
        __builder.AddContent(7, "Viewing as");
        __builder.CloseElement();

        if (person)
        {
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "mx-band-lead");
            // A missing PersonName falls back to "somebody" for the lead text.
            __builder.AddContent(10, ViewAsRules.PersonBandLead(ViewAs.PersonName ?? "somebody", ViewAs.RoleName, ViewAs.Writes));
            __builder.CloseElement();
            if (ViewAs.Writes)
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "mx-band-verb");
                // The title uses the lowercase fallback "their" and the content uses "Their", so
                // each reads correctly when PersonName is null.
                __builder.AddAttribute(13, "title", ViewAsRules.PersonBandVerbWrites(ViewAs.PersonName ?? "their"));
                __builder.AddContent(14, ViewAsRules.PersonBandVerbWrites(ViewAs.PersonName ?? "Their"));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "mx-band-verb");
                __builder.AddAttribute(17, "title", ViewAsRules.PersonBandVerb(ViewAs.PersonName ?? "their"));
                __builder.AddContent(18, ViewAsRules.PersonBandVerb(ViewAs.PersonName ?? "Their"));
                __builder.CloseElement();
            }
        }
        else
        {
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "mx-band-lead");
            __builder.AddContent(21, ViewAs.RoleName);
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n            ");
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "mx-band-verb");
            __builder.AddAttribute(25, "title", "You hold this position's permissions and rank until you return. Your own name and teams are unchanged, and everything you do is recorded as you.");
            __builder.AddContent(26, "You hold this position's permissions and rank until you return. Your own name and teams are unchanged, and everything you do is recorded as you.");
            __builder.CloseElement();
        }

        __builder.AddMarkupContent(27, "<span class=\"mx-band-gap\"></span>");

        // Binds the non-null message so the alert renders only when a stop returned one.
        if (_problem is { } problem)
        {
            __builder.OpenElement(28, "span");
            __builder.AddAttribute(29, "class", "mx-band-problem");
            __builder.AddAttribute(30, "role", "alert");
            __builder.AddAttribute(31, "title", problem);
            __builder.AddContent(32, problem);
            __builder.CloseElement();
        }

        __builder.OpenComponent<DsButtonControl>(33);
        __builder.AddComponentParameter(34, "Label", _stopping ? "Returning…" : "Return to my own account");
        __builder.AddComponentParameter(35, "Size", "band");
        __builder.AddComponentParameter(36, "Disabled", _stopping);
        // With this component as the callback receiver, the component re-renders after StopAsync
        // completes, which shows the result or restores the label.
        __builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create(this, StopAsync));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    private async Task StopAsync()
    {
        // Ignores clicks that arrive before the disabled button has re-rendered.
        if (_stopping) return;
        _stopping = true;
        _problem = null;
        // The finally block re-enables the button even if the stop throws. The exception itself
        // still propagates.
        try { _problem = await ViewAs.StopAsync(); }
        finally { _stopping = false; }
    }
}
