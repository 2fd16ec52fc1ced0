/*
 * Builds three manager dashboard figures: what is signed out to the caller, residents away from
 * their houses, and house certification. Each method loads its data through MeAsync with Shared,
 * or through ResHousesCentreAsync. It then filters and orders that data and returns an AreaFigure
 * with a headline number, a sentence, a warning flag, labelled counts and detail rows. Rows for
 * the most urgent items come before the general list.
 */
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Property;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    /// <summary>What is signed out to you: the things you hold, then your pool-car bookings that
    /// haven't ended yet, soonest first.</summary>
    public async Task<AreaFigure> SignedOutToMeAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        // The key carries the caller's id, so each person gets their own card key.
        var card = await Shared($"property-person-{me}", () => api.GetPropertyPersonCardAsync(me));
        // Bookings that have ended, or are in any state but booked (requested or confirmed), are left out.
        // A booking still under way stays on the list until its end time passes.
        var bookings = card.Bookings
            .Where(b => b.End >= NzClock.Now && b.State == PropertyBookingState.Booked)
            .OrderBy(b => b.Start)
            .ToList();
        // The headline number counts held things only, not bookings. The warning is raised when
        // any held row's DueTone is "error". A row's detail is its Due text if there is one;
        // otherwise it is Model and "since" plus the day, joined by " · ", with missing parts left
        // out.
        return new AreaFigure(N(card.Rows.Count),
            card.Rows.Count == 0 ? "Nothing is signed out to you." : Plural(card.Rows.Count, "thing", "things") + " signed out to you.",
            card.Rows.Any(r => r.DueTone == "error"))
        {
            Counts =
            [
                new AreaCount("held", N(card.Rows.Count), false),
                new AreaCount("bookings", N(bookings.Count), false)
            ],
            Rows =
            [
                .. card.Rows.Select(r => new AreaRow(r.Kind + " · " + r.Ident,
                    r.Due ?? string.Join(" · ", new[] { r.Model, r.Since is { } since ? "since " + Day(since) : null }.Where(x => x is not null)),
                    r.DueTone == "error")),
                .. bookings.Select(b => new AreaRow("Pool car · " + b.CarIdent, Day(b.Start) + " · " + PropertyBookingRules.Span(b), false))
            ],
            Empty = "Nothing is signed out to you."
        };
    }

    /// <summary>Residents away: how many are away from their houses now, the absences running over
    /// two weeks, and the houses with someone away.</summary>
    public async Task<AreaFigure> HousesAwayAsync(IRaldalioApiClient api)
    {
        var centre = await ResHousesCentreAsync(api);
        // This sums residents across houses, not houses with someone away.
        var away = centre.Houses.Sum(h => h.AwayNow);
        // Attention items without a Due date sort last because of DateTime.MaxValue. Ties are
        // broken by house name.
        var longAway = centre.Attention
            .Where(a => a.Kind == ResKindAbsence)
            .OrderBy(a => a.Due ?? DateTime.MaxValue)
            .ThenBy(a => a.HouseName)
            .ToList();
        var houses = centre.Houses
            .Where(h => h.AwayNow > 0)
            .OrderByDescending(h => h.AwayNow)
            .ThenBy(h => h.Name)
            .ToList();
        // "Every resident is home." is shown only when both counts are zero. The warning flag
        // depends on long absences alone, not on how many residents are away now.
        return new AreaFigure(N(away),
            away == 0 && longAway.Count == 0 ? "Every resident is home."
                : Plural(away, "resident", "residents") + " away now" + (longAway.Count > 0 ? ", " + N(longAway.Count) + " for over two weeks" : "") + ".",
            longAway.Count > 0)
        {
            // Long-absence rows come first and are flagged. The per-house rows follow, so one
            // house can appear in both groups.
            Counts =
            [
                new AreaCount("away now", N(away), false),
                new AreaCount("over two weeks", N(longAway.Count), longAway.Count > 0),
                new AreaCount("houses", N(houses.Count), false)
            ],
            Rows =
            [
                .. longAway.Select(a => new AreaRow(a.HouseName, a.Title, true)),
                .. houses.Select(h => new AreaRow(h.Name, Plural(h.AwayNow, "resident", "residents") + " away", false))
            ],
            Empty = "Every resident is home."
        };
    }

    /// <summary>House certification: certifications expired or running out in the next 60 days,
    /// then the houses with no certification on file.</summary>
    public async Task<AreaFigure> HouseCertificationAsync(IRaldalioApiClient api)
    {
        var centre = await ResHousesCentreAsync(api);
        // The window runs from already expired through today plus 60 days, inclusive.
        var soon = Today.AddDays(60);
        // A null expiry compared with <= is false, so houses with no date fall out here. Dates
        // already past stay in and sort first, earliest to latest.
        var due = centre.Houses
            .Where(h => h.CertificationExpiry <= soon)
            .OrderBy(h => h.CertificationExpiry)
            .ToList();
        // Expired is decided by the Certification status, not by the date. Every other house in
        // the window counts as due soon.
        var expired = due.Count(h => h.Certification == HouseCertificationStatus.Expired);
        var dueSoon = due.Count - expired;
        // This takes houses with no expiry date whose status is anything but NotRequired.
        var uncertified = centre.Houses
            .Where(h => !h.CertificationExpiry.HasValue && h.Certification != HouseCertificationStatus.NotRequired)
            .OrderBy(h => h.Name)
            .ToList();
        // With due houses, the sentence gives the expired and due-soon split. Without them, it
        // says whether uncertified houses remain. The ! on CertificationExpiry holds because null
        // expiries were filtered out of due.
        return new AreaFigure(N(due.Count),
            due.Count > 0 ? N(expired) + " expired, " + N(dueSoon) + " running out in 60 days."
                : uncertified.Count > 0 ? "No certification runs out in the next 60 days." : "Every house is certified for the next 60 days.",
            expired > 0)
        {
            Counts =
            [
                new AreaCount("expired", N(expired), expired > 0),
                new AreaCount("due soon", N(dueSoon), false),
                new AreaCount("not yet certified", N(uncertified.Count), false)
            ],
            Rows =
            [
                .. due.Select(h => h.Certification != HouseCertificationStatus.Expired
                    ? new AreaRow(h.Name, "Runs out " + Day(h.CertificationExpiry!.Value), false)
                    : new AreaRow(h.Name, "Expired " + Day(h.CertificationExpiry!.Value), true)),
                .. uncertified.Select(h => new AreaRow(h.Name, ResidentialCentreRules.CertificationWord(h.Certification), false))
            ],
            Empty = "Every house is certified for the next 60 days."
        };
    }
}
