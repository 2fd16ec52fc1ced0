using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
namespace EvtaRel.UI.Payroll
{
/// <summary>
/// "Is the fortnight ready to run."
///
/// Shows the readiness counts of the run's period, an inline error
/// when the period did not load, or a loading placeholder while it
/// is still on its way.
/// </summary>
public class PayrollReadinessPane : ComponentBase
{
/// <summary>
/// The shell's one run. The pane reads its period and the error
/// from loading it.
/// </summary>
[Parameter, EditorRequired] public PayRunState State { get; set; } = null!;
/// <summary>
/// Opens the tab whose set a readiness count stands for.
/// </summary>
[Parameter] public EventCallback<string> OnTab { get; set; }
[Inject] private IRaldalioApiClient Api { get; set; } = null!;

/// <summary>
/// Error takes precedence over period: while PeriodError is set the counts are hidden even if a
/// period is present, and only with neither present does the loading placeholder show.
/// </summary>
protected override void BuildRenderTree(RenderTreeBuilder builder)
{
builder.OpenElement(0, "div");
builder.AddAttribute(1, "class", "pay-pane");
string? periodError = State.PeriodError;
if (periodError != null)
{
builder.OpenComponent<DsStateInlineError>(2);
builder.AddComponentParameter(3, "Title", "The counts did not load");
builder.AddComponentParameter(4, "Message", periodError);
builder.CloseComponent();
}
else
{
PayRunPeriodDto? period = State.Period;
if (period != null)
{
// Sequence numbers are fixed per call site so the diff matches each branch's frames across
// renders; reusing them between branches would confuse that.
builder.OpenComponent<PayRunReadiness>(5);
builder.AddComponentParameter(6, "Period", period);
// Reloads the fortnight the pane is showing, read from State when the callback fires rather than
// captured now; if Period has gone null by then, Start is passed as null.
builder.AddComponentParameter(7, "OnChanged", EventCallback.Factory.Create(this, () => State.LoadPeriodAsync(Api, State.Period?.Fortnight.Start, null)));
builder.AddComponentParameter(8, "OnTab", EventCallback.Factory.Create<string>(this, OnTab));
builder.CloseComponent();
}
else
{
builder.OpenComponent<DsStateLoading>(9);
builder.AddComponentParameter(10, "Lines", 4);
builder.AddComponentParameter(11, "Label", "Counting the fortnight");
builder.CloseComponent();
}
}
builder.CloseElement();
}
}
}
