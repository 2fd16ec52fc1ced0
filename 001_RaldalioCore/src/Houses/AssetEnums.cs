using System;

namespace Raldalio.Core.Houses
{
    // Assets: things the provider owns and allocates to a house - furniture, appliances,
    // fixtures - not client property.

    public enum AssetEventType : byte
    {
        /// <summary>
        /// No member is 0. Removed and ReturnedToUse were appended after Other rather than placed
        /// before it.
        /// </summary>
        Damaged = 1,
        Repaired = 2,
        Replaced = 3,
        Disposed = 4,
        Other = 5,
        Removed = 6,
        ReturnedToUse = 7,
        Repair = Repaired,
        Restored = ReturnedToUse,
    }

    /// <summary>
    /// Why an absence matters to funding, resolved into four plain-English stages.
    /// </summary>
    public enum AbsenceFundingStage : byte
    {
        /// <summary>100% - hospital stay 3 days or less.</summary>
        Full = 1,
        /// <summary>80% - hospital stay between 4 and 14 days.</summary>
        EightyPercent = 2,
        /// <summary>50% - hospital stay beyond 14 days.</summary>
        Half = 3,
        /// <summary>Imprisonment, or other reasons - stopped unless agreed.</summary>
        StoppedUnlessAgreed = 4
    }

    /// <summary>Where an absence stands.</summary>
    public enum AbsenceState : byte
    {
        /// <summary>
        /// Numeric order follows the course of an absence, from Planned through Away to Returned.
        /// </summary>
        Planned = 1,
        Away = 2,
        Returned = 3,
        Active = Away,
        Closed = Returned,
        Overdue = 4,
        /// <summary>A planned leave called off before it began.</summary>
        Cancelled = 5,
    }
}
