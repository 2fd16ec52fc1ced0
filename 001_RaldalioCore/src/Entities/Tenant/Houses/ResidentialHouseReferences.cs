/*
 * Lookup tables sharing the abstract HouseReference base, which holds a name, an active flag
 * defaulting to true, a display order and audit fields. The subclasses add a nullable legacy
 * column or value, a health flag on absence reasons, and move and death flags on end reasons.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    public abstract class HouseReference
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public bool IsActive { get; set; } = true;
        public int DisplayOrder { get; set; }
        public DateTime CreatedAt { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public int? ModifiedBy { get; set; }
    }

    public class ResidentialChecklistItem : HouseReference
    {
        public byte? LegacyColumn { get; set; }
    }

    public class ResidentialAbsenceReason : HouseReference
    {
        public byte? LegacyValue { get; set; }
        public bool IsHealth { get; set; }
    }

    public class ResidentialEndReason : HouseReference
    {
        public bool IsMove { get; set; }
        public bool IsDeath { get; set; }
    }
}
