using Raldalio.Core.Entities.Tenant.Employment;
using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// The right-to-work record everything reads it through, once, so the screens cannot drift apart
/// on what a stored status means or which visas are worth recording.
/// </summary>
public static class RightToWork
{
    /// <summary>
    /// What to say about somebody's right to work.
    /// </summary>
    /// <remarks>
    /// A status at the stored default with nothing recorded behind it is <c>null</c>, so the
    /// caller's natural "no information" path applies rather than the default reading as an
    /// answer nobody gave.
    /// </remarks>
    public static ImmigrationStatus? Recorded(ImmigrationStatus? status, bool recorded)
        => status.GetValueOrDefault() == default && !recorded ? null : status;

    /// <summary>
    /// The words the screens say. The stored name is the key, so changing a word never orphans a
    /// row.
    /// </summary>
    public static string Label(ImmigrationStatus status) => status switch
    {
        ImmigrationStatus.Citizen => "NZ citizen",
        ImmigrationStatus.PermanentResident => "Permanent resident",
        ImmigrationStatus.WorkVisa => "Work visa",
        ImmigrationStatus.StudentVisa => "Student visa",
        ImmigrationStatus.PartnerVisa => "Partner visa",
        _ => "Other visa",
    };

    /// <summary>
    /// This matches exactly and case-sensitively against the labels of Choices only. A label not
    /// among them gives null, which the nullable cast allows. Label calls every status outside
    /// Choices "Other visa", so such a status comes back as Other.
    /// </summary>
    public static ImmigrationStatus? FromLabel(string label)
        => Choices.Cast<ImmigrationStatus?>().FirstOrDefault(s => Label(s!.Value) == label);

    /// <summary>
    /// Whether somebody's right to work does not run out with time.
    /// </summary>
    public static bool WorksIndefinitely(ImmigrationStatus? status)
        => status is ImmigrationStatus.Citizen or ImmigrationStatus.PermanentResident;

    /// <summary>
    /// Whether a work status is on a visa, which makes the date it ends worth recording. Any
    /// status other than those that work indefinitely counts when a visa expiry is recorded.
    /// </summary>
    public static bool IsOnVisa(ImmigrationStatus? status, DateTime? visaExpiry)
        => status is ImmigrationStatus.WorkVisa or ImmigrationStatus.StudentVisa or ImmigrationStatus.PartnerVisa
            || (!WorksIndefinitely(status) && visaExpiry is { } date && date.Year > 1900);

    /// <summary>
    /// The statuses worth recording, in the order the picker reads.
    /// </summary>
    public static readonly IReadOnlyList<ImmigrationStatus> Choices =
    [
        ImmigrationStatus.Citizen,
        ImmigrationStatus.PermanentResident,
        ImmigrationStatus.WorkVisa,
        ImmigrationStatus.StudentVisa,
        ImmigrationStatus.PartnerVisa,
        ImmigrationStatus.Other,
    ];
}
