/*
 * Hosts the property side drawer and tracks what it shows as a stack of PropFrame values layered
 * over the parent's Base frame. Current is the top of that stack, or Base when the stack is empty.
 * Child views ask for new surfaces by pushing a frame, and the back button or a finished or
 * cancelled flow pops one; popping with nothing stacked asks the parent to close. After each push,
 * pop or parameter update, Rebuild recomputes the head and a new PropFlowContext, which flows
 * receive as a cascading value. The body shows a flow component for flow frames, and otherwise a
 * holder, booking or item view chosen by Mode and ids.
 */
using Raldalio.Client.Property;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Property;
using EvtaRel.UI.Property.Flows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Drawer;

/// <summary>
/// The Property drawer — the side row's worker. Owns a stack of frames; the root is the
/// record's lead, and pushing is how the holder and booking surfaces come about. The
/// <c>DsDrawer</c> keeps the edges; a flow raises <c>done</c>, which refreshes, pops one frame,
/// and marks the page to re-tally. Popping at the root hands back to the caller.
/// </summary>
public class PropertyDrawer : ComponentBase
{
    /// <summary>
    /// Last Base seen, compared by reference, so a different frame instance resets the stack even
    /// if its values match.
    /// </summary>
    private PropFrame? _base;
    private PropertyDrawerHead.Head _head = PropertyDrawerHead.Empty;
    /// <summary>
    /// Counts completed flows and is passed to the item view as Version, so that view gets a
    /// changed parameter after each completed flow.
    /// </summary>
    private int _version;
    /// <summary>
    /// Frames pushed above Base, last entry on top; empty means the root frame is showing.
    /// </summary>
    private readonly List<PropFrame> _stack = [];
    /// <summary>
    /// Assigned in Rebuild, which OnParametersSet calls before the first render.
    /// </summary>
    private PropFlowContext _ctx = null!;

    [Parameter, EditorRequired] public PropertyIndex Index { get; set; } = default!;
    [Parameter, EditorRequired] public IReadOnlyList<PropertyBookingDto> Bookings { get; set; } = Array.Empty<PropertyBookingDto>();
    [Parameter] public PropFrame? Base { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }

