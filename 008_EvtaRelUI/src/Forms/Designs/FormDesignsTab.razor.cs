using Raldalio.Application.DTOs.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs;

/// <summary>
/// The "Designs" tab of <c>/forms</c>: every form type's design at a glance. Opening a
/// type shows its editor, either for editing or in preview.
/// The load runs through the shared kept load under the form types key, and a failure
/// is shown with a retry.
/// The list reading (the viewing and the sort) lives on the list; the tab only keeps it.
/// </summary>
public class FormDesignsTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Never null: the tab renders the list from this viewer even before a caller sets it.
    /// </summary>
    [Parameter, EditorRequired] public FormsViewerDto Viewer { get; set; } = new();

    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private KeptLoad? _kept;
    /// <summary>
    /// Resolved on first use rather than injected, so the kept load is built from the provider only
    /// when a load runs.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// The catalog freshness tracker, cascaded from the design host.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private List<FormTypeSummaryDto>? _types;
    private string? _failure;
    private string? _openKey;
    private bool _openInPreview;
    private FreshnessSource? _freshnessSource;

    // The list reading, kept here so it survives opening and closing an editor.
    private FormDesignList.ListReading _reading = new(null, Raldalio.Client.Forms.Designs.FormDesignSort.MostFiled);

    /// <summary>
    /// The branches are exclusive and ordered: a failure wins over everything, then loading, then
    /// an open editor, then the list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd dhost");
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "The form designs did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(6, "button");
                retry.AddAttribute(7, "class", "fd-btn");
                retry.AddAttribute(8, "type", "button");
                // Retry reruns the whole load, which clears the failure first so the error view
                // gives way.
                retry.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(10, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_types == null)
        {
            builder.OpenComponent<DsStateLoading>(11);
            builder.AddComponentParameter(12, "Label", "Loading form designs");
            builder.CloseComponent();
        }
        else if (_openKey is { } openKey)
        {
            builder.OpenComponent<FormEditorPane>(13);
            builder.AddComponentParameter(14, "TypeKey", openKey);
            builder.AddComponentParameter(15, "Types", (IReadOnlyList<FormTypeSummaryDto>)_types);
            builder.AddComponentParameter(16, "OnBack", EventCallback.Factory.Create(this, CloseAsync));
            builder.AddComponentParameter(17, "StartInPreview", _openInPreview);
            // Keyed by the type key, so opening a different type builds a fresh editor instead of
            // reusing the old one's state.
            builder.SetKey(openKey);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<FormDesignList>(18);
            builder.AddComponentParameter(19, "Types", (IReadOnlyList<FormTypeSummaryDto>)_types);
            builder.AddComponentParameter(20, "Reading", _reading);
            builder.AddComponentParameter(21, "ReadingChanged",
                EventCallback.Factory.Create<FormDesignList.ListReading>(this, r => _reading = r));
            builder.AddComponentParameter(22, "OnOpen", EventCallback.Factory.Create<string>(this, k => Open(k)));
            builder.AddComponentParameter(23, "OnPreview", EventCallback.Factory.Create<string>(this, k => Open(k, true)));
            builder.AddComponentParameter(24, "OnCreated", EventCallback.Factory.Create<string>(this, CreatedAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Registered once; a null tracker leaves the tab without stale refreshes.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Cleared before the load so a retry that succeeds no longer shows the old error.
        _failure = null;
        try
        {
            await Kept.RunAsync(
                "forms.types",
                () => Api.GetFormTypesAsync(),
                types => { _types = types; _freshnessSource?.Loaded(); },
                StateHasChanged);
        }
        catch (Exception e)
        {
            // Only API errors carry a message fit to show; anything else gets the generic
            // connection text.
            _failure = e is Raldalio.Client.ApiException ? e.Message : "The server did not answer. Check the connection and try again.";
        }
    }

    // The pill's delta refresh: reloads the rows without the loading state, and only
    // on success.
    private async Task RefreshForPillAsync()
    {
        // Rows are swapped only after a successful fetch; on failure the current rows stay as they
        // were.
        try { _types = await Api.GetFormTypesAsync(); _freshnessSource?.Loaded(); await InvokeAsync(StateHasChanged); }
        catch { /* the Error state stands; nothing else moved */ }
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private void Open(string key, bool preview = false)
    {
        _openKey = key;
        _openInPreview = preview;
    }

    // A newly created type arrives, and its editor opens.
    private async Task CreatedAsync(string key)
    {
        // Reloaded before opening so the editor receives a type list that already holds the new
        // key.
        await LoadAsync();
        Open(key);
    }

    private async Task CloseAsync()
    {
        // The editor closes first, so the list is what shows once the reload finishes.
        _openKey = null;
        await LoadAsync();
    }
}
