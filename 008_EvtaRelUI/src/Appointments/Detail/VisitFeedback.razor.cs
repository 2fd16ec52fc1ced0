/*
 * Shows the client feedback section of a shift detail in one of two modes, chosen on each render
 * from the detail passed in. When the detail carries a pending ask, the section hosts the
 * FeedbackAsk component, and answers already recorded are not listed. A save there raises this
 * component's OnChanged so the parent can react. Otherwise each recorded answer is drawn with its
 * face, words, reasons, contact wish, comment and follow-up line. The section is left out when
 * that list is null or empty. Small static helpers build the question, the time stamp and the
 * follow-up text.
 */
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Appointments.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>The client's feedback on the shift. While it is still being
/// asked for, the question is shown to be answered here; otherwise each
/// answer given is listed with its rating, reasons, comment and any
/// follow-up.</summary>
public class VisitFeedback : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    /// <summary>Raised when an answer is saved here.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The ask wins. The early return below means stored answers are never drawn beside the
        // question.
        if (Detail.FeedbackAsk is { } ask)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "avd-sec");
            builder.AddMarkupContent(2, "<h3 class=\"avd-sh\">How the shift went</h3>");
            builder.OpenComponent<FeedbackAsk>(3);
            builder.AddComponentParameter(4, "Ask", ask);
            builder.AddComponentParameter(5, "Question", AskQuestion(ask));
            // The parent's OnChanged is handed on as OnSaved, so a save inside the ask reaches the
            // parent.
            builder.AddComponentParameter(6, "OnSaved", EventCallback.Factory.Create(this, OnChanged));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (Detail.Feedback is not { Count: > 0 } feedback) return;

        // Sequence numbers here start at 7 instead of reusing 0 to 6, which keeps the two branches
        // distinct when the render tree is compared.
        builder.OpenElement(7, "section");
        builder.AddAttribute(8, "class", "avd-sec");
        builder.AddMarkupContent(9, "<h3 class=\"avd-sh\">Client feedback</h3>");
        foreach (var f in feedback)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "vfb-read");
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "vfb-read-head");
            if (f.Rating is { } rating)
            {
                builder.OpenComponent<FeedbackFace>(14);
                builder.AddComponentParameter(15, "Rating", rating);
                builder.AddComponentParameter(16, "Size", 24);
                builder.CloseComponent();
            }
            builder.OpenElement(17, "b");
            builder.AddContent(18, f.Words);
            builder.CloseElement();
            // The client name is only needed to tell answers apart. With a single answer on a
            // single-client shift it is left out.
            if (feedback.Count > 1 || Detail.Card.Clients.Count > 1)
            {
                builder.OpenElement(19, "span");
                builder.AddContent(20, f.ClientName);
                builder.CloseElement();
            }
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "vfb-help");
            builder.AddContent(23, Stamp(f));
            builder.CloseElement();
            builder.CloseElement();
            if (f.ReasonWords.Count > 0)
            {
                builder.OpenElement(24, "p");
                builder.AddContent(25, "What went wrong: ");
                builder.AddContent(26, string.Join(", ", f.ReasonWords));
                builder.CloseElement();
            }
            if (f.ContactMe)
                builder.AddMarkupContent(27, "<p><b>They would like to be contacted.</b></p>");
            if (!string.IsNullOrWhiteSpace(f.Comment))
            {
                builder.OpenElement(28, "p");
                builder.AddAttribute(29, "class", "vfb-comment");
                builder.AddContent(30, f.Comment);
                builder.CloseElement();
            }
            if (f.FollowedUp)
            {
                builder.OpenElement(31, "p");
                builder.AddAttribute(32, "class", "vfb-help");
                builder.AddContent(33, FollowedUpLine(f));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.AddMarkupContent(34, "<span class=\"avd-k\">The staff member does not see what clients say here.</span>");
        builder.CloseElement();
    }

    /// <summary>
    /// Only the first word of the trimmed name is used, so "Ann Lee" gives "How was this shift with
    /// Ann?". A blank or missing name falls back to the plain question.
    /// </summary>
    private static string AskQuestion(ApptFeedbackAskDto ask) =>
        string.IsNullOrWhiteSpace(ask.WorkerName) ? "How was this shift?"
          : $"How was this shift with {ask.WorkerName.Trim().Split(' ', 2)[0]}?";

    private static string Stamp(ApptVisitFeedbackDto f)
    {
        var time = Raldalio.Client.Funding.FundingText.Stamp(f.At);
        // Answers flagged as coming from the old app get a prefix in front of the same stamp.
        return f.FromOldApp ? $"From the old app, {time}" : time;
    }

    private static string FollowedUpLine(ApptVisitFeedbackDto f)
    {
        // The name and time parts are each dropped when absent. For example, name "Sam" and no
        // time gives "Followed up by Sam: " followed by the note.
        var by = f.FollowUpByName is { Length: > 0 } name ? $" by {name}" : "";
        var when = f.FollowUpAt is { } at ? $", {Raldalio.Client.Funding.FundingText.Stamp(at)}" : "";
        return $"Followed up{by}{when}: {f.FollowUpNote}";
    }
}
