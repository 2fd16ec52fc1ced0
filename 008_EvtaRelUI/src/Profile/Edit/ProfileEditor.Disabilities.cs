using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// The disabilities and health matters held against the person, each a band of
/// fields standing for one entry that is added to or replaced in that entry's
/// list on Save.
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>
    /// The disability picker. The client's other disabilities are carried into the
    /// request's DisabilityIds, so saving never drops one of them.
    /// </summary>
    private EditItem DisabilityPicker(ServiceClientDetailsDto client, int? existingId, string heading, string primaryLabel)
    {
        var union = new ItemGroup($"{heading}:");

        // With nothing on offer the picker is empty and Save can only answer with the pick error.
        var offered = _offered ?? new List<DisabilityDto>();
        var picker = new SelectField(PickerLabel(), offered.Select(d => d.Name).ToList(), searchable: true);
        if (existingId is { } held)
        {
            var current = offered.FirstOrDefault(d => d.Id == held);
            if (current != null)
            {
                picker.SetSelected(current.Name);
            }
        }

        DisabilityDto chosen()
        {
            var name = picker.Selected;
            if (name == null || name.Length <= 0)
            {
                return null;
            }
            return offered.FirstOrDefault(d => d.Name == name);
        }

        var primary = new SelectField(primaryLabel, new[] { PrimaryYes, PrimaryNo }, horizontal: true);
        // With no existing entry existingId is null, so this reads yes only when the client has no
        // primary disability either.
        primary.SetSelected(client.PrimaryDisabilityId == existingId ? PrimaryYes : PrimaryNo);

        _request = request =>
        {
            if (chosen() is not { } picked)
            {
                return "Pick a disability from the list.";
            }

            // Starting from every id the client holds keeps the other disabilities; only the one
            // this band replaces is dropped.
            var kept = client.DisabilityIds.ToList();
            if (existingId.HasValue)
            {
                kept.Remove(existingId.Value);
            }
            // Picking a disability the client already holds elsewhere does not add it twice.
            if (!kept.Contains(picked.Id))
            {
                kept.Add(picked.Id);
            }
            request.DisabilityIds = kept;

            // Answering no clears the primary only when it was this entry.
            request.PrimaryDisabilityId = primary.Selected == PrimaryYes
                ? picked.Id
                : (client.PrimaryDisabilityId == existingId ? null : client.PrimaryDisabilityId);
            return null;
        };

        union.Items.Add(picker);
        union.Items.Add(new ReadOnlyField("Type", _ => chosen()?.TypeName));
        union.Items.Add(new ReadOnlyField("Description", _ => chosen()?.Description));
        union.Items.Add(primary);

        return union;
    }

    /// <summary>
    /// A health condition or a mental-health entry, by whichever it is. The other
    /// entries already held are carried into the request.
    /// </summary>
    private EditItem HealthPicker(ServiceClientDetailsDto client, int lookup, bool isMental,
        IReadOnlyList<HealthEntryDto> heldList, int? existingId, string heading)
    {
        var union = new ItemGroup($"{heading}:");

        var all = _offered ?? new List<DisabilityDto>();
        // The entries this kind of band offers, as the health entry form has them; the one held stays
        // offered.
        var offered = Raldalio.Client.Profile.ClientHealthRules.Offered(all, isMental ? Raldalio.Core.Enums.HealthEntryCard.MentalHealth : Raldalio.Core.Enums.HealthEntryCard.Condition, existingId);
        // The entry being replaced is left out of the held list up front, so it is not carried
        // into the request.
        var held = heldList.Where(e => e.DisabilityId != existingId).ToList();

        var picker = new SelectField(isMental ? PickerMentalLabel : PickerLabel(), offered.Select(d => d.Name).ToList(), searchable: true);
        if (existingId is { } marked)
        {
            var current = offered.FirstOrDefault(d => d.Id == marked);
            if (current != null)
            {
                picker.SetSelected(current.Name);
            }
        }

        DisabilityDto chosen()
        {
            var name = picker.Selected;
            if (name == null || name.Length <= 0)
            {
                return null;
            }
            return offered.FirstOrDefault(d => d.Name == name);
        }

        _request = request =>
        {
            if (chosen() is not { } picked)
            {
                return "Pick an entry from the list.";
            }

            var kept = held.Select(e => e.DisabilityId).ToList();
            if (existingId.HasValue)
            {
                kept.Remove(existingId.Value);
            }
            if (!kept.Contains(picked.Id))
            {
                kept.Add(picked.Id);
            }

            // Only the list for this kind of entry is set; the other list on the request is not
            // touched.
            if (isMental)
            {
                request.MentalHealthIds = kept;
            }
            else
            {
                request.ConditionIds = kept;
            }
            return null;
        };

        union.Items.Add(picker);
        union.Items.Add(new ReadOnlyField("Description", _ => chosen()?.Description));

        return union;
    }
}
