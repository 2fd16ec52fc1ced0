using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>The card title line: the accent <see cref="DsRule"/>, then the title and an optional count.</summary>
public class DsCardHead : ComponentBase
{
    [Parameter] public string? Title { get; set; }

    /// <summary>HTML id on the title element (anchors and aria references).</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>Hover text on the card title itself (e.g. a glossary term).</summary>
    [Parameter] public string? TitleTip { get; set; }

    /// <summary>A count shown after the title, formatted with group separators; omit for no count.</summary>
    [Parameter]
    public int? Count { get; set; }

    /// <summary>An exact count string shown instead of <see cref="Count"/> (a word count, formatting).</summary>
    [Parameter] public string? CountWords { get; set; }

    /// <summary>A lifecycle marker after the count: Draft, Pinned, and so on.</summary>
    [Parameter] public string? State { get; set; }

    /// <summary>
    /// The tone of <see cref="State"/> (the shared tone map, neutral by default). "" renders untoned.
    /// </summary>
    [Parameter] public string StateTone { get; set; } = "neutral";

    /// <summary>Hover text on the state marker, for what the state means.</summary>
    [Parameter] public string? StateTitle { get; set; }

    /// <summary>
    /// A short "~2m · 4 lenses" line in small type after the title, for a slow thing telling
    /// you what it costs up front. Say it once: do not pass both this and <see cref="About"/>.
    /// </summary>
    [Parameter] public string? Hint { get; set; }

    /// <summary>
    /// A "what is this?" link beside the count, opening a side panel with this content: what
    /// this group of work is for and what it produces, as content. Pass any markup. Omit it
    /// to render no link.
    /// </summary>
    [Parameter]
    public RenderFragment? About { get; set; }

    /// <summary><see cref="About"/>'s panel title; the section <see cref="Title"/> by default.</summary>
    [Parameter] public string? AboutTitle { get; set; }

    /// <summary>The overline on <see cref="About"/>'s panel; "About" by default.</summary>
    [Parameter] public string AboutKicker { get; set; } = "About";

    /// <summary>A side note ("The seal carries in Document Preview only"); omit for none.</summary>
    [Parameter] public string? Note { get; set; }

    /// <summary>Small intro copy above the heading row: blurb, help, de-emphasised.</summary>
    [Parameter]
    public RenderFragment? Lead { get; set; }

    /// <summary>Content after the heading: a setup check line, status, "last edited".</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>The right-hand controls: Collapse all, Preview, Send for review.</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>Head size: highest for a card heading, card for the section card.</summary>
    [Parameter] public string Size { get; set; } = "card";

    /// <summary>Draws the accent rule above the row.</summary>
    [Parameter] public bool Rule { get; set; }

    /// <summary>
    /// Lets the heading row wrap: for cards whose lead and actions columns already constrain
    /// the title, so a title that cannot fit beside them wraps instead of running over the
    /// nav. Headers that do not pass this stay on one line, so a per-item title can never push
    /// the controls below it.
    /// </summary>
    [Parameter] public bool WrapTitle { get; set; }

    /// <summary>Holds the title to one line, for a title that must not wrap.</summary>
    [Parameter] public bool Tight { get; set; }

    /// <summary>Tags the row for the guided tour: the section the head introduces.</summary>
    [Parameter] public string? Tour { get; set; }

    /// <summary>The heading element's number: 2 for a section card, 3 for a panel inside one.</summary>
    [Parameter] public int Level { get; set; } = 2;

    /// <summary>Extra classes appended to <c>.ds-card-head</c>.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Extra attributes copied onto the root element.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Extra { get; set; }

    /// <summary>The count as shown: <see cref="CountWords"/> when given, else <see cref="Count"/>.</summary>
    private string? CountText => !string.IsNullOrEmpty(CountWords) ? CountWords : Count?.ToString("N0");

