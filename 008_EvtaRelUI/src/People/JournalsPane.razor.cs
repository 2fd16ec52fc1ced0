/*
 * Fetches a journal review queue from the API and renders it in one of three states: a loading
 * placeholder before any read, an inline error if the first read fails, or the queue grid once
 * data exists. Each load goes through a lazily created KeptLoad under the key "people.journals".
 * Its success handler stores the queue, clears any failure, marks the freshness source loaded and
 * reports the item count to the parent. Reloads come from the callback registered with the
 * cascaded FreshnessTracker and from the grid's change callback, and disposal releases that
 * registration.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.People;

/// <summary>The Journals tab of the Manager's workbench - the journals review queue.</summary>
public class JournalsPane : ComponentBase, IDisposable
{
    /// <summary>The journal a reviewer follows in.</summary>
    [Parameter] public int? Focus { get; set; }

    /// <summary>Raised with a journal's identity.</summary>
    [Parameter] public EventCallback<int> Selected { get; set; }

    /// <summary>The queue's standing count, for the tab.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>The cascade - the pane registers, so a change reloads the queue in place.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private FreshnessSource? _freshnessSource;

    private KeptLoad? _kept;
    /// <summary>
    /// Created on first use rather than in a field initializer, because the injected Provider is
    /// not yet set when fields initialize.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    private JournalReviewQueueDto? _queue;
    private string? _failure;
    /// <summary>
    /// Holds the flag the grid reports through OnTab and hands back as OnReturned, so the grid's
    /// state survives this pane re-rendering.
    /// </summary>
    private bool _returned;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "people-pane");
        // A loaded queue wins over a failure, so a failed reload keeps showing the earlier data
        // instead of the error.
        if (_queue is { } queue)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "gm-grid");
            builder.OpenComponent<JournalQueue>(4);
            builder.AddComponentParameter(5, "Queue", queue);
            builder.AddComponentParameter(6, "Updating", Kept.Updating);
            builder.AddComponentParameter(7, "OnReturned", _returned);
            builder.AddComponentParameter(8, "OnTab", EventCallback.Factory.Create<bool>(this, t => _returned = t));
            builder.AddComponentParameter(9, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
            builder.AddComponentParameter(10, "Focus", Focus);
            builder.AddComponentParameter(11, "OnSelected", EventCallback.Factory.Create<int>(this, Selected));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(12);
            builder.AddComponentParameter(13, "Title", "Journals to review did not load");
            builder.AddComponentParameter(14, "Message", failure);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsStateLoading>(15);
            builder.AddComponentParameter(16, "Lines", 6);
            builder.AddComponentParameter(17, "Label", "Reading journals to review");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The ??= registers at most once per instance. With no cascaded tracker the source stays
        // null, and each later ?. use is skipped.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    /// <summary>The fresh news lands - the queue reloads in place.</summary>
    private async Task RefreshForPillAsync() { await LoadAsync(); await InvokeAsync(StateHasChanged); }

    private async Task LoadAsync()
    {
        try
        {
            // RunAsync gets the key, the fetch, the success handler and StateHasChanged. Any
            // exception that escapes it lands in the catch below.
            await Kept.RunAsync(
                "people.journals",
                () => Api.GetJournalReviewQueueAsync(),
                async read =>
                {
                    _queue = read;
                    _failure = null;
                    _freshnessSource?.Loaded();
                    await CountChanged.InvokeAsync(read.ToReview.Count);
                },
                StateHasChanged);
        }
        catch (Exception x)
        {
            // Error text is set only when nothing has loaded yet. For example, with 4 items from
            // an earlier load, a failed refresh reports 4 again, while with no earlier load it
            // reports null.
            if (_queue is null)
                _failure = x.ToUserMessage();
            // Don't churn the standing count on a refresh that failed - the count still counts what's here.
            await CountChanged.InvokeAsync(_queue?.ToReview.Count);
        }

        // Re-renders after both success and failure, so either the new queue or the error appears.
        StateHasChanged();
    }

    /// <summary>
    /// Releases the freshness registration; a pane without a tracker has nothing to release.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
