/*
 * Three Blazor components for a person's profile page, each building its render tree by hand: a
 * photo avatar that can add, change or remove the photo, a contact chip with a copy glyph, and a
 * journal feed grouped by month. ProfileAvatar fetches the photo through the API client once per
 * user id and keeps it as a data URL. An upload is read fully into memory first, then sent, and on
 * success the stored photo is fetched again. ProfileClientJournal keeps one AllJournal paging
 * object and replaces it whenever the client, the revision or a freshness callback asks for a
 * fresh read. Each "Show older entries" click asks that same object for its next request.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile;

/// <summary>A person's photo. Draws the shared avatar and, for a viewer who may change it, a
/// menu to add, change or remove the photo. A photo over 15 MB is refused, and a photo the
/// server does not take leaves the photo that was there in place.</summary>
public class ProfileAvatar : ComponentBase
{
    /// <summary>
    /// The same client serves the three photo calls: fetch, upload and delete.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Parameter, EditorRequired] public int UserId { get; set; }
    [Parameter] public string? Name { get; set; }
    /// <summary>
    /// Passed unchanged to DsAvatar in both the changeable and read-only branches.
    /// </summary>
    [Parameter] public int Size { get; set; } = 34;
    [Parameter] public bool CanChange { get; set; }

    /// <summary>
    /// 15 × 1024 × 1024 = 15,728,640 bytes. It is used both for the early size check in PickedAsync
    /// and as the read limit given to OpenReadStream.
    /// </summary>
    private const long MaxBytes = 15L * 1024 * 1024;

    /// <summary>
    /// Null means no photo. Through HasPhoto it switches the button title, the aria label, the menu
    /// wording and whether Remove is offered.
    /// </summary>
    private string? _src;
    private bool _menu;
    /// <summary>
    /// While true, the "Saving" status note replaces any failure note and the Remove button is
    /// disabled.
    /// </summary>
    private bool _busy;
    private string? _failure;
    /// <summary>
    /// Starts at -1, so the first parameter set with any UserId other than -1 triggers a fetch. It
    /// is also compared after the await to drop replies for an earlier id.
    /// </summary>
    private int _loadedFor = -1;

    private bool HasPhoto => _src != null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // One wrapper holds the avatar, the menu and the note, so the status or failure note shows
        // in both the changeable and read-only branches.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pav-wrap");
        // Without CanChange only the plain avatar is drawn: no button, no menu.
        if (CanChange)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "pav-btn");
            builder.AddAttribute(5, "aria-haspopup", "true");
            builder.AddAttribute(6, "aria-expanded", _menu ? "true" : "false");
            builder.AddAttribute(7, "title", HasPhoto ? "Change or remove the photo" : "Add a photo");
            builder.AddAttribute(8, "aria-label", Name + "'s photo. " + (HasPhoto ? "Change or remove it" : "Add one"));
            // Each click flips the menu open or shut. The event callback re-renders the component
            // afterwards.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _menu = !_menu; }));
            // The same Escape handler sits on the button and on the open menu, so Escape closes
            // the menu from either.
            builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
            builder.OpenComponent<DsAvatar>(11);
            builder.AddComponentParameter(12, "Name", Name);
            builder.AddComponentParameter(13, "Size", Size);
            builder.AddComponentParameter(14, "ImageSrc", _src);
            builder.CloseComponent();
            builder.CloseElement();
            // The menu is only in the tree while _menu is true. Closing it removes the file input
            // as well.
            if (_menu)
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "pav-menu");
                builder.AddAttribute(17, "role", "menu");
                builder.AddAttribute(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
                // The label wraps the InputFile, so clicking the item's text opens the browser's
                // file picker.
                builder.OpenElement(19, "label");
                builder.AddAttribute(20, "class", "pav-item");
                builder.AddAttribute(21, "role", "menuitem");
                builder.AddContent(22, HasPhoto ? "Change photo…" : "Add a photo…");
                builder.AddMarkupContent(23, " ");
                builder.OpenComponent<InputFile>(24);
                builder.AddComponentParameter(25, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync));
                // This only narrows the picker. The server still decides, and a false upload
                // result shows the JPEG/PNG message.
                builder.AddComponentParameter(26, "accept", "image/jpeg,image/png");
                builder.AddComponentParameter(27, "aria-label", "Choose a photo of " + Name);
                builder.CloseComponent();
                builder.CloseElement();
                // Remove is offered only when a photo is showing.
                if (HasPhoto)
                {
                    builder.OpenElement(28, "button");
                    builder.AddAttribute(29, "type", "button");
                    builder.AddAttribute(30, "class", "pav-item");
                    builder.AddAttribute(31, "role", "menuitem");
                    builder.AddAttribute(32, "disabled", _busy);
                    builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAsync));
                    builder.AddContent(34, "Remove photo");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenComponent<DsAvatar>(35);
            builder.AddComponentParameter(36, "Name", Name);
            builder.AddComponentParameter(37, "Size", Size);
            builder.AddComponentParameter(38, "ImageSrc", _src);
            builder.CloseComponent();
        }
        // The busy note wins over a failure. A failure appears only once _busy has been cleared.
        if (_busy)
        {
            builder.AddMarkupContent(39, "<span class=\"pav-note\" role=\"status\">Saving the photo…</span>");
        }
        else if (_failure is { } failure)
        {
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "pav-note");
            builder.AddAttribute(42, "data-tone", "bad");
            builder.AddAttribute(43, "role", "alert");
            builder.AddContent(44, failure);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter set. The early return keeps re-renders from the parent from
    /// refetching or wiping an open menu or failure for the same person.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_loadedFor == UserId) return;
        _loadedFor = UserId;
        // Reset before the await so the previous person's photo, menu and error do not carry over
        // while the new photo is fetched.
        _src = null;
        _menu = false;
        _failure = null;
        // The id is captured before the await and checked against _loadedFor afterwards.
        var requested = _loadedFor;
        var photo = await Api.GetUserPhotoAsync(requested);
        // A reply for a person no longer shown is dropped.
        if (_loadedFor != requested) return;
        // Src gives null for a null or empty reply, so HasPhoto is false.
        _src = Src(photo);
    }

    private async Task PickedAsync(InputFileChangeEventArgs e)
    {
        // Clears an earlier failure before this attempt.
        _failure = null;
        // Checks the size the browser reports before anything is read. For example, a 16 MB file
        // gets the message, is not read, and _busy is never set.
        if (e.File.Size > MaxBytes)
        {
            _menu = false;
            _failure = "That photo is over 15 MB. Pick a smaller one.";
            return;
        }
        _busy = true;
        byte[] bytes;
        try
        {
            using var buffer = new MemoryStream();
            // Reads the whole file into memory with MaxBytes as the limit. Any read error falls to
            // the catch below.
            await using var stream = e.File.OpenReadStream(MaxBytes);
            await stream.CopyToAsync(buffer);
            bytes = buffer.ToArray();
        }
        catch (Exception ex)
        {
            // On a read failure the menu closes, busy clears and the message is shown. _src is
            // untouched, so the old photo stays.
            _menu = false;
            _busy = false;
            _failure = ex.ToUserMessage();
            return;
        }
        // The menu is closed and a render is pushed before the upload. The "Saving" note then
        // shows while the upload is awaited.
        _menu = false;
        StateHasChanged();
        try
        {
            // On success the photo is fetched back from the server instead of reusing the local
            // bytes, so _src shows what was stored.
            if (await Api.UploadUserPhotoAsync(UserId, bytes))
                _src = Src(await Api.GetUserPhotoAsync(UserId));
            else
                _failure = "The photo was not saved. Use a JPEG or PNG photo.";
        }
        catch (Exception ex)
        {
            // A thrown upload or fetch leaves _src as it was and shows the message.
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Runs on success, on a false result and on an exception alike. The re-render after
            // the callback then drops the busy note.
            _busy = false;
        }
    }

    /// <summary>
    /// Closes the menu and marks busy first. _src is cleared only when the delete returns true;
    /// otherwise the photo stays and a message shows.
    /// </summary>
    private async Task RemoveAsync()
    {
        _menu = false;
        _busy = true;
        _failure = null;
        try
        {
            if (await Api.DeleteUserPhotoAsync(UserId)) _src = null;
            else _failure = "The photo was not removed.";
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private void OnKey(KeyboardEventArgs e)
    {
        // Only Escape is handled; every other key is ignored.
        if (e.Key == "Escape") _menu = false;
    }

    /// <summary>The photo as a data URL, PNG when the bytes carry the PNG signature and JPEG
    /// otherwise.</summary>
    private static string? Src(byte[]? bytes)
    {
        // A null or zero-length reply means no photo.
        if (bytes is not { Length: > 0 }) return null;
        // Anything shorter than four bytes, or not starting with the PNG signature, is labelled
        // JPEG.
        var type = bytes.Length >= 4 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47 ? "image/png" : "image/jpeg";
        // For example, the bytes {1, 2, 3} give "data:image/jpeg;base64,AQID".
        return "data:" + type + ";base64," + Convert.ToBase64String(bytes);
    }
}

/// <summary>One part of the lead row: a piece of contact with its detail and badge, and a copy
/// button on the exact text.</summary>
public class ProfileChipView : ComponentBase
{
    /// <summary>
    /// Text is always shown and copied. Detail and Tag are optional.
    /// </summary>
    [Parameter, EditorRequired] public ProfileChip Chip { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pchip ds-copy-host");
        builder.AddContent(2, Chip.Text);
        // A null or empty Detail adds no element, and the same holds for Tag below.
        if (!string.IsNullOrEmpty(Chip.Detail))
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "pchip-d");
            builder.AddContent(5, Chip.Detail);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Chip.Tag))
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "pbadge");
            builder.AddContent(8, Chip.Tag);
            builder.CloseElement();
        }
        // The glyph copies Text alone, never the Detail or the badge.
        builder.OpenComponent<DsCopyGlyph>(9);
        builder.AddComponentParameter(10, "Value", Chip.Text);
        builder.AddComponentParameter(11, "Title", "Copy " + Chip.Text);
        builder.AddComponentParameter(12, "Size", "11px");
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/// <summary>Every journal entry of a person, newest first and grouped by month, a page at a time
/// behind "Show older entries".</summary>
public class ProfileClientJournal : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only by the Rewrite button to go to the returned-entry route.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Parameter, EditorRequired] public int ClientId { get; set; }
    /// <summary>
    /// Nullable. When it is null, ReadsOwn is false, because a lifted int comparison with null is
    /// false.
    /// </summary>
    [Parameter] public int? ViewerUserId { get; set; }

    /// <summary>The person's first name, used in the empty note and the photo captions.</summary>
    [Parameter] public string PersonFirst { get; set; } = string.Empty;

    /// <summary>Whether the viewer writes journals, which decides whether a returned entry offers
    /// a rewrite.</summary>
    [Parameter] public bool WritesJournals { get; set; }

    /// <summary>Called when the server declines a person's journal entries: the reading ends with
    /// a message that those entries are not open to the viewer, not with a failure panel.</summary>
    [Parameter] public EventCallback OnRefused { get; set; }

    /// <summary>A counter the page raises when a journal entry is saved, so the list reads again
    /// from the newest entry.</summary>
    [Parameter] public int Revision { get; set; }

    /// <summary>Ids of the long entries the viewer has opened in full.</summary>
    private readonly HashSet<int> _open = new();

    /// <summary>
    /// The registration with the cascading FreshnessTracker. It is taken once and released in
    /// Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>Every journal entry found so far, with the paging state that decides what comes
    /// next; null until the first page has been asked for.</summary>
    private ProfileJournals.AllJournal? _all;
    /// <summary>
    /// Shown as the inline error panel when nothing has been read. Once entries exist, it shows as
    /// an alert under the feed instead.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Null until the first read. Comparing it with (ClientId, Revision) means a change to either
    /// one reloads the list.
    /// </summary>
    private (int Client, int Revision)? _loadedFor;

    /// <summary>
    /// Passed to AllReviewedOnlyNote so the reviewed-only note can word itself for the person's own
    /// view.
    /// </summary>
    private bool ReadsOwn => ViewerUserId == ClientId;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pcard nfeed");
        builder.AddAttribute(2, "aria-label", "Journals");
        builder.OpenComponent<DsCardHead>(3);
        builder.AddComponentParameter(4, "Title", "Journals");
        builder.AddComponentParameter(5, "Class", "nfeed-head");
        // For example, 20 entries with More true give "20+", 20 with More false give "20", and
        // none give no count.
        builder.AddComponentParameter(6, "CountWords", _all is { Entries.Count: > 0 } counted
            ? (counted.More ? $"{counted.Entries.Count}+" : counted.Entries.Count.ToString())
            : null);
        builder.CloseComponent();
        // && binds tighter than ||. The loader shows before the first page is asked for, or while
        // the first page is in flight with nothing read.
        if (_all == null || _all.Entries.Count == 0 && _all.Busy)
        {
            builder.OpenComponent<DsStateLoading>(7);
            builder.AddComponentParameter(8, "Variant", "block");
            builder.AddComponentParameter(9, "Height", 200);
            builder.AddComponentParameter(10, "Label", "Loading the journal entries");
            builder.CloseComponent();
        }
        else if (_all.Entries.Count == 0 && _failure != null)
        {
            builder.OpenComponent<DsStateInlineError>(11);
            builder.AddComponentParameter(12, "Title", "The journal entries did not load");
            builder.AddComponentParameter(13, "Message", _failure);
            builder.CloseComponent();
        }
        else if (_all.Entries.Count == 0)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "nfeed-empty");
            builder.AddMarkupContent(16, "<span class=\"nfeed-empty-t\">No journal entry yet</span> ");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "nfeed-empty-n");
            builder.AddContent(19, ProfileJournals.AllReviewedOnlyNote(_all.ReviewedOnly, ReadsOwn)
                                   ?? "Entries staff write on " + PersonFirst + "'s goals appear here.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            var all = _all;
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "nfeed-feed");
            foreach (var month in ProfileJournals.ByMonth(all.Entries))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "nfeed-month");
                builder.AddContent(24, month.Label);
                builder.AddContent(25, " ");
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "nfeed-month-n");
                builder.AddContent(28, month.Entries.Count);
                builder.CloseElement();
                builder.CloseElement();
                foreach (var entry in month.Entries)
                {
                    // Expansion is kept by entry id in _open, so it survives re-renders and
                    // further pages.
                    var open = _open.Contains(entry.Id);
                    // The same stamp is used in the meta line and in the photo caption text.
                    var stamp = NzStamp.ToStamp(entry.Date, "d MMM yyyy");
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "nfeed-row");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "nfeed-read");
                    builder.AddAttribute(33, "data-still", "1");
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "nfeed-line");
                    builder.OpenElement(36, "span");
                    builder.AddAttribute(37, "class", "nfeed-name");
                    // An empty Against falls back to the generic title.
                    builder.AddContent(38, string.IsNullOrEmpty(entry.Against) ? "Journal entry" : entry.Against);
                    builder.CloseElement();
                    // The status badge appears only when StatusOf returns a value for this entry.
                    if (all.StatusOf(entry.Id) is { } status)
                    {
                        builder.OpenElement(39, "span");
                        builder.AddAttribute(40, "class", "nfeed-cat");
                        builder.AddContent(41, status);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(42, " ");
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "nfeed-body");
                    // A null attribute value is left out by Blazor, so an open entry loses the
                    // clamp marker.
                    builder.AddAttribute(45, "data-clamp", open ? null : "1");
                    builder.AddContent(46, ProfileFormat.Text(ProfileNoteFeed.Body(entry.Text)));
                    builder.CloseElement();
                    builder.AddMarkupContent(47, " ");
                    builder.OpenElement(48, "span");
                    builder.AddAttribute(49, "class", "nfeed-meta");
                    builder.AddContent(50, ProfileFormat.Text(entry.AuthorName));
                    builder.AddMarkupContent(51, " · ");
                    builder.AddContent(52, stamp);
                    builder.CloseElement();
                    builder.AddMarkupContent(53, " ");
                    builder.OpenComponent<JournalPhotos>(54);
                    builder.AddComponentParameter(55, "PhotoIds", entry.PhotoIds);
                    builder.AddComponentParameter(56, "About", PersonFirst + "'s journal entry of " + stamp);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(57, " ");
                    builder.OpenElement(58, "span");
                    builder.AddAttribute(59, "class", "nfeed-acts");
                    // Only entries IsLong judges long get the toggle. Its label and aria-expanded
                    // follow the same open flag as the clamp.
                    if (ProfileJournals.IsLong(entry))
                    {
                        builder.OpenElement(60, "button");
                        builder.AddAttribute(61, "type", "button");
                        builder.AddAttribute(62, "class", "nfeed-more");
                        builder.AddAttribute(63, "aria-expanded", open ? "true" : "false");
                        // The lambda captures this iteration's entry, so each button toggles its
                        // own id.
                        builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(entry.Id)));
                        builder.AddContent(65, open ? "Less" : "Read more");
                        builder.CloseElement();
                    }
                    // OffersRewrite weighs the entry, the viewer id and WritesJournals, and the
                    // button leads to that entry's returned-journal route.
                    if (all.OffersRewrite(entry.Id, ViewerUserId, WritesJournals))
                    {
                        builder.OpenElement(66, "button");
                        builder.AddAttribute(67, "type", "button");
                        builder.AddAttribute(68, "class", "nfeed-more");
                        builder.AddAttribute(69, "title", "Rewrite your returned entry with the reviewer's notes");
                        builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => Nav.NavigateTo(ToDoListRows.JournalReturnedRoute(ClientId, entry.Id))));
                        builder.AddContent(71, "Rewrite");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // A failure while entries are shown appears here, so the entries already read stay on
            // screen.
            if (_failure is { } failure)
            {
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "class", "nfeed-meta");
                builder.AddAttribute(74, "role", "alert");
                builder.AddContent(75, failure);
                builder.CloseElement();
            }
            // While a page is loading, the status text replaces the button. With More false and
            // not busy, neither is drawn.
            if (all.Busy)
            {
                builder.AddMarkupContent(76, "<span class=\"nfeed-older\" role=\"status\">Loading the journal entries…</span>");
            }
            else if (all.More)
            {
                builder.OpenElement(77, "button");
                builder.AddAttribute(78, "type", "button");
                builder.AddAttribute(79, "class", "nfeed-older");
                builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadOlderAsync));
                builder.AddContent(81, "Show older entries");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(82, " ");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "nfeed-foot");
            // The foot counts the entries read and marks whether more remain. Any reviewed-only
            // note is appended after a space.
            builder.AddContent(85, ProfileJournals.JournalFoot(all.Entries.Count, all.More));
            var note = ProfileJournals.AllReviewedOnlyNote(all.ReviewedOnly, ReadsOwn);
            if (note != null) builder.AddContent(86, " " + note);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Releases the freshness registration; if none was ever taken, it does nothing.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // ??= registers only once. When no tracker is cascaded, nothing is registered and the next
        // parameter set tries again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // The same client and revision means nothing new to read, so parent re-renders do not
        // reload.
        if (_loadedFor == (ClientId, Revision)) return;
        // Open rows belong to one person's record.
        if (_loadedFor?.Client != ClientId) _open.Clear();
        // Recorded before the await, so a parameter set arriving while the read is in flight does
        // not start a second read for the same pair.
        _loadedFor = (ClientId, Revision);
        await ReadFromNewestAsync();
    }

    /// <summary>
    /// Optional. Without it the list still reloads on a client or revision change, just not on
    /// freshness callbacks.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The tracker calls this outside a UI event, so InvokeAsync(StateHasChanged) is needed to
    /// render the new list.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await ReadFromNewestAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Drops everything read so far and reads again from the newest entry.</summary>
    private async Task ReadFromNewestAsync()
    {
        // Closing the old object makes the failure branches of any read still in flight for it
        // return early, so they cannot set _failure or call OnRefused.
        _all?.Close();
        _all = new ProfileJournals.AllJournal();
        // Starts the fresh object with its first page.
        await ReadOlderAsync();
    }

    /// <summary>Asks for the next page, if there is one, and adds it to what has been read;
    /// a viewer who is barred from the person's entries ends the reading through OnRefused.</summary>
    private async Task ReadOlderAsync()
    {
        // Kept in a local, so a read that outlives a ReadFromNewestAsync keeps working on its own
        // object rather than the new one.
        var all = _all;
        // A null request means there is nothing to ask, and the method returns without touching
        // _failure.
        var request = all?.Ask();
        if (request == null) return;
        _failure = null;
        try
        {
            var page = await Api.GetClientJournalsAsync(ClientId, request);
            // Take adds the page and reports whether to signal the freshness tracker that the list
            // is loaded.
            if (all!.Take(page))
            {
                _freshnessSource?.Loaded();
            }
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden
                                      && all!.Entries.Count == 0)
        {
            // The object is marked failed first. Once it is confirmed still current, the page is
            // told through OnRefused.
            all!.Failed();
            if (all.Closed) return;
            await OnRefused.InvokeAsync();
        }
        catch (Exception ex)
        {
            all!.Failed();
            if (all.Closed) return;
            // With nothing read the plain message shows. With entries shown it is prefixed, for
            // example "The older entries did not load. " followed by the message.
            _failure = all.Entries.Count == 0 ? ex.ToUserMessage()
                : "The older entries did not load. " + ex.ToUserMessage();
        }
    }

    private void Toggle(int id)
    {
        // Remove returns false when the id is absent and it is then added, so one call flips the
        // entry open or shut.
        if (!_open.Remove(id)) _open.Add(id);
    }
}
