using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>A section of a <see cref="DsSectionPage"/>: a headed group of
/// full-width options, with the section's current value beside the heading.
/// It declares itself to the page it is placed in. Declaring is <c>Key</c> +
/// <c>Title</c>, and the rest is optional. The nav entry is the title plus
/// whichever word is best about the section (<c>Flag</c>, else <c>Note</c>,
/// else the <c>Figure</c>, else nothing). One cascade, one level: no nesting,
/// no ordering to declare.</summary>
public class DsSection : ComponentBase, IDisposable
{
    /// <summary>Above this many characters a <see cref="Figure"/> is
    /// rendered with <c>data-long="1"</c>.</summary>
    private const int LongFigure = 12;

    /// <summary>Above this many characters, such as dates and UTC timestamps,
    /// it is rendered with <c>data-long="2"</c>.</summary>
    private const int LongerFigure = 20;

    /// <summary>The page the section declares itself to.</summary>
    [CascadingParameter] public DsSectionPage? Page { get; set; }

    /// <summary>
    /// The key the section is addressed by: its anchor, its nav entry,
    /// its jump target. Required, unique among the sections of a page.
    /// </summary>
    [Parameter, EditorRequired] public string Key { get; set; } = string.Empty;

    /// <summary>
    /// The caption, rendered as the section's heading and as its nav entry.
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    /// <summary>
    /// An explanation of the section's setting, rendered beside the title
    /// under the heading <see cref="AboutKicker"/>.
    /// </summary>
    [Parameter] public RenderFragment? About { get; set; }

    /// <summary>The heading of the <see cref="About"/> explanation.</summary>
    [Parameter] public string AboutKicker { get; set; } = "About";

    /// <summary>
    /// The title, list word and flag as last reported to the page; a change to any of them makes
    /// the page re-render its nav.
    /// </summary>
    private (string Title, string? ListWord, string? Flag) _said;

    /// <summary>A lead paragraph under the section's title.</summary>
    [Parameter] public string? Lead { get; set; }

    /// <summary>
    /// A picture shown in front of the section's current value.
    /// </summary>
    [Parameter] public RenderFragment? Picture { get; set; }

    /// <summary>A word before the value, such as <c>now</c>.</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>The section's headline value. A long value is marked with
    /// <c>data-long</c>, and a <c>@</c> inside it gets a line-break
    /// opportunity in front of it.</summary>
    [Parameter] public string? Figure { get; set; }

    /// <summary>A line shown under the figure.</summary>
    [Parameter] public string? Sub { get; set; }

    /// <summary>Further content for what the figure cannot hold:
    /// a QR image, a markup table.</summary>
    [Parameter] public RenderFragment? Now { get; set; }

    /// <summary>The word the nav lists for the section, in place of the
    /// <see cref="Figure"/>.</summary>
    [Parameter] public string? Note { get; set; }

    /// <summary>A mark the nav shows for the section in place of its list
    /// word, tagged <c>data-t="flag"</c>.</summary>
    [Parameter] public string? Flag { get; set; }

    /// <summary>
    /// The options inside, such as settings entries or plain rows. They fill
    /// the full width, one to a row.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>The word to list: the deliberate note, else the figure
    /// the section shows.</summary>
    internal string? ListWord
        => Note ?? Figure;

    /// <summary>
    /// With no page in the cascade the default prefix still gives the section an id, so the anchor
    /// and aria-labelledby stay consistent.
    /// </summary>
    private string Id => (Page?.IdPrefix ?? "ds-sect-") + Key;

    /// <summary>
    /// The heading id that aria-labelledby on the section points to; it shares the section's
    /// prefix, so it is unique wherever the section id is.
    /// </summary>
    private string TitleId => Id + "-t";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "ds-sect");
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "data-ds-section", Key);
        // -1 lets script focus the section after a jump without adding it to the Tab order.
        builder.AddAttribute(4, "tabindex", "-1");
        builder.AddAttribute(5, "aria-labelledby", TitleId);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "ds-sect-pair");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "ds-sect-side");

        builder.OpenElement(10, "header");
        builder.AddAttribute(11, "class", "ds-sect-head");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "ds-sect-titlerow");
        builder.OpenElement(14, "h2");
        builder.AddAttribute(15, "class", "ds-sect-title");
        builder.AddAttribute(16, "id", TitleId);
        builder.AddContent(17, Title);
        builder.CloseElement();
        if (About is not null)
        {
            builder.OpenComponent<DsAbout>(18);
            builder.AddComponentParameter(19, "Title", Title);
            builder.AddComponentParameter(20, "Kicker", AboutKicker);
            builder.AddComponentParameter(21, "ChildContent", About);
            builder.CloseComponent();
        }
        builder.CloseElement(); // titlerow

        if (!string.IsNullOrEmpty(Lead))
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "ds-sect-lead");
            builder.AddContent(25, Lead);
            builder.CloseElement();
        }
        builder.CloseElement(); // header

        var hasNow = Picture is not null
            || !string.IsNullOrEmpty(Label)
            || !string.IsNullOrEmpty(Figure)
            || !string.IsNullOrEmpty(Sub)
            || Now is not null;
        if (hasNow)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "ds-sect-now");

            if (Picture is not null)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "ds-sect-pic");
                builder.AddContent(30, Picture);
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(Label))
            {
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "ds-sect-label");
                builder.AddContent(33, Label);
                builder.CloseElement();
            }

            // The figure is measured by its full length, the @ included, so "1" covers 13 to 20
            // characters and "2" covers 21 or more.
            if (!string.IsNullOrEmpty(Figure))
            {
                var at = Figure.IndexOf('@');
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "ds-sect-figure");
                builder.AddAttribute(36, "data-long",
                    Figure.Length > LongerFigure ? "2" : Figure.Length > LongFigure ? "1" : null);
                // Only an @ after the first character splits the figure, so a leading @ or no @
                // renders the text whole; a value like name@host can then wrap before the @.
                if (at > 0)
                {
                    builder.AddContent(37, Figure.Substring(0, at));
                    builder.AddMarkupContent(38, "<wbr>");
                    builder.AddContent(39, Figure.Substring(at));
                }
                else
                {
                    builder.AddContent(40, Figure);
                }
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(Sub))
            {
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "ds-sect-sub");
                builder.AddContent(43, Sub);
                builder.CloseElement();
            }

            // Now renders inside the value block, so Now alone is enough to make the block appear.
            builder.AddContent(44, Now);
            builder.CloseElement(); // now
        }
        builder.CloseElement(); // side

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "ds-sect-opts");
        builder.AddContent(48, ChildContent);
        builder.CloseElement();

        builder.CloseElement(); // pair
        builder.CloseElement(); // section
    }

    /// <summary>
    /// The snapshot is taken before registering, so the first OnParametersSet sees no change and
    /// does not ask the page to re-render a second time.
    /// </summary>
    protected override void OnInitialized()
    {
        _said = (Title, ListWord, Flag);
        // Registering triggers a page re-render, and that render shows this section's nav entry.
        Page?.Add(this);
    }

    protected override void OnParametersSet()
    {
        // Only these three values feed the nav; other parameter changes redraw the section alone
        // and leave the page untouched.
        var now = (Title, ListWord, Flag);
        if (now == _said)
            return;
        _said = now;
        Page?.Changed(); // re-list under the new titles / marks
    }

    public void Dispose()
    {
        // Without this the page keeps the disposed section and goes on listing its entry.
        Page?.Remove(this);
    }
}
