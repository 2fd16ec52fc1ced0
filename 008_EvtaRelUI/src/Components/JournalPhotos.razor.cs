/*
 * Shows a journal entry's photos as a row of thumbnail buttons, or as one button naming the count,
 * and opens a modal dialog with one photo, Previous and Next buttons and a caption. Photos are
 * fetched one at a time through the API client and kept in _loaded. Ids that came back empty or
 * with an unexpected error go into _failed and are not asked for again. Connection failures and
 * timeouts go into _unreached and are retried the next time that photo is loaded. In strip mode
 * every id is loaded when the parameters are set; otherwise a photo is loaded only when it is
 * opened or paged to.
 */
using Raldalio.Client;
using Raldalio.Application.DTOs.Plan;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Physical = Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// A journal entry's photos: a strip of thumbnails, or a link with the
/// count of them, and a full-screen view of one that pages through the
/// rest. The pictures are loaded by id when they are needed.
/// </summary>
public class JournalPhotos : ComponentBase
{
    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// _open is an index into this list, so the list's order is the paging order.
    /// </summary>
    [Parameter]
    public IReadOnlyList<int> PhotoIds { get; set; } = Array.Empty<int>();

    [Parameter]
    public string About { get; set; } = "this journal entry";

    /// <summary>
    /// Show the thumbnails in the line instead of a link with the count.
    /// </summary>
    [Parameter]
    public bool Strip { get; set; }

    /// <summary>
    /// Photos already fetched, by id; an id found here is never fetched again.
    /// </summary>
    private readonly Dictionary<int, JournalPhotoDto> _loaded = new();
    /// <summary>
    /// Ids that came back null or threw an unexpected error. LoadAsync skips them for good, so they
    /// keep showing as not available.
    /// </summary>
    private readonly HashSet<int> _failed = new();

    /// <summary>
    /// Could not be reached rather than not there: the service was not
    /// reachable or took too long. Opening the photo again tries again.
    /// </summary>
    private readonly HashSet<int> _unreached = new();

