/*
 * Renders a person's offboarding card as hand-built render-tree code. Until a record arrives it
 * shows a loading, error or nothing-to-offboard section. Once a record arrives it shows the
 * record's state, its stages and one row per check, then either the early-finish record or the
 * offer to finish early, plus a confirm dialog holding the reason and note form. Data comes from
 * the injected API client through LoadAsync, both when a new UserId arrives and when the cascading
 * freshness tracker calls back. Ticking a check and finishing early each replace _dto with the
 * API's reply and pass it to OnChanged. _busy and _finishing hold back background reloads while an
 * action or the dialog is in progress.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.People;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Offboarding;

/// <summary>
/// Leavers: the checks taken before they leave for good, and the routes
/// to them. Finishing early is a deliberate second step that says
/// who finished early and a reason.
/// </summary>
public class ProfileOffboardingTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Nothing loads until this is positive. OnParametersSetAsync ignores zero or negative ids and
    /// leaves the loading view in place.
    /// </summary>
    [Parameter, EditorRequired] public int UserId { get; set; }
    /// <summary>
    /// PersonFirst is passed into the OffboardingWords lines and the dialog body. PersonName
    /// appears only in the dialog title.
    /// </summary>
    [Parameter, EditorRequired] public string PersonFirst { get; set; } = "";
    [Parameter, EditorRequired] public string PersonName { get; set; } = "";
    /// <summary>
    /// Raised with the API's new record after each successful tick or early finish. It is not
    /// raised after loads.
    /// </summary>
    [Parameter] public EventCallback<OffboardingDto> OnChanged { get; set; }

    /// <summary>
    /// Created once, on the first parameters set, from the cascading tracker, and disposed with the
    /// component. It stays null when no tracker cascades.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// A held record wins over everything else when rendering, so a failed refresh keeps showing
    /// the last good record. _loaded only separates the nothing-to-offboard case from still
    /// loading.
    /// </summary>
    private OffboardingDto? _dto;
    private bool _loaded;
    /// <summary>
    /// _loadFailure shows only when no record is held. _failure holds the last tick error and shows
    /// below the check rows.
    /// </summary>
    private string? _loadFailure, _failure;
    /// <summary>
    /// True while a tick or finish request runs. It disables the buttons and form fields and makes
    /// the freshness callback skip its reload.
    /// </summary>
    private bool _busy;

    // Finishing offboarding.
    private bool _finishing;
    /// <summary>
    /// Both must be filled before Finish is enabled. The empty "Choose…" option sets _reason back
    /// to null.
    /// </summary>
    private string? _reason;
    private string _note = "";
    /// <summary>
    /// Shown inside the dialog's form, so a finish error appears beside the reason and note that
    /// were entered.
    /// </summary>
    private string? _finishFailure;

    /// <summary>
    /// The last UserId a load was started for. It starts at 0, so the first positive id always
    /// loads.
    /// </summary>
    private int _loadedFor;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var dto = _dto;
        if (dto != null)
        {
            RenderOffboarding(builder, dto);
            return;
        }

        // Reached only when no record is held, which means the first load for this user failed.
        if (_loadFailure is { } loadFailure)
        {
            // These branches use sequence numbers 171 to 179, apart from the record view's 0 to
            // 170. Blazor diffs by sequence number per code position, so each literal must stay
            // fixed to its place.
            builder.OpenElement(171, "section");
            builder.AddAttribute(172, "class", "pcard");
            builder.OpenComponent<DsStateInlineError>(173);
            builder.AddComponentParameter(174, "Title", "Offboarding did not load");
            builder.AddComponentParameter(175, "Message", loadFailure);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // A load that succeeded but returned no record means the person has nothing to offboard.
        if (_loaded)
        {
            builder.AddMarkupContent(176,
                "<section class=\"pcard\"><p class=\"rvc-none\">They have not left, so there is nothing to offboard.</p></section>");
            return;
        }

        // Shown before the first load ends, and indefinitely while UserId is not positive.
        builder.OpenElement(177, "section");
        builder.AddAttribute(178, "class", "pcard");
        builder.OpenComponent<DsStateLoading>(179);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderOffboarding(RenderTreeBuilder builder, OffboardingDto dto)
    {
        var tone = OffboardingWords.Tone(dto);

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pcard rvc");
        builder.AddAttribute(2, "aria-labelledby", "ob-title");

        builder.OpenComponent<DsCardHead>(3);
        builder.AddComponentParameter(4, "Title", "Offboarding");
        builder.AddComponentParameter(5, "Id", "ob-title");
        // Shows done checks over all checks. For example, 3 done of 7 checks reads "3 of 7".
        builder.AddComponentParameter(6, "CountWords", $"{OffboardingWords.Done(dto)} of {dto.Checks.Count}");
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "rvc-state");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "rvc-word");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "data-t", tone);
        builder.AddContent(14, OffboardingWords.Word(dto));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "rvc-line");
        builder.AddContent(18, OffboardingWords.Line(dto, PersonFirst));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "rvc-stages");
        // Every stage reuses sequence numbers 22 to 31, which is the expected pattern for content
        // repeated in a loop.
        foreach (var stage in OffboardingWords.Stages(dto))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "rvc-stage");
            builder.AddAttribute(24, "data-s", stage.State);
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "rvc-sn");
            builder.AddContent(27, stage.Name);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "rvc-sw");
            builder.AddContent(31, stage.Words);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n");

        builder.AddMarkupContent(33, "<span class=\"rvc-hh\">Checks</span>\n");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "hrl");
        foreach (var check in dto.Checks)
            RenderCheck(builder, dto, check);
        builder.CloseElement();

        // Tick errors appear once, after all the check rows, rather than inside the row that
        // failed.
        if (_failure is { } failure)
        {
            builder.OpenElement(95, "span");
            builder.AddAttribute(96, "class", "rvc-line");
            builder.AddAttribute(97, "data-t", "bad");
            builder.AddAttribute(98, "role", "alert");
            builder.AddContent(99, failure);
            builder.CloseElement();
        }

        // A recorded early finish replaces the offer. The offer appears only when the record is
        // not finished and allows finishing early.
        if (dto.FinishedEarly is { } early)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "rvc-next");
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "rvc-next-t");
            builder.AddMarkupContent(104, "<span class=\"rvc-k\">Finished early</span>\n");
            builder.OpenElement(105, "b");
            builder.AddContent(106, early.Reason);
            builder.CloseElement();
            builder.AddMarkupContent(107, "\n");
            builder.OpenElement(108, "span");
            builder.AddAttribute(109, "class", "rvc-sw");
            builder.AddContent(110, OffboardingWords.EarlyLine(early));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (dto.FinishedAt == null && dto.CanFinishEarly)
        {
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "rvc-next");
            builder.OpenElement(113, "span");
            builder.AddAttribute(114, "class", "rvc-next-t");
            builder.AddMarkupContent(115, "<span class=\"rvc-k\">Finish early</span>\n");
            builder.OpenElement(116, "b");
            builder.AddContent(117, "Finish offboarding before every check is done");
            builder.CloseElement();
            builder.AddMarkupContent(118, "\n");
            builder.OpenElement(119, "span");
            builder.AddAttribute(120, "class", "rvc-sw");
            // A null value makes Blazor leave the attribute out, so the line is marked bad only
            // when the API gives a refusal.
            builder.AddAttribute(121, "data-t", dto.FinishEarlyRefusal == null ? null : "bad");
            builder.AddContent(122, OffboardingWords.FinishLine(dto, PersonFirst));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(123, "\n");
            builder.OpenElement(124, "button");
            builder.AddAttribute(125, "type", "button");
            builder.AddAttribute(126, "class", "fm-btn");
            // A refused offer stays on screen with its line, but the button cannot be pressed. It
            // is also disabled while a tick or finish runs.
            builder.AddAttribute(127, "disabled", dto.FinishEarlyRefusal != null || _busy);
            builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFinish));
            builder.AddContent(129, "Finish offboarding now…");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the card section. The dialog below is rendered after it as a sibling, not inside
        // it.
        builder.CloseElement();

        // Always in the tree and shown or hidden by Open. Its form is built by RenderFinishForm
        // through ChildContent, using the same record.
        builder.OpenComponent<DsConfirm>(130);
        builder.AddComponentParameter(131, "Open", _finishing);
        builder.AddComponentParameter(132, "Title", "Finish offboarding for " + PersonName);
        builder.AddComponentParameter(133, "Body", OffboardingWords.FinishBody(dto, PersonFirst));
        builder.AddComponentParameter(134, "ConfirmLabel", "Finish offboarding");
        // The same rule as the guard in FinishAsync: a picked reason and a note with non-blank
        // text.
        builder.AddComponentParameter(135, "ConfirmDisabled", _busy || _reason == null || string.IsNullOrWhiteSpace(_note));
        builder.AddComponentParameter(136, "OnConfirm", EventCallback.Factory.Create(this, FinishAsync));
        // Cancel only closes the dialog. The reason and note stay until OpenFinish clears them on
        // the next opening.
        builder.AddComponentParameter(137, "OnCancel", EventCallback.Factory.Create(this, () => { _finishing = false; }));
        builder.AddAttribute(138, "ChildContent", (RenderFragment)(inner => RenderFinishForm(inner, dto)));
        builder.CloseComponent();
    }

    private void RenderCheck(RenderTreeBuilder builder, OffboardingDto dto, OffboardingCheckDto check)
    {
        var checkTone = OffboardingWords.CheckTone(check);
        // Go gives a (label, address) pair or null. It is used only when the check cannot be
        // ticked here.
        var go = OffboardingWords.Go(check, dto);

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "hrr");
        builder.AddAttribute(38, "data-t", OffboardingWords.Edge(check));
        builder.AddAttribute(39, "data-check", check.Key);

        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "hrn");
        builder.OpenElement(42, "span");
        builder.AddContent(43, check.Name);
        builder.CloseElement();
        builder.OpenElement(44, "span");
        builder.AddContent(45, check.Line);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(46, "\n");

        builder.OpenElement(47, "span");
        builder.AddAttribute(48, "class", "hrc");
        builder.AddMarkupContent(49, "<span>Status</span>");
        builder.OpenElement(50, "span");
        builder.AddAttribute(51, "class", "hrst");
        builder.OpenElement(52, "span");
        builder.AddAttribute(53, "class", "hrw");
        builder.AddAttribute(54, "data-t", checkTone);
        builder.AddContent(55, OffboardingWords.CheckWord(check));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\n");

        builder.OpenElement(57, "span");
        builder.AddAttribute(58, "class", "hrc");
        // data-m is "1" when the check is not done. The When cell below sets it when there is no
        // tick time.
        builder.AddAttribute(59, "data-m", check.State == OffboardingCheckState.Done ? null : "1");
        builder.AddMarkupContent(60, "<span>Done by</span>");
        builder.OpenElement(61, "span");
        builder.AddContent(62, OffboardingWords.DoneBy(check));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(63, "\n");

        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "hrc");
        builder.AddAttribute(66, "data-m", check.TickedAt == null ? "1" : null);
        builder.AddMarkupContent(67, "<span>When</span>");
        builder.OpenElement(68, "span");
        builder.AddContent(69, OffboardingWords.When(check));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\n");

        builder.OpenElement(71, "span");
        builder.AddAttribute(72, "class", "hrc");
        builder.AddMarkupContent(73, "<span>By hand</span>");
        builder.OpenElement(74, "span");
        builder.AddContent(75, OffboardingWords.HandWord(check));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(76, "\n");

        builder.OpenElement(77, "span");
        builder.AddAttribute(78, "class", "hrc");
        builder.AddMarkupContent(79, "<span></span>\n");
        builder.OpenElement(80, "span");
        // A row offers at most one button, and the tick button takes precedence over the link.
        if (check.CanTick)
        {
            builder.OpenElement(81, "button");
            builder.AddAttribute(82, "type", "button");
            builder.AddAttribute(83, "class", "rvc-open");
            builder.AddAttribute(84, "disabled", _busy);
            builder.AddAttribute(85, "title", OffboardingWords.TickLabel(check) + ": " + check.Name);
            // The lambda captures this row's check, so each button ticks its own check.
            builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TickAsync(check)));
            builder.AddContent(87, OffboardingWords.TickLabel(check));
            builder.CloseElement();
        }
        else if (go is { } link)
        {
            builder.OpenElement(88, "button");
            builder.AddAttribute(89, "type", "button");
            builder.AddAttribute(90, "class", "rvc-open");
            builder.AddAttribute(91, "title", link.Item1);
            // Navigates inside the app without forcing a full page load and without replacing the
            // current history entry.
            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(link.Item2, false, false)));
            builder.AddContent(93, link.Item1);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(94, "\n<span class=\"act\"></span>");
        builder.CloseElement();
    }

    private void RenderFinishForm(RenderTreeBuilder builder, OffboardingDto dto)
    {
        builder.OpenElement(139, "label");
        builder.AddAttribute(140, "class", "tdl-reason");
        builder.AddMarkupContent(141, "<span class=\"tdl-reason-label\">Why finish now</span>\n");
        builder.OpenElement(142, "select");
        builder.AddAttribute(143, "class", "tdl-reason-box");
        // An empty value selects the placeholder option, which matches a null _reason.
        builder.AddAttribute(144, "value", _reason ?? "");
        builder.AddAttribute(145, "disabled", _busy);
        builder.AddAttribute(146, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickReason));
        builder.OpenElement(147, "option");
        builder.AddAttribute(148, "value");
        builder.AddMarkupContent(149, "Choose…");
        builder.CloseElement();
        foreach (var reason in dto.Reasons)
        {
            builder.OpenElement(150, "option");
            builder.AddAttribute(151, "value", reason.Key);
            builder.AddContent(152, reason.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(153, "\n");

        builder.OpenElement(154, "label");
        builder.AddAttribute(155, "class", "tdl-reason");
        builder.AddMarkupContent(156, "<span class=\"tdl-reason-label\">Note, kept on their History and this tab with your name</span>\n");
        builder.OpenElement(157, "textarea");
        builder.AddAttribute(158, "class", "tdl-reason-box");
        builder.AddAttribute(159, "rows", "3");
        // The browser stops typing at 1000 characters.
        builder.AddAttribute(160, "maxlength", 1000);
        builder.AddAttribute(161, "spellcheck", "true");
        builder.AddAttribute(162, "lang", "en-NZ");
        builder.AddAttribute(163, "readonly", _busy);
        builder.AddAttribute(164, "value", BindConverter.FormatValue(_note));
        // Each input event writes the text into _note, so the confirm button's enabled state
        // follows typing. The next line tells the renderer that this event updates the value
        // attribute, as @bind does.
        builder.AddAttribute(165, "oninput", EventCallback.Factory.CreateBinder(this, value => _note = value, _note));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        if (_finishFailure is { } finishFailure)
        {
            builder.OpenElement(166, "span");
            builder.AddAttribute(167, "class", "rvc-line");
            builder.AddAttribute(168, "data-t", "bad");
            builder.AddAttribute(169, "role", "alert");
            builder.AddContent(170, finishFailure);
            builder.CloseElement();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered only once, because of ??=. The callback reloads and re-renders only when no
        // request is running and the dialog is closed, so a refresh cannot swap the record under a
        // pending action or the open form. InvokeAsync runs StateHasChanged on the component's
        // dispatcher.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            if (!_busy && !_finishing)
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            }
        });
        // The same user again, such as after a parent re-render, does not reload. A new user
        // clears the old record and errors so the loading view shows until the new load ends.
        if (UserId <= 0 || _loadedFor == UserId) return;
        _loadedFor = UserId;
        _dto = null;
        _loadFailure = null;
        _loaded = false;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // On success the old load error is cleared and the freshness source is told that a
            // load has finished.
            _dto = await Api.GetOffboardingAsync(UserId);
            _loadFailure = null;
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _loadFailure = ex.ToUserMessage(); }
        // Set after both success and failure, so the view always leaves its loading state.
        _loaded = true;
    }

    private void PickReason(ChangeEventArgs e) =>
        _reason = e.Value is string s && s.Length > 0 ? s : null;

    private async Task TickAsync(OffboardingCheckDto c)
    {
        // Each attempt clears the previous tick error. The finally block resets _busy whatever the
        // outcome.
        _busy = true;
        _failure = null;
        try
        {
            _dto = await Api.TickOffboardingAsync(UserId,
                new OffboardingTickRequest { Key = c.Key, Done = !c.ByHand });
            // Runs only when the API call succeeds. A failure skips it and fills _failure instead.
            await OnChanged.InvokeAsync(_dto);
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Clears the previous attempt's reason, note and error before the dialog opens.
    /// </summary>
    private void OpenFinish()
    {
        _reason = null;
        _note = "";
        _finishFailure = null;
        _finishing = true;
    }

    private async Task FinishAsync()
    {
        // Returns without a request unless a reason is picked and the note has non-blank text.
        if (_reason == null || string.IsNullOrWhiteSpace(_note)) return;
        _busy = true;
        _finishFailure = null;
        try
        {
            _dto = await Api.FinishOffboardingAsync(UserId,
                new FinishOffboardingRequest { Reason = _reason, Note = _note });
            // Closed only after success. On failure the dialog stays open with _finishFailure and
            // the entered reason and note.
            _finishing = false;
            await OnChanged.InvokeAsync(_dto);
        }
        catch (Exception ex) { _finishFailure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Used only by the check rows' link buttons.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
}
