/*
 * Shows a change review next to the record it would change, with one row per change: what is on
 * file, what was asked for, a note, and buttons that open proof documents. The review is fetched
 * once per Record instance, and again whenever the cascaded FreshnessTracker calls back. Keys the
 * user has unticked live in _untick. After every load and every toggle, PfChangeRules.Keys turns
 * the review and that set into the list sent to KeysChanged. A bank account change can be read
 * back here, and a successful check hands the updated record to Moved.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Phone;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// What a request for change asks for, set against what is on the record now.
/// Each change can be ticked to apply, the proof sent with it can be opened, and a
/// bank account is read back from its proof by somebody other than whoever applies it.
/// </summary>
public class FormChangePart : ComponentBase, IDisposable
{
    /// <summary>
    /// Api serves the review, the proof downloads and the bank check.
    /// </summary>
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] IFileOpener Files { get; set; } = null!;

    [Parameter, EditorRequired] public FormRecordDto Record { get; set; } = null!;

    /// <summary>The changes still ticked to be applied.</summary>
    [Parameter] public EventCallback<List<string>> KeysChanged { get; set; }

    /// <summary>The bank account was read back; this is the record as it now stands.</summary>
    [Parameter] public EventCallback<FormRecordDto> Moved { get; set; }

    /// <summary>
    /// This is optional; without a tracker the review loads only when Record changes.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// This is created at most once, from the first parameters set where Freshness is present, and
    /// is disposed with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// This reloads even when Record is the same instance, and LoadAsync reports the ticked keys
    /// again afterwards.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // A freshness refresh can arrive outside a render, so the reload and re-render go
        // through InvokeAsync.
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    private FormChangeReviewDto? _review;
    /// <summary>
    /// Holds the last error from loading, opening a document or checking the bank account.
    /// </summary>
    private string? _failure;

    /// <summary>
    /// True while the bank check is in flight, which keeps its button disabled.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Every tickable change counts as ticked until its key is in this set. LoadAsync never clears
    /// it, so a refresh keeps the user's choices.
    /// </summary>
    private readonly HashSet<string> _untick = new();

    /// <summary>What is typed in, until somebody checks it back against the proof.</summary>
    private string _account = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-lv");
        builder.AddAttribute(2, "data-both", "1");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "fm-lv-head");
        builder.AddContent(5, "If you apply this");
        builder.CloseElement();

        // Only a failure with no review replaces the table. If a refresh throws after a review has
        // loaded, the old review stays and the error shows as the alert at the end.
        if (_failure is { } loadFailure && _review is null)
        {
            builder.OpenComponent<DsStateInlineError>(6);
            builder.AddComponentParameter(7, "Title", "The changes did not load");
            builder.AddComponentParameter(8, "Message", loadFailure);
            builder.CloseComponent();
        }
        else if (_review is not { } review)
        {
            builder.OpenComponent<DsStateLoading>(9);
            builder.AddComponentParameter(10, "Label", "Reading their record");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ns-changes");
            builder.AddAttribute(13, "role", "group");
            builder.AddAttribute(14, "aria-label", "What would change");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "ns-chg ns-chg-h fm-chg");
            builder.AddMarkupContent(17, "<span></span>");
            builder.AddMarkupContent(18, "<span>Change</span>");
            builder.AddMarkupContent(19, "<span>Now on their record</span>");
            builder.AddMarkupContent(20, "<span>Asked for</span>");
            builder.OpenElement(21, "span");
            // Payroll changes carry proof documents, so the last column is titled Proof; other
            // types use that column for notes.
            builder.AddContent(22, review.TypeKey == "changepayroll" ? "Proof" : "Note");
            builder.CloseElement();
            builder.CloseElement();

            foreach (var r in review.Rows)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "ns-chg fm-chg");
                builder.AddAttribute(25, "data-same", r.Same ? "1" : "0");
                // data-hold marks a change that differs from the record but cannot be ticked; a
                // null value leaves the attribute out.
                builder.AddAttribute(26, "data-hold", !r.Same && !r.CanTick ? "1" : null);
                if (r.CanTick)
                {
                    builder.OpenElement(27, "input");
                    builder.AddAttribute(28, "type", "checkbox");
                    // Ticked unless the key is in _untick, so the box follows the set across
                    // re-renders and reloads.
                    builder.AddAttribute(29, "checked", !_untick.Contains(r.Key));
                    // The handler ignores the event's value and flips the key; each row's lambda
                    // captures its own r.
                    builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Toggle(r.Key)));
                    builder.AddAttribute(31, "aria-label", "Apply " + r.Label);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(32, "<span></span>");
                }

                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "fm-chg-l");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "fm-k");
                builder.AddContent(37, r.Label);
                builder.CloseElement();
                if (r.Sub is { } sub)
                {
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "fm-k");
                    builder.AddContent(40, sub);
                    builder.CloseElement();
                }
                if (r.WhyNot is { } whyNot)
                {
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "fm-k");
                    builder.AddAttribute(43, "data-tone", "bad");
                    builder.AddContent(44, whyNot);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(46, "span");
                // Marked old only when a record value exists that the request would replace.
                builder.AddAttribute(47, "data-old", r.Same || r.OnRecord is null ? "0" : "1");
                builder.AddContent(48, r.OnRecord ?? "Not on file");
                builder.CloseElement();

                builder.OpenElement(50, "b");
                builder.AddContent(51, r.Asked);
                builder.CloseElement();

                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "fm-chg-l");
                if (r.Note is { } note)
                {
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "fm-k");
                    builder.AddAttribute(57, "data-tone", r.Warn ? "bad" : null);
                    builder.AddContent(58, note);
                    builder.CloseElement();
                }
                // Proof yields the record's documents whose FieldKey matches the row's ProofField,
                // possibly several; a row without a ProofField gets no buttons.
                foreach (var doc in Proof(r))
                {
                    builder.OpenElement(59, "button");
                    builder.AddAttribute(60, "type", "button");
                    builder.AddAttribute(61, "class", "fm-tbtn");
                    builder.AddAttribute(62, "aria-label", "Open " + doc.Name);
                    builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(doc)));
                    builder.AddContent(64, doc.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            if (review.Note is { } reviewNote)
            {
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "fm-k");
                builder.AddContent(67, reviewNote);
                builder.CloseElement();
            }

            if (review.Bank is { } bank)
            {
                if (bank.CheckedBy is { } checkedBy)
                {
                    builder.OpenElement(68, "span");
                    builder.AddAttribute(69, "class", "fm-k");
                    builder.AddContent(70, "The bank account was read back by ");
                    // CheckedByMe swaps the checker's name for "you".
                    builder.AddContent(71, bank.CheckedByMe ? "you" : checkedBy);
                    builder.AddContent(72, bank.CheckedAt is { } at ? " on " + FormRecordWords.Stamp(at) : "");
                    builder.AddContent(73, ".");
                    builder.CloseElement();
                }
                else if (bank.CanCheck)
                {
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "fm-chg-bank");
                    builder.AddAttribute(76, "role", "group");
                    builder.AddAttribute(77, "aria-label", "Read back the bank account");
                    builder.OpenElement(78, "label");
                    builder.AddAttribute(79, "class", "ns-f ns-half");
                    builder.OpenElement(80, "span");
                    builder.AddContent(81, "Type the account number as ");
                    builder.AddContent(82, bank.ProofName ?? "the proof");
                    builder.AddContent(83, " shows it");
                    builder.CloseElement();
                    builder.OpenElement(85, "input");
                    builder.AddAttribute(86, "class", "fm-in");
                    builder.AddAttribute(87, "inputmode", "numeric");
                    builder.AddAttribute(88, "placeholder", "00-0000-0000000-000");
                    builder.AddAttribute(89, "value", BindConverter.FormatValue(_account));
                    // Each keystroke writes into _account, so the button's disabled state is
                    // re-evaluated as the user types.
                    builder.AddAttribute(90, "oninput", EventCallback.Factory.CreateBinder(this, value => _account = value, _account));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(92, "<span class=\"fm-k\">It must be the number they sent. Whoever reads it back cannot also apply it, so two people have seen it.</span>");
                    builder.OpenElement(93, "button");
                    builder.AddAttribute(94, "type", "button");
                    builder.AddAttribute(95, "class", "fm-btn ns-self");
                    // Disabled while a check runs, or while FormChanges.Digits of the typed text
                    // is shorter than ten characters.
                    builder.AddAttribute(96, "disabled", _busy || FormChanges.Digits(_account).Length < 10);
                    builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckBankAsync));
                    builder.AddContent(98, "Confirm it matches");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // The account is neither checked nor checkable by this user, so only a waiting
                    // note shows.
                    builder.AddMarkupContent(99, "<span class=\"fm-k\">The bank account waits to be read back from its proof by somebody who can see bank details.</span>");
                }
            }

            if (_failure is { } failure)
            {
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "fm-k");
                builder.AddAttribute(102, "data-tone", "bad");
                builder.AddAttribute(103, "role", "alert");
                builder.AddContent(104, failure);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // ??= keeps a single registration. If no tracker has been cascaded yet, Register is not
        // called, and the next parameters set tries again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Re-renders that pass the same Record instance do not refetch. A new instance does, even
        // one with equal content, because this compares references.
        if (ReferenceEquals(_loadedFor, Record)) return;
        _loadedFor = Record;
        await LoadAsync();
    }

    private FormRecordDto? _loadedFor;

    private async Task LoadAsync()
    {
        try
        {
            // A null review means this user may not read the changes. With _review also null, that
            // message takes the error state.
            _review = await Api.GetFormChangesAsync(Record.Row.Id);
            _failure = _review is null ? "This form's changes are not yours to read." : null;
            // Only a successful load tells the freshness source that the data is current.
            if (_review is not null) _freshnessSource?.Loaded();
        }
        catch (Exception e) { _failure = e.Message; }

        // This runs after failures too, so the parent always hears the keys. After a failed first
        // load, PfChangeRules.Keys receives a null review.
        await KeysChanged.InvokeAsync(PfChangeRules.Keys(_review, _untick));
    }

    /// <summary>The documents sent as proof for a change, by the field they were sent under.</summary>
    private IEnumerable<FormDocumentDto> Proof(FormChangeRowDto r)
    {
        var field = r.ProofField;
        if (field is null) return [];
        return Record.Documents.Where(d => d.FieldKey == field);
    }

    private async Task Toggle(string key)
    {
        // Remove returns false when the key was absent, so one call flips it: a ticked change
        // becomes unticked, and the reverse.
        if (!_untick.Remove(key)) _untick.Add(key);
        await KeysChanged.InvokeAsync(PfChangeRules.Keys(_review, _untick));
    }

    /// <summary>Opens a document sent as proof.</summary>
    private async Task OpenAsync(FormDocumentDto doc)
    {
        try
        {
            // The name and type used to open the file come back from the download, not from doc.
            // Any failure in downloading or opening gives the same message naming the document.
            var (data, name, type) = await Api.DownloadFormDocumentAsync(Record.Row.Id, doc.Id);
            await Files.OpenAsync(name, type, data);
        }
        catch (Exception)
        {
            _failure = doc.Name + " could not be opened.";
        }
    }

    private async Task CheckBankAsync()
    {
        // The handler is an EventCallback on this component, so the first await renders with _busy
        // set and the old failure cleared.
        _busy = true;
        _failure = null;
        try
        {
            var r = await Api.CheckFormChangeBankAsync(Record.Row.Id, _account);
            // Success needs Ok and a returned record. If the parent passes that record back as
            // Record, the new reference makes OnParametersSetAsync reload the review.
            if (r is not null && r.Ok && r.Record is { } moved)
            {
                // Clearing the typed number leaves nothing to resubmit if the input is shown
                // again.
                _account = "";
                await Moved.InvokeAsync(moved);
            }
            else _failure = r?.Message ?? "The bank account was not checked.";
        }
        catch (Exception e) { _failure = e.Message; }
        finally { _busy = false; }
    }
}
