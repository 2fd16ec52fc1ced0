using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : ComponentBase, IDisposable
{
    /// <summary>A form entry: its id, whether it is a return, and its text.</summary>
    private sealed record JForm(int Id, bool Return, string Text);

    /// <summary>A quoted reference on a note: label, kind, reference and what it
    /// is about, with optional assessment, goal, review and action details.</summary>
    private sealed record Quote(
        string Label,
        string Kind,
        string Ref,
        string About,
        bool Assessment = false,
        int? GoalId = null,
        bool Review = false,
        string? ActionWhat = null);

    /// <summary>The header's trailing slot: a read-only chip for viewers, the
    /// record id, and the open-record link while the supervision has no id.</summary>
    private RenderFragment HeaderActions => builder =>
    {
        // Nothing renders until the page data has loaded, so the header's trailing slot stays
        // empty during loading or after a failed load.
        if (_page is not { } page)
            return;

        if (page.IsViewer)
        {
            builder.OpenComponent<DsChip>(0);
            builder.AddComponentParameter(1, "Label", "Read only");
            builder.AddComponentParameter(2, "Tone", "muted");
            builder.CloseComponent();
        }

        // Sequence numbers stay fixed per call site so the diff can match the chip, id and link
        // across renders even when the conditional ones come and go.
        builder.OpenComponent<DsRecordId>(3);
        builder.AddComponentParameter(4, "Kind", "Supervision");
        builder.AddComponentParameter(5, "Id", page.Id);
        builder.CloseComponent();

        // The open-record link is only shown while the supervision has no id, and it is addressed
        // by the page key instead.
        if (!page.Id.HasValue)
        {
            builder.OpenComponent<RecordOpen>(6);
            builder.AddComponentParameter(7, "Kind", "Supervision");
            builder.AddComponentParameter(8, "Id", page.Key);
            builder.CloseComponent();
        }
    };

    /// <summary>The header's meta line: the supervision's summary once loaded,
    /// otherwise the load problem or a loading message.</summary>
    private RenderFragment HeaderMeta => builder =>
    {
        builder.OpenElement(0, "span");
        // The wait marker is only set while neither data nor a load problem exists; a null value
        // drops the attribute entirely.
        builder.AddAttribute(1, "data-tour-wait", _page is null && _loadProblem is null ? "1" : null);
        builder.AddContent(2, _page is null
            ? _loadProblem ?? "Loading the supervision…"
            : SupervisionView.Meta(_page));
        builder.CloseElement();
    };
}
