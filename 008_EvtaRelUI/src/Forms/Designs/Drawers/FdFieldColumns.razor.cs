/*
 * Edits a form field's sub-fields as columns without changing the field in place: each change
 * builds a modified copy with `with` and hands it to the parent through FieldChanged.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms.Designs.Drawers;

public partial class FdFieldColumns : ComponentBase
{
    [Parameter] public EventCallback<FormFieldDef> FieldChanged { get; set; }

    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();

    [Parameter] public IReadOnlySet<string> Published { get; set; } = new HashSet<string>();

    Task Emit(FormFieldDef f) => FieldChanged.InvokeAsync(f);

    /// <summary>
    /// Builds a new Sub list with only index `at` swapped, so [a,b,c] with at=1 and d gives
    /// [a,d,c]; an out-of-range `at` emits an unchanged copy.
    /// </summary>
    Task SetColumn(int at, FormFieldDef c) =>
        Emit(Field with { Sub = Field.Sub.Select((x, j) => j == at ? c : x).ToList() });
}
