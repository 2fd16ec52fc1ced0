using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The times entered by hand for someone else's shift, read by <see cref="AttendanceFlow.EntryTimes"/>:
/// the request to send, or the problems that keep it from being sent.
/// </summary>
public sealed record VisitRecording(IReadOnlyDictionary<string, string> Problems, ApptAttendanceEntryRequest? Request)
{
    public static VisitRecording Compose(string key, int workerId, string? workerName, DateTime visitStart,
        string? inTyped, string? outTyped, string? note, AttendanceBasis? basis, string eventId)
    {
        var (inAt, outAt, problems) = AttendanceFlow.EntryTimes(visitStart, inTyped, outTyped, basis, DateTime.Now);
        if (workerId == 0)
            problems = new Dictionary<string, string>(problems, StringComparer.Ordinal) { ["times"] = $"Nobody works this shift, so there are no times to record{(string.IsNullOrWhiteSpace(workerName) ? "" : " for " + workerName)}." };
        if (problems.Count > 0) return new VisitRecording(problems, null);

        return new VisitRecording(problems, new ApptAttendanceEntryRequest
        {
            EventId = eventId,
            Key = key,
            InAt = inAt,
            OutAt = outAt,
            Basis = basis!.Value,
            Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
        });
    }
}
