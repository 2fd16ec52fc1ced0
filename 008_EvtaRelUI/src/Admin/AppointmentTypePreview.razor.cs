using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CardFacts = Raldalio.Client.Appointments.TypePreview.Facts;
using CardGroup = Raldalio.Client.Appointments.TypePreview.Group;
using Segment = EvtaRel.UI.Components.DsSegmentScope.Segment;

namespace EvtaRel.UI.Admin;

/// <summary>
/// <para>
/// The card shape preview in the appointment-type editor: a teaching sample of every stage a card
/// sits at, drawn by the roster's own machinery so it can only ever show cards the roster will
/// draw.
/// </para>
/// <para>
/// Every tile gets its own column and its own scroll window. One shared layout only ever lets a
/// single stage stand apart, so cards of different widths would have overlapped whichever stage
/// was not the widest; giving each its own column keeps them all looking distinct at once.
/// </para>
/// </summary>
public class AppointmentTypePreview : ComponentBase
{
    /// <summary>Plain strip. The default.</summary>
    private const string Plain = "plain";

    /// <summary>Coloured strip.</summary>
    private const string Coloured = "colour";

    /// <summary>
    /// Which look is being previewed. <c>null</c> until someone picks one, then whatever was picked,
    /// which lives the rest of the visit.
    /// </summary>
    private string _look;

    /// <summary>
    /// Which stages are drawn, so the work (extent, placements, money) is done for what is on screen
    /// and not for the eleven stages of an observation type in one pass.
    /// </summary>
    private CardGroup _group;

    /// <summary>The forces everything here is drawn against.</summary>
    private RosterContext _ctx;

    /// <summary>Identifies a choice again, so a new observation layout reaches what is on screen.</summary>
    private CardFacts _drawn;

    /// <summary>The stages, worked out from the facts last drawn.</summary>
    private IReadOnlyList<TypePreview.Stage> _stages = [];

    /// <summary>The two looks, as nav tabs.</summary>
    private static readonly IReadOnlyList<Segment> Looks =
    [
        new Segment(Plain, "Plain"),
        new Segment(Coloured, "Coloured"),
    ];

    /// <summary>What is set on the type being edited, before it is saved.</summary>
    [Parameter, EditorRequired]
    public CardFacts Facts { get; set; }

    /// <summary>Cards are pale or carry a strong colour of their own.</summary>
    private string Look => _look ?? (Theme.ColouredCards ? Coloured : Plain);

