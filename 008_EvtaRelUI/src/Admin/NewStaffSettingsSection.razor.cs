using Raldalio.Core.Access;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The new-staff seed: the apps each invitation switches on, work phones and work email domains.
/// </summary>
public partial class NewStaffSettingsSection : ComponentBase
{
    [Parameter, EditorRequired] public NewStaffSettingsDraft Draft { get; set; } = null!;

    [Parameter] public EventCallback OnChanged { get; set; }

    private async Task Pick(Action pick)
    {
        // The draft changes before the parent hears of it, so OnChanged always sees the new value.
        pick();
        await OnChanged.InvokeAsync();
    }

    private async Task Domains(ChangeEventArgs e)
    {
        // A null value is passed as empty, so clearing the box sets no domains.
        Draft.SetDomains(e.Value?.ToString() ?? string.Empty);
        await OnChanged.InvokeAsync();
    }
}
