/*
 * Shows the signed-in user's sent reports inside Help, taking the list from HelpState and the
 * new-answer state from FeedbackAnswers. On start it subscribes to both services' Changed events,
 * settles the answers against whatever list HelpState already holds, and fetches only when none is
 * held. Every change settles again before re-rendering, so the answers are always matched to the
 * latest list. The render picks one of four states: a load error with a retry, loading, nothing
 * sent, or the grouped rows followed by a row for all reports.
 */
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Help;

/// <summary>
/// Your reports, taking Help's place while it is showing them.
///
/// Listed with who they went to and when they were answered, so a user
/// with twenty behind them does not mistake it for an answer they never
/// got. "New answer" is what this device has not been shown; opening the
/// list clears it.
/// </summary>
public class HelpReports : ComponentBase, IDisposable
{
    [Inject] FeedbackAnswers Answers { get; set; } = null!;
    [Inject] AuthFlow Auth { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] HelpState Help { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        Help.Changed += OnChanged;
        Answers.Changed += OnChanged;
        // Help.Mine may already have been filled, for example by HelpReportsRow, so it is settled
        // at once; it may also be null here.
        Answers.Settle(Help.Mine);
        // A list that is already held is reused, and no second request is made.
        if (Help.Mine is null) await LoadAsync();
    }

    async Task LoadAsync()
    {
        // The mark is read before the await. Listed then gets the mark as it was when loading
        // began, not one that changed while the request was out.
        var mark = Answers.ReadMark;
        // The key joins the account id and the tenant name with a bar, so an account 42 in tenant
        // "north" gives "42|north".
        await Help.LoadMineAsync(Api, $"{Auth.UserAccountId}|{Auth.TenantName}");
        // This runs only when a list arrived. A failed load marks nothing.
        if (Help.Mine is { } loaded) Answers.Listed(loaded, mark);
    }

    /// <summary>
    /// Events can arrive off the renderer's context, hence InvokeAsync. Settle runs first so the
    /// render sees answers matched to the current list.
    /// </summary>
    void OnChanged() => InvokeAsync(() => { Answers.Settle(Help.Mine); StateHasChanged(); });

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hlp-guide fbk-hlp-reports");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "ds-btn-text hlp-back");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Help.ShowReports(false)));
        builder.AddContent(6, "‹ Help");
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "hlp-list");
        builder.AddAttribute(9, "aria-label", "Your reports");

        // The error shows only while no list is held. If a list is already loaded, a later problem
        // leaves that list on screen.
        if (Help.MineProblem is { } problem && Help.Mine is null)
        {
            builder.OpenComponent<DsStateInlineError>(10);
            builder.AddComponentParameter(11, "Title", "Your reports did not load");
            builder.AddComponentParameter(12, "Message", problem);
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(14, "button");
                inner.AddAttribute(15, "class", "pctl");
                inner.AddAttribute(16, "type", "button");
                // Retry runs the same LoadAsync, so the read mark is taken again.
                inner.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(18, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (Help.Mine is null)
        {
            builder.OpenComponent<DsStateLoading>(19);
            builder.AddComponentParameter(20, "Lines", 3);
            builder.AddComponentParameter(21, "Label", "Loading your reports");
            builder.CloseComponent();
        }
        else if (Help.Mine.Count == 0)
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "hlp-none");
            builder.AddContent(24, "You have not sent anything yet. Report a problem or Suggest an idea, below Help's guides, and it is listed here with our answer.");
            builder.CloseElement();
        }
        else
        {
            // Each of the three groups renders nothing when it is empty, so only the groups that
            // have reports get a heading.
            var groups = YourReports.Group(Help.Mine);
            builder.AddContent(25, Group("New answers", groups.NewAnswers));
            builder.AddContent(26, Group("Still open", groups.StillOpen));
            builder.AddContent(27, Group("Answered", groups.Answered));

            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "hlp-row");
            // Passing null opens every report rather than a single one.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Help.OpenReport(null)));
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "hlp-row-text");
            builder.OpenElement(34, "b");
            // N0 adds group separators, so a total of 1234 reads "All your reports (1,234)".
            builder.AddContent(35, $"All your reports ({groups.Total:N0})");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "hlp-row-go");
            builder.AddAttribute(38, "aria-hidden", "true");
            builder.AddContent(39, "›");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    RenderFragment Group(string title, IReadOnlyList<FeedbackSentDto> reports) =>
        builder =>
        {
            if (reports.Count == 0) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "hlp-group");
            builder.AddContent(2, title);
            builder.CloseElement();

            foreach (var r in reports)
            {
                // The id is copied so each row's click handler holds just its own report's id.
                var id = r.Id;

                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "type", "button");
                builder.AddAttribute(5, "class", "hlp-row");
                // A null value leaves the attribute off, so data-new appears only on rows that
                // have a new answer.
                builder.AddAttribute(6, "data-new", r.NewAnswer ? "1" : null);
                builder.AddAttribute(7, "title", "Open it on Settings › Your feedback");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Help.OpenReport(id)));

                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "hlp-row-text");
                builder.OpenElement(11, "b");
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "fbk-hlp-id");
                builder.AddContent(14, "#");
                builder.AddContent(15, r.Id);
                builder.CloseElement();
                builder.AddContent(16, " ");
                builder.AddContent(17, FeedbackText.Title(r.Heading, r.Words));
                builder.CloseElement();
                builder.OpenElement(18, "i");
                // The line under each title is worked out against the time of this render and
                // changes only when the component renders again.
                builder.AddContent(19, YourReports.Under(r, DateTime.UtcNow));
                builder.CloseElement();
                builder.CloseElement();

                if (r.NewAnswer)
                {
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "fbk-hlp-new");
                    builder.AddContent(22, "New");
                    builder.CloseElement();
                }

                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "hlp-row-go");
                builder.AddAttribute(25, "aria-hidden", "true");
                builder.AddContent(26, "›");
                builder.CloseElement();

                builder.CloseElement();
            }
        };

    /// <summary>
    /// Both handlers are removed so the services stop calling back into this component once it has
    /// left the page.
    /// </summary>
    public void Dispose()
    {
        Help.Changed -= OnChanged;
        Answers.Changed -= OnChanged;
    }
}
