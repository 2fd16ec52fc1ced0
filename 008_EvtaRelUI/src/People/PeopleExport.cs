/*
 * Builds the People spreadsheet. Columns always starts with eleven core columns. It then appends
 * the information, birth-date and human-resources groups, in that order, only when the export's
 * matching Shows flag is set, so all groups together give twenty-five columns. Sheet writes a
 * directions line naming the same groups from the same flags and passes it with the columns and
 * rows to XlsxSheet.Build. Dates go through Day, which formats them in the NZ culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Raldalio.Application.DTOs.Users;
using Raldalio.Client.People;
using Raldalio.Core;

using EvtaRel.UI.Components;

namespace EvtaRel.UI.People;

public static class PeopleExport
{
    public static string? Day(DateTime? d)
    {
        // Null and any year before 1900 give null and leave the cell blank, which keeps default
        // DateTime values such as year 1 out of the sheet; other dates print as day, short month
        // name and four-digit year.
        if (d != null && d?.Year >= 1900)
        {
            return d?.ToString("d MMM yyyy", NzCulture.Nz);
        }
        return null;
    }

    public static IReadOnlyList<GridExportPart<UserExportRowDto>> Columns(UserExportDto export)
    {
        List<GridExportPart<UserExportRowDto>> list = new List<GridExportPart<UserExportRowDto>>
        {
            XlsxSheet.Column<UserExportRowDto>("Name", (UserExportRowDto r) => r.Name),
            XlsxSheet.Column<UserExportRowDto>("Legal name", (UserExportRowDto r) => r.LegalName),
            XlsxSheet.Column<UserExportRowDto>("Record kind", (UserExportRowDto r) => PeopleGroupRules.RecordLabel(r.Kind)),
            XlsxSheet.Column<UserExportRowDto>("Position or service", (UserExportRowDto r) => r.Position),
            XlsxSheet.Column<UserExportRowDto>("Authority level", (UserExportRowDto r) => r.AuthorityLevel.HasValue ? XlsxSheet.Words(r.AuthorityLevel.Value) : null),
            XlsxSheet.Column<UserExportRowDto>("Team", (UserExportRowDto r) => r.Team),
            XlsxSheet.Column<UserExportRowDto>("Led by", (UserExportRowDto r) => r.LedBy),
            XlsxSheet.Column<UserExportRowDto>("Phone", (UserExportRowDto r) => r.Phone),
            XlsxSheet.Column<UserExportRowDto>("Email", (UserExportRowDto r) => r.Email),
            XlsxSheet.Column<UserExportRowDto>("Status", (UserExportRowDto r) => r.Current ? "Current" : "Ended"),
            XlsxSheet.Column<UserExportRowDto>("Ended", delegate(UserExportRowDto r)
            {
                // Current people get a blank Ended cell even if EndedOn holds a date.
                if (r.Current)
                {
                    return default(string);
                }
                return Day(r.EndedOn);
            })
        };
        // Six columns of personal information, added only when the export allows them.
        if (export.ShowsInformation)
        {
            list.AddRange(new GridExportPart<UserExportRowDto>[6]
            {
                XlsxSheet.Column<UserExportRowDto>("Gender", (UserExportRowDto r) => r.Gender.HasValue ? XlsxSheet.Words(r.Gender.Value) : null),
                XlsxSheet.Column<UserExportRowDto>("Home address", (UserExportRowDto r) => r.HomeAddress),
                XlsxSheet.Column<UserExportRowDto>("Ethnicity", (UserExportRowDto r) => r.Ethnicities),
                XlsxSheet.Column<UserExportRowDto>("Languages", (UserExportRowDto r) => r.Languages),
                XlsxSheet.Column<UserExportRowDto>("Start date", (UserExportRowDto r) => Day(r.StartDate)),
                XlsxSheet.Column<UserExportRowDto>("NHI or staff ID", (UserExportRowDto r) => r.Identifier)
            });
        }
        if (export.ShowsBirthDate)
        {
            list.Add(XlsxSheet.Column<UserExportRowDto>("Date of birth", (UserExportRowDto r) => Day(r.DateOfBirth)));
        }
        // Seven human-resources columns, each date going through Day and each nullable value left
        // blank when missing.
        if (export.ShowsHumanResources)
        {
            list.AddRange(new GridExportPart<UserExportRowDto>[7]
            {
                XlsxSheet.Column<UserExportRowDto>("Employment type", (UserExportRowDto r) => r.EmploymentType.HasValue ? XlsxSheet.Words(r.EmploymentType.Value) : null),
                XlsxSheet.Column<UserExportRowDto>("Visa expires", (UserExportRowDto r) => Day(r.VisaExpiry)),
                XlsxSheet.Column<UserExportRowDto>("Police check", (UserExportRowDto r) => r.PoliceCheck.HasValue ? XlsxSheet.Words(r.PoliceCheck.Value) : null),
                XlsxSheet.Column<UserExportRowDto>("Police checked", (UserExportRowDto r) => Day(r.PoliceCheckDate)),
                XlsxSheet.Column<UserExportRowDto>("Police check expires", (UserExportRowDto r) => Day(r.PoliceCheckExpiry)),
                XlsxSheet.Column<UserExportRowDto>("Driver licence expires", (UserExportRowDto r) => Day(r.DriversLicenceExpiry)),
                XlsxSheet.Column<UserExportRowDto>("Sector qualification", (UserExportRowDto r) => r.SectorLevel.HasValue ? ($"Level {r.SectorLevel.GetValueOrDefault()}") : null)
            });
        }
        return list;
    }

    public static byte[] Sheet(UserExportDto export, string shown)
    {
        List<string> list = new List<string>();
        if (export.ShowsInformation)
        {
            list.Add("Information");
        }
        if (export.ShowsBirthDate)
        {
            list.Add("date of birth");
        }
        if (export.ShowsHumanResources)
        {
            list.Add("Human resources");
        }
        // For example, a blank shown with only the birth-date flag set gives "As the People list
        // shows them · with date of birth where you may see it · a blank cell is not recorded, or
        // not yours to see"; "date of birth" is lower-case because it sits mid-sentence.
        string directions = (string.IsNullOrWhiteSpace(shown) ? "As the People list shows them" : shown) + ((list.Count > 0) ? (" · with " + string.Join(", ", list) + " where you may see it") : "") + " · a blank cell is not recorded, or not yours to see";
        // The same flags drive this note and Columns, so the note names exactly the optional
        // groups present.
        return XlsxSheet.Build("People", directions, "People", Columns(export), export.Rows);
    }
}
