/*
 * Checks the path from VisitRecording.Compose to AttendanceFlow.SendAsync, which returns problems
 * keyed by field and a value. A recording without a basis is stopped before the API is called. A
 * complete one is sent with its key, event id and trimmed note. An ApiException from the call
 * comes back as a problem under times, with no value.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;

namespace Raldalio.Tests.UI.Roster;

/// <summary>An entry of someone else's times (VisitRecording.Compose, AttendanceFlow.SendAsync): problems
/// keep it from being sent, a refusal comes back under "times", a kept entry carries the shift's key.</summary>
public class TimesEntryTests
{
    /// <summary>
    /// Yesterday at 09:00 by the local clock.
    /// </summary>
    private static readonly DateTime Start = DateTime.Now.Date.AddDays(-1).AddHours(9);

    [Fact]
    public async Task An_entry_without_how_it_is_known_is_not_sent()
    {
        var sent = 0;
        var api = ApiStub.With((_, _) => { sent++; return Task.FromResult(new ApptAttendanceResultDto()); });

        // The second null is the basis, and leaving it out is what the problems report under
        // basis.
        var (problems, value) = await AttendanceFlow.SendAsync(api,
            VisitRecording.Compose("k1", 7, "Ann", Start, "09:05", "11:00", null, null, "e1"));

        Assert.Equal(0, sent);
        Assert.Null(value);
        Assert.Contains("basis", problems.Keys);
    }

    [Fact]
    public async Task A_kept_entry_names_the_shift_and_a_refusal_is_said_under_times()
    {
        ApptAttendanceEntryRequest? request = null;
        var api = ApiStub.With((_, args) => { request = (ApptAttendanceEntryRequest)args![0]!; return Task.FromResult(new ApptAttendanceResultDto()); });
        var recording = VisitRecording.Compose("k1", 7, "Ann", Start, "09:05", "11:00", " late bus ", AttendanceBasis.Documented, "e1");

        var (problems, value) = await AttendanceFlow.SendAsync(api, recording);

        Assert.Empty(problems);
        Assert.NotNull(value);
        // The note was passed with spaces around it and arrives trimmed.
        Assert.Equal(("k1", "e1", "late bus"), (request!.Key, request.EventId, request.Note));

        var refusing = ApiStub.With((_, _) => Task.FromException<ApptAttendanceResultDto>(new ApiException("no", statusCode: System.Net.HttpStatusCode.Forbidden, errorCode: "NOT_FOUND")));
        // The error code and status of the exception do not matter here; any refusal lands under
        // times.
        var refused = await AttendanceFlow.SendAsync(refusing, recording);
        Assert.Null(refused.Value);
        Assert.Contains("times", refused.Problems.Keys);
    }
}
