using System;

namespace Raldalio.Core.Entities.Tenant.Scheduling
{
    public class AvailabilityPatternException
    {
        public int Id { get; set; }
        public int PatternId { get; set; }
        public virtual AvailabilityPattern Pattern { get; set; }

        // The specific date that this exception applies to
        public DateTime ExceptionDate { get; set; }

        // Override the pattern's default
        public bool IsAvailable { get; set; } // If true, pattern says unavailable but this overrides to available
        public TimeSpan? StartTimeOfDay { get; set; } // Null = use pattern's time
        public TimeSpan? EndTimeOfDay { get; set; }   // Null = use pattern's time

        public string Reason { get; set; }
        public string Notes { get; set; }

        // Audit
        public DateTime CreatedAt { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }
    }
}
