using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    // ------------------------------------------------------- funding for the roster

    /// <summary>Fills - or, when there is nothing to check, clears - the carer roster check for the agency named on
    /// the invoice and the days it covers.</summary>
    private async Task LoadAgencyRosterAsync()
    {
        // The item is copied so the finally block clears the loading flag on the same item even if
        // the field is swapped while the calls are awaited.
        var item = _agencyItem;
        if (item is null || _agencyInputs is null || _user is null) { return; }

        try
        {
            // The agency list is fetched once per editor and reused on every later reload.
            _agencies ??= await _api.GetInvoiceAgenciesAsync();

            // The check saved under the service claim is read once.
            if (_agencyClaimId is { } claim && _agencySavedRead is false)
            {
                _agencySavedRead = true;
                _agencySaved = await _api.GetAgencyRosterCheckAsync(claim);
            }

            (var agent, var firstDay, var lastDay, var notes) = _agencyInputs();
            // A fresh reading of the dropped invoice wins; else the reading stored with the saved
            // check; else nothing, so identification rests on the named agent alone.
            var reading = _agencyReading ?? (_agencySaved is { } saved ? AgencyRosterCheckState.ReadingOf(saved) : AgencyInvoiceReading.Nothing);
            var (chosen, _) = AgencyInvoiceRules.Identify(reading.Text, [.. _agencies.Select(a => new AgencyIdentity(a.Id, a.Name, a.IrdNumber))], agent);

            // No agency, no stay, a stay that ends before it starts or one longer than 62 days: nothing to check.
            if (chosen is null || firstDay is null || lastDay is null || lastDay.Value < firstDay.Value
                || (lastDay.Value - firstDay.Value).TotalDays > 62)
            {
                item.State = null;
                item.Failure = null;
                _agencyLoadedKey = null;
                Changed?.Invoke();
                return;
            }

            // The key joins agency, both days and the reading's hash, for example
            // "7|20240301|20240331|". A saved reading leaves the last part empty, so re-entry with
            // the same inputs is skipped.
            var key = $"{chosen}|{firstDay:yyyyMMdd}|{lastDay:yyyyMMdd}|{_agencyReading?.GetHashCode()}";
            if (key == _agencyLoadedKey) { return; }
            // The key is set before the await, so a second call for the same inputs returns at
            // once instead of reading the roster twice.
            _agencyLoadedKey = key;
            item.Loading = true;
            item.Failure = null;
            Changed?.Invoke();

            var roster = await _api.GetAgencyRosterAsync(chosen.Value, _user.Id, firstDay.Value, lastDay.Value, _agencyClaimId);

            // The manual answer survives a re-read for the same agency and stay: the carer does not have to give it again.
            var note = item.State?.Note ?? _agencySaved?.Note;
            // Saved lines and the manual answer carry over only when the saved check was for the
            // chosen agency; another agency starts with no answer.
            var kept = _agencySaved is not null && _agencySaved.AgencyId == chosen;
            item.State = roster is null ? null : new AgencyRosterCheckState(
                roster, reading, firstDay.Value, lastDay.Value, NzClock.Now, notes, kept ? _agencySaved!.Lines : null,
                note, kept ? _agencySaved!.ManualAnswer : AgencyManualAnswer.None);
        }
        catch (Exception ex)
        {
            item.State = null;
            item.Failure = "The agency's shifts could not be read, so the invoice is not checked against the roster: " + ex.ToUserMessage();
            // Clearing the key lets the same inputs be tried again after a failure.
            _agencyLoadedKey = null;
        }
        finally
        {
            item.Loading = false;
            Changed?.Invoke();
        }
    }
}
