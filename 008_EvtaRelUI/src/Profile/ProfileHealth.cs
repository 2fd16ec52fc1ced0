using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Read-side view-model for the admin client-profile Health tab: the disabilities,
/// conditions, mental-health entries and allergies from the UI's existing
/// <see cref="ServiceClientDetailsDto"/>.
/// </summary>
public sealed record ProfileHealth(
    IReadOnlyList<DisabilityRow> Disabilities,
    IReadOnlyList<HealthEntryRow> Conditions,
    IReadOnlyList<HealthEntryRow> MentalHealthEntries,
    IReadOnlyList<AllergyRow> Allergies,
    string? PrimaryDisabilityName,
    string? PrimaryDisabilityType,
    bool MentalHealthAccess,
    bool AllergiesNoneKnown = false,
    bool MentalHealthLocked = false)
{
    /// <summary>True when the client has at least one allergy recorded.</summary>
    public bool AllergiesListed => Allergies.Count > 0;

    /// <summary>True when the client is recorded as having no known allergies.</summary>
    public bool AllergiesNone => !AllergiesListed && AllergiesNoneKnown;

    /// <summary>True when allergies have never been answered (neither a list nor "none known").</summary>
    public bool AllergiesUnrecorded => !AllergiesListed && !AllergiesNoneKnown;

    /// <summary>True when the explainer banner has primary-disability text to show.</summary>
    public bool HasPrimaryDisability => !string.IsNullOrWhiteSpace(PrimaryDisabilityName);

    /// <summary>True when the primary disability carries a type chip. A primary
    /// disability can have a name but no type, so the tab and banner guard the two
    /// independently.</summary>
    public bool HasPrimaryDisabilityType => !string.IsNullOrWhiteSpace(PrimaryDisabilityType);

    /// <summary>True when anything at all is recorded — drives the empty-tab hint.</summary>
    public bool HasHealthRecord =>
        Disabilities.Count > 0 || Conditions.Count > 0 || Allergies.Count > 0 || AllergiesNoneKnown ||
        (MentalHealthAccess && MentalHealthEntries.Count > 0);

    /// <summary>
    /// The Health tab badge count, via the shared <see cref="ClientHealthRules.TabCount"/>
    /// router, from the list lengths and the mental-health access flag.
    /// </summary>
    public int TabCount => ClientHealthRules.TabCount(
        Disabilities.Count, Conditions.Count, Allergies.Count, MentalHealthEntries.Count, MentalHealthAccess);

    /// <summary>
    /// Builds the tab from the client's recorded health, resolved against the
    /// reference vocabulary for the display text. <paramref name="mentalHealthAccess"/>
    /// gates the mental-health section; <paramref name="mentalHealthLocked"/> only
    /// takes effect when access is not granted.
    /// </summary>
    public static ProfileHealth Build(
        ServiceClientDetailsDto client,
        IReadOnlyList<DisabilityDto> reference,
        bool mentalHealthAccess,
        bool mentalHealthLocked = false)
    {
        // The disabilities are built once and kept in a local because the same list feeds the
        // Disabilities row set and both primary lookups, so the name, the type chip and the listed
        // rows always come from one resolution against the reference.
        var disabilities = ClientHealthRules.BuildDisabilities(client, reference);
        // MentalHealthLocked is stored as mentalHealthLocked && !mentalHealthAccess, so granting
        // access always clears the lock. With access true and locked true, the record shows
        // entries and no lock; with access false and locked true, it shows the lock.
        // AllergiesNoneKnown is copied as recorded even when allergies are also listed, which is
        // why AllergiesNone also checks that the list is empty. Mental-health entries are always
        // built here, but HasHealthRecord counts them only when access is granted.
        return new ProfileHealth(
            disabilities,
            ClientHealthRules.BuildEntries(client.Conditions, reference, HealthEntryCard.Condition),
            ClientHealthRules.BuildEntries(client.MentalHealthEntries, reference, HealthEntryCard.MentalHealth),
            ClientHealthRules.BuildAllergies(client.Allergies),
            ClientHealthRules.PrimaryName(disabilities),
            ClientHealthRules.PrimaryType(disabilities),
            mentalHealthAccess,
            client.AllergiesNoneKnown,
            mentalHealthLocked && !mentalHealthAccess);
    }
}