    private PropFrame? Current => _stack.Count > 0 ? _stack[^1] : Base;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        // The drawer is open whenever a Base frame is set, whatever the stack depth. Its own close
        // control goes straight to OnClose rather than popping.
        builder.AddComponentParameter(1, "Open", Base is not null);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(3, "Kicker", _head.Eyebrow);
        builder.AddComponentParameter(4, "Title", _head.Title);
        builder.AddComponentParameter(5, "Subtitle", _head.Sub);
        builder.AddComponentParameter(6, "Wide", 1);
        builder.AddComponentParameter(7, "Class", "pd");
        builder.AddComponentParameter(8, "style", "container-type:inline-size");
        // Head and body are passed as method-backed render fragments, so they read the current
        // fields each time the drawer renders.
        builder.AddComponentParameter(9, "HeadLead", (RenderFragment)RenderHeadLead);
        builder.AddComponentParameter(10, "HeadExtra", (RenderFragment)RenderHeadExtra);
        builder.AddComponentParameter(11, "Body", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    /// <summary>The back button, shown once something has been pushed over the root.</summary>
    private void RenderHeadLead(RenderTreeBuilder builder)
    {
        // At the root there is no back button, which leaves the drawer's close control as the way
        // out.
        if (_stack.Count == 0) return;
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pd-ib");
        builder.AddAttribute(3, "data-edge", "1");
        builder.AddAttribute(4, "title", "Back (Alt+←)");
        builder.AddAttribute(5, "aria-label", "Back");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Pop));
        builder.AddContent(7, "←");
        builder.CloseElement();
    }

    /// <summary>The head's tag, then the record id of whatever non-flow frame is showing.</summary>
    private void RenderHeadExtra(RenderTreeBuilder builder)
    {
        if (_head.Tag is { Length: > 0 } tag)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "pd-tit-row");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "pd-tag");
            builder.AddAttribute(4, "data-tone", _head.TagTone);
            builder.AddContent(5, tag);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The record id is shown only for non-flow frames. RecordOf may return a null id, in which
        // case nothing follows the tag.
        if (Current is not { IsFlow: false } frame) return;
        var (kind, id) = RecordOf(frame);
        if (id is { } value)
        {
            builder.OpenComponent<DsRecordId>(6);
            builder.AddComponentParameter(7, "Kind", kind);
            builder.AddComponentParameter(8, "Id", value);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Holder and booking modes report their own ids only when those ids are present. Any other
    /// frame, or one missing its id, falls back to the item id, which can itself be null.
    /// </summary>
    private static (string Kind, int? Id) RecordOf(PropFrame frame) =>
        frame.Mode == "holder" && frame.Holder is not null ? ("Staff member", frame.Holder)
        : frame.Mode == "booking" && frame.Booking is not null ? ("Pool car booking", frame.Booking)
        : ("Property item", frame.Item);

    private void RenderBody(RenderTreeBuilder builder)
    {
        if (Current is not { } cur) return;

        // A flow sees the shared context through a cascading value. IsFixed is false because
        // Rebuild replaces _ctx, and each new instance has to reach the flows that subscribe to
        // it.
        if (cur.IsFlow)
        {
            builder.OpenComponent<CascadingValue<PropFlowContext>>(0);
            builder.AddComponentParameter(1, "Value", _ctx);
            builder.AddComponentParameter(2, "IsFixed", false);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(inner => RenderFlow(inner, cur)));
            builder.CloseComponent();
            return;
        }

        // Views are tried in the order holder, booking, item. A non-flow frame that matches none,
        // such as one with no Item, renders an empty body.
        if (cur.Mode == "holder" && cur.Holder is { } holder)
        {
            builder.OpenComponent<PropHolderView>(10);
            builder.AddComponentParameter(11, "Index", Index);
            builder.AddComponentParameter(12, "HolderId", holder);
            builder.AddComponentParameter(13, "OnPush", EventCallback.Factory.Create<PropFrame>(this, Push));
            builder.CloseComponent();
            return;
        }

        if (cur.Mode == "booking" && cur.Booking is { } booking)
        {
            builder.OpenComponent<PropBookingView>(20);
            builder.AddComponentParameter(21, "Index", Index);
            builder.AddComponentParameter(22, "Bookings", Bookings);
            builder.AddComponentParameter(23, "BookingId", booking);
            builder.AddComponentParameter(24, "OnPush", EventCallback.Factory.Create<PropFrame>(this, Push));
            builder.CloseComponent();
            return;
        }

        if (cur.Item is { } item)
        {
            builder.OpenComponent<PropItemView>(30);
            builder.AddComponentParameter(31, "Index", Index);
            builder.AddComponentParameter(32, "ItemId", item);
            builder.AddComponentParameter(33, "Version", _version);
            builder.AddComponentParameter(34, "OnPush", EventCallback.Factory.Create<PropFrame>(this, Push));
            builder.CloseComponent();
        }
    }

    /// <summary>A flow, keyed by depth and mode so each push starts it fresh.</summary>
    private void RenderFlow(RenderTreeBuilder builder, PropFrame cur)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf");
        // The key joins depth and mode; for example, an issue frame at stack depth 2 gets
        // "2issue". A different key makes Blazor discard the old flow instance and build a new
        // one, so state from an earlier flow is not carried over.
        builder.SetKey($"{_stack.Count}{cur.Mode}");
        builder.OpenComponent(2, FlowFor(cur.Mode));
        builder.AddComponentParameter(3, "Frame", cur);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Any mode not listed, including null, opens StatusFlow; pickup and bringBack share TripFlow.
    /// </summary>
    private static Type FlowFor(string? mode) => mode switch
    {
        "issue" => typeof(IssueFlow),
        "return" => typeof(ReturnFlow),
        "returnAll" => typeof(ReturnAllFlow),
        "addItem" => typeof(AddItemFlow),
        "editItem" => typeof(EditItemFlow),
        "editKind" => typeof(EditKindFlow),
        "service" => typeof(ServiceFlow),
        "odometer" => typeof(OdometerFlow),
        "book" => typeof(BookFlow),
        "pickup" or "bringBack" => typeof(TripFlow),
        "cancelBooking" => typeof(CancelBookingFlow),
        _ => typeof(StatusFlow)
    };

    protected override void OnParametersSet()
    {
        // A new record (or none) restarts the drawer at its root.
        if (!ReferenceEquals(_base, Base)) { _base = Base; _stack.Clear(); }
        // This runs on every parameter update, so the head and context pick up a new Index or
        // Bookings even when the stack is kept.
        Rebuild();
    }

    private void Rebuild()
    {
        // A new context is built each time, carrying the current Index and Bookings along with
        // this drawer's done and cancel handlers.
        _ctx = new PropFlowContext
        {
            Index = Index,
            Bookings = Bookings,
            DoneAsync = FlowDoneAsync,
            Cancel = FlowCancel
        };
        _head = Current is not null ? PropertyDrawerHead.For(Current, Index, Bookings) : PropertyDrawerHead.Empty;
    }

    /// <summary>
    /// Push reaches views through EventCallback with this component as receiver, so the drawer
    /// re-renders after the frame is added.
    /// </summary>
    private void Push(PropFrame frame) { _stack.Add(frame); Rebuild(); }

    private Task Pop()
    {
        // With nothing stacked, going back means leaving the root, so the parent is asked to
        // close.
        if (_stack.Count == 0) return Close();
        _stack.RemoveAt(_stack.Count - 1);
        Rebuild();
        return Task.CompletedTask;
    }

    private Task Close() => OnClose.InvokeAsync();

    /// <summary>
    /// The version bump lets the item view below see a changed parameter on the next render. The
    /// parent's OnChanged is awaited before the frame is popped. StateHasChanged is called
    /// explicitly because flows call DoneAsync as a plain delegate, not as an event callback on
    /// this component.
    /// </summary>
    private async Task FlowDoneAsync()
    {
        _version++;
        await OnChanged.InvokeAsync();
        await Pop();
        StateHasChanged();
    }

    /// <summary>
    /// Cancel pops one frame without the version bump or OnChanged. InvokeAsync runs the pop and
    /// re-render on the renderer's dispatcher, and the task it returns is discarded.
    /// </summary>
    private void FlowCancel() => InvokeAsync(async () => { await Pop(); StateHasChanged(); });
}
