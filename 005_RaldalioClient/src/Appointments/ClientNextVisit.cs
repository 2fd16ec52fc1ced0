using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Client.Appointments;

/// <summary>Which of a client's coming visits is the next one.</summary>
public static class ClientNextVisit
{
    /// <summary>The visit under way, else the soonest still to start; null when neither is listed.</summary>
    public static VisitDto? Of(IEnumerable<VisitDto> visits, DateTime now) =>
        visits.FirstOrDefault(v => v.IsNow) ?? visits.Where(v => v.Start >= now).OrderBy(v => v.Start).FirstOrDefault();
}
