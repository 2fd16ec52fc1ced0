using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.People;

namespace EvtaRel.UI.Admin;

public sealed class OffboardingSettingsDraft
{
    public const string Title = "Offboarding";

    /// <summary>
    /// Null while the months match the saved value, so Discard puts the saved value back.
    /// </summary>
    private int? _months;

    /// <summary>The one setting here: how long after somebody's last day their departed account stays.</summary>
    public OffboardingSettingsDraft(OffboardingSettingsDto saved)
    {
        Saved = saved;
    }

    public OffboardingSettingsDto Saved { get; private set; }

    public int Months => _months ?? Saved.ClaimsWindowMonths;

    /// <summary>Whether the months are an edit not yet saved.</summary>
    public bool MonthsChanged => _months is not null;
    public int Changes => MonthsChanged ? 1 : 0;

    /// <summary>
    /// Setting the saved value again clears the edit instead of storing it.
    /// </summary>
    public void SetMonths(int months) => _months = months == Saved.ClaimsWindowMonths ? null : months;

    public static string Words(int months) => OffboardingRules.MonthsWords(months);

    public void Discard() => _months = null;

    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // Months always goes in the request, even when nothing has changed, so a save with no
        // change still calls the API.
        var saved = await api.UpdateOffboardingSettingsAsync(new UpdateOffboardingSettingsRequest
        {
            ClaimsWindowMonths = Months
        });

        // The base is replaced before the edit is cleared, so Months reads the new saved value
        // afterwards.
        Saved = saved;
        Discard();
    }
}