    /// <summary>
    /// Which one is open, if one is. A full-screen view of it, paged in
    /// one direction or the other and closed with the close button or
    /// Escape.
    /// </summary>
    private int? _open;
    /// <summary>
    /// Captured from the close button while the dialog is drawn, so that OnAfterRenderAsync has
    /// something to focus.
    /// </summary>
    private ElementReference _closeRef;
    /// <summary>
    /// Set only by OpenAsync, so focus moves once when a photo opens and is not pulled back each
    /// time the user pages.
    /// </summary>
    private bool _focus;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (PhotoIds.Count > 0)
        {
            if (Strip)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "jph-strip");
                builder.AddAttribute(2, "role", "list");
                // The label is the count words followed by the owner, e.g. Count(3) + " on this
                // journal entry".
                builder.AddAttribute(3, "aria-label", JournalPhotoWords.Count(PhotoIds.Count) + " on " + About);
                for (var i = 0; i < PhotoIds.Count; i++)
                {
                    // A copy of i, so that each click handler keeps its own index rather than the
                    // loop's last value.
                    var at = i;
                    var thumb = _loaded.GetValueOrDefault(PhotoIds[at]);
                    builder.OpenElement(4, "button");
                    builder.AddAttribute(5, "type", "button");
                    builder.AddAttribute(6, "class", "jph-thumb");
                    builder.AddAttribute(7, "role", "listitem");
                    builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<Physical.MouseEventArgs>(this, () => OpenAsync(at)));
                    builder.AddAttribute(9, "aria-label", $"Open photo {at + 1} of {PhotoIds.Count} on {About}");
                    if (thumb != null)
                    {
                        builder.OpenElement(10, "img");
                        builder.AddAttribute(11, "src", Src(thumb));
                        // The alt is left without text because the button's aria-label already
                        // names the photo.
                        builder.AddAttribute(12, "alt");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(13, "span");
                        builder.AddAttribute(14, "class", "jph-wait");
                        // Failed is checked before unreached and unreached before loading, so an
                        // id that is in neither set reads "Loading…".
                        builder.AddContent(15, _failed.Contains(PhotoIds[at])
                            ? "Not available"
                            : _unreached.Contains(PhotoIds[at]) ? "Could not be reached" : "Loading…");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "class", "jph-link");
                // The link always opens the first photo. Without the strip, nothing is loaded
                // until it is clicked.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<Physical.MouseEventArgs>(this, () => OpenAsync(0)));
                builder.AddAttribute(20, "aria-label", JournalPhotoWords.Count(PhotoIds.Count) + " on " + About + ". Open");
                builder.AddContent(21, JournalPhotoWords.Count(PhotoIds.Count));
                builder.CloseElement();
            }
        }

        if (_open is int open)
        {
            // _open is kept below PhotoIds.Count by OnParametersSetAsync and by the clamp in
            // StepAsync, so this index is in range. An empty list resets it to null.
            var id = PhotoIds[open];
            var photo = _loaded.GetValueOrDefault(id);

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "jph-scrim");
            // Clicking the backdrop behind the dialog closes it.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<Physical.MouseEventArgs>(this, Close));
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n    ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "jph-view");
            builder.AddAttribute(28, "role", "dialog");
            builder.AddAttribute(29, "aria-modal", "true");
            builder.AddAttribute(30, "aria-label", $"Photo {open + 1} of {PhotoIds.Count} on {About}");
            builder.AddAttribute(31, "tabindex", "-1");
            builder.AddAttribute(32, "onkeydown", EventCallback.Factory.Create<Physical.KeyboardEventArgs>(this, OnKeyAsync));
            // Key presses inside the dialog stop here, so Escape and the arrows do not also reach
            // handlers further up the page.
            Physical.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 33, "onkeydown", true);

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "jph-frame");
            if (photo != null)
            {
                builder.OpenElement(36, "img");
                builder.AddAttribute(37, "src", Src(photo));
                builder.AddAttribute(38, "alt", $"Photo {open + 1} of {PhotoIds.Count} on {About}");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "jph-wait");
                builder.AddContent(41, _failed.Contains(id)
                    ? "This photo is not available."
                    : _unreached.Contains(id)
                        ? "Raldalio could not be reached. Open the photo again to try again."
                        : "Loading…");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n        ");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "jph-foot");
            if (PhotoIds.Count > 1)
            {
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "type", "button");
                builder.AddAttribute(47, "class", "pctl");
                // Disabled on the first photo. StepAsync clamps as well, so the arrow keys cannot
                // go past either end.
                builder.AddAttribute(48, "disabled", open == 0);
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<Physical.MouseEventArgs>(this, () => StepAsync(-1)));
                builder.AddContent(50, "Previous");
                builder.CloseElement();
            }

            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "jph-cap");
            builder.AddContent(53, PhotoIds.Count > 1 ? $"{open + 1} of {PhotoIds.Count}" : "Photo");
            // A year of 1900 or earlier counts as no date taken. For example, a default date in
            // year 1 leaves only the count in the caption.
            builder.AddContent(54, photo == null || photo.Taken.Year <= 1900
                ? ""
                : $" · taken {photo.Taken:d MMM yyyy, h:mm tt}");
            builder.CloseElement();

            if (PhotoIds.Count > 1)
            {
                builder.OpenElement(55, "button");
                builder.AddAttribute(56, "type", "button");
                builder.AddAttribute(57, "class", "pctl");
                builder.AddAttribute(58, "disabled", open == PhotoIds.Count - 1);
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<Physical.MouseEventArgs>(this, () => StepAsync(1)));
                builder.AddContent(60, "Next");
                builder.CloseElement();
            }

            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "type", "button");
            builder.AddAttribute(63, "class", "pctl");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<Physical.MouseEventArgs>(this, Close));
            // OnAfterRenderAsync focuses this button after a photo is opened.
            builder.AddElementReferenceCapture(65, value => _closeRef = value);
            builder.AddContent(66, "Close");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // A shorter list closes a view that is open past its end.
        if (_open >= PhotoIds.Count)
        {
            _open = null;
        }
        // Only the strip shows thumbnails, so only the strip loads every photo up front.
        if (!Strip)
        {
            return;
        }
        // The ids are copied before looping, so a change to the passed list during the awaits does
        // not disturb the loop.
        foreach (var id in PhotoIds.ToList())
        {
            await LoadAsync(id);
        }
    }

    private async Task LoadAsync(int id)
    {
        // Cached and failed ids return without a render. Unreached ids fall through and are tried
        // again.
        if (_loaded.ContainsKey(id) || _failed.Contains(id))
        {
            return;
        }
        // Removing the id first makes the placeholder read "Loading…" again while the retry is
        // running.
        _unreached.Remove(id);
        try
        {
            var photo = await Api.GetJournalPhotoAsync(id);
            // A null answer means the photo is not there. It is marked failed rather than
            // unreached, so it is not asked for again.
            if (photo == null)
            {
                _failed.Add(id);
            }
            else
            {
                _loaded[id] = photo;
            }
        }
        catch (Raldalio.Client.ConnectivityException)
        {
            // Said as it is, so it can be opened again.
            _unreached.Add(id);
        }
        catch (TaskCanceledException)
        {
            // The service took too long to answer: put it where it can be
            // opened again.
            _unreached.Add(id);
        }
        catch
        {
            // Any other error is treated as lasting for this id.
            _failed.Add(id);
        }
        // Each photo is shown as soon as it arrives, which matters when OnParametersSetAsync loads
        // several ids in a row.
        StateHasChanged();
    }

    private async Task OpenAsync(int index)
    {
        // Set before the load, so the dialog opens at once and shows "Loading…" until the photo
        // arrives.
        _open = index;
        _focus = true;
        await LoadAsync(PhotoIds[index]);
    }

    private async Task StepAsync(int by)
    {
        if (_open == null)
        {
            return;
        }
        // For example, open at 0 with by = -1 clamps to 0, equals the current index, and returns
        // without a load.
        var next = Math.Clamp(_open.Value + by, 0, PhotoIds.Count - 1);
        if (next == _open.Value)
        {
            return;
        }
        _open = next;
        await LoadAsync(PhotoIds[next]);
    }

    private void Close() => _open = null;

    /// <summary>
    /// Wraps Close in a Task so that every arm of the key switch has the same type.
    /// </summary>
    private Task CloseAsync()
    {
        Close();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Escape closes, the arrows page.
    /// </summary>
    private Task OnKeyAsync(Physical.KeyboardEventArgs e) => e.Key switch
    {
        "Escape"     => CloseAsync(),
        "ArrowLeft"  => StepAsync(-1),
        "ArrowRight" => StepAsync(1),
        _            => Task.CompletedTask,
    };

    /// <summary>
    /// firstRender is not used. Focus moves on the first render after _focus is set, provided the
    /// dialog is still open.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_open != null && _focus)
        {
            // Cleared before the await, so a render that happens during the focus call does not
            // try again.
            _focus = false;
            try
            {
                await _closeRef.FocusAsync();
            }
            catch
            {
                // A pop-up that is no longer in the page has nothing to
                // hold the focus, and losing the focus is not a reason to
                // fail the render after it.
            }
        }
    }

    /// <summary>
    /// Data goes into the data URI as it is, so it must already be base64 text. A ContentType of
    /// image/png gives "data:image/png;base64,…".
    /// </summary>
    private static string Src(JournalPhotoDto photo) =>
        "data:" + photo.ContentType + ";base64," + photo.Data;
}
