/*
 * Builds a reader list directly as a render tree. It shows a header with the title and the total
 * count, then up to eight rows, each with a name and either a confirmation stamp or the team. When
 * there are more than eight readers, a button sets a private flag so the next render lists
 * everyone. Nothing in the component clears the flag, so once expanded the list stays expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Comms;

/// <summary>
/// A short list of the people an item reached, with a Show-all.
/// </summary>
public class CommsReaderList : ComponentBase
{
    /// <summary>
    /// Number of rows shown before expanding. With 20 readers, the first 8 show, followed by a
    /// "Show all 20" button.
    /// </summary>
    private const int First = 8;
    private bool _all;

    [Parameter, EditorRequired] public string Title { get; set; } = "";
    [Parameter, EditorRequired] public IReadOnlyList<CommsReaderDto> Readers { get; set; } = [];
    [Parameter] public string Empty { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cm-readers");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "cm-readers-h");
        builder.OpenElement(4, "b");
        builder.AddContent(5, Title);
        builder.CloseElement();
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "cm-k");
        builder.AddContent(8, Readers.Count.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "cm-readers-b");

        // The Empty text appears only for a zero-length list; the loop below then adds no rows.
        if (Readers.Count == 0)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "cm-reader cm-k");
            builder.AddContent(14, Empty);
            builder.CloseElement();
        }

        IEnumerable<CommsReaderDto> shown = _all ? Readers : Readers.Take(First);
        foreach (var reader in shown)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "cm-reader");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "cm-reader-n");
            builder.AddContent(19, reader.Name);
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n                ");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "cm-k");
            // A reader with a confirmation time shows that time formatted by
            // CommsCentreRules.Stamp; a reader without one shows their team instead.
            builder.AddContent(23, reader.ConfirmedAt is DateTime confirmedAt
                ? CommsCentreRules.Stamp(confirmedAt)
                : reader.Team);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Exactly eight readers give no button, since all of them already show.
        if (!_all && Readers.Count > First)
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "cm-reader cm-more");
            // Because the callback is bound to this component, the click re-renders it and the
            // wider branch above takes effect.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _all = true; }));
            builder.AddContent(28, "Show all ");
            builder.AddContent(29, Readers.Count.ToString("N0"));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
