/*
 * Shows an editable ladder of tiers, each holding positions, and keeps it in step with the server.
 * The ladder is either approval tiers or note tiers, chosen by Ladder. LoadAsync fetches the
 * ladder into a NoteTierBoard, which holds every unsaved edit. BuildRenderTree draws that board,
 * and its handlers change it through drag and drop, a per-row tier picker, and rename, add and
 * remove. SaveAsync sends the draft and swaps in the server's reply. The page's freshness pill and
 * the editor registry both read the same board, so neither reloads over a dirty draft nor loses
 * track of one.
 */
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Application.DTOs.Roles;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Admin;

public class NoteTiersBoard : ComponentBase, IDisposable
{
    /// <summary>
    /// Rows whose RoleId equals this get data-focus="1"; when it is null no row matches.
    /// </summary>
    [Parameter] public int? Focus { get; set; }

    /// <summary>
    /// Gates every edit: rename and remove buttons, draggable rows, the tier picker, MoveTo, Drop
    /// and AddTier all return or hide without it.
    /// </summary>
    [Parameter] public bool CanManage { get; set; }

    /// <summary>
    /// Drawn only when the list has at least one segment; the segment whose Key equals ViewValue
    /// has its Count replaced by the board's current lane count.
    /// </summary>
    [Parameter] public IReadOnlyList<DsSegmentScope.Segment>? ViewTabs { get; set; }
    [Parameter] public string? ViewValue { get; set; }
    /// <summary>
    /// Handed straight to the strip, so a new selection goes to the parent and this component never
    /// sets ViewValue itself.
    /// </summary>
    [Parameter] public EventCallback<string> ViewChanged { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;


    /// <summary>
    /// Role id of the row being dragged; it stays null when the drag started on a row that may not
    /// move, so a drop then does nothing.
    /// </summary>
    private int? _drag;


    /// <summary>
    /// Raw search text; it is trimmed at render time and only filters which rows show, never the
    /// board itself.
    /// </summary>
    private string _q = string.Empty;

    // An optional gate over positions, for whoever might act on only some of them.
    [Parameter] public Func<int, bool>? MayChange { get; set; }

    /// <summary>
    /// With no gate given every role may move; callers still combine this with CanManage.
    /// </summary>
    private bool MayMove(int roleId)
        => MayChange?.Invoke(roleId) ?? true;


    /// <summary>
    /// Raised, after the board is replaced, with the server's reply to a note-tier save.
    /// </summary>
    [Parameter] public EventCallback<NoteTiersDto> Saved { get; set; }

    // Which ladder this board edits.
    [Parameter] public TierLadder Ladder { get; set; }

    /// <summary>
    /// The approval-ladder counterpart of Saved, raised only when Ladder is Approvals.
    /// </summary>
    [Parameter] public EventCallback<ApprovalTiersDto> ApprovalSaved { get; set; }

    private string Noun => Ladder == TierLadder.Approvals
      ? "approval tiers" : "note tiers";

    private string About => Ladder == TierLadder.Approvals
      ? "A form step can name a tier. Holders of a position at that tier, or any tier above it, can act on the step. The top tier is the narrowest."
      : "The top tier is the most restricted. Holders read notes at their own tier and every tier below it, and can restrict a note they write to any of those.";

    /// <summary>
    /// Builds one unnamed group listing the lanes top-down, each with its key, name and a count
    /// label, for example 1 gives "1 position" and 3 gives "3 positions". It is rebuilt for every
    /// movable row on each render.
    /// </summary>
    private static IReadOnlyList<DsPick.Group> TierChoices(NoteTierBoard b)
    {
        var seats = new List<DsPick.Option>();
        seats.AddRange(b.TopDown.Select(l => new DsPick.Option(l.Key, l.Name,
            b.ChipsIn(l).Count == 1 ? "1 position" : $"{b.ChipsIn(l).Count} positions", null, null)));
        return [new DsPick.Group(null!, [.. seats])];
    }

    /// <summary>
    /// Key of the one lane whose name is open in an input; null when none is.
    /// </summary>
    private string? _renaming;

    /// <summary>
    /// Enter and Escape both only close the input: the name was already written on each keystroke,
    /// so Escape keeps what was typed.
    /// </summary>
    private void RenameKey(KeyboardEventArgs e)
    {
        if (e.Key is "Enter" or "Escape")
        {
            _renaming = null;
        }
    }

    /// <summary>
    /// Reached from a row's tier picker; it repeats the permission checks, and a key that matches
    /// no lane is ignored.
    /// </summary>
    private void MoveTo(int roleId, string laneKey)
    {
        if (!CanManage || !MayMove(roleId))
        {
            return;
        }
        var lane = _board?.Lanes.FirstOrDefault(l => l.Key == laneKey);
        if (lane is not null)
        {
            _board!.Move(roleId, lane);
        }
    }

    /// <summary>
    /// Public so a parent can call it; it asks for a render itself because it may run outside this
    /// component's own event handlers.
    /// </summary>
    public void AddTier()
    {
        if (!CanManage || _board is not { } b)
        {
            return;
        }
        // Inserts at index 1 of Lanes, or at 0 when the board has no lanes, then opens the new
        // lane for renaming.
        var lane = b.AddAt(Math.Min(1, b.Lanes.Count));
        _renaming = lane.Key;
        StateHasChanged();
    }


    /// <summary>
    /// Null while loading or after a failed load; loading and saving each replace it whole.
    /// </summary>
    private NoteTierBoard? _board;
    /// <summary>
    /// A load error; while set, the board is replaced by an error card with a retry button.
    /// </summary>
    private string? _failure;

    /// <summary>The load that never happened and the save that did not take are
    /// kept apart, so a failed save does not take away the board.</summary>
    private string? _saveFailure;
    /// <summary>
    /// True only while SaveAsync awaits the server; the save bar shows it.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Key of the lane under a drag, drawn as data-over so that lane can be highlighted.
    /// </summary>
    private string? _over;

    private FreshnessSource? _freshnessSource;
    private IDisposable? _tracked;

    // Freshness tracking, so the page's Updated pill tells an administrator the
    // list changed under them while they were away. Same shape as the other
    // admin lists; a board refresh swaps the whole NoteTierBoard, which resets
    // the tier lanes and position positions and so has to wait while there is
    // an unsaved draft.
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>Called by the page's Updated pill on its watched cadence.</summary>
    private async Task RefreshForPillAsync()
    {
        // A reload would discard the draft, so the pill's poll is skipped while the board is
        // dirty.
        if (_board is { IsDirty: true })
        {
            return;
        }
        await LoadAsync();
        // Goes through InvokeAsync because the pill calls this on its own schedule, outside this
        // component's event handling.
        await InvokeAsync(StateHasChanged);
    }

    protected override Task OnInitializedAsync()
    {
        // ??= keeps registration to once; with no cascaded tracker the pill never calls back.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Returning the load task lets Blazor render the loading card first and render again when
        // the load ends.
        return LoadAsync();
    }

    // The refresh source is removed as part of disposal so an in-flight pill poll
    // can't call into this component once it's gone.
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        // Ends the editor registry's tracking of this board's unsaved draft.
        _tracked?.Dispose();
    }

