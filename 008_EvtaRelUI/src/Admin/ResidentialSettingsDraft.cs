using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Core.Houses;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The edits made to residential house settings, kept until they are saved.
///
/// Like every other Administration screen, nothing applies as you change it: one Save
/// applies the lot, and navigating away, or signing out, loses it.
/// </summary>
public sealed partial class ResidentialSettingsDraft(BriefingLookbackDto saved)
{
    /// <summary>The department's name on this screen's card.</summary>
    public const string Title = "Residential";

    /// <summary>What the screen last showed, and the save is applied from.</summary>
    public BriefingLookbackDto Saved { get; private set; } = saved;

    /// <summary>The age seeded for the house notes briefing default, for the captions.</summary>
    public static int SeedNotesDays => BriefingRules.Defaults["Residential.Briefing.Lookback.HouseNotes"];

    /// <summary>How many days count as new by default.</summary>
    public static int SeedNewStarterDays => 14;

    // Each held until it is saved, and cleared again when it is:
    // Saved is the truth, and the draft is the difference from it.
    private int? _notesDays;
    private int? _newStarterDays;

    public int NotesDays => _notesDays ?? Saved.HouseNotes;
    public int NewStarterDays => _newStarterDays ?? Saved.NewStarterDays;

    public bool NotesChanged => _notesDays is not null;
    public bool NewStarterChanged => _newStarterDays is not null;
    public int Changes => (NotesChanged ? 1 : 0) + (NewStarterChanged ? 1 : 0);

    public void SetNotesDays(int days) => _notesDays = days == Saved.HouseNotes ? null : days;

    public void SetNewStarterDays(int days) => _newStarterDays = days == Saved.NewStarterDays ? null : days;

    /// <summary>
    /// Zero is shown as "None" rather than "0 days".
    /// </summary>
    public static string NewStarterWord(int days) => days == 0 ? "None" : days + " days";

    /// <summary>Drops every change held back.</summary>
    public void Discard()
    {
        _notesDays = null;
        _newStarterDays = null;
    }

    /// <summary>
    /// The notes lookback and the new-starter days, applied in one step and re-read
    /// from the server.
    /// </summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // With nothing held there is no write and no re-read.
        if (Changes == 0) return;

        if (_notesDays is { } notes)
        {
            var problem = (await api.SaveOrganisationNotesLookbackAsync(notes)).Problem;
            if (problem is not null) throw new InvalidOperationException(problem);
        }
        if (_newStarterDays is { } starter)
        {
            var result = await api.SaveOrganisationNewStarterDaysAsync(starter);
            // A failure on the notes save has already thrown, so this only runs after that one
            // succeeded.
            if (result.Problem is { } p) throw new InvalidOperationException(p);
        }

        // A null read keeps the last Saved, so the screen still shows a value after a save.
        Saved = await api.GetOrganisationBriefingLookbackAsync() ?? Saved;
        // Discard clears only after both writes succeed; an exception above keeps the held values
        // for another try.
        Discard();
    }
}
