using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// Lets a staff member belong to more than one team, and names one of them as the
/// primary.
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>
    /// Chips over the teams on offer, with the primary team chosen beside them.
    /// Returns the save step, which answers with an error to show or null.
    /// </summary>
    private const string PrimaryTeam = "Primary team";

    /// <summary>
    /// Opens the teams form: the teams on offer are read first, so the save step is held until
    /// they are in; a read that fails, or lands after another form was built, leaves the form as it is.
    /// </summary>
    private bool BuildTeams(UserDetailDto user)
    {
        var serial = BuildSerial;
        Func<Task<string>> save = null;
        SetHead("Teams", null, null);
        _commit = () => save is null ? Task.FromResult("The teams are still being read. Try again in a moment.") : save();
        _ = ReadAsync();
        return true;

        async Task ReadAsync()
        {
            try
            {
                var ready = await Teams(user);
                if (serial != BuildSerial) return;
                save = ready;
                Changed?.Invoke();
            }
            catch (Exception ex)
            {
                if (serial == BuildSerial) { Failure = Said(ex); FailureKind = ProfileFailure.Refusal; Changed?.Invoke(); }
            }
        }
    }

    private async Task<Func<Task<string>>> Teams(UserDetailDto user)
    {
        var options = (await _api.GetTeamsAsync()).Where(t => t.IsActive && !t.IsSystemTeam)
            .Select(t => (t.Id, t.Name)).ToList();
        // Teams the user already holds but that are no longer offered are added, so saving does
        // not silently remove them.
        options.AddRange(user.Teams.Where(ut => options.All(o => o.Item1 != ut.TeamId))
                                   .Select(ut => (ut.TeamId, ut.TeamDescription)).ToList());

        var chips = new ChipsField("Teams", options
            .Select(t => new ChipOption(t.Item1, t.Item2, user.Teams.Any(ut => ut.TeamId == t.Item1)))
            .ToList());

        // "None" sits first, so a primary team named "None" cannot be told apart from no primary.
        var primary = new SelectField(PrimaryTeam,
            Enumerable.Repeat("None", 1).Concat(options.Select(t => t.Item2)).ToList(), required: true);
        var currentPrimary = user.Teams.FirstOrDefault(t => t.IsPrimary);
        if (currentPrimary != null)
        {
            primary.SetSelected(currentPrimary.TeamDescription);
        }

        Items.Clear();
        Items.Add(new FieldRow(chips, null));
        Items.Add(new FieldRow(primary, null));
        WireFields();

        return async () =>
        {
            var selected = chips.SelectedIds.ToHashSet();
            var current = user.Teams.Select(t => t.TeamId).ToHashSet();

            int? primaryId = primary.Selected is { Length: > 0 } and not "None"
                ? options.FirstOrDefault(t => t.Item2 == primary.Selected).Item1 : null;

            if (primaryId is { } named && !selected.Contains(named))
            {
                return "The primary team has to be one of the teams selected.";
            }
            // Removing the current primary with no replacement is refused rather than leaving the
            // user without one.
            if (currentPrimary != null && !selected.Contains(currentPrimary.TeamId) && primaryId == null)
            {
                return "Choose a new primary team before removing the current one.";
            }

            // Joins and the primary change run before any removal, so the new primary is already a
            // member when it is set and the old one is left only afterwards.
            foreach (var joining in selected.Except(current))
            {
                await _api.AddTeamMemberAsync(joining, user.Id, false);
            }

            if (primaryId is { } assigned && currentPrimary?.TeamId != assigned)
            {
                await _api.SetPrimaryTeamAsync(assigned, user.Id);
            }

            foreach (var leaving in current.Except(selected))
            {
                await _api.RemoveTeamMemberAsync(leaving, user.Id);
            }

            return null;
        };
    }
}
