/*
 * Hosts a workflow in a separate window. The drawer wraps a DynamicComponent of the record's body
 * type, which receives the flow as its "Flow" parameter, and the save status is rendered beside
 * it. OnInitialized ties the window to the flow in two ways. The flow's Closed event closes the
 * window. A leave guard on the window, active while the flow is open and dirty, answers a leave by
 * asking the flow to close. Dispose undoes both.
 */
using System;
using System.Collections.Generic;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Shell;

/// <summary>
/// A workflow shown in its own window: the drawer with the workflow's body inside it, and the save
/// status beside it. The window closes when the workflow does, and leaving it is guarded while the
/// workflow holds unsaved changes.
/// </summary>
public class WorkflowWindowView : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public WorkflowWindowRecord Record { get; set; } = null!;
    [Parameter, EditorRequired] public IWindowHost Window { get; set; } = null!;

    [Inject] private LeaveGuard Leave { get; set; } = null!;

    /// <summary>
    /// Built once in OnInitialized, so each render hands the DynamicComponent the same parameter
    /// dictionary.
    /// </summary>
    private Dictionary<string, object> _body = new();
    private IDisposable? _guard;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dhost");
        builder.AddAttribute(2, "data-windowed", "1");
        builder.OpenComponent<DsWorkflowDrawer>(3);
        builder.AddComponentParameter(4, "Workflow", Record.Flow);
        builder.AddComponentParameter(5, "InWindow", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<DynamicComponent>(7);
            body.AddComponentParameter(8, "Type", Record.Body);
            body.AddComponentParameter(9, "Parameters", (IDictionary<string, object>)_body);
            body.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(10, " ");
        builder.OpenComponent<DsSaveStatus>(11);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        _body = new Dictionary<string, object> { ["Flow"] = Record.Flow };
        Record.Flow.Closed += OnClosed;
        // The condition is evaluated when a leave is attempted, so it reflects the flow's state at
        // that moment.
        _guard = Leave.Watch(Window,
            () => Record.Flow is { IsOpen: true, IsDirty: true },
            _ => Record.Flow.RequestClose());
    }

    /// <summary>
    /// InvokeAsync runs Window.Close on the renderer's context, since Closed may be raised
    /// elsewhere.
    /// </summary>
    private void OnClosed() => InvokeAsync(Window.Close);

    public void Dispose()
    {
        Record.Flow.Closed -= OnClosed;
        _guard?.Dispose();
    }
}
