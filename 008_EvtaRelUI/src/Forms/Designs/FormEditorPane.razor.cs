/*
 * Loads one form design by its key into a draft editor, then renders a head, a load error or
 * spinner, and either a preview of the form or the tab for the chosen part of the design. The
 * editor and a shared FeContext are built together in LoadAsync; tabs and drawers change the draft
 * through the context, while the bar's save, discard, publish, preview and delete moves reach this
 * pane's methods through BarMoves. Every server write runs through WriteAsync, which sets the busy
 * flag, clears and refills the problem list, holds a publish refused for its reach in _wide so a
 * confirm dialog opens, and reloads the editor from any design the server returns. The pane also
 * registers its unsaved state with the editor registry, asks before leaving while the draft is
 * dirty, and scrolls to a field row after a render when a problem points at it.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using EvtaRel.UI.Forms.Designs.Drawers;
using EvtaRel.UI.Forms.Designs.Tabs;
using EvtaRel.UI.Forms.Phone;
using EvtaRel.UI.Forms.Surveys;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Forms.Designs;

/// <summary>
/// The design-time surface for a form type. Owns the typed draft; every tab reads and writes it through <see cref="FeContext"/>.
/// </summary>
public class FormEditorPane : ComponentBase, IDisposable
{
    /// <summary>
    /// The design's key; LoadAsync fetches by it, and it is matched against Types to find the
    /// summary and record id, so a key missing from Types still loads but shows no id and builds
    /// the editor without a summary.
    /// </summary>
    [Parameter, EditorRequired] public string TypeKey { get; set; } = "";
    [Parameter, EditorRequired] public IReadOnlyList<FormTypeSummaryDto> Types { get; set; } = Array.Empty<FormTypeSummaryDto>();
    [Parameter, EditorRequired] public EventCallback OnBack { get; set; }

    /// <summary>
    /// Open on the preview once the design has loaded. Off for a design opened to edit, on for one just
    /// added, so a new form opens on what a worker will see rather than on its settings.
    /// </summary>
    [Parameter] public bool StartInPreview { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    /// <summary>The signed-in tenant's name, for a survey's demonstration run.</summary>
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null until LoadAsync succeeds; the head and the whole body wait on it, and every move that
    /// writes assumes it is set.
    /// </summary>
    private FormDraftEditor? _ed;
    /// <summary>
    /// Built in the same step as _ed, so both are null or both are set; it carries the callbacks
    /// tabs and drawers use to reach this pane.
    /// </summary>
    private FeContext? _ctx;
    /// <summary>
    /// A load failure message; while set, the body shows the error with a retry instead of the
    /// loading state or the editor.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// The requested tab; FeTabStrip.Resolve may map it to another, and any value it does not
    /// resolve renders the fields tab.
    /// </summary>
    private string _tab = "fields";

    /// <summary>The open support-data record or publish dialog; at most one at a time.</summary>
    private FeOpen? _drawer;
    /// <summary>
    /// True for the length of a WriteAsync call and passed to the bar.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set when the member asks to go back with unsaved changes, so the bar can offer its leave
    /// choices; the bar's stay move clears it.
    /// </summary>
    private bool _leaving;
    private List<FormProblem> _problems = [];
    /// <summary>
    /// Assigned in OnInitializedAsync before the first load, and only read once the editor exists.
    /// </summary>
    private FeBar.BarMoves _moves = default!;
    private IDisposable? _tracked;
    /// <summary>
    /// The running preview; non-null means the body shows the form as filled in instead of the
    /// tabs, and any change through the context drops it.
    /// </summary>
    private FormPreview? _preview;
    /// <summary>
    /// Used as the render key of the survey run; bumping it gives a fresh run component.
    /// </summary>
    private int _previewRun;
    /// <summary>
    /// Hides the getting-started guide; while hidden, the head offers a button to bring it back.
    /// </summary>
    private bool _guideHidden;
    /// <summary>
    /// Set once a preview has been started, so the guide can tell that step has been done.
    /// </summary>
    private bool _previewed;

    /// <summary>The groups a refused publish would reach, held until the publish is confirmed or called off.</summary>
    private List<FormReachDto>? _wide;

    /// <summary>The key and version that were published from this pane, to mark the bar.</summary>
    private string? _publishedNow;

    /// <summary>Cascade this editor's dirty-ness and offer it "save and leave" when the record switcher asks.</summary>
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Null when TypeKey is not among Types; RecordOpen and DsRecordId both receive that null
        // as they are.
        var recordId = Types.FirstOrDefault(t => t.Key == TypeKey)?.Id;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd-ed");
        builder.OpenComponent<RecordOpen>(2);
        builder.AddComponentParameter(3, "Kind", "Form design");
        builder.AddComponentParameter(4, "Id", recordId);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "fd-head");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "class", "fd-back");
        builder.AddAttribute(11, "title", "Back to form designs (Alt+←)");
        builder.AddAttribute(12, "aria-label", "Back to form designs");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestBack));
        builder.OpenComponent<DsStrokeIcon>(14);
        builder.AddComponentParameter(15, "Kind", "back");
        builder.AddComponentParameter(16, "Size", "14px");
        builder.CloseComponent();
        builder.CloseElement();
        // The head's name, chips and meta line need the editor, so before a load only the back
        // button shows.
        if (_ed is { } head)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "fd-head-t");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "fd-head-row");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "fd-head-n");
            builder.AddContent(23, head.Name);
            builder.CloseElement();
            builder.OpenComponent<DsChip>(24);
            builder.AddComponentParameter(25, "Label", Chip(head));
            builder.CloseComponent();
            if (head.Hold is { Length: > 0 } hold)
            {
                builder.OpenComponent<DsChip>(26);
                builder.AddComponentParameter(27, "Label", hold);
                builder.AddComponentParameter(28, "Tone", "warn");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "fd-k");
            builder.AddContent(32, MetaLine(head));
            builder.CloseElement();
            builder.OpenComponent<DsRecordId>(34);
            builder.AddComponentParameter(35, "Kind", "Form design");
            builder.AddComponentParameter(36, "Id", recordId);
            builder.CloseComponent();
            builder.CloseElement();
            // The button only makes sense where the guide has something to show for this kind of
            // body and no preview covers the tabs it sits above.
            if (_guideHidden && FormGuide.KindWord(head.Body) is not null && _preview is null)
            {
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "type", "button");
                builder.AddAttribute(39, "class", "fd-btn");
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _guideHidden = false; }));
                builder.AddContent(41, "Getting started");
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // The three body states are exclusive: a failure wins, then a missing editor or context
        // shows loading, else the loaded editor.
        if (_failure is { } failure)
        {
            RenderFragment retry = b =>
            {
                b.OpenElement(46, "button");
                b.AddAttribute(47, "class", "fd-btn");
                b.AddAttribute(48, "type", "button");
                b.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                b.AddContent(50, "Try again");
                b.CloseElement();
            };
            builder.OpenComponent<DsStateInlineError>(42);
            builder.AddComponentParameter(43, "Title", "The form did not load");
            builder.AddComponentParameter(44, "Message", failure);
            builder.AddComponentParameter(45, "ChildContent", retry);
            builder.CloseComponent();
        }
        else if (_ed is null || _ctx is null)
        {
            builder.OpenComponent<DsStateLoading>(51);
            builder.AddComponentParameter(52, "Label", "Loading the form");
            builder.CloseComponent();
        }
        else
        {
            // Sequence numbers here are constants per call site so the renderer can diff frames;
            // each branch below keeps its own range.
            builder.OpenComponent<FeBar>(53);
            builder.AddComponentParameter(54, "Ed", _ed);
            builder.AddComponentParameter(55, "Busy", _busy);
            builder.AddComponentParameter(56, "Problems", _problems);
            builder.AddComponentParameter(57, "Leaving", _leaving);
            builder.AddComponentParameter(58, "Previewing", _preview is not null);
            builder.AddComponentParameter(59, "Moves", _moves);
            builder.AddComponentParameter(60, "OnGoTo", EventCallback.Factory.Create<string>(this, GoToFieldAsync));
            // Example: publishing key "visit" leaving PublishedVersion 3 stores "visit:3"; the bar
            // stays marked until the editor's key or published version no longer gives that
            // string.
            builder.AddComponentParameter(61, "JustPublished", _publishedNow == $"{_ed.Key}:{_ed.PublishedVersion}");
            builder.CloseComponent();

            // A survey previews as its demonstration run, not as a field list.
            if (_preview is { } sp && SurveyRules.IsSurvey(sp.Body))
            {
                // Falls back to "us" when the tenant name is blank or whitespace.
                var tenant = string.IsNullOrWhiteSpace(Auth.TenantName) ? "us" : Auth.TenantName;
                RenderFragment run = b =>
                {
                    b.OpenComponent<SurveyRun>(69);
                    b.AddComponentParameter(70, "Inline", true);
                    b.AddComponentParameter(71, "Invite", SurveyListRules.PreviewInvite(_ed!.Name, sp.Body, NzClock.Today));
                    b.AddComponentParameter(72, "Tenant", tenant);
                    b.AddComponentParameter(73, "OnClose", EventCallback.Factory.Create(this, () => { _previewRun++; }));
                    // Keyed on _previewRun, so when OnClose bumps the counter the old run is
                    // dropped and a new one starts from the beginning.
                    b.SetKey(_previewRun);
                    b.CloseComponent();
                };
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "fd-body");
                builder.OpenComponent<PfPreview>(64);
                builder.AddComponentParameter(65, "Name", _ed.Name);
                builder.AddComponentParameter(66, "Tenant", tenant);
                builder.AddComponentParameter(67, "Invite", SurveyListRules.PreviewInvite(_ed.Name, sp.Body, NzClock.Today));
                builder.AddComponentParameter(68, "ChildContent", run);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_preview is { } pv)
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "fd-pvbar");
                builder.AddAttribute(76, "data-tour", "forms-preview-as");
                builder.AddMarkupContent(77, "<span class=\"fd-k\" aria-hidden=\"true\">Fill it in as</span>");
                builder.OpenComponent<FdSeg>(78);
                // The choices of who is filling the form come from the body; picking one writes
                // straight to the preview's As.
                builder.AddComponentParameter(79, "Options", FormPreview.AsOptions(pv.Body));
                builder.AddComponentParameter(80, "Value", pv.As);
                builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, a => { pv.As = a; }));
                builder.AddComponentParameter(82, "Label", "Fill it in as");
                builder.CloseComponent();
                builder.CloseElement();

                RenderFragment fields = b =>
                {
                    b.OpenComponent<FormFieldsView>(91);
                    b.AddComponentParameter(92, "Body", pv.Body);
                    b.AddComponentParameter(93, "Answers", pv.Answers);
                    // Writing is always on here, so the preview takes answers like a live fill,
                    // and each change goes back through pv.Set.
                    b.AddComponentParameter(94, "Writing", true);
                    b.AddComponentParameter(95, "WriteStep", pv.WriteStep);
                    b.AddComponentParameter(96, "Changed", EventCallback.Factory.Create<(string, FormValue)>(this, c => { pv.Set(c.Item1, c.Item2); }));
                    b.AddComponentParameter(97, "Quiz", pv.Quiz);
                    b.AddComponentParameter(98, "Preview", pv);
                    b.CloseComponent();
                };
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "fd-body");
                builder.OpenComponent<PfPreview>(86);
                builder.AddComponentParameter(87, "Name", _ed.Name);
                builder.AddComponentParameter(88, "Preview", pv);
                builder.AddComponentParameter(89, "Changed", EventCallback.Factory.Create<(string, FormValue)>(this, c => { pv.Set(c.Item1, c.Item2); }));
                builder.AddComponentParameter(90, "ChildContent", fields);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                if (!_guideHidden)
                {
                    builder.OpenComponent<FeGuide>(99);
                    builder.AddComponentParameter(100, "Ed", _ed);
                    builder.AddComponentParameter(101, "Previewed", _previewed);
                    builder.AddComponentParameter(102, "CanPublish", _ed.Design.CanPublish);
                    builder.AddComponentParameter(103, "OnGo", EventCallback.Factory.Create<FormGuideStage>(this, Go));
                    builder.AddComponentParameter(104, "OnHide", EventCallback.Factory.Create(this, () => { _guideHidden = true; }));
                    builder.CloseComponent();
                }
                builder.OpenComponent<FeTabStrip>(105);
                builder.AddComponentParameter(106, "Ed", _ed);
                builder.AddComponentParameter(107, "Value", _tab);
                builder.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<string>(this, t => { _tab = t; }));
                builder.CloseComponent();
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "fd-help");
                builder.AddContent(112, FeTabStrip.Help(_tab, _ed));
                builder.CloseElement();

                // Each tab takes two sequence numbers, the component and its Ctx parameter, which
                // is why the cases below step by two.
                void Tab<T>(int sequence) where T : IComponent
                {
                    builder.OpenComponent<T>(sequence);
                    builder.AddComponentParameter(sequence + 1, "Ctx", _ctx);
                    builder.CloseComponent();
                }

                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "fd-body");
                // Resolve decides which tab to show from the requested one and the editor, so a
                // tab name this body does not support can land elsewhere.
                switch (FeTabStrip.Resolve(_tab, _ed))
                {
                    case "steps": Tab<FeStepsTab>(116); break;
                    case "outcomes": Tab<FeOutcomesTab>(118); break;
                    case "actions": Tab<FeSuggestionsTab>(120); break;
                    case "links": Tab<FeLinksTab>(122); break;
                    case "levels": Tab<FeLevelsTab>(124); break;
                    case "sending": Tab<FeSendingTab>(126); break;
                    case "settings": Tab<FeSettingsTab>(128); break;
                    case "weeks": Tab<FeWeeksTab>(130); break;
                    default: Tab<FeFieldsTab>(132); break;
                }
                builder.CloseElement();
            }

            if (_drawer is { } open)
            {
                builder.OpenComponent<FeDrawerHost>(134);
                builder.AddComponentParameter(135, "Ctx", _ctx);
                builder.AddComponentParameter(136, "Open", open);
                builder.AddComponentParameter(137, "Publish", new Func<Task>(PublishAsync));
                builder.CloseComponent();
            }

            RenderFragment reach = b =>
            {
                // Reads _wide when the fragment renders; an empty list renders no lines while the
                // dialog is closed.
                foreach (var g in _wide ?? new List<FormReachDto>())
                {
                    b.OpenElement(147, "p");
                    b.AddAttribute(148, "class", "ds-confirm-body");
                    b.AddContent(149, FormReachWords.Line(g));
                    b.CloseElement();
                }
            };
            // Always rendered so its state persists; it opens only while _wide holds the groups a
            // refused publish would reach.
            builder.OpenComponent<DsConfirm>(138);
            builder.AddComponentParameter(139, "Open", _wide is not null);
            builder.AddComponentParameter(140, "Title", "This design reaches a lot of people");
            builder.AddComponentParameter(141, "Body", "A tier means that tier and every tier above it, and the widest tier is every staff member with a login. Check these are meant:");
            builder.AddComponentParameter(142, "ConfirmLabel", "Publish anyway");
            builder.AddComponentParameter(143, "CancelLabel", "Back to the design");
            builder.AddComponentParameter(144, "OnConfirm", EventCallback.Factory.Create(this, PublishAnywayAsync));
            // Cancelling just forgets the held groups; nothing is published and the draft stays as
            // it is.
            builder.AddComponentParameter(145, "OnCancel", EventCallback.Factory.Create(this, () => { _wide = null; }));
            builder.AddComponentParameter(146, "ChildContent", reach);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The registry asks through this callback for a name only while the draft has unsaved changes,
    /// and gets null otherwise; the lifetime's closed token is handed along when one is cascaded.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => _ed is { IsDirty: true } e ? EditorRegistry.Name("Form design", e.Name) : null, Lifetime?.Closed ?? default);

    /// <summary>
    /// Releases the registration, so a closed pane stops being reported as unsaved.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    protected override Task OnInitializedAsync()
    {
        // The moves are positional, so their order has to match the BarMoves constructor; the
        // preview move closes any drawer before starting, and leaving the preview only clears it.
        _moves = new FeBar.BarMoves(
            SaveAsync,
            DiscardDraftAsync,
            Undo,
            () => { _drawer = new FeOpenPublish(); StateHasChanged(); },
            () => { _leaving = false; StateHasChanged(); },
            () => OnBack.InvokeAsync(),
            () => { _drawer = null; StartPreview(); StateHasChanged(); },
            () => { _preview = null; StateHasChanged(); },
            DeleteAsync);
        // The component counts as initialised only once this first load has finished or failed.
        return LoadAsync();
    }

    /// <summary>Load the draft through to the current published design, or show why it failed to.</summary>
    private async Task LoadAsync()
    {
        // Clearing the failure and rendering first shows the loading state during a retry, since
        // the editor is still null after a failed load.
        _failure = null;
        StateHasChanged();
        try
        {
            // A cancellation is not caught below, so it propagates out of the load instead of
            // becoming a message.
            var design = await Api.GetFormDesignAsync(TypeKey);
            var type = Types.FirstOrDefault(t => t.Key == TypeKey);
            // With a summary found in Types, the editor gets both the design and its type summary.
            _ed = type is null ? new FormDraftEditor(design) : new FormDraftEditor(design, type);
            _ctx = new FeContext
            {
                Ed = _ed,
                Types = Types,
                Changed = () => { _preview = null; StateHasChanged(); },
                Open = open => { _drawer = open; StateHasChanged(); },
                GoTab = tab => { _drawer = null; _tab = tab; StateHasChanged(); },
                Write = WriteAsync,
                GoTo = GoToFieldAsync,
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // An API error shows its own message; any other exception gets a general one.
            _failure = ex is ApiException api ? api.Message : "The form could not be loaded.";
        }
        StateHasChanged();
        // The preview only opens on request and when the body has at least one step, so an empty
        // new design opens on its tabs.
        if (StartInPreview && _ed is { Body.Steps.Count: > 0 }) StartPreview();
    }

    /// <summary>Switch straight to the preview, as it will run: the demonstration run for a survey, where a preview on its own would show nothing of one.</summary>
    private void StartPreview()
    {
        // Each call builds a fresh preview, so earlier answers in a previous preview are not kept.
        _preview = new FormPreview(_ed!.Body, _ed.Design.Lists);
        _previewed = true;
    }

    /// <summary>Something below asked to move the designer to <paramref name="stage"/>; one route through every kind of place to go.</summary>
    private void Go(FormGuideStage stage)
    {
        // Preview and publish go through the same moves as the bar, so the guide gets the same
        // behaviour; every other stage closes the drawer and opens its tab, or fields when it
        // names none.
        switch (stage.Go)
        {
            case FormGuideGo.Preview: _moves.Preview(); break;
            case FormGuideGo.Publish: _moves.Publish(); break;
            default: _drawer = null; _tab = stage.Tab ?? "fields"; break;
        }
    }

    /// <summary>The chip in the head: "system form" or "practice", then the draft or published version.</summary>
    private static string Chip(FormDraftEditor ed) =>
        (ed.IsSystemForm ? "System form · " : ed.Body.Settings.Practice ? "Practice · " : "")
        + (ed.HasChanges ? $"Draft · v{ed.NextVersion}" : $"v{ed.PublishedVersion}");

    /// <summary>The line under the name in the head: published date, then who has an open draft and since when.</summary>
    private static string MetaLine(FormDraftEditor ed)
    {
        // Example: published v3 with a stamp, 1250 filed, no draft gives "v3 published" and the
        // stamp, then "1,250 filed", then "No draft open", joined by dots.
        var t = ed.Design.Type;
        // A version without a published time still reads as published, just without the stamp.
        var published = t.PublishedVersion is { } v
            ? $"v{v} published" + (t.PublishedAt is { } at ? " " + Raldalio.Core.Time.NzStamp.ToStamp(at, "d MMM yyyy") : "")
            : "Never published";
        var draft = t.DraftVersion is { } dv
            ? $"{t.DraftBy ?? "Someone"} changed this draft" + (t.DraftAt is { } da ? " on " + da.ToString("d MMM yyyy, h:mm tt").ToLowerInvariant() : "")
            : "No draft open";
        // N0 groups thousands and drops decimals from the filed count.
        return $"{published} · {t.Filed:N0} filed · {draft}";
    }

    private void RequestBack()
    {
        // With unsaved changes the bar is told to ask instead of going back straight away.
        if (_ed is { IsDirty: true }) { _leaving = true; return; }
        OnBack.InvokeAsync();
    }

    private Task<bool> SaveAsync()
    {
        // Without an editor there is nothing to save, so this reports failure rather than calling
        // the server.
        return _ed is null ? Task.FromResult(false) : WriteAsync(() => Api.SaveFormDraftAsync(_ed.Key, _ed.Request));
    }

    /// <summary>
    /// Goes through WriteAsync, so the returned design replaces the draft in the editor when the
    /// server sends one.
    /// </summary>
    private Task DiscardDraftAsync() => WriteAsync(() => Api.DiscardFormDraftAsync(_ed!.Key));

    private async Task DeleteAsync()
    {
        // Goes back to the list only after a delete the server accepted; a refusal stays on the
        // pane with its problems shown.
        if (await WriteAsync(() => Api.DeleteFormTypeAsync(_ed!.Key))) await OnBack.InvokeAsync();
    }

    private void Undo()
    {
        // Reloads the editor from the design it last loaded, which drops every unsaved edit.
        _ed?.Load(_ed.Design);
        SetProblems([]);
        StateHasChanged();
    }

    /// <summary>Save what is unsaved, then publish; the publish dialog closes whatever the outcome.</summary>
    private async Task PublishAsync()
    {
        if (_ed is null) return;
        // A dirty draft is saved first; a failed save stops the publish.
        var ok = !_ed.IsDirty || await SaveAsync();
        // False asks the server to publish without overriding a reach check; a refusal for reach
        // sets _wide and returns false.
        if (ok) ok = await WriteAsync(() => Api.PublishFormAsync(_ed!.Key, false));
        // Uses the published version the editor holds after WriteAsync loaded any design the
        // server returned.
        if (ok) _publishedNow = $"{_ed!.Key}:{_ed.PublishedVersion}";
        // The dialog closes on success, on problems and on a held publish alike, so the reach
        // confirmation can open on its own.
        _drawer = null;
        StateHasChanged();
    }

    /// <summary>Publish a design the server held back for its reach, once the member has confirmed it.</summary>
    private async Task PublishAnywayAsync()
    {
        // Closes the confirm dialog before the write, whatever its outcome.
        _wide = null;
        if (_ed is null) return;
        // True overrides the reach check the member has just confirmed.
        if (await WriteAsync(() => Api.PublishFormAsync(_ed!.Key, true))) _publishedNow = $"{_ed!.Key}:{_ed.PublishedVersion}";
        StateHasChanged();
    }

    private void SetProblems(List<FormProblem> problems)
    {
        _problems = problems;
        // Only problems tied to a field key go to the tabs for marking rows; general ones stay in
        // the bar's list.
        if (_ctx is not null) _ctx.Marked = problems.Where(p => p.Field.Length > 0).ToList();
    }

    /// <summary>
    /// Go to the field a form problem was found on: close whatever is open over it, give the fields tab, and scroll the row
    /// into view.
    /// </summary>
    private Task GoToFieldAsync(string fieldKey)
    {
        _drawer = null;
        _preview = null;
        _tab = "fields";
        // The scroll waits for the render that shows the fields tab, since the row is only on the
        // page after it.
        _scrollTo = FeContext.RowId(fieldKey);
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>The row the next render should bring into view; one read and then spent, so a tab the member opens later does not keep scrolling itself back.</summary>
    private string? _scrollTo;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render, so it does nothing unless a field was asked for.
        if (_scrollTo is not { } id) return;
        // Cleared before the await so a render during the call does not scroll again.
        _scrollTo = null;
        // Immediate rather than smooth, and the id goes in as a quoted string, so nothing here interpolates a member's text.
        try { await Js.InvokeVoidAsync("eval", $"(function(r){{if(!r)return;r.scrollIntoView({{block:'center'}});var b=r.querySelector('.fd-rmain');if(b)b.focus({{preventScroll:true}});}})(document.getElementById({System.Text.Json.JsonSerializer.Serialize(id)}))"); }
        catch (Exception) { /* no view to move; the row is still on the page */ }
    }

    private async Task<bool> WriteAsync(Func<Task<FormSaveResultDto>> write)
    {
        // Busy is set and old problems cleared before the call, so the bar shows the write under
        // way with no stale problems.
        _busy = true;
        // Every write starts from an empty problem list.
        SetProblems([]);
        StateHasChanged();
        try
        {
            var result = await write();
            // Too many people reach it: hold the publish until the member confirms it.
            if (!result.Ok && result.Wide.Count > 0)
            {
                // Checked before the general failure, so a publish refused only for its reach
                // opens the confirm dialog instead of listing problems.
                _wide = result.Wide;
                return false;
            }
            // Problems come from the field-marked list if any, else from plain messages with no
            // field key, else one general message, so a refusal always shows something.
            if (!result.Ok)
            {
                SetProblems(result.Marked.Count > 0 ? result.Marked
                    : result.Problems.Count > 0 ? result.Problems.Select(p => new FormProblem("", p)).ToList()
                    : [new FormProblem("", "The server refused the change without saying why.")]);
                return false;
            }
            // A design in the result replaces the draft in the editor, which brings its versions
            // and saved state up to date.
            if (result.Design is { } design) _ed!.Load(design);
            return true;
        }
        catch (Exception ex)
        {
            // Any exception becomes a problem rather than escaping to the caller, so every caller
            // only sees true or false.
            SetProblems([new FormProblem("", ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.")]);
            return false;
        }
        finally
        {
            // Runs on every path, including the early returns above, so the busy flag never
            // sticks.
            _busy = false;
            StateHasChanged();
        }
    }
}
