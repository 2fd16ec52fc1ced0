/*
 * Shows every taxi company in a grid with in-use and archived chips, and a side drawer that adds,
 * edits or archives one, while a row menu brings an archived company back. OnInitializedAsync
 * registers with the freshness tracker, builds the columns once and calls LoadAsync, which
 * replaces the rows through the kept load and reports the in-use count to the tab. OpenWith fills
 * the drawer fields and records their fingerprint, so typing only counts as a change once it
 * differs from that. SaveAsync or RestoreAsync then calls the API and reloads the whole list
 * rather than patching a row.
 */
namespace EvtaRel.UI.People;

using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Components;

/// <summary>
/// Taxi companies.
/// The list each taxi account picks its company from, so an edit to a
/// name changes the line on every account at once and Clients is the
/// count that points that out.  A company in use is archived, never
/// deleted, because accounts and bookings point at it and the kept
/// history must still show which company carried the ride.  Bringing one
/// back is a menu line once it is off: the company was only taken off
/// the list people pick from.
/// </summary>
public class TaxiCompaniesPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Stays null until Kept is first read, by the first render or the first load, whichever comes
    /// first.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad? _kept;

    /// <summary>
    /// Built once from the injected provider and reused, so the grid's Updating flag and every
    /// LoadAsync go through the same instance.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad Kept
        => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);

    // Whether the companies can be added, edited, archived and brought
    // back.  Without it the grid only lists them.
    [Parameter] public bool CanChange { get; set; }

    // What the tab shows beside its name: the companies in use.
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    // Open pills: an archive or restore elsewhere must show here without
    // a reload.
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Null when no tracker cascades. Otherwise it is told after each successful load and disposed
    /// with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// These two values do double duty: they are the chip values, and Archived is also the grid
    /// text for an archived row that has no archive date.
    /// </summary>
    private const string InUse = "In use";
    private const string Archived = "Archived";

    /// <summary>
    /// The grid starts sorted on the clients column, with ties broken by name.
    /// </summary>
    private static readonly GridSort _initialSort = new("clients", true);
    private static readonly GridSort _initialThen = new("name", false);

    // The grid's one set of chips: in use or archived.
    private static readonly GridTiles<TaxiCompanyDto> _tiles = new()
    {
        Column = "state",
        Value = r => r.IsActive ? InUse : Archived,
        Label = "Companies",
        Order = [InUse, Archived],
        Initial = InUse
    };

    /// <summary>
    /// Stays empty until OnInitializedAsync builds it. It is never rebuilt after that.
    /// </summary>
    private IReadOnlyList<GridColumn<TaxiCompanyDto>> _columns = [];
    /// <summary>
    /// Replaced whole by each load and emptied when a load fails, so the grid never shows a mix of
    /// old and new rows.
    /// </summary>
    private List<TaxiCompanyDto> _rows = [];
    /// <summary>
    /// Set only by a failed load. While it is set, FailureContent gives the grid its error with a
    /// retry button.
    /// </summary>
    private string? _loadFailure;
    /// <summary>
    /// Set only by a failed bring back. It is cleared when the next one starts.
    /// </summary>
    private string? _actionFailure;
    /// <summary>
    /// Starts set so the first render shows the loading state before any rows exist. LoadAsync sets
    /// it again and then clears it.
    /// </summary>
    private GridLoading? _loading = new("Loading the taxi companies");

    // The drawer.  _current is where to put the answer: null is a new
    // company, otherwise that company.
    private bool _open;
    /// <summary>
    /// Turns the drawer into an archive confirmation. Save then archives the company and sends none
    /// of the typed fields.
    /// </summary>
    private bool _archiving;
    /// <summary>
    /// Stays false until Name or Phone loses focus or Save is pressed, so a fresh blank form shows
    /// no errors. It is one flag for both fields: leaving Phone also flags an empty Name.
    /// </summary>
    private bool _touched;
    private bool _saving;
    /// <summary>
    /// The drawer's own error line. Typing in any field or reopening the drawer clears it.
    /// </summary>
    private string? _failure;
    private TaxiCompanyDto? _current;
    private string _name = string.Empty;
    private string _phone = string.Empty;
    private string _email = string.Empty;
    private string _account = string.Empty;
    private string _booking = string.Empty;

    /// <summary>
    /// The fingerprint of the trimmed fields taken at the end of OpenWith. IsDirty compares against
    /// it.
    /// </summary>
    private string _openedAs = string.Empty;

    /// <summary>
    /// The fields are trimmed before comparing, so opening a company named X and typing "X " does
    /// not count as a change. A closed drawer, or one confirming an archive, is never dirty.
    /// </summary>
    private bool IsDirty =>
        _open && !_archiving && Typing() != _openedAs;

    private bool NameBad => _touched && _name.Trim().Length == 0;
    private bool PhoneBad => _touched && _phone.Trim().Length == 0;

    /// <summary>
    /// An archive confirmation can always be saved. A form can be saved only when it has changed
    /// and both Name and Phone have text after trimming, so a new company with a name but no phone
    /// stays disabled.
    /// </summary>
    private bool CanSave =>
        _archiving || (IsDirty && _name.Trim().Length > 0 && _phone.Trim().Length > 0);

    /// <summary>
    /// The drawer has three shapes: no company means add, a company with _archiving set means
    /// confirm an archive, and any other company means edit.
    /// </summary>
    private string Eyebrow => _current is null
        ? "New taxi company"
        : _archiving ? "Archive taxi company" : "Edit taxi company";

    private string Title => _current?.Name ?? "Taxi company";

    private string SaveLabel => _current is null
        ? "Add"
        : _archiving ? "Archive this company" : "Save changes";

    /// <summary>One line on where this company is used.</summary>
    private string Reach => _current is null
        ? "Added to the list every client's taxi account picks from."
        : _current.ClientCount switch
        {
            0 => "No client has an account with it yet.",
            var n => $"{n} client" + (n == 1 ? " has" : "s have") +
                " an account with it. A change here shows on " +
                (n == 1 ? "that account." : "every one of them."),
        };

    /// <summary>
    /// Says nothing while confirming an archive or when nothing has changed. Otherwise it counts
    /// the empty required fields.
    /// </summary>
    private string StatusLine
    {
        get
        {
            if (_archiving || !IsDirty) {
                return string.Empty;
            }

            // For example, a dirty form with Name cleared and Phone blank counts 2 and reads "2
            // fields need attention". With both filled it counts 0 and reads "Unsaved changes".
            var missing = (_name.Trim().Length == 0 ? 1 : 0)
                          + (_phone.Trim().Length == 0 ? 1 : 0);

            return missing switch
            {
                0 => "Unsaved changes",
                1 => "1 field needs attention",
                _ => $"{missing} fields need attention",
            };
        }
    }

    private string GridNote => CanChange
        ? "Every client's taxi account picks its company from this list. Click a company to edit it. A change shows on all of them."
        : "Every client's taxi account picks its company from this list. A change here shows on all of them.";

    /// <summary>
    /// 0 gives "None", 1 gives "1 client" and 5 gives "5 clients".
    /// </summary>
    private static string ClientsWord(int n) => n switch
    {
        0 => "None",
        1 => "1 client",
        _ => n + " clients",
    };

    /// <summary>
    /// Null when the last load worked, so the grid shows its rows. Otherwise it is the error with a
    /// Try again button that runs LoadAsync again.
    /// </summary>
    private RenderFragment? FailureContent => _loadFailure is null
        ? null
        : builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The taxi companies did not load");
            builder.AddComponentParameter(2, "Message", _loadFailure);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(0, "button");
                inner.AddAttribute(1, "class", "pctl");
                inner.AddAttribute(2, "type", "button");
                inner.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(4, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        };

    // A bring back that failed says so where the list is: no drawer is
    // open for it.
    private RenderFragment? ActionFailureContent => _actionFailure is null
        ? null
        : builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Nothing was changed");
            builder.AddComponentParameter(2, "Message", _actionFailure);
            builder.CloseComponent();
        };

    /// <summary>
    /// Renders the grid and the drawer as siblings. The drawer is always in the tree and its Open
    /// parameter decides whether it shows.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "people-pane");
        builder.OpenComponent<DsDataGrid<TaxiCompanyDto>>(2);
        builder.AddComponentParameter(3, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(4, "StateKey", "people.taxis");
        builder.AddComponentParameter(5, "Updating", Kept.Updating);
        builder.AddComponentParameter(6, "Columns", _columns);
        builder.AddComponentParameter(7, "Rows", (IReadOnlyList<TaxiCompanyDto>)_rows);
        builder.AddComponentParameter(8, "Title", "Taxi companies");
        builder.AddComponentParameter(9, "Tiles", _tiles);
        builder.AddComponentParameter(10, "SearchPlaceholder", "Search companies and numbers");
        builder.AddComponentParameter(11, "InitialSort", _initialSort);
        builder.AddComponentParameter(12, "InitialThen", _initialThen);
        builder.AddComponentParameter(13, "RowKey", new Func<TaxiCompanyDto, object>(r => r.Id));
        // _current is not cleared when the drawer closes, so the last company opened stays
        // highlighted.
        builder.AddComponentParameter(14, "SelectedKey", (object?)_current?.Id);
        builder.AddComponentParameter(15, "OnRowClick", EventCallback.Factory.Create<TaxiCompanyDto>(this, Open));
        // One menu feeds both the row menu and the row actions. Both are null without CanChange.
        builder.AddComponentParameter(16, "RowMenu", Menu);
        builder.AddComponentParameter(17, "RowActions", Menu);
        builder.AddComponentParameter(18, "Loading", _loading);
        builder.AddComponentParameter(19, "CountNoun", new GridCountNoun("company", "companies"));
        builder.AddComponentParameter(20, "Note", GridNote);
        builder.AddComponentParameter(21, "EmptyTitle", "No taxi companies");
        builder.AddComponentParameter(22, "EmptyNote", CanChange ? "Press Add taxi company to add the first one." : null);
        builder.AddComponentParameter(23, "Failure", FailureContent);
        builder.AddComponentParameter(24, "ActionFailure", ActionFailureContent);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DsDrawer>(25);
        builder.AddComponentParameter(26, "Open", _open);
        // Closing only hides the drawer. The fields and _current stay until the next OpenWith
        // resets them.
        builder.AddComponentParameter(27, "OnClose", EventCallback.Factory.Create(this, () => { _open = false; }));
        builder.AddComponentParameter(28, "Kicker", Eyebrow);
        builder.AddComponentParameter(29, "Title", Title);
        builder.AddComponentParameter(30, "Subtitle", Reach);
        builder.AddComponentParameter(31, "Dirty", IsDirty);
        // Gives the drawer a way to read IsDirty when it asks, not only the value captured in this
        // render.
        builder.AddComponentParameter(32, "DirtyWhen", new Func<bool>(() => IsDirty));
        builder.AddComponentParameter(33, "TrackAs", EditorRegistry.Name("Taxi company", _current?.Name));
        builder.AddComponentParameter(34, "DirtyLine", _current is null
            ? "Nothing has been added yet. What you have typed will be lost."
            : "The company stays as it was. What you have changed will be lost.");
        builder.AddComponentParameter(35, "SaveLabel", SaveLabel);
        builder.AddComponentParameter(36, "CanSave", CanSave);
        builder.AddComponentParameter(37, "Busy", _saving);
        builder.AddComponentParameter(38, "BusyLabel", "Saving…");
        builder.AddComponentParameter(39, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
        builder.AddComponentParameter(40, "Failure", _failure);
        builder.AddComponentParameter(41, "HeadExtra", (RenderFragment)RenderHeadExtra);
        builder.AddComponentParameter(42, "Body", (RenderFragment)RenderBody);
        builder.AddComponentParameter(43, "FootLeft", (RenderFragment)RenderFootLeft);
        builder.CloseComponent();
    }

    /// <summary>
    /// Id is null for a new company.
    /// </summary>
    private void RenderHeadExtra(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsRecordId>(0);
        builder.AddComponentParameter(1, "Kind", "Taxi company");
        builder.AddComponentParameter(2, "Id", (object?)_current?.Id);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one of two bodies: a read-only summary when confirming an archive, or the editable
    /// form. data-confirm tells them apart.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dbody");
        builder.AddAttribute(2, "data-confirm", _archiving ? "1" : "0");

        // _archiving is only ever set together with a company, by the row menu's Archive or the
        // footer button, so the pattern check also gives the company to show.
        if (_archiving && _current is { } archived) {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "dfield");
            builder.AddMarkupContent(5, "<span class=\"dlab\"><span>Company</span></span>");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "dlocked");
            builder.AddContent(8, archived.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "dfield");
            builder.AddMarkupContent(11, "<span class=\"dlab\"><span>Clients with an account</span></span>");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "dlocked");
            builder.AddContent(14, ClientsWord(archived.ClientCount));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(15, "<div class=\"dgroup\"><span>What changes</span><span></span></div>");
            builder.AddMarkupContent(16, "<div class=\"dfield\"><span class=\"dlab\"><span>The picker</span></span>"
                + "<span class=\"dlocked\">It leaves the company picker on every client's taxi account.</span></div>");
            builder.AddMarkupContent(17, "<div class=\"dfield\"><span class=\"dlab\"><span>Accounts with it</span></span>"
                + "<span class=\"dlocked\">Stay as they are, and so do their bookings.</span></div>");
            builder.AddMarkupContent(18, "<div class=\"dfield\"><span class=\"dlab\"><span>Bring it back</span></span>"
                + "<span class=\"dlocked\">From this list, with nothing lost.</span></div>");
        }
        else {
            builder.OpenElement(19, "label");
            builder.AddAttribute(20, "class", "dfield");
            builder.AddAttribute(21, "data-bad", NameBad ? "1" : "0");
            builder.AddMarkupContent(22, "<span class=\"dlab\"><span>Name</span><span>Required</span></span>");
            builder.OpenElement(23, "input");
            builder.AddAttribute(24, "value", _name);
            builder.AddAttribute(25, "placeholder", "Such as Hutt Valley Taxis");
            builder.AddAttribute(26, "maxlength", "100");
            // Every input goes through Typed, so any keystroke also clears a previous save
            // failure.
            builder.AddAttribute(27, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Typed(() => { _name = e.Value?.ToString() ?? string.Empty; })));
            // Only Name and Phone set _touched on blur. The optional fields never mark anything as
            // touched.
            builder.AddAttribute(28, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _touched = true; }));
            builder.CloseElement();
            if (NameBad) {
                builder.AddMarkupContent(29, "<span class=\"dbad\">Name is required.</span>");
            }
            builder.CloseElement();

            builder.OpenElement(30, "label");
            builder.AddAttribute(31, "class", "dfield half");
            builder.AddAttribute(32, "data-bad", PhoneBad ? "1" : "0");
            builder.AddMarkupContent(33, "<span class=\"dlab\"><span>Phone</span><span>Required</span></span>");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "value", _phone);
            builder.AddAttribute(36, "maxlength", "50");
            builder.AddAttribute(37, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Typed(() => { _phone = e.Value?.ToString() ?? string.Empty; })));
            builder.AddAttribute(38, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _touched = true; }));
            builder.CloseElement();
            if (PhoneBad) {
                builder.AddMarkupContent(39, "<span class=\"dbad\">Phone is required.</span>");
            }
            builder.CloseElement();

            builder.OpenElement(40, "label");
            builder.AddAttribute(41, "class", "dfield half");
            builder.AddMarkupContent(42, "<span class=\"dlab\"><span>Email</span><span>Optional</span></span>");
            builder.OpenElement(43, "input");
            builder.AddAttribute(44, "value", _email);
            builder.AddAttribute(45, "maxlength", "200");
            builder.AddAttribute(46, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Typed(() => { _email = e.Value?.ToString() ?? string.Empty; })));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(47, "label");
            builder.AddAttribute(48, "class", "dfield");
            builder.AddMarkupContent(49, "<span class=\"dlab\"><span>Our account number</span><span>Optional</span></span>");
            builder.OpenElement(50, "input");
            builder.AddAttribute(51, "value", _account);
            builder.AddAttribute(52, "maxlength", "60");
            builder.AddAttribute(53, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Typed(() => { _account = e.Value?.ToString() ?? string.Empty; })));
            builder.CloseElement();
            builder.AddMarkupContent(54, "<span class=\"dhint\">The account the company charges us under. Every client on it shares it.</span>");
            builder.CloseElement();

            builder.OpenElement(55, "label");
            builder.AddAttribute(56, "class", "dfield");
            builder.AddMarkupContent(57, "<span class=\"dlab\"><span>How to book</span><span>Optional</span></span>");
            builder.OpenElement(58, "textarea");
            builder.AddAttribute(59, "maxlength", "1000");
            builder.AddAttribute(60, "value", _booking);
            builder.AddAttribute(61, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Typed(() => { _booking = e.Value?.ToString() ?? string.Empty; })));
            builder.CloseElement();
            builder.AddMarkupContent(62, "<span class=\"dhint\">Read on every client's account with this company.</span>");
            builder.CloseElement();

            // Receives the same booking text that the textarea edits, and is rerendered on each
            // keystroke.
            builder.OpenComponent<DsGrammar>(63);
            builder.AddComponentParameter(64, "Value", _booking);
            builder.AddComponentParameter(65, "Label", "How to book");
            builder.CloseComponent();

            // A new company has no client count, so the line appears only when editing.
            if (_current is { } existing) {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "dfield");
                builder.AddMarkupContent(68, "<span class=\"dlab\"><span>Clients with an account</span></span>");
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "dlocked");
                builder.AddContent(71, ClientsWord(existing.ClientCount));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Holds the status line and, for an in-use company being edited, an Archive button.
    /// </summary>
    private void RenderFootLeft(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "dstat");
        builder.AddContent(2, StatusLine);
        builder.CloseElement();

        // Hidden for a new company, an archived one, or while already confirming.
        if (!_archiving && _current is { IsActive: true }) {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "dcancel");
            builder.AddAttribute(6, "disabled", _saving);
            builder.AddAttribute(7, "title", "Archive this company. Accounts and bookings with it stay as they are.");
            // Only switches the drawer to the confirmation, with nothing sent yet. Because IsDirty
            // is false while archiving, any edits typed so far no longer count and are not sent by
            // the archive.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _archiving = true; }));
            builder.AddContent(9, "Archive");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds the columns before loading so the first grid with rows already has them. The ??=
    /// keeps a second initialization from registering twice.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        _columns = Columns();
        await LoadAsync();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    /// <summary>
    /// InvokeAsync runs the render on the component's dispatcher, whichever context the tracker
    /// calls this from.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The key, the API fetch, a callback that takes the rows, and one that clears loading and
    /// renders are all handed to the kept load.
    /// </summary>
    private async Task LoadAsync()
    {
        _loadFailure = null;
        _loading = new GridLoading("Loading the taxi companies");
        try
        {
            await Kept.RunAsync("people.taxi-companies", () => Api.GetTaxiCompaniesAsync(),
                async rows =>
                {
                    _rows = rows;
                    _freshnessSource?.Loaded();
                    // Only in-use companies count: 4 in use and 2 archived report 4.
                    await CountChanged.InvokeAsync(_rows.Count(r => r.IsActive));
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception e)
        {
            // On failure the grid empties and the tab count becomes null, not zero. The exception
            // is not rethrown, so callers such as SaveAsync never see a load failure.
            _rows = [];
            _loadFailure = e.ToUserMessage();
            await CountChanged.InvokeAsync(null);
        }
        finally
        {
            // Clears loading on success and failure alike.
            _loading = null;
        }
    }

    /// <summary>
    /// Fingerprints the trimmed values of all five fields, so OpenWith and IsDirty compare the same
    /// shape.
    /// </summary>
    private string Typing()
        => FormFingerprint.Of(new
        {
            Name = _name.Trim(),
            Phone = _phone.Trim(),
            Email = _email.Trim(),
            Account = _account.Trim(),
            Booking = _booking.Trim(),
        });

    /// <summary>Clear an earlier failure the moment the office acts again.</summary>
    private void Typed(Action set)
    {
        set();
        _failure = null;
    }

    /// <summary>A new company, with the blank form the grid's own New opens.</summary>
    public void OpenNew()
    {
        // This one is public, unlike Open, so the CanChange check keeps another caller from
        // opening a form nobody may save.
        if (!CanChange) {
            return;
        }

        OpenWith(null, archiving: false);
        // Renders explicitly. Open does not need this, because the grid invokes it through an
        // EventCallback bound to this component, which renders afterwards.
        StateHasChanged();
    }

    private void Open(TaxiCompanyDto company)
    {
        if (!CanChange) {
            return;
        }

        OpenWith(company, archiving: false);
    }

    /// <summary>
    /// Resets every drawer field, including _touched and _failure, so nothing carries over from the
    /// last company. The fingerprint is taken last, after the fields are filled, so a freshly
    /// opened drawer is never dirty.
    /// </summary>
    private void OpenWith(TaxiCompanyDto? company, bool archiving)
    {
        _current = company;
        _name = company?.Name ?? string.Empty;
        _phone = company?.Phone ?? string.Empty;
        _email = company?.Email ?? string.Empty;
        _account = company?.AccountNumber ?? string.Empty;
        _booking = company?.BookingNotes ?? string.Empty;
        _archiving = archiving;
        _touched = false;
        _failure = null;
        _open = true;
        _openedAs = Typing();
    }

    /// <summary>
    /// The verbs change the company, so the menu is no offer to someone
    /// who cannot change them: Edit and Archive or Bring back, nothing
    /// else to choose from.
    /// </summary>
    private Func<TaxiCompanyDto, IReadOnlyList<GridMenuItem>>? Menu =>
        CanChange ? RowMenuOf : null;

    /// <summary>
    /// These actions are plain delegates, not EventCallbacks, so Edit and Archive ask for a render
    /// themselves.
    /// </summary>
    private IReadOnlyList<GridMenuItem> RowMenuOf(TaxiCompanyDto r) =>
    [
        new("Edit", () =>
        {
            Open(r);
            InvokeAsync(StateHasChanged);
        }),
        r.IsActive
            ? new GridMenuItem("Archive", () =>
            {
                OpenWith(r, archiving: true);
                InvokeAsync(StateHasChanged);
            })
            : new GridMenuItem("Bring back", () =>
            {
                // The task is discarded on purpose: RestoreAsync catches its own failures and
                // renders itself.
                _ = InvokeAsync(() => RestoreAsync(r));
            }),
    ];

    /// <summary>
    /// The guard drops a second press while a save is running, and a press that CanSave would
    /// refuse.
    /// </summary>
    private async Task SaveAsync()
    {
        if (!CanSave || _saving) {
            return;
        }

        // Set so that if a required field is somehow empty now, its error shows.
        _touched = true;
        _saving = true;
        _failure = null;
        try
        {
            if (_archiving && _current is { } company) {
                await Api.ArchiveTaxiCompanyAsync(company.Id);
            }
            else {
                // Name and Phone are always sent trimmed. An optional field that is blank after
                // trimming is sent as null, not as an empty string.
                var request = new SaveTaxiCompanyRequest
                {
                    Name = _name.Trim(),
                    Phone = _phone.Trim(),
                    Email = _email.Trim() is { Length: > 0 } e ? e : null,
                    AccountNumber = _account.Trim() is { Length: > 0 } a ? a : null,
                    BookingNotes = _booking.Trim() is { Length: > 0 } b ? b : null,
                };

                if (_current is null) {
                    await Api.AddTaxiCompanyAsync(request);
                }
                else {
                    await Api.UpdateTaxiCompanyAsync(_current.Id, request);
                }
            }

            // The drawer closes before the reload. A failed reload therefore shows on the grid,
            // while the drawer's error line stays for a failed save, which leaves the drawer open
            // with what was typed.
            _open = false;
            await LoadAsync();
        }
        catch (Exception e)
        {
            _failure = e.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Clears the previous bring back failure first, so only the latest attempt is reported.
    /// </summary>
    private async Task RestoreAsync(TaxiCompanyDto company)
    {
        _actionFailure = null;
        try
        {
            await Api.RestoreTaxiCompanyAsync(company.Id);
            await LoadAsync();
        }
        catch (Exception e)
        {
            // Names the company, since no drawer is open to show which one failed.
            _actionFailure = company.Name + " was not brought back. " + e.ToUserMessage();
        }

        // Renders on success and failure alike, because nothing else renders after a menu action.
        StateHasChanged();
    }

    private IReadOnlyList<GridColumn<TaxiCompanyDto>> Columns() =>
    [
        new()
        {
            // The sub line under the name shows the email, or "No email", for an in-use company.
            // An archived one shows the date and, when known, who archived it, and falls back to
            // plain Archived without a date.
            Key = "name",
            Label = "Company",
            Width = "minmax(220px,1.4fr)",
            Noun = "company",
            Value = r => r.Name,
            Sub = r => r.IsActive
                ? (string.IsNullOrWhiteSpace(r.Email) ? "No email" : r.Email)
                : r.ArchivedAt is { } at
                    ? "Archived " + at.ToString("d MMM yyyy", Raldalio.Core.NzCulture.Nz) +
                      (r.ArchivedByName is { Length: > 0 } who ? " by " + who : string.Empty)
                    : Archived,
        },
        new()
        {
            Key = "phone",
            Label = "Phone",
            Width = "150px",
            Mono = true,
            Noun = "phone",
            Value = r => r.Phone ?? string.Empty,
        },
        new()
        {
            Key = "account",
            Label = "Our account",
            Width = "130px",
            Mono = true,
            Noun = "account number",
            Value = r => string.IsNullOrWhiteSpace(r.AccountNumber) ? "None" : r.AccountNumber,
        },
        new()
        {
            Key = "clients",
            Label = "Clients",
            Width = "100px",
            Align = "end",
            Mono = true,
            Noun = "client count",
            Value = r => r.ClientCount.ToString("N0"),
            SortValue = r => r.ClientCount,
            SortLabels = ("fewest first", "most first"),
        },
        new()
        {
            Key = "booking",
            Label = "How to book",
            Width = "minmax(220px,1.6fr)",
            Tone = "muted",
            Noun = "how to book",
            Value = r => string.IsNullOrWhiteSpace(r.BookingNotes) ? "Not recorded" : r.BookingNotes,
            Render = r =>
            {
                // A blank or whitespace note shows "Not recorded". Otherwise the trimmed note is
                // shown and repeated in the title, so a cell too narrow for it still shows the
                // whole note on hover.
                if (string.IsNullOrWhiteSpace(r.BookingNotes)) {
                    return builder => builder.AddMarkupContent(0, "<span class=\"dsg-v\">Not recorded</span>");
                }

                return builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "dsg-v txc-book");
                    builder.AddAttribute(2, "title", r.BookingNotes.Trim());
                    builder.AddContent(3, r.BookingNotes.Trim());
                    builder.CloseElement();
                };
            },
        },
        GridColumn<TaxiCompanyDto>.RecordId(r => r.Id),
    ];
}
