namespace Raldalio.Core.Enums;

/// <summary>
/// How the participant themselves was involved in a planning meeting.
/// Distinct from the participation half of the 2x2 for NDCA goals: NDCA's "by or with the person"
/// counts either way; this records the actual mode. A meeting without the data to set this leaves
/// the column null, and nothing downstream treats that as a problem.
/// </summary>
public enum MyPlanParticipationLevel
{
    /// <summary>
    /// LedByClient is zero; when the data is missing the column is left null, never set to 0.
    /// </summary>
    LedByClient = 0,
    ClientParticipated = 1,
    ClientInformedSeparately = 2,
    ClientNotInvolved = 3,
    VeryGood = LedByClient,
    Reasonable = ClientParticipated,
    Minimal = ClientInformedSeparately,
    NotPresent = ClientNotInvolved,
}
