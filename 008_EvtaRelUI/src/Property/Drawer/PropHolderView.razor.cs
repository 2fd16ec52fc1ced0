/*
 * Renders one holder's part of the drawer: an optional leaving notice, a count and list of the
 * items currently issued to that person, and footer buttons for viewers who may change records.
 * Every row and button builds a PropFrame and hands it to OnPush, so the parent decides what to
 * show next. The list comes from a query over Index.Live that runs again on each render. Each
 * row's due chip comes from VehicleDue, which tries WofDue, then RegoDue, then the service record,
 * in that order.
 */
using Raldalio.Client.Property;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Drawer;

/// <summary>
/// One person's possession — what they hold, and how those things stand. The warning sits
/// here rather than at the top of the page: a reader who came this far is about to decide
/// (issue, return all) and should not have to scroll the whole drawer to find out why
/// the offer exists. Each row pushes that item's own frame.
/// </summary>
public class PropHolderView : ComponentBase
{
    [Parameter, EditorRequired] public PropertyIndex Index { get; set; } = default!;
    [Parameter, EditorRequired] public int HolderId { get; set; }
    [Parameter] public EventCallback<PropFrame> OnPush { get; set; }

    /// <summary>
    /// This looks the person up through Index on every access, and the render reads it more than
    /// once. The null-forgiving operator only silences the compiler, so BuildRenderTree still tests
    /// for null with ?. before showing the notice.
    /// </summary>
    private PropertyPersonDto Person => Index.Person(HolderId)!;

    /// <summary>
    /// Selects items with Issued status whose HolderUserId is this holder, oldest Since first.
    /// Items with no Since sort ahead of dated ones under the default nullable ordering. A fresh
    /// list is built on every read.
    /// </summary>
    private List<PropertyItemRowDto> Held =>
        [.. Index.Live.Where(i => i.Status == PropertyStatus.Issued && i.HolderUserId == HolderId)
                     .OrderBy(i => i.Since)];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read once so the count, the rows, the empty text and the Return all check all work from
        // the same list.
        var held = Held;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pd-body");

        // The notice appears only when the person is found and has a Leaving value. That value is
        // written verbatim after the name, followed by a full stop.
        if (Person?.Leaving is { } leaving)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pd-hold");
            builder.AddAttribute(4, "data-tone", "warn");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "pd-holdt");
            builder.OpenElement(7, "b");
            builder.AddContent(8, Person.Name);
            builder.AddContent(9, " is leaving. ");
            builder.AddContent(10, leaving);
            builder.AddContent(11, ".");
            builder.CloseElement();
            builder.AddMarkupContent(12, "<span class=\"pd-k\">Everything below is due back.</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(13, "section");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "pd-sh");
        builder.OpenElement(16, "h3");
        builder.AddAttribute(17, "class", "pd-st");
        builder.AddContent(18, "Holds ");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "pd-k");
        builder.AddContent(21, held.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pd-rows");
        foreach (var item in held)
        {
            // Computed before the row opens; null means this row gets no chip.
            var due = VehicleDue(item);
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "pd-row");
            // Each row pushes an item frame carrying only this item's id. C# gives the foreach
            // variable a fresh copy per iteration, so each button's lambda opens its own item.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnPush.InvokeAsync(new PropFrame("item", item.Id, null, null, null, false, null, null))));
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "pd-row-t");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "pd-row-h");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "pd-k");
            builder.AddContent(34, Index.KindName(item));
            builder.CloseElement();
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "pd-v");
            builder.AddAttribute(37, "data-mono", "1");
            builder.AddContent(38, item.Ident);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "pd-k");
            builder.AddContent(41, Meta(item));
            builder.CloseElement();
            builder.CloseElement();
            if (due is { } chip)
            {
                builder.OpenComponent<DsChip>(42);
                builder.AddComponentParameter(43, "Label", chip.Text);
                // DsChip gets "bad" where the due rules report "error"; every other tone passes
                // through unchanged.
                builder.AddComponentParameter(44, "Tone", chip.Tone == "error" ? "bad" : chip.Tone);
                builder.CloseComponent();
            }
            builder.AddMarkupContent(45, "<span class=\"pd-chev\" aria-hidden=\"true\">›</span>");
            builder.CloseElement();
        }
        // The empty-state text sits inside the same rows container, after a loop that produced
        // nothing.
        if (held.Count == 0)
            builder.AddMarkupContent(46, "<span class=\"pd-k\">Holds no company property.</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The footer exists only for viewers who can change records. Issue item is always offered
        // there, while Return all needs at least one held item.
        if (Index.Viewer.CanChange)
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "dfoot");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "dfoot-row pd-foot-split");
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "type", "button");
            builder.AddAttribute(53, "class", "dcancel");
            // Both footer frames carry the holder id rather than an item id, so the flows they
            // open work on this person.
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnPush.InvokeAsync(new PropFrame("issue", null, HolderId, null, null, false, null, null))));
            builder.AddContent(55, "Issue item");
            builder.CloseElement();
            builder.AddMarkupContent(56, "<span class=\"pd-gap\"></span>");
            if (held.Count > 0)
            {
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "type", "button");
                builder.AddAttribute(59, "class", "dsave");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OnPush.InvokeAsync(new PropFrame("returnAll", null, HolderId, null, null, false, null, null))));
                builder.AddContent(61, "Return all");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds the row's second line from model, start date and office. For example, a row with no
    /// Model and no Since reads "since — · " followed by the name Index.OfficeName gives for its
    /// OfficeId.
    /// </summary>
    private string Meta(PropertyItemRowDto i) =>
        (i.Model is { } m ? m + " · " : "") + "since "
        + (i.Since is { } d ? PropertyRules.Stamp(d, "d MMM yyyy") : "—")
        + " · " + Index.OfficeName(i.OfficeId);

    /// <summary>The due text and tone shown against a vehicle, when it is due or overdue.</summary>
    private (string Text, string Tone)? VehicleDue(PropertyItemRowDto i)
    {
        // Non-vehicles never get a chip.
        if (!Index.IsVehicle(i)) return null;
        // WofDue is checked before RegoDue, and the first date whose due entry has a non-empty
        // Tone wins. Null dates are skipped, and an empty Tone counts as nothing to show.
        foreach (var date in new[] { i.WofDue, i.RegoDue })
            if (date is { } d)
            {
                var e = PropertyRules.Due(Index.Today, d);
                if (e.Tone.Length > 0) return e;
            }
        // Service is consulted only when neither date produced a tone. VehicleServiceRules.Next
        // uses the centre's service warning setting and today's date, and only an IsDue result
        // yields a chip. The label lowercases the first letter of Word, so a Word of "Overdue"
        // reads "Service overdue".
        if (i.ServiceRecord() is { } r
            && VehicleServiceRules.Next(r, Index.Centre.Service.Warn, Index.Today) is { IsDue: true } s)
            return ("Service " + char.ToLowerInvariant(s.Word[0]) + s.Word[1..], s.Tone);
        return null;
    }
}
