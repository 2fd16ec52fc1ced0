using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The notes, and who has read what, for a house and for a site.
///
/// <para>On the centre the pane holds the site's notes. On a house it holds
/// the house's notes, with the site's own among them under a Site chip;
/// those are changed on the site's page. The incidents pane lists the
/// reports about current residents and opens one in place.</para>
/// </summary>
public partial class HouseNotesPane : ComponentBase
{
    [Parameter] public HouseDto? House { get; set; }

    /// <summary>The site's notes, or the site rollup that carries them.</summary>
    [Parameter] public SiteDto? Site { get; set; }

    /// <summary>Incidents, Read by, or else the notes.</summary>
    [Parameter] public string? Pane { get; set; }

    /// <summary>The notes feed: the site's on the centre, the house's on a house.</summary>
    [Parameter] public HouseNotesDto? Notes { get; set; }

    /// <summary>The house's incidents page, reports about its current residents.</summary>
    [Parameter] public List<HouseIncidentDto>? Incidents { get; set; }

    /// <summary>The house's briefing, which carries its read-by list and whether its look-back may be changed.</summary>
    [Parameter] public HouseBriefingDto? Briefing { get; set; }

    /// <summary>Editing or deleting a note, and picking the briefing's look-back; the pane never changes notes itself.</summary>
    [Parameter] public EventCallback<(string Flow, int? Id)> OnFlow { get; set; }

    /// <summary>
    /// A query that is empty after trimming matches every note.
    /// </summary>
    private string _query = "";
    /// <summary>
    /// The category is held as the id's text so it matches the select's option values; empty means
    /// every category.
    /// </summary>
    private string _category = "";

    /// <summary>
    /// The incident report open in the pane, read in full without leaving
    /// the card.
    /// </summary>
    private int? _openForm;

    /// <summary>
    /// The pane last shown, by house and pane. Changing either returns the
    /// drill to the list, since the records have changed.
    /// </summary>
    private string? _paneShown;

    protected override void OnParametersSet()
    {
        // The key joins house id and pane, so moving to another house or pane clears the open
        // report, while a parameter refresh on the same house and pane keeps it open.
        var shown = $"{House?.Id}:{Pane}";
        if (shown != _paneShown) _openForm = null;
        _paneShown = shown;
    }

    /// <summary>
    /// The read-by row whose list the pane shows, by id rather than by
    /// object so a refreshed briefing still marks it, and falls back to the
    /// first when the one chosen has gone.
    /// </summary>
    private int? _picked;

    // ---------------------------------------------------------- notes body

    /// <summary>All the notes that match the search, before a category is chosen.</summary>
    private List<HouseNoteDto> _bySearch =>
        Notes is null ? [] : Notes.Notes
            .Where(n => _query.Trim().Length == 0
                || (n.Title + " " + n.Body + " " + n.AuthorName + " " + n.Category)
                    .Contains(_query.Trim(), StringComparison.OrdinalIgnoreCase))
            .ToList();

    /// <summary>The search, then the category. Newest first.</summary>
    private List<HouseNoteDto> _shown =>
        _bySearch
            .Where(n => _category.Length == 0 || n.CategoryId.ToString() == _category)
            .OrderByDescending(n => n.WrittenAt)
            .ToList();

    /// <summary>
    /// On the centre, read-by comes with the site's notes feed; on a house, it comes from the
    /// briefing. The Read by pane's loading check follows the same split.
    /// </summary>
    private List<ReadByItemDto> ReadBy => Site is not null
        ? Notes?.ReadBy ?? []
        : Briefing?.ReadBy ?? [];

    /// <summary>The row whose list is shown: the one chosen, else the first.</summary>
    private ReadByItemDto? Picked => ReadBy.FirstOrDefault(r => r.ItemId == _picked)
        ?? ReadBy.FirstOrDefault();

    /// <summary>Whether the lists are showing only some of their notes.</summary>
    private bool Narrowed => Notes is not null && _shown.Count != Notes.Notes.Count;

    private string Footer
    {
        get
        {
            // Footer is only rendered in the notes branch, after Notes is known to be non-null,
            // which is what the null-forgiving operators rely on.
            var count = Narrowed ? $"{_shown.Count} of {Notes!.Notes.Count}" : $"{Notes!.Notes.Count}";
            var category = _category.Length > 0 ? ", " + Notes!.Categories.FirstOrDefault(c => c.Id.ToString() == _category)?.Name + " only" : "";
            var searched = _query.Trim().Length > 0 ? $", matching “{_query.Trim()}”" : "";
            return $"{count} {(Notes!.Notes.Count == 1 ? "note" : "notes")}"
                + (Site is null ? " at this house and its site" : " for the whole site")
                + $", newest first{category}{searched}.";
        }
    }

