using System.Globalization;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Components;
using static Raldalio.Core.Roster.ServiceTypeCheckOut;

namespace EvtaRel.UI.Admin;

/// <summary>The settings that govern how a care shift is checked in and out, edited as a draft.</summary>
/// <remarks>
/// Nothing persists here: each edit is written to the draft held by the page, and the page is told
/// through <see cref="OnChanged"/>.
/// </remarks>
public partial class AttendanceSettingsSection
{
    /// <summary>The settings being edited, held by the page.</summary>
    [Parameter, EditorRequired] public AttendanceSettingsDraft Draft { get; set; } = null!;

    /// <summary>Fires when an edit lands.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Invariant culture keeps the digits and separators in the form a date input expects, whatever
    /// culture the server runs under.
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>Writes a value into the draft and tells the page.</summary>
    private async Task SetAsync(string key, int value)
    {
        // The draft is written before the page hears of it, so the page re-renders from the new
        // value.
        Draft.Set(key, value);
        await OnChanged.InvokeAsync();
    }

    /// <summary>Hands typed text to the draft and tells the page.</summary>
    private async Task TypeAsync(string key, string? typed)
    {
        Draft.Type(key, typed);
        await OnChanged.InvokeAsync();
    }

    private async Task PickFromAsync(ChangeEventArgs e)
    {
        // An empty or unparseable date reaches the draft as null rather than leaving the earlier
        // pick, so clearing the field is passed on as well.
        Draft.SetFrom(DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null);
        await OnChanged.InvokeAsync();
    }
}
