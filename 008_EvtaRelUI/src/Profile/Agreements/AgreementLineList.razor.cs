/*
 * Lists the agreements on one client line in a grid, under a header that shows the line's sent
 * summary and, when allowed, a single action button. Initialization first resolves whether the
 * user may generate agreements, then fetches the line's agreements. Either the failure message or
 * the loaded list drives the render, and nothing renders while neither is set. The header button
 * routes through Act, which either opens an existing agreement through OnPick or asks the parent
 * to generate one through OnGenerate. The column definitions and the initial sort are static, so
 * every instance shares them.
 */
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Agreements;

/// <summary>
/// The agreements on a client's line across latest active assessments (approved) —
/// one row per agreement, live (this line, not migrated) then read-only history.
/// The Create / Amend split is decided server-side. NEXT ONLY.
/// </summary>
public class AgreementLineList : ComponentBase
{
    /// <summary>
    /// Stays null until the fetch succeeds; while both this and _failure are null, BuildRenderTree
    /// emits nothing.
    /// </summary>
    private LineAgreementsDto? _list;
    private string? _failure;
    /// <summary>
    /// Stays false unless the permission lookup succeeds and reports an administrator or the change
    /// permission; it only hides generating actions, not the open/amend action.
    /// </summary>
    private bool _canGenerate;

    // Default order matches the server (start date descending) so the first
    // fetch needs no reorder.
    private static readonly GridSort _sort = new("period", Descending: true);
    private static readonly List<GridColumn<LineAgreementRowDto>> _columns = new()
    {
        new GridColumn<LineAgreementRowDto>
        {
            Key = "period", Label = "Agreement", Width = "minmax(220px,1.3fr)",
            Value = r => r.Period,
            Sub = r => r.IsMigrated || r.Template == "No template" ? null : r.Template,
            SortValue = r => r.SortDate,
            Noun = "agreement",
        },
        new GridColumn<LineAgreementRowDto>
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(220px,1.3fr)",
            Value = r => r.Status, Sub = r => r.Detail, Filter = true, Groupable = true,
            Noun = "status",
            Render = r => b =>
            {
                // Builds a status chip whose data-s attribute carries the row's tone, followed by
                // the detail text; the sequence numbers here are local to this fragment and
                // independent of BuildRenderTree's.
                b.OpenElement(0, "span"); b.AddAttribute(1, "class", "agr-list-st");
                b.OpenElement(2, "span"); b.AddAttribute(3, "class", "sw"); b.AddAttribute(4, "data-s", r.Tone);
                b.AddContent(5, r.Status);
                b.CloseElement();
                b.AddMarkupContent(6, "\n                    ");
                b.OpenElement(7, "span"); b.AddAttribute(8, "class", "dsg-k"); b.AddContent(9, r.Detail);
                b.CloseElement();
                b.CloseElement();
            },
        },
        new GridColumn<LineAgreementRowDto>
        {
            Key = "sent", Label = "Sent to NASC", Width = "195px",
            Value = r => r.Sent,
            Mono = true, Tone = "muted", Sortable = false,
        },
        GridColumn<LineAgreementRowDto>.RecordId(r => r.Id),
    };

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The client the line belongs to (portal ids).</summary>
    [Parameter, EditorRequired] public int ClientId { get; set; }

    /// <summary>The line whose agreements to list.</summary>
    [Parameter, EditorRequired] public int LineId { get; set; }

    /// <summary>Opens an agreement for editing.</summary>
    [Parameter] public EventCallback<int> OnPick { get; set; }

    /// <summary>Generates the line's starting agreement (the server decides which when
    /// more than one template is eligible).</summary>
    [Parameter] public EventCallback OnGenerate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var failure = _failure;
        // A load error replaces the whole view, including the header and the grid.
        if (failure != null)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The agreements did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.CloseComponent();
            return;
        }

        var list = _list;
        if (list == null) return;

        builder.OpenElement(3, "div"); builder.AddAttribute(4, "class", "agr-card agr-list-head");
        builder.OpenElement(5, "span"); builder.AddAttribute(6, "class", "agr-m");
        // For an ended line the sent summary is prefixed with the ended notice, joined by a middle
        // dot.
        builder.AddContent(7, list.IsEnded ? "This line has ended · " + list.SentLine : list.SentLine);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n        <span class=\"pgap\"></span>");
        // The action shows only when the server offers one, and a generating action also needs
        // _canGenerate; for example HasAct true, ActGenerates true and _canGenerate false hides
        // the button, while ActGenerates false shows it regardless of permission.
        if (list.HasAct && (!list.ActGenerates || _canGenerate))
        {
            builder.OpenElement(9, "span"); builder.AddAttribute(10, "class", "agr-list-sub");
            builder.AddContent(11, list.ActSub);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n            ");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "ds-btn-primary");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Act));
            builder.AddContent(17, list.ActLabel);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n    ");
        builder.OpenElement(19, "section"); builder.AddAttribute(20, "class", "agr-card agr-list");
        builder.OpenComponent<DsDataGrid<LineAgreementRowDto>>(21);
        builder.AddComponentParameter(22, "Columns", _columns);
        builder.AddComponentParameter(23, "Rows", list.Rows);
        builder.AddComponentParameter(24, "OnRowClick",
            EventCallback.Factory.Create<LineAgreementRowDto>(this, row => OnPick.InvokeAsync(row.Id)));
        builder.AddComponentParameter(25, "InitialSort", _sort);
        builder.AddComponentParameter(26, "RowKey", new Func<LineAgreementRowDto, object>(r => r.Id));
        builder.AddComponentParameter(27, "TotalNote", "agreements on this line");
        builder.AddComponentParameter(28, "EmptyTitle", "No agreements on this line");
        builder.AddComponentParameter(29, "EmptyNote", "An agreement is generated from the client's approved assessment.");
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The Generate follow-up's affordance is permission-gated, so resolve
        // it from the same snapshot the shell uses (admins get it).
        try
        {
            // Runs before the agreements fetch, so the list cannot appear until the permission
            // call finishes or fails.
            var p = await Api.GetCurrentUserPermissionsAsync();
            _canGenerate = p.IsAdministrator || p.HasPermission("CLIENT_AGREEMENTS_CHANGE");
        }
        catch
        {
            /* No affordance if it cannot resolve — the read path is unaffected. */
        }

        try
        {
            _list = await Api.GetLineAgreementsAsync(ClientId, LineId);
        }
        catch (Exception ex)
        {
            // Any exception from the fetch becomes a user-facing message for the inline error, and
            // _list stays null.
            _failure = ex.ToUserMessage();
        }
    }

    private Task Act()
    {
        // An existing agreement id takes precedence: when ActAgreementId is set, the button opens
        // that agreement even if ActGenerates is also true.
        if (_list is { ActAgreementId: { } id }) return OnPick.InvokeAsync(id);
        // Otherwise generation is requested only when ActGenerates is true; with no list, or with
        // neither case, the click completes without doing anything.
        return _list is { ActGenerates: true } ? OnGenerate.InvokeAsync() : Task.CompletedTask;
    }
}
