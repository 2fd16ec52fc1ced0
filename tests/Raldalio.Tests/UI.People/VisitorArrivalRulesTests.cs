/*
 * Checks VisitorArrivalRules.ToPop, which picks out of the notification feed the visitor arrivals
 * still to pop up.
 */
using EvtaRel.UI.Visitors;
using Raldalio.Application.DTOs.Notifications;

namespace Raldalio.Tests.UI.People;

public class VisitorArrivalRulesTests
{
    private static NotificationFeedItemDto Item(long id, string? route, int minute, bool read = false) =>
        new() { Id = id, Route = route, CreatedAt = new DateTime(2026, 1, 1, 9, minute, 0), IsRead = read };

    [Fact]
    public void ToPop_keeps_unread_unheard_arrivals_once_each_oldest_first()
    {
        var feed = new[]
        {
            Item(1, "/visitors/arrived/7", 5),
            Item(2, "/visitors/arrived/8", 1),
            Item(1, "/visitors/arrived/7", 5),
            Item(3, "/mail/4", 0),
            Item(4, "/visitors/arrived/9", 2, read: true),
            Item(5, "/visitors/arrived/10", 3),
        };

        // Item 3 has no arrival route, 4 is read, 5 is in the heard set, and 1 appears twice. That
        // leaves 1 and 2, ordered by time, so 2 (9:01) comes before 1 (9:05).
        var pop = VisitorArrivalRules.ToPop(feed, new HashSet<long> { 5 });

        Assert.Equal([2L, 1L], pop.Select(i => i.Id));
    }
}
