using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The organisation's claim settings, as one worksheet. Following <see cref="ModuleSettingsDraft" /> and
/// <see cref="SignupSettingsDraft" />: this does not call the API while it is being edited, every
/// edit is counted, and the caller shows the grid number this says.
/// </summary>
public sealed class ClaimSettingsDraft
{
    /// <summary>
    /// Every edit here counts as a single change, whatever the number of positions added or
    /// removed.
    /// </summary>
    public const string Title = "Claims";

    /// <summary>Where the people for review are drawn from; null while it matches what is saved.</summary>
    private HashSet<int> _positions;

    /// <summary />
    public ClaimSettingsDraft(ApptClaimSettingsDto saved) => Saved = saved;

    /// <summary>What the organisation has: who reviews direct shifts.</summary>
    public ApptClaimSettingsDto Saved { get; private set; }

    /// <summary>The positions the page shows: set, or what the service holds.</summary>
    public IReadOnlySet<int> Positions => _positions ?? Saved.DirectReviewRoleIds.ToHashSet();

    /// <summary>Whether the set differs from the saved one.</summary>
    public bool PositionsChanged => _positions != null;

    /// <summary>
    /// The number the title bar shows: one once the set differs from the saved one.
    /// </summary>
    public int Changes => PositionsChanged ? 1 : 0;

    /// <summary>
    /// The positions as selection keys, which is what the picker compares: its own type,
    /// because a component cannot share a type with the page asking it.
    /// </summary>
    public IReadOnlySet<string> Keys => Positions.Select(id =>
        id.ToString(CultureInfo.InvariantCulture)).ToHashSet(StringComparer.Ordinal);

    /// <summary>Takes what the picker gives back, identifying each key by the position it stands for.</summary>
    public void SetKeys(IReadOnlySet<string> keys)
    {
        // Keys come only from Keys, which formats them as invariant integers, so parsing them back
        // cannot meet other text.
        var ids = keys.Select(k => int.Parse(k, CultureInfo.InvariantCulture)).ToHashSet();
        // Picking back the saved set clears the edit, so Changes drops to 0 without a separate
        // undo.
        _positions = ids.SetEquals(Saved.DirectReviewRoleIds) ? null : ids;
    }

    /// <summary>Drops the edit.</summary>
    public void Discard() => _positions = null;

    /// <summary>
    /// Saves the set and adopts what the service holds afterwards, or throws the reason the
    /// service gives for refusing it.
    /// </summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // The positions are sent sorted, so the same set always makes the same request.
        var result = await api.UpdateClaimSettingsAsync(new ApptClaimSettingsRequest
        {
            DirectReviewRoleIds = [.. Positions.Order()],
        });
        // Thrown rather than adopted: a refused save happens to come back with the settings the
        // organisation has, so taking them would clear the flag and quietly drop the organisation's
        // choices without a word about why.
        if (result.Problem is { } problem) throw new InvalidOperationException(problem);
        // When the service returns no settings, they are loaded afresh, so Saved is never left as
        // null.
        Saved = result.Settings ?? await api.GetClaimSettingsAsync();
        // Discard follows adoption, so Positions now reads the service's set.
        Discard();
    }
}
