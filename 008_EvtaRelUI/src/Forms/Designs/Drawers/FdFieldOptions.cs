using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>The answers a choice field offers.
///
/// The field's own list can be added to, arranged by dragging or moving, renamed, and
/// have answers taken off again. A field can instead point at a reference list — then
/// the reference list's entries are the answers, as they are when the form is filled in.</summary>
public class FdFieldOptions : ComponentBase
{
    /// <summary>Where a choice field's answers come from — a set reference list, or their own.</summary>
    private static readonly IReadOnlyList<(string Value, string Label)> Sources =
        [("list", "A reference list"), ("own", "Its own list")];

    /// <summary>The field being given its options.</summary>
    [Parameter] [EditorRequired] public FormFieldDef Field { get; set; } = new();

    /// <summary>Keys of the answers that filed forms may hold — such an answer cannot be removed.</summary>
    [Parameter] public IReadOnlySet<string> FiledOptions { get; set; } = new HashSet<string>();

    /// <summary>Raised with the whole edited field after every change.</summary>
    [Parameter] public EventCallback<FormFieldDef> FieldChanged { get; set; }

    /// <summary>True hides the choice between a reference list and the field's own list.</summary>
    [Parameter] public bool OwnOnly { get; set; }

    /// <summary>The option being dragged — its position, since the row is told apart by where it sits.</summary>
    private int? _drag;

