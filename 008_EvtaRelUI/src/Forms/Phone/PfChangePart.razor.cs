/*
 * Shows the changes that applying a form would make to the person's record and reports which of
 * them stay ticked. The review is fetched from the API for the form's id, and fetched again when
 * the tracker asks for fresh data. Ticks are kept as a set of unticked keys, so every tickable row
 * starts ticked. The parent gets the ticked keys through KeysChanged after every load and every
 * toggle. The bank account is confirmed separately, by typing the number back, and the returned
 * record is raised through Moved.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using EvtaRel.UI.Services;
using ValraNix.DocumentStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// Shows what applying a form would change on the person's record, line by line, with the
/// proof behind each line. The bank account is not ticked here: it waits to be read back from
/// its proof by a second person.
/// </summary>
public class PfChangePart : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only by OpenAsync, to hand a downloaded proof document to the device.
    /// </summary>
    [Inject] private IFileOpener Files { get; set; } = null!;

    /// <summary>
    /// Optional: when no tracker cascades in, _freshnessSource stays null and the null-conditional
    /// calls to Loaded and Dispose do nothing.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Drops the tracker registration so RefreshForPillAsync is no longer called once the component
    /// is gone.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Runs when the tracker asks for fresh data. It may come from outside the render context, so
    /// the load and the redraw are marshalled with InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            // Needed because this call does not come from a UI event or lifecycle method, so
            // nothing else would redraw the loaded review.
            StateHasChanged();
        });
    }

    /// <summary>The record the choices are written into.</summary>
    [Parameter, EditorRequired] public FormRecordDto Record { get; set; } = null!;

    /// <summary>Reports the keys left ticked, so the service applies exactly what is on screen.</summary>
    [Parameter] public EventCallback<List<string>> KeysChanged { get; set; }

    /// <summary>A bank account was read back against its proof.</summary>
    [Parameter] public EventCallback<FormRecordDto> Moved { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Null means either still loading or failed; the render tells them apart by whether _failure
    /// is set.
    /// </summary>
    private FormChangeReviewDto? _review;
    /// <summary>
    /// Stores exclusions rather than choices, so a row that appears in a later load is ticked by
    /// default.
    /// </summary>
    private readonly HashSet<string> _untick = [];
    private string? _failure;
    /// <summary>
    /// True only while CheckBankAsync runs; it disables the confirm button so a second check cannot
    /// start meanwhile.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Compared by reference, so a new record instance with the same id reloads the review but
    /// keeps the unticks.
    /// </summary>
    private FormRecordDto? _loadedFor;

    private FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pf-leave");
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "pf-leave-head");
        __builder.AddContent(4, "If you apply this");
        __builder.CloseElement();
        // The failure replaces the list only when there is no review; with a review, later
        // failures (opening a document, bank check) show at the bottom instead.
        if (_failure is { } failed && _review is null)
        {
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "pf-bad");
            __builder.AddAttribute(7, "role", "alert");
            __builder.AddContent(8, failed);
            __builder.CloseElement();
        }
        else if (_review is not { } review)
        {
            __builder.AddMarkupContent(9, "<p class=\"pf-note\" role=\"status\">Reading their record…</p>");
        }
        else
        {
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "pf-choices");
            __builder.AddAttribute(12, "role", "group");
            __builder.AddAttribute(13, "aria-label", "What would change");
            foreach (var r in review.Rows)
            {
                // A row that cannot be ticked is never counted as ticked; for a tickable row with
                // key "a", adding "a" to _untick turns aria-checked to "false".
                var ticked = r.CanTick && !_untick.Contains(r.Key);
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "pf-chg");
                // A null value leaves the attribute out, so data-same appears only on rows already
                // matching the record.
                __builder.AddAttribute(16, "data-same", r.Same ? "1" : null);
                if (r.CanTick)
                {
                    __builder.OpenElement(17, "button");
                    __builder.AddAttribute(18, "type", "button");
                    __builder.AddAttribute(19, "class", "pf-choice");
                    __builder.AddAttribute(20, "role", "checkbox");
                    __builder.AddAttribute(21, "aria-checked", ticked ? "true" : "false");
                    // The foreach variable is fresh on each pass, so each button toggles its own
                    // row's key.
                    __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(r.Key)));
                    __builder.OpenElement(23, "span");
                    __builder.AddAttribute(24, "class", "pf-mark");
                    __builder.AddAttribute(25, "data-box", "1");
                    __builder.AddAttribute(26, "aria-hidden", "true");
                    if (ticked)
                    {
                        __builder.OpenComponent<DsStrokeIcon>(27);
                        __builder.AddComponentParameter(28, "Kind", "tick");
                        __builder.AddComponentParameter(29, "Size", "16px");
                        __builder.AddComponentParameter(30, "StrokeWidth", 2.4);
                        __builder.CloseComponent();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(31, "\r\n                            ");
                    __builder.AddContent(32, Words(r));
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(33, "div");
                    __builder.AddAttribute(34, "class", "pf-chg-card");
                    __builder.AddContent(35, Words(r));
                    __builder.CloseElement();
                }
                // Proof links are shown for every row, ticked or not, and one link per matching
                // document.
                foreach (var doc in Proof(r))
                {
                    __builder.OpenElement(36, "button");
                    __builder.AddAttribute(37, "type", "button");
                    __builder.AddAttribute(38, "class", "pf-link");
                    __builder.AddAttribute(39, "aria-label", "Open " + doc.Name);
                    __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(doc)));
                    __builder.AddContent(41, "Open ");
                    __builder.AddContent(42, doc.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            if (review.Note is { } note)
            {
                __builder.OpenElement(43, "span");
                __builder.AddAttribute(44, "class", "pf-help");
                __builder.AddContent(45, note);
                __builder.CloseElement();
            }
            if (review.Bank is { } bank)
            {
                // Three states: already read back, this user can read it back, or waiting for
                // someone with access.
                if (bank.CheckedBy is { } checker)
                {
                    __builder.OpenElement(46, "span");
                    __builder.AddAttribute(47, "class", "pf-help");
                    __builder.AddContent(48, "The bank account was read back by ");
                    __builder.AddContent(49, bank.CheckedByMe ? "you" : checker);
                    // When no time was recorded, the sentence ends after the name.
                    __builder.AddContent(50, bank.CheckedAt is { } at ? " on " + PfRules.Stamp(at) : "");
                    __builder.AddContent(51, ".");
                    __builder.CloseElement();
                }
                else if (bank.CanCheck)
                {
                    __builder.OpenElement(52, "div");
                    __builder.AddAttribute(53, "class", "pf-q");
                    __builder.OpenElement(54, "label");
                    __builder.AddAttribute(55, "class", "pf-label");
                    __builder.AddAttribute(56, "for", "pf-chg-bank");
                    __builder.AddContent(57, "Type the account number as ");
                    __builder.AddContent(58, bank.ProofName ?? "the proof");
                    __builder.AddContent(59, " shows it");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(60, "\r\n                    ");
                    __builder.OpenElement(61, "input");
                    __builder.AddAttribute(62, "id", "pf-chg-bank");
                    __builder.AddAttribute(63, "class", "pf-in");
                    __builder.AddAttribute(64, "inputmode", "numeric");
                    __builder.AddAttribute(65, "placeholder", "00-0000-0000000-000");
                    __builder.AddAttribute(66, "autocomplete", "off");
                    // Bound by hand: each keystroke writes _account, so the digit-count check on
                    // the button is evaluated again as the user types.
                    __builder.AddAttribute(67, "value", BindConverter.FormatValue(_account));
                    __builder.AddAttribute(68, "oninput", EventCallback.Factory.CreateBinder(this, __value => _account = __value!, _account));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(69, "\r\n                    ");
                    __builder.AddMarkupContent(70, "<span class=\"pf-help\">It must be the number they sent. Whoever reads it back cannot also apply it, so two people have seen it.</span>\r\n                    ");
                    __builder.OpenElement(71, "button");
                    __builder.AddAttribute(72, "type", "button");
                    __builder.AddAttribute(73, "class", "pf-btn");
                    __builder.AddAttribute(74, "data-kind", "secondary");
                    // The button stays disabled until FormChanges.Digits of the typed text reaches
                    // 10 characters, and also while a check is running.
                    __builder.AddAttribute(75, "disabled", _busy || FormChanges.Digits(_account).Length < 10);
                    __builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckBankAsync));
                    __builder.AddContent(77, "Confirm it matches");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.AddMarkupContent(78, "<span class=\"pf-help\">The bank account waits to be read back from its proof by somebody who can see bank details.</span>");
                }
            }
            // Errors raised after the review loaded appear here, under the rows.
            if (_failure is { } failure)
            {
                __builder.OpenElement(79, "span");
                __builder.AddAttribute(80, "class", "pf-bad");
                __builder.AddAttribute(81, "role", "alert");
                __builder.AddContent(82, failure);
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registers at most once; if Freshness was null on an earlier pass and arrives later,
        // registration happens then.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Parent re-renders that pass the same record instance do not refetch the review.
        if (ReferenceEquals(_loadedFor, Record)) return;

        // Another form starts all ticked; the same form sent again, as after a bank check, keeps
        // what was unticked.
        if (_loadedFor?.Row.Id != Record.Row.Id) _untick.Clear();
        // Set before awaiting, so a parameter pass that arrives during the load with the same
        // instance is skipped.
        _loadedFor = Record;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            _review = await Api.GetFormChangesAsync(Record.Row.Id);
            // A null review is taken as a refusal and shown as the message.
            _failure = _review == null ? "This form's changes are not yours to read." : null;
            // The tracker is told about a load only when it succeeds; on a null review or an
            // exception, Loaded is not called.
            if (_review != null) _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _review = null; _failure = ex.Message; }

        // Runs after every load attempt, failed ones included, so the parent's key list always
        // follows the latest review.
        await KeysChanged.InvokeAsync(PfChangeRules.Keys(_review, _untick));
    }

    /// <summary>The documents held for one line.</summary>
    private IEnumerable<FormDocumentDto> Proof(FormChangeRowDto r)
        => r.ProofField == null ? [] : Record.Documents.Where(d => d.FieldKey == r.ProofField);

    private async Task Toggle(string key)
    {
        // Remove returns false when the key was absent, so an absent key is added (unticked) and a
        // present one is removed (ticked again).
        if (!_untick.Remove(key)) _untick.Add(key);
        await KeysChanged.InvokeAsync(PfChangeRules.Keys(_review, _untick));
    }

    private async Task OpenAsync(FormDocumentDto doc)
    {
        try
        {
            // The API returns the bytes with the file name and content type, which are passed on
            // to the opener unchanged.
            var (bytes, original, contentType) = await Api.DownloadFormDocumentAsync(Record.Row.Id, doc.Id);
            await Files.OpenAsync(original, contentType, bytes);
        }
        catch (Exception) { _failure = doc.Name + " could not be opened."; }
    }

    /// <summary>
    /// Static and used by tickable rows and plain cards alike, so both show the same wording.
    /// </summary>
    private static RenderFragment Words(FormChangeRowDto r) => __builder =>
    {
        __builder.OpenElement(83, "span");
        __builder.AddAttribute(84, "class", "pf-choice-words");
        __builder.OpenElement(85, "span");
        __builder.AddAttribute(86, "class", "pf-choice-label");
        __builder.AddContent(87, r.Label);
        __builder.AddContent(88, r.Sub is null ? "" : " · " + r.Sub);
        __builder.CloseElement();
        __builder.AddMarkupContent(89, "\r\n            ");
        __builder.OpenElement(90, "span");
        __builder.AddAttribute(91, "class", "pf-chg-was");
        // Marks the current value as old only when it differs and exists; for Same false and
        // OnRecord "X" it gives "1".
        __builder.AddAttribute(92, "data-old", r.Same || r.OnRecord is null ? null : "1");
        __builder.AddContent(93, "Now: ");
        __builder.AddContent(94, r.OnRecord ?? "not on file");
        __builder.CloseElement();
        __builder.AddMarkupContent(95, "\r\n            ");
        __builder.OpenElement(96, "span");
        __builder.AddAttribute(97, "class", "pf-chg-asked");
        __builder.AddContent(98, "Asked: ");
        __builder.AddContent(99, r.Asked);
        __builder.CloseElement();
        // Same wins over WhyNot: a row already on the record never shows a refusal.
        if (r.Same) __builder.AddMarkupContent(100, "<span class=\"pf-meta\">Already on their record</span>");
        else if (r.WhyNot is { } refused)
        {
            __builder.OpenElement(101, "span");
            __builder.AddAttribute(102, "class", "pf-bad");
            __builder.AddContent(103, refused);
            __builder.CloseElement();
        }
        if (r.Note is { } note)
        {
            __builder.OpenElement(104, "span");
            __builder.AddAttribute(105, "class", r.Warn ? "pf-bad" : "pf-meta");
            __builder.AddContent(106, note);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    private string _account = "";

    private async Task CheckBankAsync()
    {
        // The previous failure is cleared so an old message is gone while the check runs.
        _busy = true; _failure = null;
        try
        {
            var result = await Api.CheckFormChangeBankAsync(Record.Row.Id, _account);
            // Success needs Ok true and a non-null record; Ok true with no record falls through to
            // the failure message.
            if (result is { Ok: true, Record: { } checked_ })
            {
                // The typed number is cleared only on success; after a failure it stays for a
                // retry.
                _account = "";
                await Moved.InvokeAsync(checked_);
            }
            else _failure = result?.Message ?? "The bank account was not checked.";
        }
        catch (Exception ex) { _failure = ex.Message; }
        finally { _busy = false; }
    }
}
