/*
 * Shows a breakdown of one shift's pay. PfPayQueryRules.ReadAsync fetches it through the API
 * client and returns either the data or a failure text. The read happens once per shift id, when
 * parameters are set. Rendering then shows the failure, a loading line, or each group from
 * PfPayQueryRules.Groups as a titled list of label and value rows.
 */
using Raldalio.Client;

using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Forms.Phone;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms;

/// <summary>
/// A shift's pay, read through <see cref="Api"/> for <see cref="RecordId"/> and shown in groups:
/// each group a title and a list of rows, a row a label and a value, toned when the row has a tone.
/// </summary>
public class FormPayQueryPart : ComponentBase
{
    /// <summary>The shift whose pay is shown</summary>
    [Parameter, EditorRequired] public int RecordId { get; set; }

    /// <summary>
    /// When set, this replaces the rest of the view. The failure is checked before the data.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// The shift id last read. It starts at 0, so the first nonzero id always triggers a read.
    /// </summary>
    private int _read;
    private ApptPayQueryShiftDto? _dto;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-lv");
        // A failure takes precedence. Even if data were held, only the error text is shown.
        if (_failure is { } failure)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "fm-k");
            builder.AddContent(4, failure);
            builder.CloseElement();
        }
        else if (_dto is null)
        {
            builder.AddMarkupContent(5, "<span class=\"fm-k\" role=\"status\">Reading the shift's pay…</span>");
        }
        else
        {
            foreach (var group in PfPayQueryRules.Groups(_dto))
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "fm-lv-sum");
                builder.AddContent(8, group.Title);
                builder.CloseElement();
                builder.AddMarkupContent(9, "\n");
                builder.OpenElement(10, "ul");
                builder.AddAttribute(11, "class", "fm-lv-list");
                builder.AddAttribute(12, "aria-label", group.Title);
                foreach (var row in group.Rows)
                {
                    builder.OpenElement(13, "li");
                    builder.AddAttribute(14, "class", "fm-lv-row");
                    // An empty tone drops the data-t attribute, so only toned rows carry it.
                    builder.AddAttribute(15, "data-t", row.Tone.Length > 0 ? row.Tone : null);
                    builder.OpenElement(16, "span");
                    builder.AddAttribute(17, "class", "fm-lv-when");
                    builder.AddContent(18, row.Label);
                    builder.CloseElement();
                    builder.AddMarkupContent(19, "\n");
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "fm-lv-end");
                    builder.OpenElement(22, "b");
                    builder.AddContent(23, row.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // A repeated id skips the call, so other parameter changes never cause a second fetch.
        if (_read == RecordId) return;
        // The id is recorded before the await, so a parameter set arriving mid-read for the same
        // shift does not start another read.
        _read = RecordId;
        (_dto, _failure) = await PfPayQueryRules.ReadAsync(Api, RecordId);
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
}
