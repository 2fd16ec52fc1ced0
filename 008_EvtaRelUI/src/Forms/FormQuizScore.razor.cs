/*
 * Renders a quiz attempt as a row of labelled spans inside one div: right first time against the
 * total with the percentage, the pass mark, a result pip with its wording, and optionally the due
 * date. It only reads the Quiz parameter and computes nothing from it beyond choosing the result
 * wording and the pip tone.
 */
using System;
using Raldalio.Application.DTOs.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace EvtaRel.UI.Forms;
/// <summary>
/// The record of a quiz attempt: right first time against the total, the pass mark,
/// and whether the attempt has passed, fallen short or is not finished yet.
/// </summary>
public class FormQuizScore : ComponentBase
{
    /// <summary>The running record of the attempt.</summary>
    [Parameter, EditorRequired] public FormQuizStateDto Quiz { get; set; } = new();
    /// <summary>Whether the due date is shown, when the attempt has one.</summary>
    [Parameter] public bool ShowDue { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-qz-score");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "fm-qz-sc");
        builder.AddMarkupContent(4, "<span class=\"fm-k\">Right first time</span>");
        builder.OpenElement(5, "b");
        builder.AddContent(6, Quiz.RightFirst);
        builder.AddContent(7, " of ");
        builder.AddContent(8, Quiz.Total);
        builder.AddMarkupContent(9, " · ");
        // The percentage comes ready-made from the DTO, so it may not match RightFirst over Total
        // if the two are out of step.
        builder.AddContent(10, Quiz.Percent);
        builder.AddContent(11, "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n    ");

        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "fm-qz-sc");
        builder.AddMarkupContent(15, "<span class=\"fm-k\">Pass mark</span>");
        builder.OpenElement(16, "b");
        builder.AddContent(17, Quiz.PassMark);
        builder.AddContent(18, "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n    ");

        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "fm-qz-sc");
        builder.AddMarkupContent(22, "<span class=\"fm-k\">Result</span>\r\n        ");
        builder.OpenElement(23, "b");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "fm-qz-pip");
        // The tone follows Passed alone and ignores Done.
        builder.AddAttribute(26, "data-tone", Quiz.Passed ? "ok" : "warn");
        builder.CloseElement();
        // Done is tested first, so an unfinished attempt reads "Not finished" whatever Passed
        // holds. For example, Done false and Passed true gives "Not finished", and Done true with
        // Passed false gives "Below the pass mark".
        var result = !Quiz.Done ? "Not finished" : Quiz.Passed ? "Passed" : "Below the pass mark";
        builder.AddContent(27, result);
        builder.CloseElement();
        builder.CloseElement();

        // The due block needs both ShowDue and a DueBy value. The pattern binds the unwrapped
        // date, so a null DueBy hides the block even when ShowDue is true.
        if (ShowDue && Quiz.DueBy is DateTime due)
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "fm-qz-sc");
            builder.AddMarkupContent(30, "<span class=\"fm-k\">Due by</span>");
            builder.OpenElement(31, "b");
            builder.AddContent(32, FormRecordWords.Day(due));
            builder.AddMarkupContent(33, " · ");
            builder.AddContent(34, Quiz.DueDays);
            builder.AddContent(35, " days after starting");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the outer div opened first, after the optional due span, so that span stays
        // inside it.
        builder.CloseElement();
    }
}
