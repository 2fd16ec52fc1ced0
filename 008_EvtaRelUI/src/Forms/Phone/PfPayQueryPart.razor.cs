/*
 * Shows the pay lines for one shift as titled groups, each rendered as a list of label and value
 * rows. OnParametersSetAsync reads once per RecordId through PfPayQueryRules.ReadAsync, which
 * returns the shift DTO and a failure text together. PfPayQueryRules.Groups turns the DTO into the
 * groups rendered here.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>The pay-processing query outcome card: the groups of pay lines
/// <see cref="PfPayQueryRules"/> builds for the shift. <see cref="PfPayQueryRules"/> holds the
/// line builders.</summary>
public class PfPayQueryPart : ComponentBase
{
    [Inject] IRaldalioApiClient Api { get; set; } = default!;
    [Parameter, EditorRequired] public int RecordId { get; set; }

    ApptPayQueryShiftDto? _dto;
    string? _failure;
    /// <summary>
    /// The record last read. It starts at 0, so a RecordId of 0 matches it and is never read.
    /// </summary>
    int _read;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-leave");
        // A failure is checked first, so a failure text hides the groups even when a DTO came
        // back.
        if (_failure is { } failure)
        {
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "pf-note");
            builder.AddContent(4, failure);
            builder.CloseElement();
        }
        else if (_dto is not { } dto)
        {
            builder.AddMarkupContent(5, "<p class=\"pf-note\" role=\"status\">Reading the shift's pay…</p>");
        }
        else
        {
            // Each group becomes a heading span followed by its own list, labelled with the same
            // title for screen readers.
            foreach (var group in PfPayQueryRules.Groups(dto))
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "pf-leave-sum");
                builder.AddContent(8, group.Title);
                builder.CloseElement();
                builder.AddMarkupContent(9, "\r\n ");
                builder.OpenElement(10, "ul");
                builder.AddAttribute(11, "class", "pf-leave-list");
                builder.AddAttribute(12, "aria-label", group.Title);
                foreach (var row in group.Rows)
                {
                    builder.OpenElement(13, "li");
                    builder.AddAttribute(14, "class", "pf-leave-row");
                    builder.OpenElement(15, "span");
                    builder.AddAttribute(16, "class", "pf-leave-when");
                    builder.AddContent(17, row.Label);
                    builder.CloseElement();
                    builder.AddMarkupContent(18, "\r\n ");
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "pf-value");
                    builder.AddContent(21, row.Value);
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
        // A rerender with the same record does not hit the server again.
        if (_read == RecordId)
        {
            return;
        }
        _read = RecordId;
        (_dto, _failure) = await PfPayQueryRules.ReadAsync(Api, RecordId);
    }
}
