/*
 * Checks AttendanceSettingsDraft, which holds typed text per setting key, reports a problem for
 * out-of-range or unreadable numbers, and counts changes against the saved values.
 */
using EvtaRel.UI.Admin;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Tests.UI.Forms;

public class AttendanceSettingsDraftTests
{
    private static AttendanceSettingsDraft Draft() =>
        new(new ApptAttendanceSettingsDto { ReviewLateInMinutes = 10, ReviewFarMetres = 200 });

    /// <summary>
    /// Minutes may be 0 to 120 and metres 0 to 5000. Text that is not a whole number gets its own
    /// message. FirstProblem is null exactly when the typed key has no problem.
    /// </summary>
    [Theory]
    [InlineData("ReviewLateInMinutes", "121", "Choose 0 to 120.")]
    [InlineData("ReviewLateInMinutes", "120", null)]
    [InlineData("ReviewFarMetres", "-1", "Choose 0 to 5000.")]
    [InlineData("ReviewLateInMinutes", "ten", "Type a whole number from 0 to 120.")]
    public void A_number_outside_the_settings_range_or_unreadable_blocks_the_save(string key, string typed, string? problem)
    {
        var draft = Draft();
        draft.Type(key, typed);
        Assert.Equal(problem, draft.Problem(key));
        Assert.Equal(problem is null, draft.FirstProblem is null);
    }

    [Fact]
    public void Typing_the_saved_value_back_is_no_change()
    {
        var draft = Draft();
        draft.Type("ReviewLateInMinutes", "15");
        Assert.Equal(1, draft.Changes);
        // Typing 15 counts as one change, and typing the saved 10 again brings the count back to
        // 0.
        draft.Type("ReviewLateInMinutes", "10");
        Assert.Equal(0, draft.Changes);
    }
}
