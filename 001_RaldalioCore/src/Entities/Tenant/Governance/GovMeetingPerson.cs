/*
 * Records one person's attendance status at one meeting, by meeting id and person id.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovMeetingPerson
{
    public int Id { get; set; }
    public int MeetingId { get; set; }
    public int PersonId { get; set; }
    public GovAttendance Attendance { get; set; }
}
