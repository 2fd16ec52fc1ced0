/*
 * Shows the question banks as a selectable list and, for the chosen bank, its questions, with a
 * drawer to create or rename a bank, a question drawer to add or edit one, and a confirm dialog to
 * delete the bank. LoadAsync fills the list when the component starts. OpenAsync selects a bank
 * and fetches its questions. After each save, delete or question change the list is reloaded and
 * the open bank re-fetched, so counts and rows stay current. The freshness callback runs the same
 * reload-then-reopen sequence. The bank drawer and the detail card share one error field.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The question banks: a strip of banks on the left, the bank open on the right, and two drawers — one to
/// name a bank, one to write a question.
/// </summary>
public class MeetingBanksPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Every MeetingsApi call in this component passes this client.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Only used to register the bank drawer's label with Track. The returned handle is kept in
    /// _tracked and released in Dispose.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;

    /// <summary>
    /// Opens the drawer for a new bank; the drawer hands it back when it closes.
    /// </summary>
    [Parameter] public bool NewBank { get; set; }
    /// <summary>
    /// CloseBankAsync raises this with false so the parent can clear NewBank. The component never
    /// sets NewBank itself.
    /// </summary>
    [Parameter] public EventCallback<bool> NewBankChanged { get; set; }

    /// <summary>
    /// Null until the first successful load, which renders the loading state. Each LoadAsync
    /// replaces the whole list. A failed load leaves the previous list in place, but the error
    /// branch is checked first.
    /// </summary>
    private List<MeetingQuestionBankDto>? _banks;
    /// <summary>
    /// The selected bank. After each reload it is swapped for the instance with the same Id from
    /// the fresh list, or becomes null if that Id is gone.
    /// </summary>
    private MeetingQuestionBankDto? _open;
    /// <summary>
    /// Null while the open bank's questions are loading. It is set to an empty list when that load
    /// fails, so the spinner stops.
    /// </summary>
    private List<MeetingQuestionDto>? _questions;
    /// <summary>
    /// The bank drawer's field values. They are seeded from the open bank by OpenAsync and Rename,
    /// and cleared when the drawer opens for a new bank.
    /// </summary>
    private string _bankName = string.Empty;
    private string? _bankDescription;
    /// <summary>
    /// Non-null, together with a non-null _open, opens the question drawer. An Id of 0 marks a
    /// question not yet saved.
    /// </summary>
    private MeetingQuestionDto? _question;
    private string? _failure;
    /// <summary>
    /// Shared by the detail card ("That did not work") and the bank drawer ("Not saved"). A set
    /// value shows in both while both are rendered.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True only while SaveBankAsync awaits the API. It disables the save button and turns off the
    /// tracked editor label.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set when the name is blank on save, and marks the Name field.
    /// </summary>
    private bool _bad;
    private bool _editingBank;
    private bool _deletingBank;
    /// <summary>
    /// The NewBank value from the previous parameter pass. OnParametersSet uses it to catch the
    /// moment NewBank turns true.
    /// </summary>
    private bool _wasNew;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// No "discard this?" while a window's closing.
    /// </summary>
    private IDisposable? _tracked;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The render tree is written by hand. Each call site keeps a fixed sequence number, and loop
    /// bodies reuse the same numbers on every iteration, which is what Blazor's diffing expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-banks");

        // The strip of banks
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mt-banks-list");
        // Checked before the null and empty cases, so a load error replaces even a list still held
        // from an earlier success.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(4);
            builder.AddComponentParameter(5, "Title", "The banks did not load");
            builder.AddComponentParameter(6, "Message", failure);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(8, "button");
                inner.AddAttribute(9, "class", "pctl");
                inner.AddAttribute(10, "type", "button");
                // Retries the whole list load. The event callback re-renders the component once
                // the load finishes.
                inner.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(12, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_banks is null)
        {
            builder.OpenComponent<DsStateLoading>(13);
            builder.AddComponentParameter(14, "Label", "Loading the banks");
            builder.CloseComponent();
        }
        else if (_banks.Count == 0)
        {
            builder.AddMarkupContent(15, "<p class=\"dhint\">No question bank yet. New question bank starts one; a game's Keep these in a bank fills it.</p>");
        }
        else
        {
            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "mt-banklist");
            foreach (var b in _banks)
            {
                builder.OpenElement(18, "li");
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "mt-bank");
                // Compared by Id rather than by reference, because _open may come from an older
                // list. A null value leaves the attribute out entirely.
                builder.AddAttribute(22, "data-on", _open?.Id == b.Id ? "1" : null);
                // Each iteration's b is its own variable, so every button opens its own bank.
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(b)));
                builder.OpenElement(24, "b");
                builder.AddContent(25, b.Name);
                builder.CloseElement();
                builder.OpenElement(26, "span");
                builder.AddContent(27, b.QuestionCount);
                builder.AddContent(28, " ");
                // For example, a count of 1 reads "1 question" and a count of 3 reads "3
                // questions".
                builder.AddContent(29, b.QuestionCount == 1 ? "question" : "questions");
                builder.AddContent(30, b.KeeperName is { } keeper ? " · " + keeper : "");
                // The date prints as a day without a leading zero, a short month name and a
                // four-digit year.
                builder.AddContent(31, b.LastUsedAt is { } used ? $" · last used {used:d MMM yyyy}" : "");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // The bank open
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "mt-banks-detail");
        if (_open is { } open)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "mt-card");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "mt-card-head");
            builder.OpenElement(39, "h3");
            builder.AddContent(40, open.Name);
            builder.CloseElement();
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "mt-card-sub");
            builder.AddContent(44, open.Description ?? "");
            builder.CloseElement();
            builder.AddMarkupContent(45, "<span class=\"mt-sp\"></span>");
            builder.OpenComponent<DsButtonControl>(46);
            builder.AddComponentParameter(47, "Label", "Rename");
            builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create(this, () =>
            {
                // Re-seeds the fields from the open bank, so text typed earlier and then cancelled
                // is discarded.
                _bankName = open.Name;
                _bankDescription = open.Description;
                _editingBank = true;
            }));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonControl>(50);
            builder.AddComponentParameter(51, "Label", "Delete");
            builder.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create(this, () => _deletingBank = true));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonPrimary>(54);
            builder.AddComponentParameter(55, "Label", "Write a question");
            // A fresh DTO opens the question drawer. The drawer is treated as creating a question
            // as long as the DTO's Id is 0.
            builder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create(this, () => _question = new MeetingQuestionDto()));
            builder.CloseComponent();
            builder.CloseElement();

            // Shows failures from loading questions and from deleting the bank, while that bank is
            // still open.
            if (_problem is { } problem)
            {
                builder.OpenComponent<DsStateInlineError>(57);
                builder.AddComponentParameter(58, "Title", "That did not work");
                builder.AddComponentParameter(59, "Message", problem);
                builder.CloseComponent();
            }

            if (_questions is null)
            {
                builder.OpenComponent<DsStateLoading>(60);
                builder.AddComponentParameter(61, "Lines", 3);
                builder.AddComponentParameter(62, "Label", "Loading the questions");
                builder.CloseComponent();
            }
            else if (_questions.Count == 0)
            {
                builder.AddMarkupContent(63, "<p class=\"dhint\">Empty. Write a question, or keep a game's questions here from its Programme tab.</p>");
            }
            else
            {
                builder.OpenElement(64, "ol");
                builder.AddAttribute(65, "class", "mt-qs");
                // Pairs each question with its zero-based position, which is shown one-based; the
                // third question is numbered 3.
                foreach (var (item, index) in _questions.Select((x, n) => (x, n)))
                {
                    builder.OpenElement(66, "li");
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "class", "mt-item-n");
                    builder.AddContent(69, index + 1);
                    builder.CloseElement();
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "type", "button");
                    builder.AddAttribute(73, "class", "mt-q-row");
                    builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _question = item));
                    builder.OpenElement(75, "b");
                    builder.AddContent(76, item.Text);
                    builder.CloseElement();
                    builder.OpenElement(78, "span");
                    builder.AddContent(79, MeetingsCentreRules.QuestionKindWord(item.Kind));
                    builder.AddContent(80, item.Topic is { } topic ? " · " + topic : "");
                    builder.AddContent(81, item.Source is { } source ? " · from " + source : "");
                    // Omitted for questions never asked. A question asked twice reads " · asked
                    // 2×".
                    builder.AddContent(82, item.TimesAsked > 0 ? $" · asked {item.TimesAsked}×" : "");
                    builder.AddContent(83, item.LastRightPercent is { } right ? $" · {right}% right last time" : "");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(84, "<p class=\"dhint mt-pick\">Pick a bank on the left.</p>");
        }
        builder.CloseElement();

        builder.CloseElement();

        // The drawer that names a bank
        if (NewBank || _editingBank && _open is not null)
        {
            // Null means create. NewBank takes precedence if a rename was also in progress.
            var editing = NewBank ? null : _open;

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "dwrap");
            builder.AddAttribute(87, "data-open", "1");

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "dscrim");
            // Clicking outside the drawer closes it the same way as Cancel.
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseBankAsync));
            builder.CloseElement();

            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "drw");
            builder.AddAttribute(94, "role", "dialog");
            builder.AddAttribute(95, "aria-modal", "true");
            builder.AddAttribute(96, "aria-labelledby", "mt-bank-title");
            builder.AddAttribute(97, "tabindex", "-1");
            builder.AddAttribute(98, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, BankKeyAsync));
            // Keeps key presses in the drawer, including Escape, from reaching handlers further up
            // the page.
            builder.AddEventStopPropagationAttribute(99, "onkeydown", true);

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "dhead");
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "dhead-t");
            builder.AddMarkupContent(104, "<span class=\"dhead-k\">Question bank</span>");
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "dhead-n");
            builder.AddAttribute(107, "id", "mt-bank-title");
            builder.AddContent(108, editing is null ? "New question bank" : editing.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(110, "button");
            builder.AddAttribute(111, "class", "dhead-x");
            builder.AddAttribute(112, "type", "button");
            builder.AddAttribute(113, "title", "Close (Esc)");
            builder.AddAttribute(114, "aria-label", "Close");
            builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseBankAsync));
            builder.AddMarkupContent(116, "✕");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "dbody");
            builder.OpenElement(120, "label");
            builder.AddAttribute(121, "class", "dfield");
            builder.AddAttribute(122, "data-bad", _bad ? "1" : null);
            builder.AddMarkupContent(123, "<span class=\"dlab\"><span>Name</span></span>");
            builder.OpenElement(124, "input");
            builder.AddAttribute(125, "maxlength", "80");
            builder.AddAttribute(126, "autocomplete", "off");
            builder.AddAttribute(127, "placeholder", "Medication");
            builder.AddAttribute(128, "value", _bankName);
            // Updated on every keystroke. The event callback re-renders, so the value written back
            // matches what was typed.
            builder.AddAttribute(129, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _bankName = e.Value?.ToString() ?? string.Empty));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(131, "label");
            builder.AddAttribute(132, "class", "dfield");
            builder.AddMarkupContent(133, "<span class=\"dlab\"><span>What it is for</span></span>");
            builder.OpenElement(134, "input");
            builder.AddAttribute(135, "maxlength", "200");
            builder.AddAttribute(136, "autocomplete", "off");
            builder.AddAttribute(137, "value", _bankDescription);
            // Clearing the field leaves an empty string here. SaveBankAsync turns a blank
            // description into null.
            builder.AddAttribute(138, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _bankDescription = e.Value?.ToString()));
            builder.CloseElement();
            builder.CloseElement();
            if (_problem is { } saveProblem)
            {
                builder.OpenComponent<DsStateInlineError>(139);
                builder.AddComponentParameter(140, "Title", "Not saved");
                builder.AddComponentParameter(141, "Message", saveProblem);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "dfoot");
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "dfoot-row");
            builder.OpenComponent<DsButtonControl>(147);
            builder.AddComponentParameter(148, "Label", "Cancel");
            builder.AddComponentParameter(149, "OnClick", EventCallback.Factory.Create(this, CloseBankAsync));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonPrimary>(151);
            builder.AddComponentParameter(152, "Label", editing is null ? "Create the bank" : "Save");
            // Busy and Disabled follow the same flag, so a second click cannot start a parallel
            // save.
            builder.AddComponentParameter(153, "Busy", _busy);
            builder.AddComponentParameter(154, "Disabled", _busy);
            builder.AddComponentParameter(155, "OnClick", EventCallback.Factory.Create(this, SaveBankAsync));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // The drawer that writes a question
        if (_question is { } question && _open is { } forBank)
        {
            builder.OpenComponent<MeetingQuestionDrawer>(156);
            // An unsaved question is passed as null, which the drawer takes as a new question.
            builder.AddComponentParameter(157, "Question", question.Id == 0 ? null : question);
            builder.AddComponentParameter(158, "Kind", MeetingItemKind.Game);
            // Chooses add or update by the question's Id. The bank Id is captured when this frame
            // renders.
            builder.AddComponentParameter(159, "Save", new Func<SaveMeetingQuestionRequest, Task<MeetingQuestionDto>>(r =>
                question.Id == 0 ? MeetingsApi.AddBankQuestionAsync(Api, forBank.Id, r)
                                 : MeetingsApi.UpdateBankQuestionAsync(Api, forBank.Id, question.Id, r)));
            // No delete action is offered for a question that has not been saved.
            builder.AddComponentParameter(160, "Delete", question.Id == 0
                ? null
                : new Func<Task>(() => MeetingsApi.DeleteBankQuestionAsync(Api, forBank.Id, question.Id)));
            builder.AddComponentParameter(161, "OnClose", EventCallback.Factory.Create(this, () => _question = null));
            // Raised by the drawer after a change. The pane then closes the drawer and refreshes.
            builder.AddComponentParameter(162, "OnChanged", EventCallback.Factory.Create(this, QuestionChangedAsync));
            builder.CloseComponent();
        }

        // Always rendered, and Open shows or hides it. With no bank open the title concatenates as
        // "Delete ?", since a null name adds nothing.
        builder.OpenComponent<DsConfirm>(163);
        builder.AddComponentParameter(164, "Open", _deletingBank);
        builder.AddComponentParameter(165, "Title", "Delete " + _open?.Name + "?");
        builder.AddComponentParameter(166, "ConfirmLabel", "Delete");
        builder.AddComponentParameter(167, "Danger", true);
        builder.AddComponentParameter(168, "Body", "Its questions go with it. Games that copied them keep their copies.");
        builder.AddComponentParameter(169, "OnConfirm", EventCallback.Factory.Create(this, DeleteBankAsync));
        builder.AddComponentParameter(170, "OnCancel", EventCallback.Factory.Create(this, () => _deletingBank = false));
        builder.CloseComponent();
    }

    /// <summary>
    /// Registers the freshness reload only once because of ??=, tracks the bank drawer's label, and
    /// returns the first list load, after which Blazor renders again. The freshness callback uses
    /// InvokeAsync to re-render, since it is not called by a UI event of this component.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            if (_open is { } b) { await OpenAsync(b); }
            await InvokeAsync(StateHasChanged);
        });
        // The label is only reported while the bank drawer is open and no save is running. When
        // there is no WindowLifetime, the default value of Closed's type is passed.
        _tracked = Editors.Track(
            () => (NewBank || _editingBank) && !_busy ? "Name a question bank" : null,
            Lifetime?.Closed ?? default);
        return LoadAsync();
    }

    /// <summary>
    /// Releases the freshness registration and the editor tracking. Either may be null if
    /// initialization did not reach it.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// Runs on every parameter pass. Text already typed survives re-renders while NewBank stays
    /// true.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Each time the drawer opens for a new bank, it starts empty.
        if (NewBank && !_wasNew)
        {
            _bankName = string.Empty;
            _bankDescription = null;
            _problem = null;
        }
        _wasNew = NewBank;
    }

    /// <summary>
    /// Clears any earlier error first, so a retry shows the loading or list state again. On failure
    /// _banks and _open are left unchanged.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _banks = await MeetingsApi.GetQuestionBanksAsync(Api);
            // Reported only after a successful fetch.
            _freshnessSource?.Loaded();
            // If the open bank was deleted elsewhere, the lookup yields null and the detail card
            // falls back to "Pick a bank".
            if (_open is { } open) { _open = _banks.FirstOrDefault(b => b.Id == open.Id); }
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Sets the selection and the loading state before awaiting, so the highlight and spinner can
    /// show at once. Opening a bank also clears the shared error and re-seeds the drawer fields.
    /// </summary>
    private async Task OpenAsync(MeetingQuestionBankDto b)
    {
        _open = b;
        _questions = null;
        _problem = null;
        _bankName = b.Name;
        _bankDescription = b.Description;
        try { _questions = await MeetingsApi.GetBankQuestionsAsync(Api, b.Id); }
        catch (Exception ex) { _problem = ex.ToUserMessage(); _questions = []; }
    }

    // =================================================================================================
    // The bank, named
    // =================================================================================================

    private async Task BankKeyAsync(KeyboardEventArgs e)
    {
        // Any other key is ignored here. Propagation is still stopped by the drawer element.
        if (e.Key == "Escape") { await CloseBankAsync(); }
    }

    /// <summary>
    /// Leaves _bad and _problem as they are. They are reset at the next save, or when NewBank next
    /// turns true.
    /// </summary>
    private async Task CloseBankAsync()
    {
        _editingBank = false;
        if (NewBank) { await NewBankChanged.InvokeAsync(false); }
    }

    /// <summary>
    /// Validates, trims, saves, then closes the drawer and refreshes. For example, a name of "
    /// Medication " is sent as "Medication", and a description of only spaces is sent as null. A
    /// blank name stops here with _bad set and no API call.
    /// </summary>
    private async Task SaveBankAsync()
    {
        _bad = false;
        _problem = null;
        if (string.IsNullOrWhiteSpace(_bankName)) { _bad = true; return; }

        var body = new SaveQuestionBankRequest
        {
            Name = _bankName.Trim(),
            Description = string.IsNullOrWhiteSpace(_bankDescription) ? null : _bankDescription.Trim()
        };
        _busy = true;
        try
        {
            // NewBank decides between create and update. The ! relies on the rename drawer only
            // rendering while _open is set.
            var saved = NewBank ? await MeetingsApi.CreateQuestionBankAsync(Api, body)
                                : await MeetingsApi.UpdateQuestionBankAsync(Api, _open!.Id, body);
            // Closed before the reload. If the save throws, the drawer stays open so the error
            // shows under "Not saved".
            await CloseBankAsync();
            await LoadAsync();
            // Prefers the instance from the fresh list, so Ids, counts and highlight line up. It
            // falls back to the returned DTO if the list failed to load.
            await OpenAsync(_banks?.FirstOrDefault(b => b.Id == saved.Id) ?? saved);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private async Task DeleteBankAsync()
    {
        // The confirm closes first, whether or not the delete succeeds.
        _deletingBank = false;
        if (_open is not { } b) { return; }
        try
        {
            await MeetingsApi.DeleteQuestionBankAsync(Api, b.Id);
            // The selection is cleared only after the server accepts the delete. On failure the
            // bank stays open and the error shows in its card.
            _open = null;
            _questions = null;
            await LoadAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    // =================================================================================================
    // Questions
    // =================================================================================================

    private async Task QuestionChangedAsync()
    {
        _question = null;
        await LoadAsync();
        if (_open is { } b) { await OpenAsync(b); }
    }
}
