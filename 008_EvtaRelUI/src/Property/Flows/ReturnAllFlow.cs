/*
 * Records, in one request, the return of every item that is out with one holder. Held filters the
 * shared index to items that are Out with Frame.Holder, sorted by Since. It is recomputed on each
 * read, so the rows, the button label, the running tally and the submitted lines all use the same
 * current set. Each row's segmented control writes an outcome into _outs keyed by item id, and
 * untouched items fall back to Returned. On done, ReturnAllAsync builds one line per held item and
 * passes the request through RunAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Property;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Flows;

/// <summary>
/// Returns everything one person holds in a single request, with an outcome per item.
/// </summary>
public class ReturnAllFlow : PropFlowBase
{
    /// <summary>
    /// Holds an outcome only for the items whose segment the user changed. An empty map therefore
    /// means every item is sent as Returned.
    /// </summary>
    private readonly Dictionary<int, PropertyReturnOutcome> _outs = new();
    /// <summary>
    /// Set to Ctx.Today in OnInitialized and replaced whenever the date field changes.
    /// </summary>
    private DateTime _date;

    /// <summary>
    /// Outcome codes with their display labels, in the order the segments appear.
    /// </summary>
    private static readonly (PropertyReturnOutcome Code, string Label)[] Options =
    {
        (PropertyReturnOutcome.Returned, "Returned"),
        (PropertyReturnOutcome.Damaged, "Damaged"),
        (PropertyReturnOutcome.Lost, "Lost"),
        (PropertyReturnOutcome.NotReturned, "Not returned"),
    };

    /// <summary>
    /// Each option's value is the enum name, so ValueChanged can turn the chosen string back into
    /// an outcome with Enum.Parse. A display label such as "Not returned" would not parse.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> Choices =
        new List<DsSegment.Option>(Options.Select(o => new DsSegment.Option(o.Code.ToString(), o.Label))).AsReadOnly();

    /// <summary>The items currently out with the holder, oldest first.</summary>
    private List<PropertyItemRowDto> Held =>
        Index.Live.Where(i => i.Status == PropertyStatus.Out && i.HolderUserId == Frame.Holder)
            .OrderBy(i => i.Since).ToList();

    /// <summary>
    /// Ids with no entry default to Returned, which matches the segment shown as selected on an
    /// untouched row.
    /// </summary>
    private PropertyReturnOutcome Outcome(int id) =>
        _outs.GetValueOrDefault(id, PropertyReturnOutcome.Returned);

    private string Running
    {
        get
        {
            // Held is read once here so that all three counts come from the same list.
            var all = Held;
            var back = all.Count(i => Outcome(i.Id) == PropertyReturnOutcome.Returned);
            var broken = all.Count(i => Outcome(i.Id) == PropertyReturnOutcome.Damaged);
            // Counts everything that is neither Returned nor Damaged, so Lost and NotReturned both
            // show as lost. Example: five items with one Damaged and one NotReturned give "3 back
            // into store · 1 to repair · 1 lost".
            var lost = all.Count - back - broken;
            return $"{back} back into store · {broken} to repair · {lost} lost";
        }
    }

    /// <summary>
    /// Uses the singular only for exactly one item. Zero gives "Return 0 items", and the foot's
    /// CanDone is false in that case.
    /// </summary>
    private string Label => Held.Count == 1 ? "Return 1 item" : $"Return {Held.Count} items";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pf-body");
        {
            // The null-conditional leaves leaving null when the person is not found or has no
            // leaving value, and the warning note is then skipped.
            var leaving = Index.Person(Frame.Holder)?.Leaving;
            if (leaving is not null)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "pf-note");
                __builder.AddAttribute(4, "data-tone", "warn");
                __builder.AddContent(5, Index.PersonName(Frame.Holder));
                __builder.AddContent(6, " is leaving. "); __builder.AddContent(7, leaving); __builder.AddContent(8, ".");
                __builder.CloseElement();
            }
        }
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "pf-list");
        foreach (var item in Held)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "pf-it pf-it-wrap");
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "class", "pf-it-t pf-grow");
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "pf-it-h");
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "pf-k");
            __builder.AddContent(19, Index.KindName(item));
            __builder.CloseElement();
            __builder.OpenElement(20, "span");
            __builder.AddAttribute(21, "class", "pf-v pf-mono");
            __builder.AddContent(22, item.Ident);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n                    ");
            __builder.OpenElement(24, "span");
            __builder.AddAttribute(25, "class", "pf-k");
            // An item with no Since value shows a dash in place of the stamped date.
            __builder.AddContent(26, "Since " + (item.Since is { } since ? Raldalio.Core.Property.PropertyRules.Stamp(since, "d MMM yyyy") : "—") + " · " + Index.OfficeName(item.OfficeId));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n                ");
            __builder.OpenComponent<DsSegment>(28);
            __builder.AddComponentParameter(29, "Options", RuntimeHelpers.TypeCheck<IReadOnlyList<DsSegment.Option>>(Choices));
            __builder.AddComponentParameter(30, "Value", RuntimeHelpers.TypeCheck<string>(Outcome(item.Id).ToString()));
            // The foreach variable is fresh on each iteration, so each row's callback stores the
            // outcome under its own item id.
            __builder.AddComponentParameter(31, "ValueChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, v => _outs[item.Id] = Enum.Parse<PropertyReturnOutcome>(v))));
            __builder.AddComponentParameter(32, "Fill", RuntimeHelpers.TypeCheck<bool>(true));
            __builder.AddComponentParameter(33, "Class", "pf-seg-grow");
            __builder.AddComponentParameter(34, "AriaLabel", RuntimeHelpers.TypeCheck<string>("How " + item.Ident + " came back"));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // Shown inside the list container, in place of rows, when the holder has nothing out.
        if (Held.Count == 0)
        {
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "pf-k");
            __builder.AddContent(37, Index.PersonName(Frame.Holder));
            __builder.AddContent(38, " holds nothing.");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(39, "\r\n    ");
        __builder.OpenElement(40, "div");
        __builder.AddAttribute(41, "class", "pf-g2");
        __builder.OpenElement(42, "label");
        __builder.AddAttribute(43, "class", "pf-fld");
        __builder.AddMarkupContent(44, "<span class=\"pf-lbl\">Date</span>\r\n            ");
        __builder.OpenComponent<DsDateField<string>>(45);
        __builder.AddComponentParameter(46, "class", "pf-inp");
        __builder.AddComponentParameter(47, "Value", DateValue(_date));
        // Passes the raw field value to ParseDate together with the current _date.
        __builder.AddComponentParameter(48, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _date = ParseDate(e.Value, _date)));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(49, "\r\n");
        __builder.OpenComponent<PropFlowFoot>(50);
        __builder.AddComponentParameter(51, "Label", RuntimeHelpers.TypeCheck<string>(Label));
        // The done button is enabled only when at least one item is held.
        __builder.AddComponentParameter(52, "CanDone", RuntimeHelpers.TypeCheck<bool>(Held.Count > 0));
        __builder.AddComponentParameter(53, "Busy", RuntimeHelpers.TypeCheck<bool>(Busy));
        __builder.AddComponentParameter(54, "Problem", RuntimeHelpers.TypeCheck<string?>(Problem));
        __builder.AddComponentParameter(55, "Note", RuntimeHelpers.TypeCheck<string>(Running));
        __builder.AddComponentParameter(56, "OnDone", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ReturnAllAsync)));
        __builder.AddComponentParameter(57, "OnCancel", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Ctx.Cancel)));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Snapshot of the entered state for the base class. It lists the outcomes other than Returned
    /// as "id=Outcome" strings ordered by item id, plus the date.
    /// </summary>
    protected override object Typing() => new
    {
        Which = _outs.Where(o => o.Value != PropertyReturnOutcome.Returned).OrderBy(o => o.Key).Select(o => o.Key + "=" + o.Value).ToList(),
        _date,
    };

    protected override void OnInitialized()
    {
        // The date starts as today before the first render.
        _date = Ctx.Today;
    }

    /// <summary>
    /// Lines are built from Held at the moment of submission, one per item, with its chosen or
    /// default outcome. A null holder becomes user id 0 through GetValueOrDefault.
    /// </summary>
    private Task ReturnAllAsync() => RunAsync(() => Api.ReturnAllPropertyAsync(new ReturnAllPropertyRequest
    {
        UserId = Frame.Holder.GetValueOrDefault(),
        Date = _date,
        Lines = Held.Select(i => new ReturnAllLine { ItemId = i.Id, Outcome = Outcome(i.Id) }).ToList(),
    }));
}