    /// <summary>The row the drag is over — the boundary, the extra last one its end.</summary>
    private int? _over;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fd-f");
        __builder.AddMarkupContent(2, "<span class=\"fd-fl\">Options</span>");
        // Where the answers come from. Not offered once filed forms hold answers of
        // the field's own list.
        if (!OwnOnly
            && (Field.OptionsList is not null || FiledOptions.Count == 0))
        {
            __builder.OpenComponent<FdSeg>(3);
            __builder.AddComponentParameter(4, "Full", (object?)true);
            __builder.AddComponentParameter(5, "Label", (object?)"Where the options come from");
            __builder.AddComponentParameter(6, "Options", (object?)Sources);
            // "own" and "list" match the values in Sources. A null OptionsList means the field's
            // own list.
            __builder.AddComponentParameter(7, "Value", (object?)(Field.OptionsList is null ? "own" : "list"));
            __builder.AddComponentParameter(8, "ValueChanged", (object?)EventCallback.Factory.Create<string>(this, SetSource));
            __builder.CloseComponent();
        }
        if (Field.OptionsList is { } list)
        {
            __builder.OpenElement(9, "select");
            __builder.AddAttribute(10, "class", "fd-in");
            __builder.AddAttribute(11, "aria-label", "Reference list");
            __builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                Emit(Field with { OptionsList = e.Value?.ToString() })));
            foreach (var name in FormDesignWords.Lists)
            {
                __builder.OpenElement(13, "option");
                __builder.AddAttribute(14, "value", name);
                // A null value leaves the selected attribute out, so only the current list is
                // marked.
                __builder.AddAttribute(15, "selected", name == list ? "selected" : null);
                __builder.AddContent(16, FormDesignWords.ListName(name));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n        ");
            __builder.AddMarkupContent(18, "<span class=\"fd-fh\">Kept in Admin › Reference data. The form shows the list as it is when it is filled in.</span>");
        }
        else
        {
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "fd-opts");
            for (var i = 0; i < Field.Options.Count; i++)
            {
                // The loop counter is copied because the lambdas below capture it. Capturing i
                // itself would make every row's handlers see its final value, Count.
                var at = i;
                var o = Field.Options[at];
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "fd-opt fd-drag");
                __builder.AddAttribute(23, "data-drag", _drag == at ? "1" : "0");
                // The drop marker is left off the two boundaries that would not move the dragged
                // row.
                __builder.AddAttribute(24, "data-over", (_drag is not null && _over == at && !Same(at)) ? "1" : "0");
                __builder.AddAttribute(25, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => _over = at));
                // The browser allows a drop on the row only when dragover has its default
                // prevented. The same holds for the add button below.
                __builder.AddEventPreventDefaultAttribute(26, "ondragover", true);
                __builder.AddAttribute(27, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => Drop(at)));
                // Preventing the default on drop stops the browser from acting on the dropped data
                // itself.
                __builder.AddEventPreventDefaultAttribute(28, "ondrop", true);
                __builder.OpenElement(29, "span");
                __builder.AddAttribute(30, "class", "fd-grip");
                __builder.AddAttribute(31, "aria-hidden", "true");
                __builder.AddAttribute(32, "title", "Drag to move");
                __builder.AddAttribute(33, "draggable", "true");
                // Only the grip is draggable, so the label input beside it keeps normal text
                // selection.
                __builder.AddAttribute(34, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => _drag = at));
                // dragend also covers a drag dropped outside any row or cancelled. Without it the
                // marker would stay lit.
                __builder.AddAttribute(35, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, EndDrag));
                __builder.AddMarkupContent(36, "⠿");
                __builder.CloseElement();
                __builder.AddMarkupContent(37, "\r\n                    ");
                __builder.OpenElement(38, "span");
                __builder.AddAttribute(39, "class", "fd-mv");
                __builder.OpenElement(40, "button");
                __builder.AddAttribute(41, "type", "button");
                __builder.AddAttribute(42, "class", "fd-mvb");
                __builder.AddAttribute(43, "title", "Move up");
                __builder.AddAttribute(44, "aria-label", "Move " + OptionName(o, at) + " up");
                // The first row cannot move up, and the last cannot move down. The same applies to
                // the next button.
                __builder.AddAttribute(45, "disabled", at == 0);
                __builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    Emit(Field with { Options = FormOptionOrder.Move(Field.Options, at, -1) })));
                __builder.OpenComponent<DsStrokeIcon>(47);
                __builder.AddComponentParameter(48, "Kind", (object?)"chev-up");
                __builder.AddComponentParameter(49, "Size", (object?)"12px");
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(50, "\r\n                        ");
                __builder.OpenElement(51, "button");
                __builder.AddAttribute(52, "type", "button");
                __builder.AddAttribute(53, "class", "fd-mvb");
                __builder.AddAttribute(54, "title", "Move down");
                __builder.AddAttribute(55, "aria-label", "Move " + OptionName(o, at) + " down");
                __builder.AddAttribute(56, "disabled", at == Field.Options.Count - 1);
                __builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    Emit(Field with { Options = FormOptionOrder.Move(Field.Options, at, 1) })));
                __builder.OpenComponent<DsStrokeIcon>(58);
                __builder.AddComponentParameter(59, "Kind", (object?)"chev-down");
                __builder.AddComponentParameter(60, "Size", (object?)"12px");
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(61, "\r\n                    ");
                __builder.OpenElement(62, "input");
                __builder.AddAttribute(63, "class", "fd-in");
                __builder.AddAttribute(64, "aria-label", (string?)($"Option {at + 1}"));
                __builder.AddAttribute(65, "value", o.Label);
                __builder.AddAttribute(66, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                    SetOption(at, o with { Label = e.Value?.ToString() ?? string.Empty })));
                __builder.CloseElement();
                if (Filed(o))
                {
                    // An answer is kept exactly as filed, so the forms that hold it still
                    // hold what they hold — it stays, and is renamed rather than removed.
                    __builder.AddMarkupContent(67, "<span class=\"fd-k\" title=\"Filed forms may hold this answer. Rename it instead of removing it.\">On filed forms</span>");
                }
                else
                {
                    __builder.OpenElement(68, "button");
                    __builder.AddAttribute(69, "type", "button");
                    __builder.AddAttribute(70, "class", "fd-tbtn");
                    __builder.AddAttribute(71, "aria-label", "Remove " + o.Label);
                    __builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        Emit(Field with { Options = Field.Options.Where((_, j) => j != at).ToList(), Default = o.Key == Field.Default ? null : Field.Default })));
                    __builder.AddContent(73, "Remove");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(74, "button");
            __builder.AddAttribute(75, "type", "button");
            __builder.AddAttribute(76, "class", "fd-add");
            // The add button doubles as the end boundary, Count, so an option can be dropped after
            // the last row.
            __builder.AddAttribute(77, "data-over", (_drag is not null && _over == Field.Options.Count) ? "1" : "0");
            __builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Emit(Field with { Options = [.. Field.Options, new FormOptionDef(string.Empty, string.Empty)] })));
            __builder.AddAttribute(79, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => _over = Field.Options.Count));
            __builder.AddEventPreventDefaultAttribute(80, "ondragover", true);
            __builder.AddAttribute(81, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => Drop(Field.Options.Count)));
            __builder.AddEventPreventDefaultAttribute(82, "ondrop", true);
            __builder.OpenComponent<DsStrokeIcon>(83);
            __builder.AddComponentParameter(84, "Kind", (object?)"plus");
            __builder.AddComponentParameter(85, "Size", (object?)"13px");
            __builder.CloseComponent();
            __builder.AddMarkupContent(86, " Add an option\r\n            ");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // Picking a start is offered only for Choice fields that use their own list. Other kinds
        // get neither the picker nor the clear link.
        if (Field.OptionsList is null && Field.Kind == FormFieldKind.Choice)
        {
            // Which answer the form starts on. Only options that already have a key
            // are offered.
            __builder.OpenElement(87, "div");
            __builder.AddAttribute(88, "class", "fd-f");
            __builder.AddMarkupContent(89, "<label class=\"fd-fl\" for=\"fd-fo-dflt\">Starts at</label>\r\n        ");
            __builder.OpenElement(90, "select");
            __builder.AddAttribute(91, "id", "fd-fo-dflt");
            __builder.AddAttribute(92, "class", "fd-in");
            __builder.AddAttribute(93, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                var v = e.Value?.ToString();
                // An empty or missing value clears the start instead of storing an empty key.
                return Emit(Field with { Default = v is { Length: > 0 } ? v : null });
            }));
            __builder.OpenElement(94, "option");
            // Setting value with no value gives "Nothing picked" an empty value, which the handler
            // maps to null.
            __builder.AddAttribute(95, "value");
            __builder.AddAttribute(96, "selected", Field.Default is null ? "selected" : null);
            __builder.AddContent(97, "Nothing picked");
            __builder.CloseElement();
            // Only options with a key can be the start, because Default holds a key. Unsaved
            // options have an empty one.
            foreach (var o in Field.Options.Where(o => o.Key.Length > 0))
            {
                __builder.OpenElement(98, "option");
                __builder.AddAttribute(99, "value", o.Key);
                __builder.AddAttribute(100, "selected", o.Key == Field.Default ? "selected" : null);
                __builder.AddContent(101, o.Label);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(102, "\r\n        ");
            __builder.AddMarkupContent(103, "<span class=\"fd-fh\">The answer already picked when the form opens. A new option can be picked once it is saved.</span>");
            __builder.CloseElement();
        }
        else if (Field.OptionsList is not null && Field.Default is not null)
        {
            // A reference list field with a start already set — here it can only be cleared.
            __builder.OpenElement(104, "div");
            __builder.AddAttribute(105, "class", "fd-f");
            __builder.AddMarkupContent(106, "<span class=\"fd-fl\">Starts at</span>\r\n        ");
            __builder.AddMarkupContent(107, "<span class=\"fd-fixedline\">A set entry of the list is already picked when the form opens.</span>\r\n        ");
            __builder.OpenElement(108, "button");
            __builder.AddAttribute(109, "type", "button");
            __builder.AddAttribute(110, "class", "fd-lnk");
            __builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Emit(Field with { Default = null })));
            __builder.AddContent(112, "Start with nothing picked");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>True when filed forms may hold this answer, so it must not be removed.</summary>
    private bool Filed(FormOptionDef o) => o.Key.Length > 0 && FiledOptions.Contains(o.Key);

    /// <summary>Hands the whole edited field to the parent.</summary>
    private Task Emit(FormFieldDef f) => FieldChanged.InvokeAsync(f);

    /// <summary>Switches between the field's own answers and a reference list. Choosing a
    /// list drops the field's own answers; either way the set start is cleared.</summary>
    private Task SetSource(string v) => Emit(v == "list"
        ? Field with { OptionsList = FormDesignWords.Lists[0], Options = [], Default = null }
        : Field with { OptionsList = null, Default = null });

    /// <summary>
    /// A drop index is a boundary: boundary k sits before row k, and boundary Count is the end.
    /// Dropping row d on boundary d or d + 1 leaves the order as it was. For example, with row 2
    /// dragged, boundaries 2 and 3 move nothing, while boundary 0 puts it first. The result is
    /// false when no drag is under way.
    /// </summary>
    private bool Same(int at) => _drag is { } d && (d == at || d + 1 == at);

    /// <summary>Moves the dragged option to the slot it was dropped on, then forgets the
    /// drag. Dropping on the slot it already holds — its own row's two halves — moves
    /// nothing.</summary>
    private async Task Drop(int before)
    {
        // Both the dragged row and the no-move test must be read before EndDrag. EndDrag clears
        // _drag, and once it is cleared Same always returns false.
        var from = _drag;
        var noMove = Same(before);
        EndDrag();
        // A drop with no drag started in this panel, such as one from elsewhere on the page, emits
        // nothing.
        if (from is { } d && !noMove)
            await Emit(Field with { Options = FormOptionOrder.MoveTo(Field.Options, d, before) });
    }

    /// <summary>
    /// This resets both markers, so the next render shows no row as dragged or hovered.
    /// </summary>
    private void EndDrag()
    {
        _drag = null;
        _over = null;
    }

    /// <summary>The option's label, or its place when the label is blank — the name an assistive
    /// reader gives its Move buttons.</summary>
    private static string OptionName(FormOptionDef o, int at) => string.IsNullOrEmpty(o.Label) ? $"option {at + 1}" : o.Label;

    /// <summary>
    /// A new list is built rather than changing Field.Options in place. The parent receives a
    /// separate edited field, and the options this panel renders from are left unchanged.
    /// </summary>
    private Task SetOption(int at, FormOptionDef o) =>
        Emit(Field with { Options = [.. Field.Options.Select((x, j) => j == at ? o : x)] });

}
