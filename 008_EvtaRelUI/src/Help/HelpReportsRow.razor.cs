using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Help;

/// <summary>
/// Your reports, at the top of Help, with what is new on it.
///
/// The one answer a person is most likely to have waiting is their own,
/// and the home row is the one thing they read every time — so a new
/// answer is reachable from every screen without reading any of them.
/// </summary>
public class HelpReportsRow : ComponentBase, IDisposable
{
    [Inject] FeedbackAnswers Answers { get; set; } = null!;
    [Inject] AuthFlow Auth { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] HelpState Help { get; set; } = null!;

    /// <summary>What is new, from the list when we have it, from the badge before.</summary>
    private int Fresh => Help.Mine is { } mine
        ? Math.Max(YourReports.Group(mine).NewCount, Answers.Count)
        : Answers.Count;

    /// <summary>
    /// Built from what is actually known, so it never claims something we
    /// have not checked.
    /// </summary>
    private string Line => Help.Mine is { } mine
        ? YourReports.Line(mine.Count, Fresh)
        : Help.MineProblem is not null
            ? "They did not load. Open to try again."
            : Answers.Count > 0
                ? Answers.Count == 1
                    ? "1 has a new answer"
                    : $"{Answers.Count:N0} have a new answer"
                : "What you sent, and our answers";

    protected override void OnInitialized()
    {
        Help.Changed += OnChanged;
        Answers.Changed += OnChanged;
        // The load is started without waiting, so Help opens at once. The row updates through
        // Changed when the list arrives.
        _ = LoadAsync();
    }

    async Task LoadAsync()
    {
        var mark = Answers.ReadMark;
        await Help.LoadMineAsync(Api, $"{Auth.UserAccountId}|{Auth.TenantName}");
        if (Help.Mine is { } loaded) Answers.Listed(loaded, mark);
    }

    void OnChanged() => InvokeAsync(() => { Answers.Settle(Help.Mine); StateHasChanged(); });

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The row stays out of the page entirely while the reports are not ready, instead of
        // showing a placeholder.
        if (!Help.MineNotReady)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "hlp-row fbk-hlp-mine");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Help.ShowReports(true)));
            builder.AddAttribute(4, "aria-describedby", "fbk-hlp-mine-line");

            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "hlp-row-text");
            builder.OpenElement(7, "b");
            builder.AddContent(8, "Your reports");
            builder.CloseElement();
            builder.OpenElement(9, "i");
            builder.AddAttribute(10, "id", "fbk-hlp-mine-line");
            builder.AddContent(11, Line);
            builder.CloseElement();
            builder.CloseElement();

            if (Fresh > 0)
            {
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "fbk-hlp-new");
                builder.AddContent(14, $"{Fresh:N0} new");
                builder.CloseElement();
            }

            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "hlp-row-go");
            builder.AddAttribute(17, "aria-hidden", "true");
            builder.AddContent(18, "›");
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    public void Dispose()
    {
        Help.Changed -= OnChanged;
        Answers.Changed -= OnChanged;
    }
}
