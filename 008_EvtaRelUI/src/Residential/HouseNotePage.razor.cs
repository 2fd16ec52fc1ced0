using EvtaRel.UI.Shell;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// One note by itself — the page the shell's pop-out opens in its own window,
/// because a note kept open beside the table you copy from is worth the bigger window.
/// It reads the note, its position's house or site notes are fetched and the one note
/// chosen, where the list's panel reads the list already on screen; routed at its place,
/// <c>/residential/{house}/notes/{note}</c> or <c>/residential/site/{site}/notes/{note}</c>,
/// so it lands on the same note, bordered by the house tabs and the centre header, where
/// the panel it came from floated — not a room that holds a note it cannot back out of.
/// </summary>
[Layout(typeof(AppLayout))]
[Route("/residential/{HouseId:int}/notes/{NoteId:int}")]
[Route("/residential/site/{SiteId:int}/notes/{NoteId:int}")]
public partial class HouseNotePage : ComponentBase, IDisposable
{
    [Parameter] public int HouseId { get; set; }

    /// <summary>Set on the site's route — <c>/residential/site/{SiteId}/notes/{NoteId}</c>; the site's notes are
    /// kept apart from the house's and the site is reached by its own endpoint.</summary>
    [Parameter] public int? SiteId { get; set; }
    [Parameter] public int NoteId { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [Inject] private IRecordPopout Popout { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;

    /// <summary>
    /// Filled only on the site route; the header falls back to "Site" while it is null.
    /// </summary>
    private string? _siteName;

    /// <summary>
    /// A site note reads back to the site it belongs to; a house note reads the list
    /// as it did. <c>&amp;edit={id}</c> and <c>&amp;delete={id}</c> carry the user to the
    /// note's own pencil.
    /// </summary>
    private string Home => SiteId is { } site ? SitePage.NotesUrl(site) : ResidentialCentre.HouseUrl(HouseId, "notes", "House notes", true);
    private bool IsSite => SiteId is not null;
    private FreshnessSource? _freshnessSource;

    private bool _loading = true;
    private string? _failure;
    private HouseDto? _house;
    private HouseNoteDto? _note;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>Reads again when the same open page picks up a note's own edit link.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // A window not yet signed in holds no account for the note's role checks; the shell
        // is about to take it to the login page, so the note is not read out from
        // under that.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/", false, false); return; }

        // Registered once per page instance; later parameter sets reuse the same source instead of
        // piling up reload callbacks, and Dispose releases it.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // A reload clears any earlier failure, so the error panel only shows for this read.
        _failure = null;
        _loading = true;
        try
        {
            if (SiteId is { } site)
            {
                var notes = await Api.GetSiteNotesAsync(site);
                // No note with this id, or no list at all, leaves the note null and the page shows
                // its "not one you can read" state instead of failing.
                _note = notes?.Notes.FirstOrDefault(n => n.Id == NoteId);
                // A site note sits beside the position's own, so the site's name names what was read.
                _siteName = (await Api.GetHouseSiteAsync(site))?.Name;
            }
            else
            {
                var notes = await Api.GetHouseNotesAsync(HouseId);
                // A house's note list can also carry site notes; only one with no SiteId belongs
                // on the house route, so a site note id typed here reads as not found.
                _note = notes?.Notes.FirstOrDefault(n => n.Id == NoteId && !n.SiteId.HasValue);
                _house = await Api.GetHouseAsync(HouseId);
            }
            // Marked loaded only after both reads finish; a throw skips this, so the tracker still
            // counts the data as stale.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _loading = false; }
    }

    private void Back() => Nav.NavigateTo(Home);
    /// <summary>
    /// Home already carries a query string, which is why the id is added with an ampersand and not
    /// a question mark.
    /// </summary>
    private void Edit() => Nav.NavigateTo($"{Home}&edit={NoteId}");
    private void Delete() => Nav.NavigateTo($"{Home}&delete={NoteId}");
}
