using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.Platform;

public partial class FaultWritesPane
{
    /// <summary>What the head says under its title, decided by how many days of history there are to count with.</summary>
    private string HeadNote => _reading switch
    {
        null => "Reading…",
        { DaysOfHistory: < 2 } => "Counting since today · rows a day needs two daily counts",
        { DaysOfHistory: < 7 } r => $"Averaged over the {r.DaysOfHistory} days counted so far · rows held are InnoDB estimates",
        _ => "Averaged over the last 7 days · rows held are InnoDB estimates",
    };

    /// <summary>What the strip counts — one bar a day, so height is the whole reading.</summary>
    private string StripNote => _reading is { Daily: { Count: > 0 } days }
        ? $"Last {days.Count} day{(days.Count == 1 ? "" : "s")} counted · every table · 0 – {days.Max(d => d.Rows):N0}"
        : "Nothing counted yet — the strip fills one day at a time, up to 90";

    /// <summary>What the strip is, for the reader who needs it; the days it spans are the axis under it.</summary>
    private string StripLabel => _reading is { Daily: { Count: > 0 } days }
        ? $"Rows written a day over the last {days.Count} days counted, most {days.Max(d => d.Rows):N0}."
        : "No daily counts yet.";

    /// <summary>What the grid below is about, under its heading.</summary>
    private string GrainNote => _reading is { } r
        ? _sites
            ? $"{r.Sites.Count:N0} routes on this API that write"
            : $"{r.Tables.Count:N0} of {r.TableCount:N0} tables" + (r.RowsPerDay is { } rows ? $" · {rows:N0} rows a day" : "")
        : string.Empty;

    /// <summary>
    /// Shared by first load, the tracker's refresh and Try again, so every path resets the error
    /// and the loading state the same way.
    /// </summary>
    private async Task LoadAsync()
    {
        // Cleared first so a successful retry leaves the failure card. A failed load keeps the
        // previous reading.
        _error = null;
        try
        {
            _reading = await Api.GetWritesReadingAsync();
            // The tracker is told of success only, so a failed load does not count as fresh.
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A 404 here is taken to mean the API lacks this endpoint, and gets its own message.
            _error = "The server could not answer — it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _error = "What this organisation writes could not be read. " + ex.ToUserMessage();
        }
        finally
        {
            // Cleared on failure too, so the grid never keeps spinning behind the error card.
            _loading = null;
        }
    }
}
