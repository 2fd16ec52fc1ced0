using EvtaRel.UI.Property;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Client.Property;

namespace EvtaRel.UI.Manager;

/// <summary>The <see cref="AreaFigure"/> read behind the area cards. Each reads the property
/// index and turns it into a headline figure, a few counts and the rows under them.</summary>
public sealed partial class AreaCardReads
{
    /* ── Area · Transport — the pool cars ──────────────────────────────────────────────── */

    /// <summary>The read behind the Transport card: the pool cars free today against the fleet,
    /// the state the booked ones are in, and the bookings not brought back.</summary>
    public async Task<AreaFigure> VehiclesAsync(IRaldalioApiClient api)
    {
        var index = await PropertyAsync(api);
        // The cache key carries the date, so reads on the same day share one fetch and the next
        // day fetches again. The by-date list may hold bookings that are not on today, so it is
        // filtered below.
        var all = await Shared($"bookings-{Today:yyyyMMdd}", () =>
                api.GetPropertyBookingsAsync(Today, Today.AddDays(1)));
        var bookings = all
            .Where(b => PropertyBookingRules.OnDay(b, Today))
            .OrderBy(b => b.Start)
            .ToList();
        // Only Booked and Out bookings hold a car. A car whose booking is Returned counts as
        // free again.
        var live = bookings.Where(b => b.State is PropertyBookingState.Booked or PropertyBookingState.Out).ToList();

        var fleet = index.Live.Where(index.IsPoolCar).ToList();
        // A car is free if no live booking names it. With a fleet of 5 and three live bookings on
        // two cars, 3 are free.
        var free = fleet.Count(i => !live.Any(b => b.CarItemId == i.Id));
        // This counts across every fetched booking, not only today's, so a car not brought back
        // still raises the card's flag and its count.
        var notBackCount = all.Count(b => b.NotBroughtBack);
        return new AreaFigure(N(free), Plural(free, "pool car", "pool cars") + " free today, of " + N(fleet.Count) + ".", notBackCount > 0)
        {
            Counts =
            [
                new("free", N(free)),
                new("booked", N(live.Count(b => b.State == PropertyBookingState.Booked))),
                new("out", N(live.Count(b => b.State == PropertyBookingState.Out))),
                .. notBackCount > 0 ? new[] { new AreaCount("not brought back", N(notBackCount), true) } : [],
            ],
            Rows = bookings.Where(b => !b.NotBroughtBack)
                .Select(b => new AreaRow($"{b.CarIdent} · {b.BookedBy}",
                    PropertyBookingRules.Span(b) + " · " + (b.NotBroughtBack ? "not brought back"
                        : b.State switch { PropertyBookingState.Out => "out",
                                           PropertyBookingState.Returned => "back",
                                           _ => "booked" }),
                    b.NotBroughtBack))
                .ToList(),
            Empty = "No pool car is booked today.",
        };
    }

    /* ── Area · Facilities — what needs attention ──────────────────────────────────────── */

    /// <summary>The <see cref="AreaFigure"/> behind a needs-attention card: the items of the
    /// centre's attention list, or only the vehicles with a date due or lapsed when
    /// <paramref name="fleet"/> is set.</summary>
    public async Task<AreaFigure> FacilitiesAsync(IRaldalioApiClient api, bool fleet)
    {
        var index = await PropertyAsync(api);
        var items = index.Centre.Attention.Where(a => !fleet || a.Group == "Vehicle dates").OrderBy(a => a.Order).ToList();
        // The headline counts distinct items, because one item can carry several entries. A
        // vehicle with both WoF and registration lapsed counts once here but adds to both the
        // lapsed and due-soon counts below.
        var count = items.Select(a => a.ItemId).Distinct().Count();
        return new AreaFigure(N(count),
                count == 0 ? fleet ? "Every vehicle's WoF, registration and service is in date." : "Nothing needs attention."
                           : fleet ? Plural(count, "vehicle", "vehicles") + " with a date due or lapsed."
                                   : Plural(count, "item", "items") + " needing attention.",
                items.Any(a => a.Tone == "error"))
            {
                Counts = fleet
                    ? new List<AreaCount>
                      {
                          new("lapsed", N(items.Count(a => a.Tone == "error")), items.Any(a => a.Tone == "error")),
                          new("due soon", N(items.Count(a => a.Tone != "error"))),
                      }
                    : items.GroupBy(a => a.Group).OrderByDescending(g => g.Count()).Take(3)
                        .Select(g => new AreaCount(g.Key.ToLowerInvariant(), N(g.Count()))).ToList(),
                Rows = items.Select(new AttentionScope { fleet = fleet, index = index }.Row).ToList(),
                Empty = fleet ? "Every vehicle's dates are in order." : "Nothing needs attention.",
            };
    }

    /* ── Area · Stock — what is out on the floor, or in the store ──────────────────────── */

    /// <summary>The read behind the Stock card: the items in <paramref name="status"/>, grouped by
    /// kind. Items issued out are listed one by one, those in transit last, the longest out first.</summary>
    public async Task<AreaFigure> StockAsync(IRaldalioApiClient api, PropertyStatus status)
    {
        var index = await PropertyAsync(api);
        // Only live items are read. The same list gives the headline, the counts and the rows.
        var out_ = index.Live.Where(i => i.Status == status).ToList();
        // Kinds are ordered largest first, so the first three are the ones the headline names.
        // When there are more than three kinds, the headline ends with "and more".
        var kinds = out_.GroupBy(index.KindName).OrderByDescending(g => g.Count()).ToList();
        var issued = status == PropertyStatus.Out;
        // Offices are counted across all the items in this status, not per kind. Every kind row
        // shows this same total.
        var offices = out_.Select(i => i.OfficeId).Distinct().Count();
        return new AreaFigure(N(out_.Count), out_.Count == 0 ? issued ? "Nothing is issued out." : "The store is empty."
                : string.Join(", ", kinds.Take(3).Select(g => N(g.Count()) + " " + g.Key.ToLowerInvariant()))
                  + (kinds.Count > 3 ? ", and more." : "."),
                false)
        {
            // In the issued rows, false sorts before true, so items in transit come last. An item
            // with no Since date sorts after every dated one, because it stands in as
            // DateTime.MaxValue.
            Counts = kinds.Take(3)
                .Select(g => new AreaCount(g.Key.ToLowerInvariant(), N(g.Count())))
                .ToList(),
            Rows = issued ? out_.OrderBy(i => index.IsInTransit(i)).ThenBy(i => i.Since ?? DateTime.MaxValue)
                    .Select(i => new AreaRow((index.IsInTransit(i) ? "Transit · " : "") + i.Ident,
                        (i.IdentLong is { Length: > 0 } b ? b + " · " : "")
                        + (index.IsInTransit(i) ? index.KindName(i) :
                           i.Since is { } since ? $"out {since:yyyy-MM-dd HH:mm} · {index.KindName(i)}"
                                                : index.KindName(i))))
                    .ToList()
                : kinds
                    .Select(g => new AreaRow(N(g.Count()) + " " + g.Key.ToLowerInvariant(),
                        offices + " " + (offices == 1 ? "office" : "offices")))
                    .ToList(),
            Empty = issued ? "Nothing is issued out." : "The store is empty.",
        };
    }
}
