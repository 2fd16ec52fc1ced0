using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.AppFeedback;

/// <summary>The "how it runs" facts on a problem report, in their own unit so they can be tested on their own.</summary>
public static class FeedbackFacts
{
    public const int MaxWords = 4_000;

    /// <summary>The route without its fragment and query, keeping only the tab the query names.</summary>
    public static string RouteOf(string? relativeUri)
    {
        if (string.IsNullOrWhiteSpace(relativeUri))
        {
            return "/";
        }

        var route = relativeUri.Trim();

        var anchor = route.IndexOf('#');
        if (anchor >= 0)
        {
            route = route[..anchor];
        }

        var query = route.IndexOf('?');

        // The path always starts with exactly one slash: "shifts?x=1" gives "/shifts".
        var path = "/" + (query < 0 ? route : route[..query]).TrimStart('/');

        if (query < 0)
        {
            return path;
        }

        // Only the first "tab" pair that has a value is kept, matched without regard to case;
        // "?a=1&TAB=rota&tab=x" gives "?tab=rota". Pairs without "=" are skipped.
        var tab = route[(query + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2))
            .FirstOrDefault(pair => pair[0].Equals("tab", StringComparison.OrdinalIgnoreCase) && pair.Length == 2);

        return tab is null ? path : $"{path}?tab={tab[1]}";
    }

    /// <summary>What the window was holding when the feedback was typed, in the order a report is read in.</summary>
    public static List<FeedbackFact> From(PageFacts? page, bool poppedOut, Services.Connectivity.ConnectionStatus connection, Services.Connectivity.ConnectionSide side, string? position, string? viewingAs, string? openRecords = null)
    {
        var facts = new List<FeedbackFact>();

        // Without page measurements, only the popped-out state can still be reported.
        if (page is not null)
        {
            facts.Add(new("Window", $"{page.Width} × {page.Height} at {Percent(page.Scale)}{(poppedOut ? ", popped out" : "")}"));

            // The screen the window sits on, where the page could measure it.
            if (page.ScreenWidth > 0 && page.ScreenHeight > 0)
            {
                facts.Add(new("Screen", $"{page.ScreenWidth} × {page.ScreenHeight}"));
            }

            var look = Look(page);

            if (look.Length > 0)
            {
                facts.Add(new("Look", look));
            }

            if (page.TextSize.Length > 0)
            {
                facts.Add(new("Text size", page.TextSize));
            }
        }
        else if (poppedOut)
        {
            facts.Add(new("Window", "popped out"));
        }

        // Connection is always reported; which side failed is named only when Raldalio cannot be
        // reached.
        facts.Add(new("Connection", connection switch
        {
            Services.Connectivity.ConnectionStatus.Online => "Raldalio answers",
            Services.Connectivity.ConnectionStatus.Slow => "Raldalio is slow to answer",
            _ => $"Raldalio cannot be reached ({side})",
        }));

        if (!string.IsNullOrWhiteSpace(position))
        {
            facts.Add(new("Position", position.Trim()));
        }

        if (!string.IsNullOrWhiteSpace(viewingAs))
        {
            facts.Add(new("Viewing as", viewingAs.Trim()));
        }

        if (!string.IsNullOrWhiteSpace(openRecords))
        {
            facts.Add(new("Open records", openRecords.Trim()));
        }

        return facts;
    }

    /// <summary>Theme, accent and typeface in one fact, leaving out the ones not set.</summary>
    private static string Look(PageFacts page) => string.Join(" · ", new[] { page.Theme, page.Accent, page.Typeface }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>Zoom as a percentage, with 100% where the page gave no scale.</summary>
    private static string Percent(double scale) => (scale <= 0 ? 100 : Math.Round(scale * 100)).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + "%";
}
