/*
 * Renders a read-only quiz result from two inputs: the form body, which gives the questions and
 * their order, and the quiz state, which gives the attempts and the per-question answers. The
 * output has a score block, an attempts list with a header, then one block per question. Answers
 * are matched to questions by key, so a question with no matching entry still renders, as not
 * answered. Every value shown is read from the two parameters during the render, with no state
 * kept between renders.
 */
namespace EvtaRel.UI.Forms;

using System.Collections.Generic;
using System.Linq;

using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

// A responder's own result: the score, every attempt with its outcome, and each question's
// answer, whether it came out right, the wrong tries and, where it was missed, the right answer.
public class FormQuizRead : ComponentBase
{
    /// <summary>
    /// Both parameters default to empty objects, so the component can render before the parent sets
    /// them.
    /// </summary>
    [Parameter][EditorRequired] public FormDefinitionBody  Body { get; set; } = new();
    [Parameter][EditorRequired] public FormQuizStateDto Quiz { get; set; } = new();

    /// <summary>
    /// Rebuilt from Body on every access, so the question list always follows the current Body.
    /// </summary>
    private IReadOnlyList<FormFieldDef> Questions => FormQuiz.Questions(Body);

    // When every attempt was on the same version the header names it once; otherwise each
    // attempt row names its own.
    private bool Versions => Quiz.Attempts.Select(a => a.Version).Distinct().Count() > 1;

    /// <summary>
    /// The sequence numbers are fixed literals that Blazor uses to match frames between renders, so
    /// they must stay constant. Inside the loops the same numbers repeat for each item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-qz");

        builder.OpenComponent<FormQuizScore>(2);
        builder.AddComponentParameter(3, "Quiz", Quiz);
        builder.AddComponentParameter(4, "ShowDue", true);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n    ");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "fm-qz-atts");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "fm-qz-atth");
        builder.AddMarkupContent(10, "<span class=\"fm-cardt\">Attempts</span>\r\n            ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "fm-k");
        // The empty-list check comes before Attempts[0] is read. For versions 2 and 2 the header
        // reads "2 · each on version 2 of the questions"; for versions 1 and 2 it shows only the
        // count.
        builder.AddContent(13, Quiz.Attempts.Count);
        builder.AddContent(14, Versions || Quiz.Attempts.Count == 0
            ? ""
            : $" · each on version {Quiz.Attempts[0].Version} of the questions");
        builder.CloseElement();
        builder.CloseElement();

        foreach (var attempt in Quiz.Attempts)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "fm-qz-att-r");

            builder.OpenElement(17, "span");
            builder.AddContent(18, FormRecordWords.Stamp(attempt.At));
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n                ");

            builder.OpenElement(20, "span");
            builder.AddContent(21, attempt.Score);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n                ");

            builder.OpenElement(23, "span");
            // Only the current attempt reflects the quiz's done and passed flags. Every other
            // attempt is labelled "Below the pass mark" whatever its score.
            builder.AddContent(24, attempt.Current
                ? (Quiz.Done ? (Quiz.Passed ? "Passed" : "Below the pass mark") : "Not finished")
                : "Below the pass mark");
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n                ");

            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "fm-k");
            builder.AddContent(28, "Attempt ");
            builder.AddContent(29, attempt.Number);
            builder.AddContent(30, Versions ? $" · version {attempt.Version}" : "");
            builder.AddContent(31, attempt.Current ? " · this one" : "");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();

        // Questions are numbered from 1 in Body order, not in the order the answers are stored.
        for (var n = 0; n < Questions.Count; n++)
        {
            var q = Questions[n];
            // If several entries share a key, the first one wins. With no match this is null, and
            // the texts below fall back to "Not answered".
            var given = Quiz.Questions.FirstOrDefault(x => x.Key == q.Key);

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "fm-qz-rq");

            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "fm-k");
            builder.AddContent(36, "Question ");
            builder.AddContent(37, n + 1);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n            ");

            builder.OpenElement(39, "b");
            builder.AddContent(40, q.Quiz.Question);
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n            ");

            builder.OpenElement(42, "span");
            // A null or empty answer list counts as not answered.
            builder.AddContent(43, given?.Answer is { Count: > 0 } answer
                ? FormQuiz.Words(q, answer)
                : "Not answered");
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n            ");

            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "fm-qz-h");
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "fm-qz-pip");
            // The "ok" tone needs a right answer with no wrong tries. A question answered right on
            // its second try still gets "warn".
            builder.AddAttribute(49, "data-tone", given is { Right: true, Wrong: { Count: 0 } } ? "ok" : "warn");
            builder.CloseElement();
            builder.AddContent(50, given?.Status ?? "Not answered");
            builder.CloseElement();

            // Each wrong try is turned into words separately and joined with " | ". The label is
            // singular only when there is exactly one.
            if (given?.Wrong is { Count: > 0 } wrong)
            {
                builder.OpenElement(51, "span");
                builder.AddAttribute(52, "class", "fm-k");
                builder.AddContent(53, "Wrong ");
                builder.AddContent(54, wrong.Count == 1 ? "attempt" : "attempts");
                builder.AddContent(55, ": ");
                builder.AddContent(56, string.Join(" | ", wrong.Select(w => FormQuiz.Words(q, w))));
                builder.CloseElement();
            }

            // The right answer appears only for an answered question that is not right and has a
            // non-empty correct list. Unanswered questions never show it.
            if (given is { Right: false, Correct: { Count: > 0 } right })
            {
                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "fm-k");
                builder.AddContent(59, "Right answer: ");
                builder.AddContent(60, FormQuiz.Words(q, right));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
