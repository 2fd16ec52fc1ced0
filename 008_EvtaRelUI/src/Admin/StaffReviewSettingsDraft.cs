using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Core.StaffReviews;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The edits made in the Staff reviews settings screen, kept until they are saved. Like the rest
/// of Administration, nothing applies as you tick a box: one Save applies the lot, and navigating
/// away, or signing out, loses it.
/// </summary>
public sealed class StaffReviewSettingsDraft(StaffReviewSettingsDto saved)
{
    /// <summary>What the screen showed, and the save is applied on top of.</summary>
    public StaffReviewSettingsDto Saved { get; private set; } = saved;

    // Each held until the save, and cleared once it lands on the server.
    private int? _probation;
    private int? _lead;
    private StaffPeriodTerm? _term;
    private readonly Dictionary<int, string> _sets = new();

    /// <summary>The period term to show: this draft's answer, else the one saved.</summary>
    public StaffPeriodTerm Term => _term ?? Saved.PeriodTerm;

    public void SetTerm(StaffPeriodTerm term) => _term = term == Saved.PeriodTerm ? null : term;

    /// <summary>A generic sentence with the period term put in, for the notices this screen shows.</summary>
    public string W(string text) => StaffPeriodWords.Apply(text, Term);

    /// <summary>
    /// The cap applies to the held and saved value alike, so switching to a short term with 120
    /// saved days shows and saves 90; switching back shows 120 again.
    /// </summary>
    public int ProbationDays =>
        // A short term caps the probation at 90 days, for the save too.
        Term == StaffPeriodTerm.Short ? Math.Min(_probation ?? Saved.ProbationDays, 90) : _probation ?? Saved.ProbationDays;

    /// <summary>The offered probation lengths: the option set, capped under a short term.</summary>
    public IReadOnlyList<int> ProbationDayChoices =>
        Term == StaffPeriodTerm.Short ? Saved.AllProbationDays.Where(d => d <= 90).ToList() : Saved.AllProbationDays;

    public int FinalLeadDays => _lead ?? Saved.FinalLeadDays;

    public void SetProbation(int days) => _probation = days == Saved.ProbationDays ? null : days;

    public void SetLead(int days) => _lead = days == Saved.FinalLeadDays ? null : days;

    /// <summary>The option set to show for a position: this draft's answer, else the saved one.</summary>
    public string SetOf(StaffReviewPositionDto p) => _sets.TryGetValue(p.RoleId, out var set) ? set : p.SetKey;

    /// <summary>Whether a position's answer is waiting to be saved.</summary>
    public bool SetChanged(StaffReviewPositionDto p) => _sets.ContainsKey(p.RoleId);

    public bool ProbationChanged => _probation is not null;
    public bool LeadChanged => _lead is not null;
    public bool TermChanged => _term is not null;

    /// <summary>How many answers wait to be saved: each setting, and each position's set.</summary>
    public int Changes => (ProbationChanged ? 1 : 0) + (LeadChanged ? 1 : 0) + (TermChanged ? 1 : 0) + _sets.Count;

    /// <summary>Sets a position's answer. Choosing the saved one takes any change back.</summary>
    public void SetSet(StaffReviewPositionDto p, string key)
    {
        // Picking the saved key takes the change back, so only real changes reach the save.
        if (key == p.SetKey) _sets.Remove(p.RoleId);
        else _sets[p.RoleId] = key;
    }

    /// <summary>How many positions have an option set, from this view's answers.</summary>
    public int PositionsSet => Saved.Positions.Count(p => SetOf(p) is not null);

    /// <summary>Drops every change held back.</summary>
    public void Discard()
    {
        // Probation and lead are cleared together in one assignment.
        _probation = _lead = null;
        _term = null;
        _sets.Clear();
    }

    /// <summary>
    /// The settings and the positions that changed, applied in one step and re-read from the
    /// server in the same.
    /// </summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // The whole settings request is always sent, unchanged values included, with only changed
        // positions listed.
        var updated = await api.UpdateStaffReviewSettingsAsync(new UpdateStaffReviewSettingsRequest
        {
            ProbationDays = ProbationDays,
            FinalLeadDays = FinalLeadDays,
            PeriodTerm = Term,
            Positions = _sets.Select(s => new StaffReviewPositionChange { RoleId = s.Key, SetKey = s.Value }).ToList(),
        });

        // The server's reply becomes Saved directly, with no separate re-read.
        Saved = updated;
        Discard();
    }
}
