using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The Travel time card. It prints its own card-head, then these groups:
/// the travel rows, the date the changes start, and the changes already
/// set for later days.
/// </summary>
public partial class TravelSettingsSection
{
    [Parameter]
    [EditorRequired]
    public TravelSettingsDraft Draft { get; set; } = default!;

    [Parameter]
    public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Invariant culture keeps the date in yyyy-MM-dd form, matching the format the date field
    /// reads back.
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    private async Task SetAsync(string key, int value)
    {
        Draft.Set(key, value);
        // Every edit is first applied to the draft, then reported, so the parent sees the new
        // value.
        await OnChanged.InvokeAsync();
    }

    private async Task TypeAsync(string key, string? typed)
    {
        Draft.Type(key, typed);
        await OnChanged.InvokeAsync();
    }

    private async Task PickCodeAsync(string key, string? picked)
    {
        // Anything that is not an integer, including an empty pick, becomes 0, the same id as the
        // "None chosen" option.
        Draft.Set(key, int.TryParse(picked, System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out var id) ? id : 0);
        await OnChanged.InvokeAsync();
    }

    private async Task PickFromAsync(ChangeEventArgs e)
    {
        // A value that is not a yyyy-MM-dd date, including an empty field, is passed to the draft
        // as null.
        Draft.SetFrom(DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : null);
        await OnChanged.InvokeAsync();
    }
}
