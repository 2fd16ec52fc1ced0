namespace EvtaRel.UI.Platform;

using Raldalio.Application.DTOs.Management;

/// <summary>
/// Wording and ordering for the page that shows the UI's own signals: clicks that did nothing, repeated clicks,
/// errors shown, held-back presses, records undone straight away, going back and forth, searches, and controls
/// nobody pressed.
/// </summary>
public static class FrictionRules
{
    /// <summary>The view that lists screens.</summary>
    public const string ScreensView = "screens";

    /// <summary>The view that lists controls nobody pressed.</summary>
    public const string UnusedView = "unused";

    /// <summary>The page's explanation of the controls nobody pressed.</summary>
    public const string UnusedNote =
        "Every control a screen showed in the window that nobody pressed on any screen. A control pressed on one screen counts as used on every screen it shows on, so the rail's buttons are only here when nobody used them anywhere. Rows, list entries and picker options are not listed: they are the data, not the screen's features.";

    /// <summary>What the page says when the server's signal tables are not there yet.</summary>
    public const string NotReady =
        "The ui_signals tables are not on this database yet, or not in the shape this server reads. Run scripts/pending/phone-audits-01.sql and scripts/pending/ui-signals-01.sql; until then the apps keep their counts and send them once they are there.";

    /// <summary>The kind given to a control nobody pressed.</summary>
    public const string UnusedKind = "unused";

    /// <summary>What one reading covers, in one line: screens, days, sends and which app.</summary>
    public static string CountLine(UiSignalReading reading, string app = "desktop")
    {
        // Each count reads "one" at 1 and a formatted number otherwise, for example "12 screens,
        // the last 7 days, from 3 sends".
        var screens = reading.Screens.Count == 1 ? "One screen" : $"{reading.Screens.Count:N0} screens";
        var batches = reading.Batches == 1 ? "one send" : $"{reading.Batches:N0} sends";
        var days = reading.Days == 1 ? "the last day" : $"the last {reading.Days} days";

        return $"{screens}, {days}, from {batches} · {SpeedRules.AppScope(app)}";
    }

    /// <summary>The page's explanation of what each kind means, with when the newest send arrived.</summary>
    public static string Note(UiSignalReading reading)
    {
        var note = "A click that did nothing is a click on a button, a link or anything drawn to look pressable (or on a label) where nothing on the page changed within a second. A repeat is three or more clicks on one thing within a second. Errors are the messages shown on the page and the refusals Raldalio gave. Held back is a press of Check in or Check out on the phone that did not go because something was not answered, with what was missing. Undone is a record added then deleted, or saved then saved again, within two minutes on the same screen. A back and forth is going to another screen and back twice within three minutes. A search found nothing when its list showed nothing, and had nothing picked when no row or result was opened from it. Controls are described by what they say and where they sit, with numbers and names taken out, so a control inside a list's rows reads as a row. Each computer counts these per screen and sends them with its screen loads, so the newest are not here until their computer sends.";

        if (reading.NewestUtc is { } newest)
        {
            // The send time is given because each computer sends its counts later, so recent
            // activity may not be here yet.
            note += $" The newest send here is from {ServerRules.Nz(newest, "d MMM HH:mm")}.";
        }

        return note;
    }

    /// <summary>A kind's label.</summary>
    public static string KindLabel(string kind) => kind switch
    {
        "dead" => "Click that did nothing",
        "repeat" => "Repeated clicks",
        "error" => "Error shown",
        "held" => "Held back",
        "undone" => "Undone straight away",
        "pair" => "Back and forth with",
        "search" => "Search",
        UnusedKind => "Never pressed",
        _ => kind,
    };

    /// <summary>The kinds' order on a screen's row. Held back ranks with errors.</summary>
    public static int KindOrder(string kind) => kind switch
    {
        "dead" => 0,
        "repeat" => 1,
        "held" or "error" => 2,
        "undone" => 3,
        "search" => 4,
        "pair" => 5,
        UnusedKind => 6,
        _ => 7,
    };

    /// <summary>One screen, for the opened card: its recorded lines, then the controls nobody pressed on it.</summary>
    public static IReadOnlyList<UiSignalItemRow> Detail(UiSignalScreenRow row)
    {
        var all = new List<UiSignalItemRow>();
        all.AddRange(row.Items);
        // Unpressed controls become lines with zero counts, placed after the recorded lines so the
        // card lists what happened first.
        all.AddRange(row.UnusedControls.Select(c => new UiSignalItemRow(UnusedKind, c, null, 0, 0, 0)));

        return all;
    }

    /// <summary>The count the page shows beside each line: none for a control nobody pressed, searches counted as
    /// searches, otherwise how many times it happened.</summary>
    public static string CountText(UiSignalItemRow item) => item.Kind switch
    {
        UnusedKind => "none",
        "search" => item.Hits == 1 ? "1 search" : $"{item.Hits:N0} searches",
        _ => item.Hits.ToString("N0"),
    };

    /// <summary>What is said under a line, by kind.</summary>
    public static string DetailText(UiSignalItemRow item) => item.Kind switch
    {
        "search" => $"{item.Empty:N0} found nothing, {item.Unpicked:N0} nothing picked",
        "error" => item.Detail is { Length: > 0 } under
            ? (under == "server" ? "refused by Raldalio" : "under " + under)
            : item.Detail,
        "dead" when item.Detail == "text" => "a label or heading",
        "dead" when item.Detail == "disabled" => "while it was turned off",
        "dead" when item.Detail == "chosen" => "already the one chosen",
        _ => item.Detail,
    };

    /// <summary>The screen's searches: how many found nothing and how many had nothing picked, or none.</summary>
    public static string SearchesLine(UiSignalScreenRow row) =>
        row.Searches == 0 ? "none" : $"{row.EmptySearches:N0} found nothing, {row.UnpickedSearches:N0} nothing picked";

    /// <summary>How often the screen was opened, and how often something on it was pressed.</summary>
    public static string OpensLine(UiSignalScreenRow row) =>
        (row.Visits == 1 ? "1 open" : $"{row.Visits:N0} opens") + ", " + (row.Presses == 1 ? "1 press" : $"{row.Presses:N0} presses");

    /// <summary>The one line most worth saying about a screen: its most frequent item, counting a search only when
    /// it failed, or "Nothing stands out".</summary>
    public static string Worst(UiSignalScreenRow row) => row.Items
        .Where(i => i.Kind != "search" || i.Empty + i.Unpicked > 0)
        .OrderByDescending(i => i.Hits).ThenBy(i => KindOrder(i.Kind))
        .Select(i => $"{KindLabel(i.Kind)}: {i.Item}")
        .FirstOrDefault() ?? "Nothing stands out";
}
