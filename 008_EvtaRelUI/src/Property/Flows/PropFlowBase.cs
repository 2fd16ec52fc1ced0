using System.Diagnostics.CodeAnalysis;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Client.Property;
using EvtaRel.UI.Property.Drawer;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Property.Flows;

/// <summary>The shared world a property flow is cascaded: the drawer's property index, the
/// property's bookings, the drawer's done and cancel.</summary>
public sealed class PropFlowContext
{
    public required PropertyIndex Index { get; init; }
    public required IReadOnlyList<PropertyBookingDto> Bookings { get; init; }
    public required Func<Task> DoneAsync { get; init; }
    public required Action Cancel { get; init; }
    public DateTime Today => Index.Today;
}

/// <summary>The chrome a flow step hangs its state on: the cascaded index with the step's one item,
/// the guard for unsaved typing, and one write path that lands in the step's problem or said text.
/// One base instead of copies of the same plumbing, so a flow is its markup and what it says about
/// its step.</summary>
public abstract class PropFlowBase : ComponentBase, IDisposable
{
    [Inject] protected IRaldalioApiClient Api { get; set; } = null!;
    [Inject] protected EditorRegistry Editors { get; set; } = null!;

    [CascadingParameter] public PropFlowContext Ctx { get; set; } = null!;
    [Parameter, EditorRequired] public PropFrame Frame { get; set; } = null!;
    [CascadingParameter] public WindowLifetime Lifetime { get; set; }

    protected PropertyIndex Index => Ctx.Index;
    /// <summary>
    /// A frame with no item id yields a null Item, so callers must allow for null.
    /// </summary>
    protected PropertyItemRowDto Item => Frame.Item is int id ? Index.Item(id) : null;

    /// <summary>The step's form state for the keystroke guard: each flow returns a record of its
    /// typing-time fields for FormFingerprint to compare.</summary>
    protected virtual object Typing() => null;

    protected string Problem, Said;
    protected bool Busy;

    /// <summary>
    /// Unsaved typing is held only after an opening fingerprint exists, before a successful write,
    /// and while the current fingerprint differs from the opening one.
    /// </summary>
    protected bool HoldsTyping => !_written && _openedAs is not null && FormFingerprint.Of(Typing()) != _openedAs;

    private IDisposable _tracked;
    private PropFrame _openedFor;
    private string _openedAs;
    private bool _written;
    private int _setting;

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        // The counter lets a nested setting pass skip recording, so the snapshot is taken once,
        // after the outermost call has applied every parameter.
        _setting++;
        try { await base.SetParametersAsync(parameters); }
        finally { _setting--; }
        // Only the outermost setting records the form's opening state, once per frame.
        if (_setting == 0 && !Equals(_openedFor, Frame))
        {
            _openedFor = Frame;
            // A new frame starts unwritten, so a save on an earlier frame does not hide typing on
            // this one.
            _written = false;
            _openedAs = FormFingerprint.Of(Typing());
        }
        // The dirty check names the flow while unsaved typing is held.
        _tracked ??= Editors.Track(
            () => HoldsTyping ? EditorRegistry.Name(Frame.FlowTitle.Item1, Item?.Ident) : null,
            Lifetime?.Closed ?? default);
    }

    public virtual void Dispose() => _tracked?.Dispose();

    [SuppressMessage("Design", "MA0134", Justification = "A UI task: the caller that started it has completed and has nothing to await; our result shows its user every failure")]
    protected async Task RunAsync(Func<Task<PropertyWriteResultDto>> write)
    {
        // A second run while one is pending returns at once, so a double click sends one write.
        if (Busy) return;
        Busy = true;
        Problem = null;
        try
        {
            var result = await write();
            // A result with Said text keeps the step open to show it; without it the drawer's done
            // is awaited instead.
            if (result.Ok) { _written = true; if (result.Said is { } s) Said = s; else await Ctx.DoneAsync(); }
            else Problem = result.Problem ?? "That was not saved.";
        }
        catch (Exception ex) { Problem = ex.ToUserMessage(); }
        finally { Busy = false; }
    }

    protected static string DateValue(DateTime d) => d.ToString("yyyy-MM-dd");
    /// <summary>
    /// Unparseable or null input yields the fallback; a parsed value loses its time of day.
    /// </summary>
    protected static DateTime ParseDate(object value, DateTime fallback) =>
        DateTime.TryParse(value?.ToString(), out var d) ? d.Date : fallback;
}