    /// <summary>
    /// The route that opens one note: the house's, for a house note, the
    /// site's, for a note of the whole site.
    /// </summary>
    public static string NoteRoute(int houseId, int noteId) => $"/residential/{houseId}/notes/{noteId}";

    public static string SiteNoteRoute(int siteId, int noteId) => $"/residential/site/{siteId}/notes/{noteId}";

    /// <summary>
    /// Opens one note. Shift-click, and the pop-out button, give the note
    /// its own window where one can be opened.
    /// </summary>
    private void OpenNote(HouseNoteDto n, bool popOut)
    {
        // A note carrying a SiteId opens on the site's route even when shown on a house, since
        // those notes belong to the site; only house notes need House, which is null on the
        // centre.
        var route = n.SiteId is int site
            ? SiteNoteRoute(site, n.Id)
            : NoteRoute(House!.Id, n.Id);
        // Popping out is only tried where the popout service allows it; otherwise, shift-click
        // falls back to opening the note in this window.
        if (popOut && Popout.CanPopOut)
        {
            Popout.OpenPage(route, n.Title + " · " + (n.SiteName ?? House?.Name));
            return;
        }
        Nav.NavigateTo(route);
    }

    /// <summary>
    /// Notes are grouped by month in New Zealand time, so a note written late on the last UTC day
    /// of a month may fall in the next month.
    /// </summary>
    private static string Month(DateTime utc) => NzClock.FromUtc(utc).ToString("MMMM yyyy", ResidentialCentreRules.Nz);
    /// <summary>
    /// The time is shown in New Zealand time, in a form like "5 Mar 2024 9:07am". The designators
    /// are lowercased after formatting, which assumes the culture writes them as AM and PM.
    /// </summary>
    private static string At(DateTime utc) => NzClock.FromUtc(utc).ToString("d MMM yyyy h:mmtt", ResidentialCentreRules.Nz).Replace("AM", "am").Replace("PM", "pm");

    // ------------------------------------------------------------- grid

    [Inject] private IRecordPopout Popout { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    private static RenderFragment Two(string top, string sub, string? tone = null) => ResidentialCentre.Two(top, sub, tone);

    /// <summary>
    /// Gives a text key that sorts in time order, such as "2024-03-05 09:07", with the invariant
    /// culture so digits and separators never vary. A missing date gives "", which sorts before
    /// every date.
    /// </summary>
    private static string Sortable(DateTime? d) => d?.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) ?? "";

    private IReadOnlyList<GridColumn<HouseIncidentDto>> _incidentColumns => [
        new()
        {
            Key = "at", Label = "When", Width = "minmax(130px,0.6fr)", Noun = "date", Groupable = false,
            Value = r => r.At is { } at ? ResidentialCentreRules.Day(at) : "",
            SortValue = r => Sortable(r.At), SortLabels = ("oldest first", "newest first"),
            Render = r => Two(r.At is { } at ? ResidentialCentreRules.Day(at) : "Not recorded", r.Reference),
        },
        new() { Key = "resident", Label = "Resident", Filter = true, FilterSection = "Who", Value = r => r.Resident, Width = "minmax(150px,0.9fr)", Groupable = true, Noun = "resident" },
        new() { Key = "type", Label = "Type", Filter = true, FilterSection = "What", Value = r => r.Type, Width = "minmax(140px,0.8fr)", Groupable = true, Noun = "type" },
        new() { Key = "level", Label = "Level", Filter = true, FilterSection = "Status", Value = r => r.Level ?? "Not graded", Width = "minmax(100px,0.5fr)", Groupable = true, Noun = "level" },
        new() { Key = "status", Label = "Status", Filter = true, FilterSection = "Status", Value = r => r.Status, Render = r => Two(r.Status, null, r.Open ? "warn" : null), Width = "minmax(170px,1fr)", Noun = "status" },
        new() { Key = "by", Label = "Reported by", Tone = "muted", FilterKind = GridFilterKind.Picker, FilterSection = "Who", Value = r => r.ReportedBy, Width = "minmax(130px,0.7fr)", Noun = "reporter" },
        GridColumn<HouseIncidentDto>.RecordId(r => r.FormId),
    ];

    /// <summary>
    /// Lets an open report move to another report in place; changing house or pane still closes it.
    /// </summary>
    private void OpenForm(int id) => _openForm = id;
}
