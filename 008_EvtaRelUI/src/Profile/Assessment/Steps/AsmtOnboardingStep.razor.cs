/*
 * Renders a fixed placeholder page for the onboarding assessment step: a notice that its content
 * is undecided, a card of settled facts, and a card of five open questions. All content is static
 * markup held in constants and written through a hand-built render tree. The tree nests a page
 * div, one column div, then two section cards, each headed by a DsCardHead component.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Assessment.Steps;

/// <summary>The smaller assessment for a client who is brand new — not built yet.</summary>
public class AsmtOnboardingStep : ComponentBase
{
    /// <summary>
    /// Marked EditorRequired, so markup that places this step without a Session gets a tooling
    /// warning, though BuildRenderTree never reads it.
    /// </summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;

    /// <summary>
    /// AddMarkupContent writes these constants as raw HTML without encoding, so any edit must stay
    /// well-formed markup; the embedded line breaks and spaces pass through into the output as
    /// whitespace.
    /// </summary>
    private const string NotDesignedNotice =
        "<div class=\"as-gap\"><b>The initial onboarding assessment is not designed yet.</b>\r\n            <span class=\"as-sec\">What it is for is settled: a short assessment, used once, that gets a first objective or two and the things staff must know onto the record, so support can start before the full assessment is arranged. What it contains is not.</span></div>\r\n\r\n        ";

    private const string KnownList =
        "<div class=\"as-cb\"><div class=\"as-li\"><span><i></i>It is used once per client, before the first comprehensive assessment. It is not available to a client who already has a plan.</span>\r\n                    <span><i></i>It is short. The point is that support starts sooner, so anything that makes it long defeats it.</span>\r\n                    <span><i></i>It produces objectives that are real — staff work to them from the first shift, and the comprehensive that follows revises them rather than starting again.</span>\r\n                    <span><i></i>A support type is still chosen with it, because the objectives it writes have to live somewhere.</span></div></div>";

    private const string OpenQuestions =
        "<div class=\"as-cb\"><div class=\"as-q\"><span><b>1</b>Does it rate domains at all, or does it skip straight to objectives? A rating with nobody present to give it is a number the comprehensive has to undo.</span>\r\n                    <span><b>2</b>How much of About me does it ask for? The person is new, so most of the seven sections have nobody to answer them yet.</span>\r\n                    <span><b>3</b>Does it carry risks and alerts? This is the one that decides whether it can be short — what staff must know on day one is mostly risk.</span>\r\n                    <span><b>4</b>Who approves it, and does the GM review apply? A review that takes a week undoes the reason for having it.</span>\r\n                    <span><b>5</b>What happens to its objectives at the comprehensive — carried forward as live, or revised by default?</span></div></div>";

    /// <summary>
    /// Sequence numbers 0 to 23 are fixed literals, unique and increasing in source order, because
    /// Blazor's diffing matches frames by them. Adding an element therefore means giving it new
    /// literal numbers rather than computing them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "as-pg");
        // The value 1 matches the single as-col column opened next.
        builder.AddAttribute(2, "data-cols", "1");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "as-col");
        builder.AddMarkupContent(5, NotDesignedNotice);

        // Settled facts about the onboarding assessment
        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "as-card");
        builder.OpenComponent<DsCardHead>(8);
        builder.AddComponentParameter(9, "Title", "What is known");
        builder.AddComponentParameter(10, "Level", 3);
        builder.AddComponentParameter(11, "Rule", true);
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n            ");
        builder.AddMarkupContent(13, KnownList);
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n\r\n        ");

        // Questions still open before the assessment can be drawn
        builder.OpenElement(15, "section");
        builder.AddAttribute(16, "class", "as-card");
        builder.OpenComponent<DsCardHead>(17);
        builder.AddComponentParameter(18, "Title", "What has to be answered before it can be drawn");
        builder.AddComponentParameter(19, "Level", 3);
        builder.AddComponentParameter(20, "Rule", true);
        // "5 open" is a literal, so it has to be kept in step by hand with the five numbered items
        // in OpenQuestions.
        builder.AddComponentParameter(21, "CountWords", "5 open");
        builder.CloseComponent();
        builder.AddMarkupContent(22, "\r\n            ");
        builder.AddMarkupContent(23, OpenQuestions);
        builder.CloseElement();

        // The first close ends the column div opened at sequence 3 and the second ends the page
        // div from sequence 0. Each OpenElement needs a matching CloseElement, or the render tree
        // is malformed.
        builder.CloseElement();
        builder.CloseElement();
    }
}
