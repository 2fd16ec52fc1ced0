/*
 * Renders the manager's journal queue with the web head's real registrations over a waiting API,
 * feeding it queue rows directly. The tests check the default order, oldest written first, and its
 * reversal. They also check the text copied for the open row, the open entry's previous entry and
 * return history, and that approving the checked entries leaves the opened row open.
 */
using Bunit;
using EvtaRel.UI.Manager;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Tests.UI;
using WebHead;

namespace Raldalio.Tests.UI.Manager;

// /people?tab=journals (the manager's journal queue): its order by date written, and the copy of the open row.
public class JournalQueueTests
{
    /// <summary>
    /// Written falls daysAgo days before the 14th of the month, so a larger daysAgo means written
    /// earlier; Since counts back from today, and the client id is ten times the journal id.
    /// </summary>
    private static JournalQueueRowDto Row(int id, string client, int daysAgo) => new()
    {
        JournalId = id,
        ClientId = id * 10,
        Client = client,
        Author = "Kim Tane",
        Type = "Progress",
        Goal = "Cook a meal",
        Text = $"{client} cooked dinner.",
        Since = DateTime.Today.AddDays(-daysAgo),
        Written = new DateTime(2026, 12, 14 - daysAgo),
    };

    // The web head's own registrations, over an API that answers as given.
    private static BunitContext Context(Func<string, object?> answer)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Scope validation is off so that scoped services can come from the root provider.
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(WaitingApi.With(answer));
        return ctx;
    }

    [Fact]
    public void The_queue_turns_newest_first_when_asked_and_copies_the_open_row()
    {
        // No API call answers, so the rows given are all the page has.
        using var ctx = Context(_ => null);
        var queue = new JournalReviewQueueDto { ToReview = [Row(1, "Ana", 3), Row(2, "Ben", 1), Row(3, "Cai", 2)] };

        var page = ctx.Render<JournalQueue>(p => p.Add(q => q.Queue, queue));
        string[] Names() => page.FindAll(".jr-card b").Select(b => b.TextContent).ToArray();

        // The rows are written three, two and one days back, so the oldest comes first.
        Assert.Equal(["Ana", "Cai", "Ben"], Names());
        // The search box starts empty, so no row is filtered out.
        Assert.True(string.IsNullOrEmpty(page.Find("#journal-filter-search").GetAttribute("value")));
        page.Find(".ds-copy").Click();
        // The copy joins client, written day, type, author and goal with middle dots, puts the
        // entry text on a new line, and is written through the clipboard call.
        Assert.Equal("Ana · 11 Dec 2026 · Progress · Kim Tane · Cook a meal" + Environment.NewLine + "Ana cooked dinner.",
            ctx.JSInterop.Invocations["navigator.clipboard.writeText"].Single().Arguments[0]);

        // Setting the order control to false turns the list newest first.
        page.Find("#journal-filter-order").Change(false);
        Assert.Equal(["Ben", "Cai", "Ana"], Names());
    }

    [Fact]
    public void The_open_entry_shows_the_entry_it_answers_and_what_it_was_returned_with()
    {
        var detail = new JournalReviewDetailDto
        {
            JournalId = 1, ClientId = 10, Client = "Ana", Author = "Kim Tane", Type = "Progress", Text = "Ana cooked pasta.",
            Written = new DateTime(2026, 12, 11), TimesReturned = 1,
            Thread = [new() { IsReturn = true, Round = 1, Who = "Mere", Act = "Returned", Text = "Say what she cooked." }],
            PreviousEntry = new() { JournalId = 7, Type = "Progress", Text = "Ana cooked.", Written = new DateTime(2026, 12, 9) },
        };
        // Only the detail read answers; the first row is open on render, so its detail fills the
        // page.
        using var ctx = Context(name => name == "GetJournalReviewDetailAsync" ? Task.FromResult<JournalReviewDetailDto?>(detail) : null);
        var queue = new JournalReviewQueueDto { ToReview = [Row(1, "Ana", 3)] };

        var page = ctx.Render<JournalQueue>(p => p.Add(q => q.Queue, queue));

        Assert.Contains("Ana cooked.", page.Find(".jr-prev").TextContent);
        Assert.Equal("Returned: Say what she cooked.", page.Find(".jr-entry-why[data-k=return]").TextContent);
        Assert.Contains("Say what she cooked.", page.Find(".ds-callout blockquote").TextContent);
        // The note box is named after the open journal's id, here 1.
        Assert.Equal("return-note-1", page.Find("textarea.jr-note").Id);
    }

    [Fact]
    public void Approving_the_checked_entries_leaves_the_open_one_open()
    {
        using var ctx = Context(name => name == "ApproveJournalsAsync" ? Task.FromResult(new JournalDecisionResultDto { Done = [1] }) : null);
        var queue = new JournalReviewQueueDto { ToReview = [Row(1, "Ana", 3), Row(2, "Ben", 1), Row(3, "Cai", 2)] };

        var page = ctx.Render<JournalQueue>(p => p.Add(q => q.Queue, queue));
        // Opens the second card shown, which is row 3, then ticks the first card's box for row 1,
        // which the approval reports as done.
        page.FindAll(".jr-card-b")[1].Click();
        page.FindAll(".jr-cb")[0].Change(true);
        page.FindAll("button").First(b => b.TextContent.Contains("Approve their entries")).Click();

        Assert.Equal("Cai", page.Find(".jr-card-b[aria-current=true] b").TextContent);
    }
}
