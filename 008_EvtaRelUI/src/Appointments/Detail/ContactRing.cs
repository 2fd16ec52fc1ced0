using Raldalio.Application.DTOs.Users;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The number a visit's call button rings and the words on it: the person's own phone, or the
/// contact their calls are rerouted to, named as the profile band names them.
/// </summary>
public static class ContactRing
{
    /// <summary>The first usable number: the rerouted one, then the primary, then any on record.</summary>
    public static string? First(UserDetailDto file) =>
        new[] { file.IsContactRerouted ? file.EffectivePhone : null, file.PrimaryPhone }
            .Concat(file.PhoneNumbers.OrderByDescending(p => p.IsPrimary).ThenBy(p => p.DisplayOrder).Select(p => p.Number))
            .FirstOrDefault(n => !string.IsNullOrWhiteSpace(n));

    /// <summary>"Call Ana", or the contact's name where the calls are rerouted.</summary>
    public static string CallLabel(UserDetailDto file, string? name) =>
        "Call " + (file.IsContactRerouted && !string.IsNullOrWhiteSpace(file.EffectiveContactName)
            ? file.EffectiveContactName
            : name);
}