    /// <summary>The stage groups, as tabs, each noting how many stages it holds right now.</summary>
    private IReadOnlyList<Segment> Groups
        => Enum.GetValues<CardGroup>()
            .Select(g => new Segment(
                g.ToString(),
                TypePreview.GroupName(g),
                _stages.Count(s => s.Group == g)))
            .ToList();

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "appt aty-pv");

        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "On the roster");
        builder.AddComponentParameter(4, "Level", 3);
        builder.AddComponentParameter(5, "Size", "body");
        builder.AddComponentParameter(6, "Class", "aty-pvh");
        builder.AddComponentParameter(7, "Actions", (RenderFragment)RenderLookTabs);
        builder.CloseComponent();

        // Sequence numbers are fixed per source position. Numbers 8 to 13 belong to
        // RenderLookTabs, which is why this one continues at 14.
        builder.AddMarkupContent(14, "\r\n    ");
        builder.AddMarkupContent(15, "<span class=\"tm-k\">A sample day, drawn by the roster itself from what is set here, before it is saved. The people are not real.</span>\r\n    ");

        builder.OpenComponent<DsKindStrip>(16);
        builder.AddComponentParameter(17, "Bare", true);
        builder.AddComponentParameter(18, "Class", "aty-pvg");
        builder.AddComponentParameter(19, "AriaLabel", "Which stages");
        builder.AddComponentParameter(20, "Segments", Groups);
        // The group is passed by its enum name, which is the same key the Groups tabs use, so the
        // two must stay in step.
        builder.AddComponentParameter(21, "Value", _group.ToString());
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, PickGroup));
        builder.CloseComponent();

        builder.AddMarkupContent(23, "\r\n    ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "rost");
        // A null value leaves the attribute out, so plain cards carry no data-cards attribute at
        // all.
        builder.AddAttribute(26, "data-cards", Look == Coloured ? Coloured : null);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "aty-tiles");

        // _group starts at the enum's default value until a tab is picked.
        foreach (var stage in _stages.Where(s => s.Group == _group))
        {
            // Placements are worked out only for stages in the chosen group, once per render.
            IReadOnlyList<RosterLayout.PlacedCard> cards = TypePreview.Cards(stage, _ctx);

            builder.OpenElement(29, "figure");
            builder.AddAttribute(30, "class", "aty-tile");
            builder.AddAttribute(31, "data-stage", stage.Key);

            builder.OpenElement(32, "figcaption");
            builder.AddAttribute(33, "class", "aty-tc");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "aty-tt");
            builder.AddContent(36, stage.Title);
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n                    ");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "aty-tw");
            builder.AddContent(40, stage.Why);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(41, "\r\n                ");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "aty-win");
            // The window height comes from the stage's own height, so stages of different extent
            // get windows of different size.
            builder.AddAttribute(44, "style", "height:" + RosterGeometry.Css(TypePreview.HeightPx(stage, _ctx)));
            // Inert keeps the sample cards out of focus and clicks, so the preview cannot be acted
            // on like a live roster.
            builder.AddAttribute(45, "inert");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "aty-col");
            // The column is as tall as the whole roster grid and is pulled up by the stage's
            // offset. The window then shows only that stage's slice, each at its own position,
            // without one shared scroll.
            builder.AddAttribute(
                48,
                "style",
                "top:-" + RosterGeometry.Css(TypePreview.OffsetPx(stage, _ctx))
                    + ";height:" + RosterGeometry.Css(RosterGeometry.GridPx(_ctx.QuarterPx)));

            foreach (var card in cards)
            {
                // Every pass of the loop reuses the same sequence numbers, which Blazor allows for
                // repeated regions.
                builder.OpenComponent<RosterCardView>(49);
                builder.AddComponentParameter(50, "Card", card);
                builder.AddComponentParameter(51, "Context", _ctx);
                // Keying by the card's content key lets each card view keep its identity across
                // re-renders when the list of placed cards changes order or length.
                builder.SetKey(card.Content.Key);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(52, "\r\n                ");

            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "aty-money");
            foreach (string money in stage.Money)
            {
                builder.OpenComponent<DsChip>(55);
                builder.AddComponentParameter(56, "Label", money);
                // A note starting with "Not " (compared ordinally, so case matters) is shown
                // muted. Every other note is shown neutral.
                builder.AddComponentParameter(57, "Tone", money.StartsWith("Not ", StringComparison.Ordinal) ? "muted" : "neutral");
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The plain and coloured tabs in the card head.</summary>
    private void RenderLookTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsKindStrip>(8);
        builder.AddComponentParameter(9, "Bare", true);
        builder.AddComponentParameter(10, "AriaLabel", "Card look");
        builder.AddComponentParameter(11, "Segments", Looks);
        builder.AddComponentParameter(12, "Value", Look);
        // The pick is stored for the rest of the visit and from then on overrides the theme's
        // default look. It is never reset to null here.
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _look = v; }));
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // This is built before the early return so that scale changes are never skipped when the
        // facts stay the same.
        _ctx = TypePreview.Context(CardMetrics.ForScale(Theme.CurrentScale));

        // Facts are compared with ==, so the stages are worked out again only when that comparison
        // says the facts changed. The context above is rebuilt on every parameter pass regardless,
        // so a change of theme scale always reaches the tiles.
        if (_drawn == Facts)
        {
            return;
        }

        _drawn = Facts;
        _stages = TypePreview.Stages(Facts);
    }

    /// <summary>Picks which stage group is on screen.</summary>
    private void PickGroup(string key)
    {
        // A key that does not parse as a group is ignored, and the group on screen stays as it
        // was.
        if (Enum.TryParse<CardGroup>(key, out var group))
        {
            _group = group;
        }
    }

    /// <summary>Scale and colour, for sizing the window.</summary>
    [Inject]
    private ThemeState Theme { get; set; }
}
