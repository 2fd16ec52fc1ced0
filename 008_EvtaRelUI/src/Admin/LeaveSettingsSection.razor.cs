using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// settings-redesign, What staff may have: annual leave. The balance rule and the fortnight rule, with what they mean spelled out, and from when they take effect.
/// </summary>
public partial class LeaveSettingsSection
{
    [Parameter, EditorRequired] public LeaveSettingsDraft Draft { get; set; } = default!;
    [Parameter] public EventCallback OnChanged { get; set; }

    private async Task PickKeepBackAsync(ChangeEventArgs e)
    {
        // Invariant culture, as the options' values are written with it; a value that does not
        // parse leaves the setting as it was, yet the parent is still told.
        if (int.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var days))
        {
            Draft.SetKeepBack(days);
        }

        await OnChanged.InvokeAsync();
    }

    private async Task SetHoldAsync(bool hold)
    {
        Draft.SetHold(hold);
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// The date comes from the field as yyyy-MM-dd, read with invariant culture.
    /// </summary>
    private async Task PickFromAsync(ChangeEventArgs e)
    {
        // A blank or unreadable date reads as none.
        Draft.SetFrom(DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)
            ? d
            : null);
        await OnChanged.InvokeAsync();
    }
}
