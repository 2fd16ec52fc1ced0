namespace EvtaRel.UI.Manager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
/// <summary>
/// One journal in the window, as a card: its kind and badges, its title and when, the
/// record's id, the goal and the note, the meta, and an action to open the journal in the
/// main window (when there is one, <see cref="OnBack"/> backs the story up by a step, and
/// the action then is the reader's own, through <see cref="WayOn"/>). Look is
/// route-faithful (the page's own markup and styles), so the window reads as the card the
/// page uses.
/// </summary>
/// <remarks>
/// <code>
/// &lt;FeedCardWindowView Record="@cardRecord" OnBack="Close" /&gt;
/// </code>
/// </remarks>
public class FeedCardWindowView : ComponentBase
{
    /// <summary>The record to show (the item and the reader's noting on it).</summary>
    [Parameter, EditorRequired]
    public FeedCardWindowRecord Record { get; set; } = null!;

    /// <summary>The item under the record, for the markup.</summary>
    private CaseloadFeedItemDto Item => this.Record.Item;

    /// <summary>The label on the back button: the page, by its name in the book (default Journals).</summary>
    [Parameter]
    public string BackTo { get; set; } = "Journals";

    /// <summary>
    /// Called when the window's story has a step back, for the main window's window, which
    /// backs the story up by a step rather than closing it; the step back (and so the
    /// button) shows only when this is set. <see cref="WayOn"/> is the card's own way forward.
    /// </summary>
    [Parameter]
    public EventCallback OnBack { get; set; }

    /// <summary>
    /// The card's own way forward: the reader's label on it and its page, for the open
    /// button's words and where it goes, instead of the generic open label and the shared
    /// route.
    /// </summary>
    [Parameter]
    public (string Label, string Route)? WayOn { get; set; }

    /// <summary>
    /// A back handler means the card sits inside a story with steps; this one flag drives the back
    /// button, the tab mark, the open button's words and where it goes.
    /// </summary>
    private bool InPlace => this.OnBack.HasDelegate;

    /// <summary>Goes to the item's journal: the card's own way forward, else the shared route.</summary>
    private void Open()
    {
        // WayOn counts only in place; without OnBack it is ignored and the shared route is asked
        // of the hub instead of navigating here.
        if (this.InPlace && this.WayOn is { } way)
            this.Nav.NavigateTo(way.Route);
        else
            this.Hub.RequestNavigate(CaseloadFeedWords.OpenRoute(this.Item));
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "jr jr-pop");
        // The tab mark is present only in place; otherwise the attribute is left out.
        __builder.AddAttribute(2, "data-in", this.InPlace ? "tab" : null);
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "jr-fc jr-popc");
        // The record's colour goes on the card as a data value for the stylesheet to match.
        __builder.AddAttribute(5, "data-c", Record.Colour);
        if (this.InPlace)
        {
            __builder.OpenElement(6, "button");
            __builder.AddAttribute(7, "type", "button");
            __builder.AddAttribute(8, "class", "jr-back");
            // The back label is lowercased after "Back to", so the default reads "Back to
            // journals", while the button's visible text keeps BackTo as given.
            __builder.AddAttribute(9, "title", "Back to " + BackTo.ToLowerInvariant() + " (Alt+←)");
            __builder.AddAttribute(10, "aria-label", "Back to " + BackTo.ToLowerInvariant());
            __builder.AddAttribute(11, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnBack));
            __builder.AddMarkupContent(12, "← ");
            __builder.AddContent(13, BackTo);
            __builder.CloseElement();
        }
        __builder.OpenElement(14, "span");
        __builder.AddAttribute(15, "class", "jr-fh");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "jr-badge");
        __builder.AddAttribute(18, "data-k", "kind");
        __builder.AddContent(19, Item.Kind);
        __builder.CloseElement();
        // Extra badges depend on whether the reader reviews journals and who the reader is, so two
        // readers can see different badges on one item.
        foreach (var (label, kind) in CaseloadFeedWords.Badges(Item, Record.ReviewsJournals, Record.ReaderId))
        {
            __builder.OpenElement(20, "span");
            __builder.AddAttribute(21, "class", "jr-badge");
            __builder.AddAttribute(22, "data-k", kind);
            __builder.AddContent(23, label);
            __builder.CloseElement();
        }
        // A blank or whitespace title is left out, not drawn as an empty bold.
        if (!string.IsNullOrWhiteSpace(Item.Title))
        {
            __builder.OpenElement(24, "b");
            __builder.AddContent(25, Item.Title);
            __builder.CloseElement();
        }
        __builder.OpenElement(26, "span");
        __builder.AddAttribute(27, "class", "jr-meta jr-fhtime");
        // The day is labelled against today's date from NzClock, so the same item reads
        // differently on different days.
        __builder.AddContent(28, JournalReviewRules.DayLabel(Item.When, NzClock.Today));
        __builder.AddContent(29, ", ");
        __builder.AddContent(30, CaseloadFeedWords.Time(Item.When));
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n            ");
        __builder.OpenComponent<DsRecordId>(32);
        __builder.AddComponentParameter(33, "Kind", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Item.Kind));
        __builder.AddComponentParameter(34, "Id", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(Item.Id));
        __builder.CloseComponent();
        __builder.CloseElement();
        // An empty or null goal drops the whole goal line, prefix included.
        if (!string.IsNullOrEmpty(Item.Goal))
        {
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "jr-meta");
            __builder.AddMarkupContent(37, "Goal · ");
            __builder.AddContent(38, Item.Goal);
            __builder.CloseElement();
        }
        __builder.OpenElement(39, "span");
        __builder.AddAttribute(40, "class", "jr-text");
        __builder.AddContent(41, Item.Body);
        __builder.CloseElement();
        __builder.AddMarkupContent(42, "\r\n        ");
        __builder.OpenElement(43, "div");
        __builder.AddAttribute(44, "class", "jr-fa");
        __builder.OpenElement(45, "span");
        __builder.AddContent(46, CaseloadFeedWords.Meta(Item));
        __builder.CloseElement();
        __builder.AddMarkupContent(47, "\r\n            ");
        __builder.OpenElement(48, "button");
        __builder.AddAttribute(49, "type", "button");
        __builder.AddAttribute(50, "class", "jr-link");
        __builder.AddAttribute(51, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(Open)));
        // Uses the same condition as Open, so the button's words always match where it goes.
        __builder.AddContent(52, this.InPlace && this.WayOn is { } way
            ? way.Label
            : CaseloadFeedWords.OpenLabel(Item) + " in the main window");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
#pragma warning disable 1591
    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private RecordPopoutHub Hub { get; set; } = null!;
#pragma warning restore 1591
}
