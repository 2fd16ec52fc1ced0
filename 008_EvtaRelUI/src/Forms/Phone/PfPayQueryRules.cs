/*
 * Turns a pay query's shift data into titled groups of rows for a phone page, and fetches that
 * data from the API. ReadAsync yields either the DTO or a message for the user, never both, so a
 * page shows the message or passes the DTO to Groups. Groups builds the shift group first, then
 * adds the pay, pay-line, km and pay-file groups, each only when its source is present and gives
 * rows.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// Why a query's how it's paid. The manager flags a shift, the worker's phone
/// shows the same four cards they used: the shift, the pay line, the km, and the
/// pay-file record. Turning an ApptPayQueryShiftDto into rows sits here, out of
/// the page.
/// </summary>
public static class PfPayQueryRules
{
    /// <summary>True for the pay query's own part key, "payshift".</summary>
    public static bool IsPart(string key) => key == "payshift";

    public sealed record Group(string Title, IReadOnlyList<DetailRow> Rows);

    public static IReadOnlyList<Group> Groups(ApptPayQueryShiftDto dto)
    {
        var sh = dto.Shift;
        // With no shift there are no groups at all, even if the pay file has entries.
        if (sh == null) return Array.Empty<Group>();
        var c = sh.Card;
        var groups = new List<Group>();

        // Blank client names are dropped, so the "With" row appears only when at least one name
        // has text.
        var clients = string.Join(", ", c.Clients.Select(v => v.ClientName)
            .Where(n => n.Length > 0));
        var shift = new List<DetailRow>
        {
            new("Shift",
                $"{DetailWords.Day(c.Start)}, {c.Start:HH:mm} to {c.End:HH:mm} · {DetailWords.Dur(c.Start, c.End)}"),
        };
        if (clients.Length > 0) shift.Add(new DetailRow("With", clients));
        shift.Add(new DetailRow("Pay period",
            dto.Locked ? "Locked: payroll puts it right" : "Open: the manager changes the roster"));
        groups.Add(new Group("The shift", shift));

        if (sh.PayCharge is { } ch)
        {
            var charge = DetailRows.PayCharge(ch);
            if (charge is { Count: > 0 }) groups.Add(new Group("Pay", charge));
        }
        if (sh.PayLine is { } pl)
        {
            var line = PayLineWords.Rows(pl);
            if (line is { Count: > 0 }) groups.Add(new Group("What the pay run reads", line));
        }

        if (sh.Mileage is { } mi)
        {
            var km = DetailMileage.Rows(mi, c, false);
            // Each km row becomes a detail row whose third value is "total" on total rows and
            // empty on the others.
            if (km is { Count: > 0 })
                groups.Add(new Group("Km", km.Select(k =>
                    new DetailRow(k.Leg, KmValue(k), k.Total ? "total" : "")).ToList()));
        }

        if (dto.Paid.Count > 0)
            groups.Add(new Group("Pay file", dto.Paid
                .Select(p => new DetailRow(p.Label, p.Value)).ToList()));

        return groups;
    }

    static string KmValue(DetailKmRow k)
    {
        // A missing or dash route shows the km alone; otherwise route "12", commute "" and km "12"
        // read "12 km route = 12".
        if (k.Route.Length == 0 || k.Route == "–") return k.Km;
        return k.Commute.Length > 0
            ? $"{k.Route} km route {k.Commute} commute = {k.Km}"
            : $"{k.Route} km route = {k.Km}";
    }

    public static async Task<(ApptPayQueryShiftDto? Pay, string? Msg)> ReadAsync(
        IRaldalioApiClient api, int recordId)
    {
        // Ids of zero or below return the message without calling the API.
        if (recordId <= 0)
            return (null, "Raise the query from a shift to see how it was paid.");
        try
        {
            var pay = await api.GetPayQueryShiftAsync(recordId);
            var problem = pay.Problem;
            // A problem reported by the server becomes the message, and the returned DTO is
            // dropped.
            return problem != null ? (null, problem) : (pay, null);
        }
        catch (Exception e)
        {
            // Any failure is returned as a message rather than thrown to the page.
            return (null, "The shift's pay could not be read: " + e.ToClause());
        }
    }
}
