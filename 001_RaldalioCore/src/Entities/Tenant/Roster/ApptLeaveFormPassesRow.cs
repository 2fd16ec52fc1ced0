/*
 * Plain data row giving a form id an outcome code and a handling time.
 */
namespace Raldalio.Core.Entities.Tenant.Roster
{
    public class ApptLeaveFormPassesRow
    {
        public int FormId { get; set; }
        public sbyte Outcome { get; set; }
        public DateTime HandledAt { get; set; }
    }
}
