/*
 * Shows the shared library of mail-merge letters as a searchable grid, and switches the pane to
 * one of three editors: a letter, the letterhead, or the viewer's signature. LoadAsync fetches the
 * letters, the letterhead, the signature and, when the viewer may merge, the people, all at once.
 * It then caches each picture they refer to as a data URL, and every editor receives that cache.
 * _mode decides what BuildRenderTree draws. Open increments _serial on every switch. Each editor's
 * cancel or save returns to the list, and a save also reloads everything and raises OnChanged. An
 * OpenRequest from the parent opens a letter directly; if the data has not loaded yet, it waits
 * until the first successful load.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Comms;

// Communications · Letters: the library of mail-merge letters, with the
// letterhead and signature they all share, named wording the admin and others
// use instead of typing the same message again.
public class CommsLettersPane : ComponentBase, IDisposable
{
    /// <summary>A request to open a letter; each new Serial is applied once.</summary>
    [Parameter] public CommsLetterOpen? OpenRequest { get; set; }

    /// <summary>Raised when a letter is saved with "use this now" on, naming it.</summary>
    [Parameter] public EventCallback<int> OnUse { get; set; }

    /// <summary>
    /// Raised whenever the content changes underneath whatever's open here: a
    /// letter saved or removed, or the letterhead or signature saved.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Kept sorted by name, ignoring case, by LoadAsync. The grid rows, the sample letter and
    /// letter lookups all read from this list.
    /// </summary>
    private List<CommsLetterDto> _letters = new();
    private CommsLetterheadDto? _head;
    private CommsSignatureDto? _signature;
    private List<CommsPersonDto> _people = new();
    /// <summary>
    /// Maps a file id to a "data:&lt;type&gt;;base64,&lt;data&gt;" URL. Entries are only ever
    /// added, so a picture fetched once is not fetched again on later reloads. All three editors
    /// receive this same dictionary instance.
    /// </summary>
    private readonly Dictionary<int, string> _pictures = new();
    /// <summary>
    /// Starts on the list. Only Open and Back change it.
    /// </summary>
    private Mode _mode = Mode.List;
    private bool _loading = true;
    private CommsLetterDto? _editing;
    /// <summary>
    /// Increases on every Open and is passed to the active editor as Serial, so reopening even the
    /// same letter gives the editor a new value.
    /// </summary>
    private int _serial;
    /// <summary>
    /// Serial of the last OpenRequest acted on. It stops a parent re-render that sends the same
    /// request object from reopening the letter.
    /// </summary>
    private int? _appliedOpen;
    /// <summary>
    /// An open request that came in before any data had loaded. LoadAsync delivers it after a
    /// successful read.
    /// </summary>
    private CommsLetterOpen? _pendingOpen;

    private FreshnessSource? _freshnessSource;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private IReadOnlyList<GridColumn<CommsLetterDto>> _columns = Array.Empty<GridColumn<CommsLetterDto>>();
    /// <summary>
    /// Becomes true after the first successful read and stays true, so later reloads keep the
    /// current content on screen instead of the loading state.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Passed to the letter editor as BackToMerge. Back clears it, so it only lasts for one
    /// opening.
    /// </summary>
    private bool _fromMerge;
    /// <summary>
    /// The message from the last failed load, or null. While it is set, the pane shows only the
    /// error and a retry button.
    /// </summary>
    private string? _failure;

    private static readonly GridCountNoun _noun = new("letter", "letters");

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Parameter, EditorRequired] public CommsViewerDto Viewer { get; set; } = new();

    // A person to put in place of the merge fields on the draft sample.
    private CommsPersonDto Sample => CommsLetterRules.PreviewPerson(_people);

    /// <summary>
    /// A letter for the letterhead and signature editors to show their page
    /// against: the first saved one of the sample's channel, or a made-up one.
    /// </summary>
    private CommsLetterDto SampleLetter =>
        _letters.FirstOrDefault(l => l.Channel == CommsChannel.Sms) ?? new CommsLetterDto
        {
            Channel = CommsChannel.Sms,
            Subject = "A letter from us",
            Body = CommsLetterRules.NewBody + "This is how a letter from you reads.",
            // Both on, so the sample shows its opening and its closing.
            Letterhead = true,
            Signature = true,
        };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A failure is checked before loading, so a failed reload replaces whatever was shown with
        // the error.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Letters did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenComponent<DsButtonControl>(4);
                retry.AddComponentParameter(5, "Label", "Try again");
                retry.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, LoadAsync));
                retry.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // The loading state only appears before the first successful load. A reload that is in
        // progress leaves the existing list or editor visible.
        if (_loading && !_loaded)
        {
            builder.OpenComponent<DsStateLoading>(7);
            builder.AddComponentParameter(8, "Label", "Reading the letters");
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "clt");
        switch (_mode)
        {
            // _editing is null for a new letter. It is also null for a requested id that is not in
            // _letters, so the editor gets no Source in both cases.
            case Mode.Edit:
                builder.OpenComponent<CommsLetterEditor>(11);
                builder.AddComponentParameter(12, "Source", _editing);
                builder.AddComponentParameter(13, "Serial", _serial);
                builder.AddComponentParameter(14, "Viewer", Viewer);
                // The people list is empty when the viewer lacks CanMerge, because LoadAsync then
                // skips fetching it.
                builder.AddComponentParameter(15, "People", (IReadOnlyList<CommsPersonDto>)_people);
                builder.AddComponentParameter(16, "Head", _head);
                builder.AddComponentParameter(17, "Signature", _signature);
                builder.AddComponentParameter(18, "Pictures", _pictures);
                builder.AddComponentParameter(19, "BackToMerge", _fromMerge);
                builder.AddComponentParameter(20, "OnCancel", EventCallback.Factory.Create(this, Back));
                // The editor reports the saved letter's id and whether to use it now.
                // SavedLetterAsync forwards the id to OnUse only when Use is true.
                builder.AddComponentParameter(21, "OnSaved", EventCallback.Factory.Create<(int Id, bool Use)>(this, SavedLetterAsync));
                // A removal goes through the same path as a letterhead or signature save: back to
                // the list, reload, then OnChanged.
                builder.AddComponentParameter(22, "OnRemoved", EventCallback.Factory.Create(this, SavedOtherAsync));
                builder.CloseComponent();
                break;

            // If the viewer lacks CanLetterhead, this case does not match even when _mode is
            // Letterhead, and the list in the default branch is drawn instead.
            case Mode.Letterhead when Viewer.CanLetterhead:
                builder.OpenComponent<CommsLetterheadEditor>(23);
                // With no saved letterhead, the editor starts from an empty one.
                builder.AddComponentParameter(24, "Saved", _head ?? new CommsLetterheadDto());
                builder.AddComponentParameter(25, "Serial", _serial);
                builder.AddComponentParameter(26, "SampleLetter", SampleLetter);
                builder.AddComponentParameter(27, "Sample", Sample);
                builder.AddComponentParameter(28, "Sender", Viewer.Name);
                builder.AddComponentParameter(29, "Signature", _signature);
                builder.AddComponentParameter(30, "Pictures", _pictures);
                builder.AddComponentParameter(31, "OnCancel", EventCallback.Factory.Create(this, Back));
                builder.AddComponentParameter(32, "OnSaved", EventCallback.Factory.Create(this, SavedOtherAsync));
                builder.CloseComponent();
                break;

            case Mode.Signature:
                builder.OpenComponent<CommsSignatureEditor>(33);
                // With no saved signature, the editor starts from a new one that carries the
                // viewer's name.
                builder.AddComponentParameter(34, "Saved", _signature ?? new CommsSignatureDto { Name = Viewer.Name });
                builder.AddComponentParameter(35, "Serial", _serial);
                builder.AddComponentParameter(36, "SampleLetter", SampleLetter);
                builder.AddComponentParameter(37, "Sample", Sample);
                builder.AddComponentParameter(38, "Sender", Viewer.Name);
                builder.AddComponentParameter(39, "Pictures", _pictures);
                builder.AddComponentParameter(40, "OnCancel", EventCallback.Factory.Create(this, Back));
                builder.AddComponentParameter(41, "OnSaved", EventCallback.Factory.Create(this, SavedOtherAsync));
                builder.CloseComponent();
                break;

            default:
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "clt-strip");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "cml-fig");
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "cml-fig-n");
                builder.AddContent(48, CommsLetterRules.SavedCount(_letters.Count));
                builder.CloseElement();
                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "cml-fig-l");
                builder.AddContent(52, CommsLetterRules.SavedLabel(_letters.Count));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(53, "<span class=\"cmg-fill\"></span>");
                // The Letterhead button is only drawn for viewers with CanLetterhead, matching the
                // guard on the Letterhead case above.
                if (Viewer.CanLetterhead)
                {
                    builder.OpenElement(54, "button");
                    builder.AddAttribute(55, "type", "button");
                    builder.AddAttribute(56, "class", "cml-btn");
                    builder.AddAttribute(57, "data-s", "band");
                    builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(Mode.Letterhead)));
                    builder.AddContent(59, "Letterhead");
                    builder.CloseElement();
                }
                builder.OpenElement(60, "button");
                builder.AddAttribute(61, "type", "button");
                builder.AddAttribute(62, "class", "cml-btn");
                builder.AddAttribute(63, "data-s", "band");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(Mode.Signature)));
                builder.AddContent(65, "My signature");
                builder.CloseElement();
                builder.OpenComponent<DsButtonPrimary>(67);
                builder.AddComponentParameter(68, "Label", "New letter");
                builder.AddComponentParameter(69, "Size", "band");
                // A null id opens the editor on a new, blank letter.
                builder.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create(this, () => OpenLetter(null)));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "clt-grid");
                builder.OpenComponent<DsDataGrid<CommsLetterDto>>(74);
                builder.AddComponentParameter(75, "SavedViews", false);
                builder.AddComponentParameter(76, "StateKey", "comms.letters");
                builder.AddComponentParameter(77, "Columns", _columns);
                builder.AddComponentParameter(78, "Rows", (IReadOnlyList<CommsLetterDto>)_letters);
                builder.AddComponentParameter(79, "RowKey", (Func<CommsLetterDto, object>)(r => r.Id));
                // Rows are keyed by Id, and a click opens that letter by its id through the same
                // path an OpenRequest uses.
                builder.AddComponentParameter(80, "OnRowClick", EventCallback.Factory.Create<CommsLetterDto>(this, r => OpenLetter(r.Id)));
                builder.AddComponentParameter(81, "SearchPlaceholder", "Search letters: name or wording");
                builder.AddComponentParameter(82, "CountNoun", _noun);
                builder.AddComponentParameter(83, "EmptyTitle", "No letters saved");
                builder.AddComponentParameter(84, "EmptyNote", "A letter saved here is one everyone who sends mail merges can pick.");
                builder.CloseComponent();
                builder.CloseElement();
                break;
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The columns are built once per component instance and reused on every render.
        _columns = BuildColumns();

        // The pane registers with the cascaded tracker only when one is present. The ??= leaves an
        // existing registration in place.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        await LoadAsync();
    }

    /// <summary>The freshness pill's check: re-read everything the library holds.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker calls this from outside the component's own event handling, so the re-render
        // is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    protected override void OnParametersSet()
    {
        // Nothing happens when there is no request or when its Serial was already handled. The
        // Serial is recorded before acting, so each request is handled once.
        if (OpenRequest is not { } open || open.Serial == _appliedOpen) return;
        _appliedOpen = open.Serial;
        // If the data is not in yet (for example, the first load failed), the request waits in
        // _pendingOpen for LoadAsync.
        if (_loaded) OpenLetter(open.LetterId, open.FromMerge);
        else _pendingOpen = open;
    }

    public void Dispose()
    {
        // Ends the freshness registration made in OnInitializedAsync, if one was made.
        _freshnessSource?.Dispose();
    }

    private async Task LoadAsync()
    {
        _failure = null;
        _loading = true;
        try
        {
            // The letters, letterhead, signature and people all go out at once.
            var letters = Api.ListCommsLettersAsync();
            // All the requests are started before any of them is awaited, so they run together
            // rather than one after another.
            var head = Api.GetCommsLetterheadAsync();
            var signature = Api.GetCommsSignatureAsync();
            // A viewer who cannot merge gets an already completed empty list, so no people request
            // is sent.
            var people = Viewer.CanMerge ? Api.ListCommsPeopleAsync() : Task.FromResult(new List<CommsPersonDto>());
            // Sorting uses the current culture and ignores case, so "apology" and "Apology" sort
            // together.
            _letters = (await letters).OrderBy(l => l.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            _head = await head;
            _signature = await signature;
            _people = await people;
            _loaded = true;

            // Pictures are fetched only after the letters, letterhead and signature have been
            // assigned, because their file ids come from those fields.
            await LoadPicturesAsync();

            // The tracker is told about the load only after a successful read, including pictures.
            // A failed load skips this call.
            _freshnessSource?.Loaded();

            // Deliver a deferred merge-open now that the data is in, so it paints once with
            // that letter already open instead of flashing the complete page first.
            if (_pendingOpen is { } pendingOpen)
            {
                // The pending request is cleared before it is opened, so a later reload does not
                // open it again.
                _pendingOpen = null;
                OpenLetter(pendingOpen.LetterId, pendingOpen.FromMerge);
            }
        }
        catch (Exception ex)
        {
            // _loaded is left as it was, so a failure after a good first load still keeps that
            // earlier data for after a retry.
            _failure = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Fetch the picture behind each file the letters, the letterhead and the
    /// signature draw, one at a time, and keep it. A file that can't be fetched
    /// is left out rather than stopping the rest.
    /// </summary>
    private async Task LoadPicturesAsync()
    {
        // Collects every image id used by any letter, plus the letterhead logo and the signature
        // image when they are set.
        var ids = _letters
            .SelectMany(l => l.Images.Select(i => i.Id))
            .ToList();
        if (_head?.LogoFileId is { } logoId) ids.Add(logoId);
        if (_signature?.ImageFileId is { } signatureId) ids.Add(signatureId);

        // Distinct removes a file used in several places, and the check against _pictures skips
        // files already cached, so each file is requested at most once per pane.
        foreach (var id in ids.Distinct().Where(id => !_pictures.ContainsKey(id)))
        {
            try
            {
                var file = await Api.GetCommsFileAsync(id);
                // A file whose content type is image/png becomes "data:image/png;base64," followed
                // by its Base64 text. A null result is simply not cached.
                if (file is not null) _pictures[id] = $"data:{file.ContentType};base64,{file.Base64}";
            }
            catch (Exception) { /* one can't be got */ }
        }
    }

    private void OpenLetter(int? id, bool fromMerge = false)
    {
        _fromMerge = fromMerge;
        // The letter is looked up in the already loaded list rather than fetched. An id that is
        // not in the list gives the editor a null Source, the same as a new letter.
        _editing = id is { } letterId ? _letters.FirstOrDefault(l => l.Id == letterId) : null;
        Open(Mode.Edit);
    }

    private void Open(Mode mode) { _mode = mode; _serial++; }

    /// <summary>
    /// Clears the letter and the merge flag along with the mode, so the next opening starts fresh.
    /// </summary>
    private void Back() { _mode = Mode.List; _editing = null; _fromMerge = false; }

    private async Task SavedLetterAsync((int Id, bool Use) saved)
    {
        // The pane returns to the list before reloading, so the reloaded list is what shows. The
        // parent hears OnChanged before OnUse.
        Back();
        await LoadAsync();
        await OnChanged.InvokeAsync();
        if (saved.Use) await OnUse.InvokeAsync(saved.Id);
    }

    private async Task SavedOtherAsync()
    {
        Back();
        await LoadAsync();
        await OnChanged.InvokeAsync();
    }

    private static IReadOnlyList<GridColumn<CommsLetterDto>> BuildColumns() =>
    [
        new GridColumn<CommsLetterDto>
        {
            // The name is what the grid sorts on and shows in this column.
            Key = "name", Label = "Letter", Width = "minmax(240px,1.6fr)", Value = r => r.Name,
            // The body as well, so a remembered fragment finds the letter that
            // holds it.
            Sub = r => MergeFields.Outline(r.Body),
            Groupable = false, Noun = "letter",
        },
        new()
        {
            Key = "channel", FilterSection = "What", Label = "Sent as", Width = "100px",
            Value = r => CommsLetterRules.ChannelWord(r.Channel),
            Filter = true, Groupable = true, Noun = "channel", AllLabel = "Email or text",
        },
        new()
        {
            Key = "with", Label = "With",
            Width = "minmax(150px,0.8fr)", Value = CommsLetterRules.Extras,
            Tone = "muted", Groupable = false,
        },
        new()
        {
            Key = "whose", FilterSection = "Who", Label = "Who can use it",
            Width = "minmax(150px,0.8fr)", Value = CommsLetterRules.Whose,
            Tone = "muted",
            Filter = true, Groupable = true, Noun = "owner", AllLabel = "Anyone's",
        },
        new()
        {
            Key = "used", Label = "Used", Width = "90px", Mono = true,
            Value = r => CommsLetterRules.Used(r.Uses),
            SortValue = r => r.Uses, SortLabels = ("least first", "most first"),
            Noun = "use",
        },
        new()
        {
            Key = "saved", Label = "Last saved", Width = "minmax(150px,0.8fr)", Tone = "muted",
            Mono = true, Value = r => NzStamp.ToStamp(NzClock.ToNz(r.SavedAt), "d MMM yyyy"),
            Sub = r => r.SavedBy, SortValue = r => r.SavedAt,
            Noun = "saved date",
        },
        GridColumn<CommsLetterDto>.RecordId(r => r.Id, "ID", true),
    ];

    /// <summary>
    /// List is the first value, so it is the default for _mode.
    /// </summary>
    private enum Mode { List, Edit, Letterhead, Signature }
}