    /// <summary>
    /// Renders the row in a fixed order: lead, title, count, state chip, hint, about link, child
    /// content, a gap, note, then actions. The gap span sits between the left-hand items and the
    /// note and actions, so anything added before it joins the title side.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // Class is appended unconditionally, so a null Class leaves a trailing space in the class
        // attribute. That is harmless, but it differs from DsCentreHeader, which omits the space.
        __builder.AddAttribute(1, "class", "ds-card-head " + Class);
        __builder.AddAttribute(2, "data-size", Size);
        // A null value leaves the attribute off, so styles can key on the bare presence of
        // data-rule; the same holds for data-tight and data-wrap below.
        __builder.AddAttribute(3, "data-rule", Rule ? "1" : null);
        __builder.AddAttribute(4, "data-tight", Tight ? "1" : null);
        __builder.AddAttribute(5, "data-wrap", WrapTitle ? "1" : null);
        __builder.AddAttribute(6, "data-tour", Tour);
        // The null-forgiving operator only quiets the compiler. With no unmatched attributes
        // passed, Extra stays null.
        __builder.AddMultipleAttributes(7, Extra!);
        // Lead renders inside the root before the title, so it shares the row's layout rather than
        // sitting outside it.
        __builder.AddContent(8, Lead);
        // An empty title renders no heading element at all, so an Id passed with no Title never
        // reaches the page.
        if (!string.IsNullOrEmpty(Title))
        {
            // Level 0 gives a plain span for a title that must not be a heading. Levels 1, 3 and 4
            // give their own element, and every other number, including 5 or a negative, falls
            // back to h2.
            switch (Level)
            {
                case 1:
                    // Each branch carries its own sequence numbers, so the diff sees a change of
                    // Level as a different element rather than a rename.
                    __builder.OpenElement(9, "h1");
                    __builder.AddAttribute(10, "class", "ds-card-title");
                    __builder.AddAttribute(11, "id", Id);
                    __builder.AddAttribute(12, "title", TitleTip);
                    __builder.AddContent(13, Title);
                    __builder.CloseElement();
                    break;
                case 3:
                    __builder.OpenElement(14, "h3");
                    __builder.AddAttribute(15, "class", "ds-card-title");
                    __builder.AddAttribute(16, "id", Id);
                    __builder.AddAttribute(17, "title", TitleTip);
                    __builder.AddContent(18, Title);
                    __builder.CloseElement();
                    break;
                case 4:
                    __builder.OpenElement(19, "h4");
                    __builder.AddAttribute(20, "class", "ds-card-title");
                    __builder.AddAttribute(21, "id", Id);
                    __builder.AddAttribute(22, "title", TitleTip);
                    __builder.AddContent(23, Title);
                    __builder.CloseElement();
                    break;
                case 0:
                    __builder.OpenElement(24, "span");
                    __builder.AddAttribute(25, "class", "ds-card-title");
                    __builder.AddAttribute(26, "id", Id);
                    __builder.AddAttribute(27, "title", TitleTip);
                    __builder.AddContent(28, Title);
                    __builder.CloseElement();
                    break;
                default:
                    __builder.OpenElement(29, "h2");
                    __builder.AddAttribute(30, "class", "ds-card-title");
                    __builder.AddAttribute(31, "id", Id);
                    __builder.AddAttribute(32, "title", TitleTip);
                    __builder.AddContent(33, Title);
                    __builder.CloseElement();
                    break;
            }
        }
        // The count is read once into a local, so the formatting runs once per render. CountWords
        // wins even when Count is set. A Count of 1234 prints as "1,234" under the current
        // culture, and 0 still prints "0".
        var countText = CountText;
        if (!string.IsNullOrEmpty(countText))
        {
            __builder.OpenElement(34, "span");
            __builder.AddAttribute(35, "class", "ds-card-count");
            __builder.AddContent(36, countText);
            __builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(State))
        {
            // The state chip appears only when State has text. StateTone and StateTitle alone
            // render nothing.
            __builder.OpenComponent<DsChip>(37);
            __builder.AddComponentParameter(38, "Label", State);
            __builder.AddComponentParameter(39, "Tone", StateTone);
            __builder.AddComponentParameter(40, "Title", StateTitle);
            __builder.CloseComponent();
        }
        if (!string.IsNullOrEmpty(Hint))
        {
            __builder.OpenElement(41, "span");
            __builder.AddAttribute(42, "class", "ds-card-hint");
            __builder.AddContent(43, Hint);
            __builder.CloseElement();
        }
        if (About is not null)
        {
            __builder.OpenComponent<DsAbout>(44);
            // The panel title falls back from AboutTitle to Title to "This section", so a head
            // with no title still gives the panel a heading.
            __builder.AddComponentParameter(45, "Title", AboutTitle ?? Title ?? "This section");
            __builder.AddComponentParameter(46, "Kicker", AboutKicker);
            // About is wrapped in a new fragment rather than passed straight through, so DsAbout
            // receives it as its ChildContent.
            __builder.AddAttribute(47, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(48, About);
            }));
            __builder.CloseComponent();
        }
        __builder.AddContent(49, ChildContent);
        // The gap is fixed markup; its leading newline and indent become whitespace text in the
        // row.
        __builder.AddMarkupContent(50, "\r\n    <span class=\"ds-card-gap\"></span>");
        if (!string.IsNullOrEmpty(Note))
        {
            __builder.OpenElement(51, "span");
            __builder.AddAttribute(52, "class", "ds-card-note");
            // The note repeats itself as hover text, so a note clipped by the layout can still be
            // read in full.
            __builder.AddAttribute(53, "title", Note);
            __builder.AddContent(54, Note);
            __builder.CloseElement();
        }
        // The actions wrapper is only emitted when Actions is given, so a head with no actions
        // leaves no empty column behind the gap.
        if (Actions is not null)
        {
            __builder.OpenElement(55, "div");
            __builder.AddAttribute(56, "class", "ds-card-actions");
            __builder.AddContent(57, Actions);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
