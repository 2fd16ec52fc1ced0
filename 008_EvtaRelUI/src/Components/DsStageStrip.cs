using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// DsStageStrip — small stage strip: dot/number → done-check,
/// sentence-case labels, current stage marked via aria-current and an optional
/// "about" info tip. Selecting a stage raises ValueChanged with its key.
/// NOT step navigation (DsStepper) and NOT episode progress (DsStepper too).
/// </summary>
public class DsStageStrip : ComponentBase
{
    /// <summary>One stage. `Done: false` = not done (not "failed" — a strip state, not a
    /// health state); `Line` is the optional as-of/state note rendered under the label;
    /// `Title` is the button's tooltip.</summary>
    public sealed record Stage(string Key, string Label, bool Done, string? Line = null, string? Tone = null, string? Title = null);

    /// <summary>Controlled current stage key (null = before the first selection).</summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    [Parameter, EditorRequired] public IReadOnlyList<Stage> Stages { get; set; } = Array.Empty<Stage>();

    /// <summary>aria-label for the strip; defaults to "Stages".</summary>
    [Parameter] public string AriaLabel { get; set; } = "Stages";

    /// <summary>"as-of" — plain sentence about the current stage.
    /// DsInfoTip icon appended on the current stage.</summary>
    [Parameter] public string? About { get; set; }

    /// <summary>Flush variant. The hairline box hosts a surface that owns its
    /// own border + chrome, so the box and its gap
    /// suppress; the DOM stays unchanged (no class churn).</summary>
    [Parameter] public bool Flush { get; set; }

    /// <summary>Single leading slot rendered above the strip (right-aligned by
    /// the caller's markup). When omitted the strip markup is byte-unchanged.</summary>
    [Parameter] public RenderFragment? Head { get; set; }

    /// <summary>
    /// Shared by both render paths so the strip markup is identical with or without Head; sequence
    /// numbers start at 8 to stay clear of the 0–7 used by BuildRenderTree.
    /// </summary>
    private RenderFragment Strip =>
        __builder =>
        {
            __builder.OpenElement(8, "div"); // dss
            __builder.AddAttribute(9, "class", "dss");
            __builder.AddAttribute(10, "role", "group");
            __builder.AddAttribute(11, "aria-label", AriaLabel);
            // Null omits the attribute entirely, so the non-flush DOM carries no data-flush at
            // all.
            __builder.AddAttribute(12, "data-flush", Flush ? "1" : null);
            for (var i = 0; i < Stages.Count; i++)
            {
                var stage = Stages[i];
                var current = stage.Key == Value;
                __builder.OpenElement(13, "div"); // dss-st
                __builder.AddAttribute(14, "class", "dss-st");
                __builder.AddAttribute(15, "data-st", stage.Done ? "done" : "todo");
                __builder.AddAttribute(16, "data-on", current ? "1" : null);
                // Keying by Stage.Key lets Blazor keep each stage's element across reorders; keys
                // must be unique within Stages or rendering throws.
                __builder.SetKey(stage.Key);

                __builder.OpenElement(17, "div"); // dss-top
                __builder.AddAttribute(18, "class", "dss-top");

                __builder.OpenElement(19, "button"); // dss-btn
                __builder.AddAttribute(20, "type", "button");
                __builder.AddAttribute(21, "class", "dss-btn");
                __builder.AddAttribute(22, "title", stage.Title);
                __builder.AddAttribute(23, "aria-current", current ? "step" : null);
                __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ValueChanged.InvokeAsync(stage.Key)));

                __builder.OpenElement(25, "span"); // dss-m (marker)
                __builder.AddAttribute(26, "class", "dss-m");
                __builder.AddAttribute(27, "aria-hidden", "true");
                // Markers are 1-based by position: the third stage shows "3" until done, then "✓";
                // invariant culture keeps the digits unaffected by locale.
                __builder.AddContent(28, stage.Done ? "✓" : (i + 1).ToString(CultureInfo.InvariantCulture));
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n                            ");

                __builder.OpenElement(30, "span"); // dss-l (label)
                __builder.AddAttribute(31, "class", "dss-l");
                __builder.AddContent(32, stage.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(33, "\r\n                            ");

                __builder.OpenElement(34, "span"); // dss-sr — screen-reader state suffix
                __builder.AddAttribute(35, "class", "dss-sr");
                // The visible marker is aria-hidden, so this suffix is what tells screen readers
                // the state, e.g. "Upload done: as of noon".
                __builder.AddContent(36, stage.Done ? " done" : " not done");
                __builder.AddContent(37, !string.IsNullOrEmpty(stage.Line) ? ": " + stage.Line : "");
                __builder.CloseElement();

                __builder.CloseElement(); // button
                // The info tip appears only on the current stage, and only when About is
                // non-empty, so at most one tip renders.
                if (current && !string.IsNullOrEmpty(About))
                {
                    __builder.OpenComponent<DsInfoTip>(38);
                    __builder.AddComponentParameter(39, "Label", "About " + stage.Label);
                    __builder.AddComponentParameter(40, "Text", About);
                    __builder.CloseComponent();
                }
                __builder.CloseElement(); // dss-top

                if (!string.IsNullOrEmpty(stage.Line))
                {
                    __builder.OpenElement(41, "span"); // dss-line
                    __builder.AddAttribute(42, "class", "dss-line");
                    __builder.AddAttribute(43, "data-tone", stage.Tone);
                    // Hidden from assistive tech because the same Line text is already read inside
                    // the button's screen-reader suffix.
                    __builder.AddAttribute(44, "aria-hidden", "true");
                    __builder.AddContent(45, stage.Line);
                    __builder.CloseElement();
                }
                __builder.CloseElement(); // dss-st
            }
            __builder.CloseElement(); // div.dss
        };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Without Head the strip renders bare, with no dss-box wrapper, so existing markup is
        // unchanged when the slot is unused.
        if (Head is null)
        {
            __builder.AddContent(7, Strip);
            return;
        }

        __builder.OpenElement(0, "div"); // dss-box
        __builder.AddAttribute(1, "class", "dss-box");

        __builder.OpenElement(2, "div"); // dss-head
        __builder.AddAttribute(3, "class", "dss-head");
        __builder.AddContent(4, Head);
        __builder.CloseElement();

        __builder.AddMarkupContent(5, "\r\n        ");
        __builder.AddContent(6, Strip);

        __builder.CloseElement(); // dss-box
    }
}
