using Raldalio.Client.Forms.Designs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs;

/// <summary>
/// The banner above a design. It names the stages of setting the design up, in order,
/// says what each waits on, and offers the current stage's action where there is one.
///
/// <para>
/// Which stages exist, and whether each is done, is <see cref="FormGuide"/>'s work; this
/// file only shows them and lets the person step between them.
/// </para>
/// </summary>
public class FeGuide : ComponentBase
{
    /// <summary>The design the banner reads. The banner is shown only while it has stages.</summary>
    [Parameter, EditorRequired] public FormDraftEditor Ed { get; set; } = null!;
    /// <summary>Whether the design has been previewed; the stages take it into account.</summary>
    [Parameter] public bool Previewed { get; set; }
    /// <summary>Whether publishing is allowed here; the publish stage offers its action only then.</summary>
    [Parameter] public bool CanPublish { get; set; }
    /// <summary>A stage's own action, wherever there is one to do.</summary>
    [Parameter] public EventCallback<FormGuideStage> OnGo { get; set; }
    /// <summary>Hides the banner.</summary>
    [Parameter] public EventCallback OnHide { get; set; }

    /// <summary>
    /// Index into _stages of the stage shown below the list. It is kept across renders, so it can
    /// point past the end when the list shrinks.
    /// </summary>
    int _at;
    /// <summary>
    /// Key of the design _at was last reset for. A new key restarts the banner at its next
    /// unfinished stage.
    /// </summary>
    string? _for;
    /// <summary>The stages of the design, in order.</summary>
    IReadOnlyList<FormGuideStage> _stages = Array.Empty<FormGuideStage>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no stages, nothing is rendered at all, including the Hide button.
        if (_stages.Count == 0) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "fd-guide");
        builder.AddAttribute(2, "aria-labelledby", "fd-guide-t");
        builder.AddAttribute(3, "data-tour", "forms-guide");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "fd-guide-h");
        builder.AddMarkupContent(6, "<span id=\"fd-guide-t\" class=\"fd-guide-t\">Getting started</span>\n");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "fd-k");
        builder.AddContent(9, FormGuide.KindWord(Ed.Body));
        builder.AddMarkupContent(10, " · ");
        builder.AddContent(11, FormGuide.DoneLine(_stages));
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n<span class=\"fd-gap\"></span>\n");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "fd-tbtn");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHide));
        builder.AddContent(17, "Hide");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(18, "\n");
        builder.OpenElement(19, "ol");
        builder.AddAttribute(20, "class", "fd-guide-stages");
        for (var i = 0; i < _stages.Count; i++)
        {
            // The loop variable is copied so each stage's click handler keeps its own index.
            // Without the copy, every button would capture the shared i and select _stages.Count.
            var index = i;
            var stage = _stages[i];
            builder.OpenElement(21, "li");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "fd-guide-st");
            builder.AddAttribute(25, "data-s", stage.Done ? "done" : "todo");
            // A null value leaves aria-current off. Only the selected stage is announced as the
            // current step.
            builder.AddAttribute(26, "aria-current", index == _at ? "step" : null);
            // Clicking a stage only changes which one is described below. It never runs that
            // stage's action; only the button under the list raises OnGo.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _at = index));
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "fd-guide-n");
            builder.AddContent(30, index + 1);
            builder.AddContent(31, ". ");
            builder.AddContent(32, stage.Name);
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "fd-k");
            builder.AddContent(36, stage.Done ? "Done · " : "");
            builder.AddContent(37, stage.Status);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // _at is clamped because the stages are re-read on every parameter set while _at is kept
        // for the same design. For example, _at 4 with three stages shows stage index 2.
        var cur = _stages[Math.Min(_at, _stages.Count - 1)];
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "fd-guide-now");
        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "fd-guide-what");
        builder.OpenElement(42, "span");
        builder.AddAttribute(43, "class", "fd-guide-n");
        builder.AddContent(44, cur.Name);
        builder.CloseElement();
        builder.OpenElement(45, "span");
        builder.AddContent(46, cur.What);
        builder.CloseElement();
        builder.CloseElement();
        // Every stage except publish always offers its action. The publish stage offers it only
        // when publishing is allowed here and that stage is not yet done.
        if (cur.Go != FormGuideGo.Publish || (CanPublish && !cur.Done))
        {
            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "type", "button");
            builder.AddAttribute(49, "class", "fd-btn");
            // cur is fixed when this render runs, so the button reports the stage that was
            // described when it was drawn.
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGo.InvokeAsync(cur)));
            builder.AddContent(51, cur.GoLabel);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Reads the stages again each time, and starts at the next unfinished one only when the
    /// banner is shown for a different design; stepping between stages is otherwise left alone.
    ///
    /// <para>
    /// Which stages exist and whether each is done are from <see cref="FormGuide.Stages"/>.
    /// A finished stage is still listed, marked as done.
    /// </para>
    /// </summary>
    protected override void OnParametersSet()
    {
        // The stages are read before the key check, so done marks and status follow every change
        // to the design or to Previewed.
        _stages = FormGuide.Stages(Ed, Previewed);
        // Same design as last time: the stage the person stepped to is kept.
        if (_for == Ed.Key) return;
        _for = Ed.Key;
        _at = FormGuide.Current(_stages);
    }
}