    /// <summary>
    /// Its Closed token is handed to the editor registry; without a cascade, default is used.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    protected override void OnInitialized()
    {
        // Runs before OnInitializedAsync. The registry gets a label only while the board is dirty
        // and null otherwise.
        _tracked = Editors.Track(() => _board is { IsDirty: true } ? "Note tiers" : null, Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// Draws one of three states: the load error, the loading card while the board is null, or the
    /// board with its search bar, lanes and save bar.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tr");
        if (_failure is { } failure)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ds-card");
            builder.OpenComponent<DsStateInlineError>(4);
            builder.AddComponentParameter(5, "Title", "The " + Noun + " did not load");
            builder.AddComponentParameter(6, "Message", failure);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(8, "button");
                retry.AddAttribute(9, "class", "pctl");
                retry.AddAttribute(10, "type", "button");
                // Retry goes through LoadAsync, which clears both error fields and the board
                // first.
                retry.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(12, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_board is null)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "ds-card");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tr-load");
            builder.OpenComponent<DsStateLoading>(17);
            builder.AddComponentParameter(18, "Lines", 5);
            builder.AddComponentParameter(19, "Label", "Loading the " + Noun);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            var b = _board;
            var query = _q.Trim();

            builder.OpenComponent<DsListBar>(20);
            builder.AddComponentParameter(21, "Card", true);
            builder.AddComponentParameter(22, "Search", _q);
            // Only stores the text; the callback's re-render applies the filter.
            builder.AddComponentParameter(23, "SearchChanged", EventCallback.Factory.Create<string>(this, (string v) => { _q = v; }));
            builder.AddComponentParameter(24, "Placeholder", "Search a position");
            builder.AddComponentParameter(25, "About", About);
            builder.AddComponentParameter(26, "AboutLabel", "About " + Noun);
            builder.AddAttribute(27, "Before", (RenderFragment)(before =>
            {
                if (ViewTabs is { Count: > 0 } tabs)
                {
                    before.OpenComponent<DsKindStrip>(28);
                    before.AddComponentParameter(29, "Bare", true);
                    before.AddComponentParameter(30, "Class", "sr-flt");
                    before.AddComponentParameter(31, "AriaLabel", "Which tiers");
                    before.AddComponentParameter(32, "Value", ViewValue);
                    before.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, ViewChanged));
                    before.AddComponentParameter(34, "Segments", (IReadOnlyList<DsSegmentScope.Segment>)tabs
                        .Select(t => t.Key == ViewValue ? t with { Count = b.Lanes.Count } : t)
                        .ToList());
                    before.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "tr-list");
            // Lanes are drawn top-down, and the same list is used for the rung index below.
            var lanes = b.TopDown;
            foreach (var lane in lanes)
            {
                var all = b.ChipsIn(lane);
                // With a query, only positions whose names contain it, ignoring case, are shown;
                // the lane header still renders even when nothing matches.
                IReadOnlyList<NoteTierPositionDto> shown = query.Length == 0
                    ? all
                    : all.Where(c => c.RoleName.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
                // Rung comes from the lane's name, its index and the lane count, for example the
                // second of four lanes gives index 1 and count 4.
                var rung = TierStepRules.Step(lane.Name, IndexIn(lanes, lane), lanes.Count);

                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "tr-tier ds-rung");
                builder.AddAttribute(40, "data-rung", rung);
                builder.AddAttribute(41, "data-over", _over == lane.Key ? "1" : "0");
                builder.AddAttribute(42, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, () => { _over = lane.Key; }));
                // Browsers allow a drop only where dragover's default is prevented, so without
                // this the ondrop handler never fires.
                builder.AddEventPreventDefaultAttribute(43, "ondragover", true);
                builder.AddAttribute(44, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () =>
                {
                    // Only clears the highlight if this lane still owns it, so a leave that
                    // arrives after the next lane's dragover doesn't wipe that lane's highlight.
                    if (_over == lane.Key)
                    {
                        _over = null;
                    }
                }));
                builder.AddAttribute(45, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => { Drop(lane); }));
                builder.AddEventPreventDefaultAttribute(46, "ondrop", true);

                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "tr-th");
                if (CanManage && _renaming == lane.Key)
                {
                    builder.OpenElement(49, "input");
                    builder.AddAttribute(50, "class", "tr-name");
                    builder.AddAttribute(51, "value", lane.Name);
                    builder.AddAttribute(52, "maxlength", "60");
                    builder.AddAttribute(53, "aria-label", "Tier name");
                    builder.AddAttribute(54, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
                    {
                        // Writes the lane's name directly on every keystroke; an empty input
                        // leaves an empty name.
                        lane.Name = e.Value?.ToString() ?? string.Empty;
                    }));
                    builder.AddAttribute(55, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _renaming = null; }));
                    builder.AddAttribute(56, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, RenameKey));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(57, "b");
                    builder.AddAttribute(58, "class", "tr-tn");
                    builder.AddContent(59, lane.Name);
                    builder.CloseElement();
                }
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "tr-meta");
                builder.AddContent(62, b.Meta(lane));
                builder.CloseElement();
                builder.AddMarkupContent(63, "<span class=\"tr-gap\"></span>");
                // Marks the lane with nothing above it, and only when there is more than one lane.
                if (b.Above(lane) is null && b.Lanes.Count > 1)
                {
                    builder.OpenElement(64, "span");
                    builder.AddAttribute(65, "class", "tr-meta");
                    builder.AddContent(66, Ladder == TierLadder.Approvals ? "Narrowest" : "Most restricted");
                    builder.CloseElement();
                }
                if (CanManage && _renaming != lane.Key)
                {
                    builder.OpenElement(67, "button");
                    builder.AddAttribute(68, "type", "button");
                    builder.AddAttribute(69, "class", "adm-lnk");
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _renaming = lane.Key; }));
                    builder.AddContent(71, "Rename");
                    builder.CloseElement();
                }
                // The board decides which lanes can go; RemoveLine becomes the button's tooltip.
                if (CanManage && b.CanRemove(lane))
                {
                    builder.OpenElement(72, "button");
                    builder.AddAttribute(73, "type", "button");
                    builder.AddAttribute(74, "class", "adm-lnk");
                    builder.AddAttribute(75, "title", b.RemoveLine(lane));
                    builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { b.Remove(lane); }));
                    builder.AddContent(77, "Remove");
                    builder.CloseElement();
                }
                builder.CloseElement();

                foreach (var c in shown)
                {
                    // Decides both whether the row can be dragged and whether it gets a tier
                    // picker.
                    var movable = CanManage && MayMove(c.RoleId);
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "tr-row");
                    builder.AddAttribute(80, "draggable", movable ? "true" : "false");
                    // Flags rows the board reports as moved in the draft.
                    builder.AddAttribute(81, "data-moved", b.Moved(c.RoleId) ? "1" : "0");
                    builder.AddAttribute(82, "data-focus", c.RoleId == Focus ? "1" : "0");
                    builder.AddAttribute(83, "data-drag", _drag == c.RoleId ? "1" : "0");
                    builder.AddAttribute(84, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () =>
                    {
                        // Records the role only when the row may move, which keeps Drop from
                        // acting on a locked row.
                        _drag = movable ? c.RoleId : null;
                    }));
                    builder.AddAttribute(85, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () =>
                    {
                        // Clears both drag fields whether or not a drop happened.
                        _drag = null;
                        _over = null;
                    }));
                    builder.OpenElement(86, "span");
                    builder.AddAttribute(87, "class", "tr-pn");
                    builder.OpenElement(88, "b");
                    builder.AddContent(89, c.RoleName);
                    builder.CloseElement();
                    builder.OpenElement(90, "i");
                    builder.AddContent(91, PositionPaneRules.People(c.People));
                    builder.CloseElement();
                    builder.CloseElement();
                    // Rows that may move get a picker preset to their current lane; others just
                    // show that lane's name.
                    if (movable)
                    {
                        builder.OpenComponent<DsPick>(92);
                        builder.AddComponentParameter(93, "Groups", TierChoices(b));
                        builder.AddComponentParameter(94, "Value", lane.Key);
                        builder.AddComponentParameter(95, "Title", "Move " + c.RoleName + " to a tier");
                        builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, (string k) => { MoveTo(c.RoleId, k); }));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenElement(97, "span");
                        builder.AddAttribute(98, "class", "tr-meta");
                        builder.AddContent(99, lane.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // Checks the unfiltered list, so a lane whose positions are all hidden by the
                // search shows neither rows nor this message.
                if (all.Count == 0)
                {
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "tr-empty");
                    builder.AddContent(102, CanManage ? "No positions. Move one here with the tier at the right of its line." : "No positions.");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<DsSaveBar>(104);
            builder.AddComponentParameter(105, "Class", "tr-foot");
            builder.AddComponentParameter(106, "HasChanges", b.IsDirty);
            builder.AddComponentParameter(107, "Count", b.ChangeCount);
            builder.AddComponentParameter(108, "Line", b.ChangeLine);
            // A failed save's message takes precedence over the board's own problem.
            builder.AddComponentParameter(109, "Problem", _saveFailure ?? b.Problem);
            // Only a board problem blocks saving; a failed save can be retried.
            builder.AddComponentParameter(110, "Blocked", b.Problem != null);
            builder.AddComponentParameter(111, "Saving", _saving);
            builder.AddComponentParameter(112, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
            // Discard reloads from the server, which drops the draft and any save error.
            builder.AddComponentParameter(113, "OnDiscard", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Clears both errors and the board first, so the loading card shows during the request. On
    /// success the board is built from the reply and the freshness source is told a load happened.
    /// On failure the message goes to _failure and the board stays null.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = _saveFailure = null;
        _board = null;                              
        try
        {
            NoteTierBoard b;
            if (Ladder == TierLadder.Approvals)
            {
                var a = await Api.GetApprovalTiersAsync();
                b = new NoteTierBoard(a);
            }
            else
            {
                var n = await Api.GetNoteTiersAsync();
                b = new NoteTierBoard(n);
            }
            _board = b;
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Moves the dragged role only if the drag recorded one and editing is still allowed; the drag
    /// state is cleared either way.
    /// </summary>
    private void Drop(NoteTierBoard.Lane lane)
    {
        if (_drag is { } roleId && CanManage && MayMove(roleId))
        {
            _board?.Move(roleId, lane);
        }
        _drag = null;
        _over = null;
    }

    /// <summary>
    /// Does nothing unless the board is dirty and reports no problem. On success the board is
    /// rebuilt from the server's reply, which ends the draft, and then the matching Saved callback
    /// is raised. On failure the draft is kept and the message goes to _saveFailure; _saving is
    /// reset in every case.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_board is not { IsDirty: true, Problem: null })
        {
            return;
        }

        _saving = true;
        _saveFailure = null;
        try
        {
            if (Ladder == TierLadder.Approvals)
            {
                var saved = await Api.UpdateApprovalTiersAsync(_board!.ToApprovalRequest());
                _board = new NoteTierBoard(saved);
                await ApprovalSaved.InvokeAsync(saved);
            }
            else
            {
                var saved = await Api.UpdateNoteTiersAsync(_board!.ToRequest());
                _board = new NoteTierBoard(saved);
                await Saved.InvokeAsync(saved);
            }
        }
        catch (Exception ex)
        {
            _saveFailure = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Finds a lane by reference, not by value: for lanes [A, B, C], B gives 1. A lane not in the
    /// list gives 0, the same as the first one.
    /// </summary>
    private static int IndexIn<T>(IReadOnlyList<T> ladder, T lane) where T : class
    {
        for (var i = 0; i < ladder.Count; i++)
        {
            if (ReferenceEquals(ladder[i], lane))
            {
                return i;
            }
        }
        return 0;
    }
}
