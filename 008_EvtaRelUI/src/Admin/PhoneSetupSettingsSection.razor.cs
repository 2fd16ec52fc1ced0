using System;
using System.Threading.Tasks;
using Raldalio.Core;
using EvtaRel.UI.Components;
using EvtaRel.UI.Help;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

/// <summary>The phone set-up settings as one group on the Phones page: whether set-up codes are on,
/// how long a code works, whether codes can be emailed, texted, shown as a QR code or made by people
/// for their own phone, and whether a phone can also be set up with a username and password.
/// Each choice goes to the draft, and the page hears of it through <see cref="OnChanged"/>.</summary>
public partial class PhoneSetupSettingsSection : ComponentBase
{
    [Parameter, EditorRequired] public PhoneSetupSettingsDraft Draft { get; set; } = null!;
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// The draft changes before the page is told, so the page reads the new value.
    /// </summary>
    async Task PickAsync(Action pick) { pick(); await OnChanged.InvokeAsync(); }

    async Task PickHoursAsync(ChangeEventArgs e)
    {
        // A value that is not a whole number changes nothing and raises no OnChanged.
        if (!int.TryParse(e.Value?.ToString(), out int hours)) return;
        Draft.SetCodeHours(hours);
        await OnChanged.InvokeAsync();
    }
}
