/*
 * Shows one new-staff invitation's submitted form for review and runs the decisions on it: create
 * a staff record, apply the form's changes to a person already on file, check the bank account, or
 * mark the person not hired. LoadAsync fetches a review DTO by InvitationId. BuildRenderTree and
 * its Build helpers turn that DTO into markup, picking an error, loading or content view from
 * _review and _failure. Every decision button goes through MoveAsync, which calls the API, reports
 * to the save-status service, reloads the review and raises OnChanged. The component registers
 * with a cascading freshness tracker and with the editor registry, and Dispose releases both.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The render tree is built by hand, so the integer in each builder call is a sequence number that
/// Blazor's diff uses to match frames between renders. Each call site has its own fixed number, and
/// each helper method uses a separate range so that no two call sites share a number.
/// </summary>
public class NewStaffReview : ComponentBase, IDisposable
{
    /// <summary>
    /// Reloaded on every parameter set and passed to every API call, as well as to both record-id
    /// components.
    /// </summary>
    [Parameter][EditorRequired] public int InvitationId { get; set; }

    /// <summary>
    /// OnBack fires from the header's back button. OnChanged fires only after a decision succeeds
    /// and the review has reloaded. OnMessages and OnSendAgain receive the summary row so the
    /// parent can act on it.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback<NewStaffRowDto> OnMessages { get; set; }
    [Parameter] public EventCallback<NewStaffRowDto> OnSendAgain { get; set; }

    private async Task OpenFileAsync(NewStaffReviewDto r, FormDocumentDto doc)
    {
        // _opening tells BuildSection to disable only this document's Open button and label it
        // "Opening…". The earlier failure is cleared so a retry starts with no stale message.
        _opening = doc.Id;
        _openFailure = default;

        try
        {
            // The download is keyed by the review row's form record plus the document id. The
            // server-given name, content type and bytes are then handed to the file opener.
            var (bytes, name, contentType) = await Api.DownloadFormDocumentAsync(r.Row.FormRecordId, doc.Id);
            await Files.OpenAsync(name, contentType, bytes);
        }
        catch (Exception ex)
        {
            // The message is stored with the document id so BuildSection shows it under the field
            // holding that document. An ApiException's own message is used; any other exception
            // gets a generic line naming the file.
            _openFailure = (doc.Id, ex is ApiException e ? e.Message
                : doc.Name + " could not be opened. Check the connection and try again.");
        }
        finally
        {
            // Cleared in finally so the button comes back whether the open worked or threw.
            _opening = null;
        }
    }

    /// <summary>
    /// Optional. When no tracker is cascaded, no refresh registration is made.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    protected override Task OnParametersSetAsync()
    {
        // ??= registers at most once per instance, on the first parameter set where a tracker is
        // present. The review itself is reloaded on every parameter set, which includes a change
        // of InvitationId.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        return LoadAsync();
    }

    /// <summary>
    /// Callback handed to the tracker. It does not run as one of this component's event handlers,
    /// so Blazor does not re-render automatically. StateHasChanged is therefore queued through
    /// InvokeAsync onto the renderer's dispatcher after the reload.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // The null-conditional calls cover the case where no tracker was ever cascaded.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// _review keeps the last good load. A later failed load leaves it in place and only sets
    /// _failure.
    /// </summary>
    private NewStaffReviewDto? _review;
    private string? _failure;
    /// <summary>
    /// True while MoveAsync runs; it disables every action button.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Bound to the bank account input and cleared after any successful decision.
    /// </summary>
    private string _account = "";
    /// <summary>
    /// Keys of changes the user has unticked. Ticked is the default, so an empty set means every
    /// differing change will be applied.
    /// </summary>
    private readonly HashSet<string> _untick = new();
    private Guid? _opening;
    /// <summary>
    /// Pairs a document id with its error message. Cleared by a new open attempt or by any
    /// successful load.
    /// </summary>
    private (Guid Id, string Message)? _openFailure;

    /// <summary>
    /// Its Closed value goes to the editor registry. default is passed when no lifetime is
    /// cascaded.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    private IDisposable? _tracked;

    /// <summary>
    /// The lambda returns a label only while the account box holds non-blank text, and null
    /// otherwise. This gives the registry something to report only while a number is typed but not
    /// yet confirmed.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () => _account.Trim().Length > 0 ? "New staff member's form (bank account check)" : null,
        Lifetime?.Closed ?? default);

    private async Task LoadAsync()
    {
        // A successful load replaces the review, drops any stale open failure and marks the
        // freshness source as loaded. It does not clear _failure; MoveAsync does that before each
        // decision.
        try { _review = await Api.GetNewStaffReviewAsync(InvitationId); _openFailure = null; _freshnessSource?.Loaded(); }
        catch (Exception ex) { _failure = ex is ApiException a ? a.Message : "The server did not answer."; }
    }

    /// <summary>
    /// Invariant culture keeps month abbreviations fixed whatever the browser culture is. The
    /// pattern gives the day without a leading zero, a three-letter month and a four-digit year.
    /// Null becomes an empty string.
    /// </summary>
    private static string Day(DateTime? d) => d?.ToString("d MMM yyyy", CultureInfo.InvariantCulture) ?? "";

    /// <summary>
    /// The chip text is checked in order. A created record wins. Otherwise a Submitted form reads
    /// by readiness: CanCreate first, then ForAnotherPerson, else "Cannot be made yet". Any other
    /// state is shown as its raw State string. For example, Submitted with CanCreate false and
    /// ForAnotherPerson true gives "Ready for another person".
    /// </summary>
    private static string HeadWord(NewStaffReviewDto r)
        => r.Row.CreatedAt is not null ? "Staff record made" : r.Row.State == "Submitted"
            ? (r.CanCreate ? "Ready to create" : r.ForAnotherPerson ? "Ready for another person" : "Cannot be made yet")
            : r.Row.State;

    /// <summary>
    /// "warn" only when no record exists and both CanCreate and ForAnotherPerson are false,
    /// whatever the State. Everything else is "good".
    /// </summary>
    private static string HeadTone(NewStaffReviewDto r)
        => r.Row.CreatedAt is null && !r.CanCreate && !r.ForAnotherPerson ? "warn" : "good";

    /// <summary>
    /// What blocks the action that BuildActions offers: the create blockers when there is no
    /// existing match, the apply blockers when there is one.
    /// </summary>
    private static string? Needs(NewStaffReviewDto r) => r.Match is null ? r.CreateNeeds : r.ApplyNeeds;
    /// <summary>
    /// Permission flags default to allowed when the server leaves them null. Declining a match
    /// falls back to the create permission, since declining makes a new record through
    /// CreateAsync(true).
    /// </summary>
    private static bool MayCreate(NewStaffReviewDto r) => r.MayCreate ?? true;
    private static bool MayApply(NewStaffReviewDto r) => r.MayApply ?? true;
    private static bool MayDecline(NewStaffReviewDto r) => r.MayDeclineMatch ?? MayCreate(r);

    /// <summary>
    /// Remove returns false when the key was absent, so this one call flips the key in or out of
    /// the set.
    /// </summary>
    private void Toggle(string key) { if (!_untick.Remove(key)) _untick.Add(key); }

    /// <summary>
    /// Counts changes that differ and are still ticked. With three changes where one is Same and
    /// another is unticked, the count is 1 and the button reads "Apply 1 change".
    /// </summary>
    private int ApplyCount(NewStaffMatchDto m) => m.Changes.Count(c => !c.Same && !_untick.Contains(c.Key));

    /// <summary>
    /// Each decision is wrapped as a delegate so that MoveAsync handles busy state, status, reload
    /// and notification in one place. The account number is sent exactly as typed, dashes included.
    /// </summary>
    private Task CheckBankAsync() => MoveAsync(() => Api.CheckNewStaffBankAsync(InvitationId, _account));
    /// <summary>
    /// notTheSame is true only from the "Not the same person" button, which asks for a new record
    /// even though a match exists.
    /// </summary>
    private Task CreateAsync(bool notTheSame) => MoveAsync(() => Api.CreateStaffFromFormAsync(InvitationId, notTheSame));

    /// <summary>
    /// Sends the matched person's id and the keys that differ and are still ticked. It uses the
    /// same filter as ApplyCount, so what is sent matches the number on the button.
    /// </summary>
    private Task ApplyAsync(NewStaffMatchDto m) => MoveAsync(() => Api.ApplyNewStaffAsync(
        InvitationId, new ApplyNewStaffRequest(m.PersonId,
            m.Changes.Where(c => !c.Same && !_untick.Contains(c.Key)).Select(c => c.Key).ToList())));

    private Task NotHiredAsync() => MoveAsync(() => Api.NotHiredAsync(InvitationId));

    /// <summary>
    /// Runs one decision against the server and keeps the page in step with the result.
    /// </summary>
    private async Task MoveAsync(Func<Task<InviteResultDto>> move)
    {
        // _failure is cleared first so that, while the call runs, the actions note falls back to
        // Needs or Held.
        _busy = true; _failure = null;
        // The status handle is disposed when the method returns, on every path.
        using var status = SaveStatus.Begin("The new staff member");
        try
        {
            var result = await move();
            // A result that is not Ok is a refusal, not an exception. Its Message is shown, or,
            // when that is null, its Problems joined with single spaces, so problems "A" and "B"
            // become "A B". The review is not reloaded in that case.
            if (!result.Ok)
            {
                _failure = result.Message ?? string.Join(" ", result.Problems);
                await status.FailedAsync(_failure);
                return;
            }
            // On success the typed account is cleared, which also makes the editor-tracking lambda
            // return null. The review is then reloaded, and only after that is OnChanged raised.
            await status.SucceededAsync();
            _account = "";
            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // An ApiException keeps its server message; any other exception gets a generic line.
            _failure = ex is ApiException a ? a.Message : "The server did not answer. Nothing changed.";
            await status.FailedAsync(_failure);
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// The outer card and its record-open marker render in every state. Inside, an error, loading
    /// or content view is drawn.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-card ns-one");
        builder.OpenComponent<RecordOpen>(2);
        builder.AddComponentParameter(3, "Kind", "New staff invitation");
        builder.AddComponentParameter(4, "Id", InvitationId);
        builder.CloseComponent();

        // The error panel replaces the page only when nothing has loaded yet. Once a review
        // exists, a later failure appears in the actions note instead.
        if (_failure is { } failure && _review is null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ns-pad");
            builder.OpenComponent<DsStateInlineError>(7);
            builder.AddComponentParameter(8, "Title", "What they sent did not load");
            builder.AddComponentParameter(9, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_review is not { } r)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "ns-pad");
            builder.OpenComponent<DsStateLoading>(12);
            builder.AddComponentParameter(13, "Label", "Reading what they sent");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            BuildHeader(builder, r);

            builder.AddMarkupContent(55, " ");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "ns-scroll");
            // The already-on-file panel is shown only until a staff record has been made.
            if (r.Match is { } match && r.Row.CreatedAt is null)
                BuildMatch(builder, r, match);
            foreach (var section in r.Sections)
                BuildSection(builder, r, section);
            // Draws the entry form, the checked line, or nothing, depending on the review's bank
            // flags.
            BuildBank(builder, r);
            // The deletion notice and the actions bar appear only while no staff record exists.
            // After creation the page has no decision buttons.
            if (r.Row.CreatedAt is null)
            {
                builder.OpenElement(185, "section");
                builder.AddAttribute(186, "class", "ns-sec");
                builder.OpenElement(187, "span");
                builder.AddAttribute(188, "class", "fm-k");
                builder.AddContent(189, "If nobody is made from it, this form and its documents are deleted on ");
                builder.AddContent(190, Day(r.DeletesOn));
                builder.AddContent(191, ".");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            if (r.Row.CreatedAt is null)
                BuildActions(builder, r);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the back button, the name with its status chip, the sub line, the saved-name line, the
    /// record id and the Messages button.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder, NewStaffReviewDto r)
    {
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "ns-one-h");

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "fm-back");
        builder.AddAttribute(19, "title", "Back to new staff (Alt+←)");
        builder.AddAttribute(20, "aria-label", "Back to new staff");
        // Forwards straight to the parent's OnBack callback.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(22, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(23, " ");

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "ns-one-t");

        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "ns-one-n");
        builder.AddContent(28, r.Row.Name);
        builder.AddContent(29, " ");
        builder.OpenComponent<DsChip>(30);
        builder.AddComponentParameter(31, "Label", HeadWord(r));
        builder.AddComponentParameter(32, "Tone", HeadTone(r));
        // No tooltip when the record can be created. Otherwise it shows what blocks it, falling
        // back to Held when Needs is null.
        builder.AddComponentParameter(33, "Title", r.CanCreate ? null : Needs(r) ?? r.Held);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(34, " ");

        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "fm-k");
        // Test rows get a prefix before the server-built sub line.
        builder.AddContent(37, r.Row.IsTest ? "Test · the record it makes is a test user · " : "");
        builder.AddContent(38, r.SubLine);
        builder.CloseElement();

        if (r.SavedAs is { } savedAs)
        {
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "fm-k");
            builder.AddContent(41, "Will be saved as ");
            builder.AddContent(42, savedAs);
            // The legal name is added only when present and different from the saved name. Saved
            // "A" with legal "B" reads "Will be saved as A, legal name B."
            builder.AddContent(43, r.SavedLegalName is { } legal && legal != savedAs ? ", legal name " + legal : "");
            builder.AddContent(44, ".");
            builder.AddContent(45, r.PreferredLeftOff is { } preferred
                ? " Their preferred name \"" + preferred + "\" was left off. Add it on their profile if they go by it."
                : "");
            builder.CloseElement();
        }

        builder.OpenComponent<DsRecordId>(46);
        builder.AddComponentParameter(47, "Kind", "New staff invitation");
        builder.AddComponentParameter(48, "Id", InvitationId);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(49, " ");

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "type", "button");
        builder.AddAttribute(52, "class", "fm-btn");
        // The lambda captures the row from this render and passes it to the parent.
        builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMessages.InvokeAsync(r.Row)));
        builder.AddContent(54, "Messages");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows the existing person the form matched and a grid comparing their record with the form.
    /// </summary>
    private void BuildMatch(RenderTreeBuilder builder, NewStaffReviewDto r, NewStaffMatchDto match)
    {
        builder.OpenElement(58, "section");
        builder.AddAttribute(59, "class", "ns-sec ns-match");
        builder.AddAttribute(60, "aria-label", "Already on file");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "ns-sh");
        builder.OpenElement(63, "span");
        builder.AddAttribute(64, "class", "ns-st");
        builder.AddContent(65, match.Name);
        builder.AddContent(66, " is already on file");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(67, " ");
        builder.OpenElement(68, "span");
        builder.AddAttribute(69, "class", "fm-k");
        builder.AddContent(70, match.Why);
        builder.CloseElement();

        // The comparison grid is drawn only when the server listed changes. With none, only the
        // name and reason show.
        if (match.Changes.Count > 0)
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "ns-changes");
            builder.AddAttribute(73, "role", "group");
            builder.AddAttribute(74, "aria-label", "What would change");
            builder.AddMarkupContent(75, "<div class=\"ns-chg ns-chg-h\"><span></span><span>Field</span><span>On their record</span><span>On the form</span></div>");
            foreach (var change in match.Changes)
            {
                builder.OpenElement(76, "label");
                builder.AddAttribute(77, "class", "ns-chg");
                builder.AddAttribute(78, "data-same", change.Same ? "1" : "0");
                // Without apply permission, an empty span takes the checkbox's place so every row
                // keeps four cells, matching the four spans of the header row.
                if (MayApply(r))
                {
                    builder.OpenElement(79, "input");
                    builder.AddAttribute(80, "type", "checkbox");
                    // Unchanged fields get a disabled, unchecked box. Differing fields are checked
                    // unless their key is in _untick.
                    builder.AddAttribute(81, "disabled", change.Same);
                    builder.AddAttribute(82, "checked", !change.Same && !_untick.Contains(change.Key));
                    // The handler ignores the event value and only flips the key. The next render
                    // sets checked from _untick.
                    builder.AddAttribute(83, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Toggle(change.Key)));
                    builder.AddAttribute(84, "aria-label", "Apply " + change.Label);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(85, "<span></span>");
                }
                builder.OpenElement(86, "span");
                builder.AddAttribute(87, "class", "fm-k");
                builder.AddContent(88, change.Label);
                builder.CloseElement();
                builder.AddMarkupContent(89, " ");
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "data-old", change.Same ? "0" : "1");
                // A null record value reads "Not recorded", so the cell is never blank.
                builder.AddContent(92, change.OnRecord ?? "Not recorded");
                builder.CloseElement();
                builder.AddMarkupContent(93, " ");
                builder.OpenElement(94, "b");
                builder.AddContent(95, change.OnForm);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(96, " ");
            builder.AddMarkupContent(97, "<span class=\"fm-k\">Mobile, email and home address are changed on their profile, not from here.</span>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws one form section with its state chip, its fields, any documents and an optional
    /// footer.
    /// </summary>
    private void BuildSection(RenderTreeBuilder builder, NewStaffReviewDto r, NewStaffSectionDto section)
    {
        builder.OpenElement(98, "section");
        builder.AddAttribute(99, "class", "ns-sec");
        builder.AddAttribute(100, "aria-label", section.Title);
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "ns-sh");
        builder.OpenElement(103, "span");
        builder.AddAttribute(104, "class", "ns-st");
        builder.AddContent(105, section.Title);
        builder.CloseElement();
        builder.AddMarkupContent(106, " ");
        builder.OpenComponent<DsChip>(107);
        builder.AddComponentParameter(108, "Label", section.State);
        // Any tone other than exactly "good" is drawn as "warn".
        builder.AddComponentParameter(109, "Tone", section.Tone == "good" ? "good" : "warn");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(110, " ");

        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "ns-fl");
        foreach (var field in section.Fields)
        {
            builder.OpenElement(113, "span");
            builder.AddAttribute(114, "class", "ns-fr");
            builder.OpenElement(115, "span");
            builder.AddAttribute(116, "class", "fm-k");
            builder.AddContent(117, field.Label);
            builder.CloseElement();

            // A field with at least one document lists Open buttons; otherwise its text value is
            // shown. Closed names appear only in the document branch, and they have no button.
            if (field.Files is { Count: > 0 } files)
            {
                foreach (var doc in files)
                {
                    // Only the document being opened is disabled; the other documents stay
                    // clickable.
                    var opening = _opening == doc.Id;
                    builder.OpenElement(118, "span");
                    builder.AddAttribute(119, "class", "fm-file");
                    builder.OpenElement(120, "span");
                    builder.AddAttribute(121, "class", "fm-file-n");
                    builder.OpenElement(122, "span");
                    builder.AddAttribute(123, "class", "fm-file-t");
                    builder.AddContent(124, doc.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(125, " ");
                    builder.OpenElement(126, "button");
                    builder.AddAttribute(127, "type", "button");
                    builder.AddAttribute(128, "class", "fm-tbtn");
                    builder.AddAttribute(129, "aria-label", "Open " + doc.Name);
                    builder.AddAttribute(130, "disabled", opening);
                    // The lambda captures this iteration's doc, so each button opens its own file.
                    builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFileAsync(r, doc)));
                    builder.AddContent(132, opening ? "Opening…" : "Open");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                foreach (var closed in field.Closed ?? new List<string>())
                {
                    builder.OpenElement(133, "span");
                    builder.AddAttribute(134, "class", "fm-file");
                    builder.OpenElement(135, "span");
                    builder.AddAttribute(136, "class", "fm-file-n");
                    builder.OpenElement(137, "span");
                    builder.AddAttribute(138, "class", "fm-file-t");
                    builder.AddContent(139, closed);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(140, "span");
                builder.AddAttribute(141, "class", "ns-v");
                builder.AddAttribute(142, "data-missing", field.Missing ? "1" : "0");
                builder.AddContent(143, field.Value);
                builder.CloseElement();
            }

            // The open error appears under whichever field holds the failed document, matched by
            // id.
            if (_openFailure is { } failed && field.Files?.Any(f => f.Id == failed.Id) == true)
            {
                builder.OpenElement(144, "span");
                builder.AddAttribute(145, "class", "fm-fh");
                builder.AddAttribute(146, "data-bad", "1");
                builder.AddAttribute(147, "role", "alert");
                builder.AddContent(148, failed.Message);
                builder.CloseElement();
            }

            if (field.Note is { } note)
            {
                builder.OpenElement(149, "span");
                builder.AddAttribute(150, "class", "fm-k");
                builder.AddContent(151, note);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();

        if (section.Foot is { } foot)
        {
            builder.OpenElement(152, "div");
            builder.AddAttribute(153, "class", "ns-foot");
            builder.AddContent(154, foot);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the bank account check when the server allows it, or a record of who checked it.
    /// </summary>
    private void BuildBank(RenderTreeBuilder builder, NewStaffReviewDto r)
    {
        // CanCheckBank is tested first, so the entry form takes precedence over the
        // already-checked line.
        if (r.CanCheckBank)
        {
            builder.OpenElement(155, "section");
            builder.AddAttribute(156, "class", "ns-sec");
            builder.AddAttribute(157, "aria-label", "Check the bank account");
            builder.AddMarkupContent(158, "<div class=\"ns-sh\"><span class=\"ns-st\">Check the bank account</span></div> ");
            builder.OpenElement(159, "label");
            builder.AddAttribute(160, "class", "ns-f ns-half");
            builder.AddMarkupContent(161, "<span>Type the account number as their proof of bank account shows it</span> ");
            builder.OpenElement(162, "input");
            builder.AddAttribute(163, "class", "fm-in");
            builder.AddAttribute(164, "inputmode", "numeric");
            builder.AddAttribute(165, "placeholder", "00-0000-0000000-000");
            // The value attribute, the oninput binder and SetUpdatesAttributeName together form a
            // two-way binding that updates _account on every keystroke. The button state and the
            // editor-tracking lambda therefore see the current text at once.
            builder.AddAttribute(166, "value", BindConverter.FormatValue(_account));
            builder.AddAttribute(167, "oninput", EventCallback.Factory.CreateBinder(this, value => _account = value, _account));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(168, " ");
            builder.AddMarkupContent(169, "<span class=\"fm-k\">It must be the number they typed. Whoever checks it cannot also make the record, so two people have seen it.</span> ");
            builder.OpenElement(170, "button");
            builder.AddAttribute(171, "type", "button");
            builder.AddAttribute(172, "class", "fm-btn ns-self");
            // The length test counts every character after trimming, dashes included. The full
            // "00-0000-0000000-000" pattern is 19 characters and enables the button; "12-3456" is
            // 7 and keeps it disabled.
            builder.AddAttribute(173, "disabled", _busy || _account.Trim().Length < 10);
            builder.AddAttribute(174, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckBankAsync));
            builder.AddContent(175, "Confirm it matches");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (r.BankChecked)
        {
            builder.OpenElement(176, "section");
            builder.AddAttribute(177, "class", "ns-sec");
            builder.OpenElement(178, "span");
            builder.AddAttribute(179, "class", "fm-k");
            builder.AddContent(180, "Bank account checked by ");
            builder.AddContent(181, r.BankCheckedBy);
            builder.AddContent(182, " on ");
            // The check time is given the same day-month-year pattern as Day, with an empty string
            // as the fallback argument.
            builder.AddContent(183, NzStamp.ToStamp(r.BankCheckedAt, "d MMM yyyy", ""));
            builder.AddContent(184, ".");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Draws the decision buttons and a note line below them.
    /// </summary>
    private void BuildActions(RenderTreeBuilder builder, NewStaffReviewDto r)
    {
        builder.OpenElement(192, "div");
        builder.AddAttribute(193, "class", "ns-acts");

        // With a match the choices are applying the changes to that person or declining the match;
        // without one, only create is offered. Each button also needs its permission flag.
        if (r.Match is { } match)
        {
            if (MayApply(r))
            {
                var count = ApplyCount(match);
                builder.OpenElement(194, "button");
                builder.AddAttribute(195, "type", "button");
                builder.AddAttribute(196, "class", "fm-btn fm-btnp");
                // Disabled when nothing is ticked, so an apply with an empty key list is never
                // sent from here.
                builder.AddAttribute(197, "disabled", _busy || count == 0);
                builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyAsync(match)));
                builder.AddMarkupContent(199, " Apply ");
                builder.AddContent(200, count);
                builder.AddContent(201, " ");
                builder.AddContent(202, count == 1 ? "change" : "changes");
                // An ordinal, case-sensitive check: a status starting with "Past" adds " and
                // rehire" to the label.
                builder.AddContent(203, match.Status?.StartsWith("Past", StringComparison.Ordinal) == true ? " and rehire" : "");
                builder.CloseElement();
            }
            if (MayDecline(r))
            {
                builder.OpenElement(204, "button");
                builder.AddAttribute(205, "type", "button");
                builder.AddAttribute(206, "class", "fm-btn");
                // Declining needs CanCreate because it makes a new record.
                builder.AddAttribute(207, "disabled", _busy || !r.CanCreate);
                builder.AddAttribute(208, "title", "Makes a new staff record from the form, not this person");
                builder.AddAttribute(209, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateAsync(true)));
                builder.AddContent(210, "Not the same person");
                builder.CloseElement();
            }
        }
        else if (MayCreate(r))
        {
            builder.OpenElement(211, "button");
            builder.AddAttribute(212, "type", "button");
            builder.AddAttribute(213, "class", "fm-btn fm-btnp");
            builder.AddAttribute(214, "disabled", _busy || !r.CanCreate);
            builder.AddAttribute(215, "title", "Creates the staff member and writes what they sent back onto the record");
            builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateAsync(false)));
            builder.AddContent(217, "Create the staff record");
            builder.CloseElement();
        }

        // While no record exists, these two buttons are always shown and are gated only by _busy.
        builder.OpenElement(218, "button");
        builder.AddAttribute(219, "type", "button");
        builder.AddAttribute(220, "class", "fm-btn");
        builder.AddAttribute(221, "disabled", _busy);
        builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSendAgain.InvokeAsync(r.Row)));
        builder.AddContent(223, "Ask them to fix something");
        builder.CloseElement();
        builder.AddMarkupContent(224, " ");

        builder.OpenElement(225, "button");
        builder.AddAttribute(226, "type", "button");
        builder.AddAttribute(227, "class", "fm-btn");
        builder.AddAttribute(228, "data-danger", "1");
        builder.AddAttribute(229, "disabled", _busy);
        builder.AddAttribute(230, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NotHiredAsync));
        builder.AddContent(231, "Not hired");
        builder.CloseElement();
        builder.AddMarkupContent(232, " ");

        builder.OpenElement(233, "span");
        builder.AddAttribute(234, "class", "fm-k ns-acts-note");
        // Precedence: the last failure, then the current blocker, then the hold reason, then a
        // default explanation.
        builder.AddContent(235, _failure ?? Needs(r) ?? r.Held
            ?? "Making the record writes their payroll details onto it. Raldalio still sends nothing to PaySauce.");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The framework injects these before OnInitialized runs; default! only silences the nullable
    /// warning until then.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;
    [Inject] private IFileOpener Files { get; set; } = default!;
}
