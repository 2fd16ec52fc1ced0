namespace Raldalio.Client.Residential;

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Residential;

/// <summary>What one row of the site's People list carries into the display.</summary>
public sealed record PersonRow(
    int UserId,
    string Name,
    PersonKind Kind,
    string? Room,
    DateTime? Since,
    string? Email)
{
    /// <summary>Unique across the list, since one user can hold more than one membership on the site.</summary>
    public string Key => $"{Kind}-{UserId}";
}

/// <summary>The rows of the site's People list.</summary>
public static class PeopleRows
{
    /// <summary>Every person on the site in one list, residents first.</summary>
    public static List<PersonRow> Everyone(SitePeopleDto people)
    {
        // Sized up front for all three lists. The order of the adds sets the shown order:
        // residents, then staff, then contractors.
        var rows = new List<PersonRow>(people.Residents.Count + people.Staff.Count + people.Contractors.Count);
        // Residents carry no email, and staff and contractors carry no room, so the same person in
        // two roles keeps two separate rows.
        rows.AddRange(people.Residents.Select(p => new PersonRow(p.UserId, p.Name, PersonKind.Resident, p.Room, p.Since, null)));
        rows.AddRange(people.Staff.Select(p => new PersonRow(p.UserId, p.Name, PersonKind.Staff, null, p.Since, p.Email)));
        rows.AddRange(people.Contractors.Select(p => new PersonRow(p.UserId, p.Name, PersonKind.Contractor, null, p.Since, p.Email)));
        return rows;
    }

    /// <summary>
    /// Any kind outside the three known ones gets an empty label and does not throw.
    /// </summary>
    public static string Role(PersonKind kind) => kind switch
    {
        PersonKind.Resident => "Resident",
        PersonKind.Staff => "Staff",
        PersonKind.Contractor => "Contractor",
        _ => string.Empty,
    };

    /// <summary>
    /// The second line under a person's name: a resident's room and time on the site, and a staff or contractor's email.
    /// Empty when there is nothing to show, so a row with no email does not repeat its name.
    /// </summary>
    public static string Details(PersonRow row, DateTime today)
    {
        if (row.Kind != PersonKind.Resident)
        {
            // A null email gives an empty line rather than the text "null".
            return row.Email ?? string.Empty;
        }
        var stay = SiteFeedText.StayLength(row.Since, today);
        // A null or empty room reads as unassigned. A room made only of whitespace falls through
        // and is shown as it is.
        return (row.Room, stay) switch
        {
            (null or "", "") => "No room assigned",
            (null or "", _) => "No room assigned · " + stay,
            (_, "") => row.Room,
            _ => row.Room + " · " + stay,
        };
    }

    /// <summary>The summary under the title.</summary>
    public static string Meta(int residents, int staff, int contractors) =>
        $"{residents} {(residents == 1 ? "resident" : "residents")} · {staff} staff · {contractors} {(contractors == 1 ? "contractor" : "contractors")}";
}
