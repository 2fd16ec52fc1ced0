/*
 * Checks the visitor office form's validation and the save request it builds. The form is made
 * with From, either blank from null or loaded from an office, and its fields are then edited as
 * the user would edit them.
 */
using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client.Visitors;

namespace Raldalio.Tests.Client.Rules;

/// <summary>What the office form checks and what it sends.</summary>
public class VisitorOfficeFormTests
{
    /// <summary>
    /// Row 1 is valid with no password and no reminder. Row 2 fails three ways: no name, a
    /// five-character password, and a reminder that cannot be read. Row 3 passes with a
    /// six-character password and "9:05".
    /// </summary>
    [Theory]
    [InlineData("Front desk", "", "", 0)]
    [InlineData("", "12345", "5pm-ish", 3)]
    [InlineData("Front desk", "123456", "9:05", 0)]
    public void The_form_refuses_a_missing_name_a_short_password_and_an_unreadable_reminder(string name, string password, string reminder, int problems)
    {
        var form = VisitorOfficeForm.From(null);
        form.Name = name;
        form.Password = password;
        form.ReminderAt = reminder;
        Assert.Equal(problems, form.Problems().Count);
    }

    [Fact]
    public void Saving_keeps_the_password_when_none_is_typed_and_writes_the_reminder_as_hours_and_minutes()
    {
        // The office already has a kiosk password, host band 3 and a 09:05 reminder. Loading it
        // must leave the form unchanged.
        var form = VisitorOfficeForm.From(new VisitorOfficeDto { Id = 4, Name = "Front", HasKioskPassword = true, HostBands = [3], ReminderAt = "09:05" });
        Assert.False(form.Changed);

        // Surrounding spaces and a one-digit hour are allowed. The request writes the reminder as
        // "09:30".
        form.ReminderAt = " 9:30 ";
        var request = form.ToRequest();

        Assert.True(form.Changed);
        // No password was typed, so KioskPassword is null and the stored password is kept. The
        // host band is carried through unchanged.
        Assert.Equal((null, "09:30", 3), (request.KioskPassword, request.ReminderAt, request.HostBands.Single()));
    }
}
