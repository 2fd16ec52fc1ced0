/*
 * Runs the "view as" drawer as a short wizard. Opening the drawer resets all picker state, then
 * loads either the list of positions or, when a position is preselected, that position's detail.
 * The question list in Steps is recomputed on each access from the preselect, the chosen mode and
 * whether the person route is offered, and _step is a 1-based index into it. The Next, Back and
 * rail buttons move _step; entering the Who step loads the position's holders once per role. The
 * last step hands the choice to ViewAsState and closes the drawer through OnClose only when no
 * error message comes back.
 */
using Raldalio.Application.DTOs.Impersonation;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

/// <summary>
/// View as, one question at a time: first the position, then whose view,
/// then (on the person route) who, then a last look before starting.
///
/// A shell drawer, not a screen: it hangs over the shell, takes the whole
/// viewport, and stops taking input while it is shut.
/// </summary>
public partial class ViewAsPicker : ComponentBase
{
    /// <summary>One step per question, in the order they are asked.</summary>
    private enum Step { WhichPosition, WhoseView, Who, Last }

    /// <summary>
    /// Used only to read a position's bundles detail; everything else goes through ViewAsState.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Supplies the demo flag, the listable positions and holders, and the two start calls, each of
    /// which reports failure as a message string.
    /// </summary>
    [Inject] private ViewAsState ViewAs { get; set; } = null!;

    /// <summary>
    /// Set by the host; the picker resets itself only when this goes from false to true, not on
    /// every render while open.
    /// </summary>
    [Parameter] public bool Open { get; set; }
    /// <summary>
    /// Invoked after a successful start and on every close request (scrim, close button, Escape)
    /// made while no start is running.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>What the viewer holds now: not offered.</summary>
    [Parameter] public string? OwnRoleName { get; set; }

    /// <summary>Whether the Person option may be offered at all.</summary>
    [Parameter] public bool CanPerson { get; set; }

    /// <summary>
    /// The viewer's own rank, passed to ViewAsRules for the person-route check and used as the
    /// position's rank until a summary or detail supplies one.
    /// </summary>
    [Parameter] public int ViewerRank { get; set; } = 10000;

    /// <summary>The shell has a Positions tab to leave by.</summary>
    [Parameter] public bool HasPositionsTab { get; set; } = true;

    /// <summary>
    /// A position given already needs no choosing: the picker opens on it.
    /// </summary>
    [Parameter] public int? Preselect { get; set; }

    /// <summary>
    /// The value of Open seen on the previous parameter set, so a closed-to-open transition can be
    /// told apart from a re-render while already open.
    /// </summary>
    private bool _wasOpen;
    /// <summary>
    /// True while a start call is in flight; it disables every control and makes close requests
    /// no-ops, so a second start or a close cannot race the first.
    /// </summary>
    private bool _starting;

    /// <summary>
    /// 1-based index into Steps, not a Step value: the same number names a different question
    /// depending on how many questions the current route has.
    /// </summary>
    private int _step = 1;
    /// <summary>
    /// The one error line shown above the body; each loader and StartAsync overwrites it, and a
    /// fresh opening clears it.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Already filtered by ViewAsRules.Listable, so the viewer's own role name is not among them.
    /// </summary>
    private IReadOnlyList<ImpersonatableRoleDto> _positions = [];
    /// <summary>
    /// The route the viewer has chosen; it can stay Person even with nobody picked, which is why
    /// EffectiveMode exists.
    /// </summary>
    private ViewAsMode _mode = ViewAsMode.Position;

    private bool _positionsLoading;

    /// <summary>
    /// The chosen position; it stays null until one is picked, unless Preselect supplies it at
    /// opening, and it gates Next on the first step, forward jumps and StartAsync.
    /// </summary>
    private int? _roleId;
    /// <summary>
    /// The list row the position was picked from; used for the name and rank while the fuller
    /// detail is loading or if that read fails.
    /// </summary>
    private ImpersonatableRoleDto? _summary;

    private bool _detailLoading;
    /// <summary>
    /// The fuller record read from the API; when present it wins over _summary for name, rank and
    /// holder count.
    /// </summary>
    private Raldalio.Application.DTOs.Roles.PositionBundlesDto? _detail;

    private IReadOnlyList<ImpersonatableUserDto> _holders = [];
    private bool _holdersLoading;
    /// <summary>
    /// The role whose holders are in _holders; it lets LoadHoldersAsync skip a second read for the
    /// same role, and it stays null after a failed read so the next entry tries again.
    /// </summary>
    private int? _holdersFor;

    /// <summary>
    /// Raw search text; ViewAsRules.Search and CountLine decide how it is matched and whether it
    /// counts as a filter.
    /// </summary>
    private string _query = string.Empty;

    private ImpersonatableUserDto? _person;
    /// <summary>
    /// Read from ViewAsState at each opening and passed to the person start call and to the wording
    /// of the bullets and foot line.
    /// </summary>
    private bool _demo;

    /// <summary>
    /// Falls back from detail to summary to a generic phrase, so the text never shows a null name.
    /// </summary>
    private string RoleName =>
        _detail?.RoleName ?? _summary?.RoleName ?? "this position";

    /// <summary>
    /// Before the detail arrives this is the number of holders loaded so far, which is 0 until the
    /// Who step has been entered.
    /// </summary>
    private int HolderCount => _detail?.HolderCount ?? _holders.Count;

    /// <summary>
    /// Defaults to ViewerRank when no position is known yet, so PersonOffered is computed against
    /// the viewer's own rank in that case.
    /// </summary>
    private int PositionRank =>
        _detail?.Rank ?? _summary?.Rank ?? ViewerRank;

    /// <summary>Whether the picker opened on a position given already, so none is asked for.</summary>
    private bool FromRecord => Preselect is not null;

    /// <summary>Next waits for a position on the position question; every other step may go on.</summary>
    private bool CanGoOn => Current != Step.WhichPosition || _roleId is not null;

    /// <summary>A step behind is always open; one ahead only once a position is chosen.</summary>
    private bool CanJump(int n) => n >= 1 && n <= Steps.Count && (n <= _step || _roleId is not null);

    /// <summary>Whether the person route is offered on this position.</summary>
    private bool PersonOffered =>
        ViewAsRules.IsPersonOfferedOnPosition(CanPerson, PositionRank, ViewerRank);

    /// <summary>
    /// Person counts only when someone is actually picked; choosing the person route and then
    /// picking nobody still starts a position view.
    /// </summary>
    private ViewAsMode EffectiveMode =>
        _mode == ViewAsMode.Person && _person is not null ? ViewAsMode.Person : ViewAsMode.Position;

    /// <summary>
    /// Uses the same test as EffectiveMode, so the title names a person only when one is picked.
    /// </summary>
    private string Title =>
        _mode == ViewAsMode.Person && _person is not null
            ? "View as " + _person.FullName
            : "View as this position";

    /// <summary>
    /// With only a summary, the subtitle is built with no authority label and zero holders, and a
    /// trailing zero-holders phrase is replaced by a full stop so an unknown count is not shown as
    /// zero.
    /// </summary>
    private string Subtitle =>
        _detail is not null
            ? ViewAsRules.PositionSubtitle(
                _detail.RoleName,
                _detail.Rank,
                AuthorityOption.For(_detail.AuthorityLevel).Label,
                _detail.HolderCount)
            : _summary is not null
                ? ViewAsRules.PositionSubtitle(_summary.RoleName, _summary.Rank, null, 0).Replace(" · 0 people hold it.", ".")
                : "See the app as somebody holding a position sees it.";

    /// <summary>The question list: Who is asked only on the person route.</summary>
    private IReadOnlyList<string> Steps
    {
        get
        {
            // Built new on each access, so a change of mode or PersonOffered reshapes the rail and
            // the step count at once. For example, with no preselect on the person route there are
            // four questions; with a preselect on the position route there are two.
            List<string> steps = [];

            if (!FromRecord) steps.Add("Which position");
            steps.Add("Whose view");
            if (_mode == ViewAsMode.Person && PersonOffered) steps.Add("Who");
            steps.Add("Before you start");

            return steps;
        }
    }

    /// <summary>
    /// The clamp keeps a stale _step inside the current list after the list shrinks, and the label
    /// is mapped back to a Step so the body and foot can switch on it.
    /// </summary>
    private Step Current => Steps[Math.Clamp(_step, 1, Steps.Count) - 1] switch
    {
        "Which position" => Step.WhichPosition,
        "Whose view" => Step.WhoseView,
        "Who" => Step.Who,
        _ => Step.Last
    };

    /// <summary>
    /// Uses &gt;= so a _step left beyond a shortened list still counts as the last step.
    /// </summary>
    private bool IsLast => _step >= Steps.Count;

    /// <summary>
    /// Recomputed on each access from the loaded holders and the current query; nothing is cached
    /// between renders.
    /// </summary>
    private IReadOnlyList<ImpersonatableUserDto> Shown => ViewAsRules.Search(_holders, _query);

    /// <summary>
    /// Loading work runs only when the drawer opens; parameter changes while it stays open or shut
    /// leave the picker's state alone.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Open && !_wasOpen)
            await OpenAsync();

        // Recorded after the open check so the next parameter set compares against this one.
        _wasOpen = Open;
    }

    /// <summary>
    /// Every field a previous session could have left behind is cleared here before any loading
    /// starts.
    /// </summary>
    private async Task OpenAsync()
    {
        // Read before the reset so a failure here throws before any state is touched.
        _demo = await ViewAs.DemoAsksWhoAsync();

        // A fresh opening: nothing of the last one is still on screen.
        _error = null;
        _step = 1;
        _mode = ViewAsMode.Position;
        _person = null;
        _query = string.Empty;
        _holders = [];
        _holdersFor = null;
        _detail = null;
        _summary = null;
        // A preselected position counts as chosen from the start, so Next and the rail are open
        // without a pick.
        _roleId = Preselect;

        // With a preselect there is no position list to show, so only that position's detail is
        // read; otherwise the list is read and the detail waits for a pick.
        if (FromRecord)
            await LoadDetailAsync(Preselect!.Value);
        else
            await LoadPositionsAsync();
    }

    /// <summary>
    /// On failure the list is emptied and the error set, so the position step shows the "nothing to
    /// view as" note under the error.
    /// </summary>
    private async Task LoadPositionsAsync()
    {
        _positionsLoading = true;

        try
        {
            // Filtered here once rather than at render time, so the rendered list and the empty
            // check see the same positions.
            _positions = ViewAsRules.Listable(await ViewAs.PositionsAsync(), OwnRoleName);
        }
        catch (Exception ex)
        {
            _positions = [];
            _error = "The positions could not be read. " + ex.ToUserMessage();
        }
        finally
        {
            _positionsLoading = false;
        }
    }

    /// <summary>
    /// Picking the same position again is a no-op, so the holders cache and any picked person
    /// survive a repeated click.
    /// </summary>
    private async Task PickPositionAsync(ImpersonatableRoleDto position)
    {
        if (_roleId == position.RoleId) return;

        _roleId = position.RoleId;
        _summary = position;
        // A new position invalidates the picked person and the cached holders, because both belong
        // to the old role; _mode is kept, so a chosen person route stays chosen.
        _person = null;
        _holders = [];
        _holdersFor = null;

        // _summary is set before this await, so the header shows the new name and rank while the
        // detail loads.
        await LoadDetailAsync(position.RoleId);
    }

    /// <summary>
    /// Called from OpenAsync for a preselect and from PickPositionAsync; a failed read leaves
    /// _detail null, and the name and rank then fall back to _summary when one exists.
    /// </summary>
    private async Task LoadDetailAsync(int roleId)
    {
        _detailLoading = true;
        // Clearing here removes an error left from an earlier read once a new position is being
        // read.
        _error = null;

        try
        {
            _detail = await Api.GetPositionBundlesAsync(roleId);
        }
        catch (Exception ex)
        {
            _detail = null;
            _error = "The position could not be read. " + ex.ToUserMessage();
        }
        finally
        {
            _detailLoading = false;
        }
    }

    /// <summary>
    /// Reads the holders of the chosen role, at most once per role while the cache holds.
    /// </summary>
    private async Task LoadHoldersAsync()
    {
        // Nothing to do without a chosen role, or when _holders already belongs to this role.
        if (_roleId is not { } roleId || _holdersFor == roleId) return;

        _holdersLoading = true;

        try
        {
            _holders = await ViewAs.HoldersAsync(roleId, RoleName);
            // Marked only after a successful read, so the cache never claims a role whose holders
            // were not read.
            _holdersFor = roleId;
        }
        catch (Exception ex)
        {
            // On failure the list is emptied, so RenderWho shows the "nobody holds it" line
            // beneath the error.
            _holders = [];
            _error = "The people who hold it could not be read. " + ex.ToUserMessage();
        }
        finally
        {
            _holdersLoading = false;
        }
    }

    /// <summary>
    /// A null input value becomes an empty query, which shows all loaded holders.
    /// </summary>
    private void OnSearch(ChangeEventArgs e) => _query = e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Moves back without calling EnterAsync, so stepping back never triggers a read.
    /// </summary>
    private void Back()
    {
        if (_step > 1) _step--;
    }

    /// <summary>
    /// Used by the rail; the target is checked by CanJump and clamped again in case the list
    /// changed since the rail was drawn.
    /// </summary>
    private void Jump(int n)
    {
        if (!CanJump(n)) return;

        _step = Math.Clamp(n, 1, Steps.Count);
        // Fired without awaiting so the click returns at once; EnterAsync calls StateHasChanged
        // itself so the holders appear once read.
        _ = EnterAsync();
    }

    /// <summary>
    /// Drives both Next and Start: on the last step it starts, otherwise it advances one question.
    /// </summary>
    private async Task NextAsync()
    {
        // Ignored while a start is running, and on the position step until a position is chosen.
        if (_starting || !CanGoOn) return;

        // The button label reads "Start viewing" on the last step, so a click there starts instead
        // of advancing.
        if (IsLast)
        {
            await StartAsync();
            return;
        }

        // Leaving Who with nobody picked falls back to the position view.
        if (Current == Step.Who && _person is null) _mode = ViewAsMode.Position;

        // Steps may have just shrunk, so the next index is capped. For example, without a
        // preselect, leaving Who (step 3 of 4) with nobody picked drops Who from the list, leaving
        // 3 questions; min(4, 3) gives step 3, now "Before you start".
        _step = Math.Min(_step + 1, Steps.Count);
        await EnterAsync();
    }

    /// <summary>
    /// Runs the work a step needs on arrival; only Who needs any, the holders list.
    /// </summary>
    private async Task EnterAsync()
    {
        if (Current == Step.Who)
        {
            await LoadHoldersAsync();
            // Needed because Jump does not await this call, so the render after its click can come
            // before the holders are read.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Does nothing without a chosen role; otherwise it starts the view the last step describes.
    /// </summary>
    private async Task StartAsync()
    {
        // Copies the role id out so the start call uses one value even if a later click changes
        // _roleId.
        if (_roleId is not { } roleId) return;

        _starting = true;
        _error = null;

        try
        {
            // The person route is taken only when EffectiveMode says someone is picked, which is
            // what makes the _person! access hold.
            _error = EffectiveMode == ViewAsMode.Person
                ? await ViewAs.StartAsPersonAsync(_person!.UserId, roleId, _demo)
                : await ViewAs.StartAsync(roleId);

            // A returned message keeps the drawer open with that message shown; null means the
            // view started and the host is told to close.
            if (_error is null) await OnClose.InvokeAsync();
        }
        finally
        {
            // Cleared in finally so the controls come back even if a start call throws.
            _starting = false;
        }
    }

    /// <summary>
    /// A close request during a start is swallowed rather than queued.
    /// </summary>
    private Task CloseAsync() => _starting ? Task.CompletedTask : OnClose.InvokeAsync();

    /// <summary>
    /// Escape is the only key handled; the handler sits on the dialog, so it fires while focus is
    /// anywhere inside it.
    /// </summary>
    private Task OnKeyDown(KeyboardEventArgs e) =>
        e.Key == "Escape" ? CloseAsync() : Task.CompletedTask;

    /// <summary>
    /// One foot line per question; on the last step the text depends on the route and, for the
    /// person route, on the demo flag.
    /// </summary>
    private string FootRule => Current switch
    {
        Step.WhichPosition => "A position above your own is not offered: a view can only narrow what you see, never widen it.",
        Step.WhoseView => "A position is the whole of somebody's access, so this is the whole of what they see.",
        Step.Who => "Picking a person shows what THEY see — their teams and their reach, not yours.",
        _ => EffectiveMode == ViewAsMode.Person
            ? _demo
                ? "Anything changed here is put back at the demo's nightly reset."
                : "Nothing is written while you are looking, so there is nothing to undo when you leave."
            : "The view lasts until you return, and does not survive signing in again."
    };

    /// <summary>
    /// Builds the drawer by hand with fixed sequence numbers; each number stands for one place in
    /// this code, which Blazor's diffing relies on, so reuse or renumbering changes how updates are
    /// matched.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        // The drawer is always rendered; only this flag and inert below tell it to show or hide.
        builder.AddAttribute(2, "data-open", Open ? "1" : "0");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dscrim");
        // The scrim sits behind the drawer and closes it on click, subject to the same starting
        // guard as the close button.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "drw va-drw");
        builder.AddAttribute(9, "data-wide", "1");
        builder.AddAttribute(10, "role", "dialog");
        builder.AddAttribute(11, "aria-modal", "true");
        builder.AddAttribute(12, "aria-label", "View as");
        // While shut the drawer stays in the page but takes no focus or input.
        builder.AddAttribute(13, "inert", !Open);
        builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));

        RenderHead(builder);

        if (Steps.Count > 1) RenderRail(builder);

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "va-body");

        // The error sits above whichever step is showing, so a failed read or start is visible on
        // any step.
        if (_error is { } error)
        {
            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "dnote");
            builder.AddAttribute(51, "data-tone", "bad");
            builder.AddAttribute(52, "role", "alert");
            builder.AddContent(53, error);
            builder.CloseElement();
        }

        // Steps are drawn from Current, not from _step, so the same number can draw different
        // bodies on different routes.
        switch (Current)
        {
            case Step.WhichPosition:
                RenderWhichPosition(builder);
                break;
            case Step.WhoseView:
                RenderWhoseView(builder);
                break;
            case Step.Who:
                RenderWho(builder);
                break;
            default:
                RenderLast(builder);
                break;
        }

        builder.CloseElement();
        builder.AddMarkupContent(270, "\n");

        RenderFoot(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Header with the admin tag, the title and the subtitle, both derived from the current state,
    /// and a close button disabled during a start.
    /// </summary>
    private void RenderHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "dhead");

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "dhead-t");
        builder.AddMarkupContent(19, "<span class=\"dhead-k\">Admin</span>\n");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "dhead-n");
        builder.AddContent(22, Title);
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "dhead-s");
        builder.AddContent(26, Subtitle);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n");

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "class", "dhead-x");
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "title", "Close");
        builder.AddAttribute(32, "disabled", _starting);
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddMarkupContent(34, "✕");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// One pip per question; each is a button that jumps to its step when CanJump allows.
    /// </summary>
    private void RenderRail(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "va-rail");

        var steps = Steps;
        for (var i = 0; i < steps.Count; i++)
        {
            // n is a fresh local per iteration, so each pip's click handler captures its own step
            // number.
            var n = i + 1;
            var label = steps[i];

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "va-pip");
            builder.AddAttribute(40, "data-state", n == _step ? "on" : n < _step ? "done" : "todo");
            // Pips ahead stay disabled until a position is chosen, and all are disabled during a
            // start.
            builder.AddAttribute(41, "disabled", _starting || !CanJump(n));
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Jump(n)));
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "va-pipn");
            builder.AddContent(45, n);
            builder.CloseElement();
            builder.AddContent(46, label);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Position list with a loading state and an empty note; the empty note also shows after a
    /// failed read, since that empties the list.
    /// </summary>
    private void RenderWhichPosition(RenderTreeBuilder builder)
    {
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "va-sec");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "va-sh");
        builder.OpenElement(58, "span");
        builder.AddAttribute(59, "class", "va-sn");
        builder.AddContent(60, _step);
        builder.CloseElement();
        builder.AddMarkupContent(61, "<span class=\"va-st\">Which position</span>");
        builder.CloseElement();

        if (_positionsLoading)
        {
            builder.OpenComponent<DsStateLoading>(62);
            builder.AddComponentParameter(63, "Label", "Reading the positions");
            builder.CloseComponent();
        }
        else if (_positions.Count == 0)
        {
            // Wording follows the Listable filter: after it, no position is left to offer.
            builder.AddMarkupContent(64, "<p class=\"dnote\">No position sits at or below yours, so there is nothing to view as.</p>");
        }
        else
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "va-list");

            foreach (var position in _positions)
            {
                // Marks the chosen row; rows are compared by role id, so a preselected id also
                // marks its row.
                var on = _roleId == position.RoleId;

                builder.OpenElement(67, "button");
                builder.AddAttribute(68, "type", "button");
                builder.AddAttribute(69, "class", "va-opt");
                builder.AddAttribute(70, "data-on", on ? "1" : "0");
                builder.AddAttribute(71, "disabled", _starting);
                // Each row's handler captures its own position from the foreach variable.
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickPositionAsync(position)));
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "va-mark");
                builder.AddAttribute(75, "data-on", on ? "1" : "0");
                builder.CloseElement();
                builder.AddMarkupContent(76, "\n");
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "va-opt-t");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "va-rn");
                builder.AddContent(81, position.RoleName);
                builder.CloseElement();
                builder.AddMarkupContent(82, "\n");
                builder.OpenElement(83, "span");
                builder.AddAttribute(84, "class", "va-rs");
                builder.AddContent(85, ViewAsRules.PositionLine(position));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Route choice for the chosen position, plus what changes and what does not under the chosen
    /// route.
    /// </summary>
    private void RenderWhoseView(RenderTreeBuilder builder)
    {
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "va-sec");

        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "va-sh");
        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "va-sn");
        builder.AddContent(92, _step);
        builder.CloseElement();
        builder.AddMarkupContent(93, "<span class=\"va-st\">Whose view</span>");
        builder.CloseElement();
        builder.AddMarkupContent(94, "\n");

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "va-list");

        var asPosition = _mode == ViewAsMode.Position;
        builder.OpenElement(97, "button");
        builder.AddAttribute(98, "type", "button");
        builder.AddAttribute(99, "class", "va-opt");
        builder.AddAttribute(100, "data-on", asPosition ? "1" : "0");
        builder.AddAttribute(101, "disabled", _starting);
        // Choosing a route only sets _mode; Steps picks up the change on the next render, adding
        // or dropping the Who question.
        builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _mode = ViewAsMode.Position; }));
        builder.OpenElement(103, "span");
        builder.AddAttribute(104, "class", "va-mark");
        builder.AddAttribute(105, "data-on", asPosition ? "1" : "0");
        builder.CloseElement();
        builder.AddMarkupContent(106, "\n");
        builder.OpenElement(107, "span");
        builder.AddAttribute(108, "class", "va-opt-t");
        builder.AddMarkupContent(109, "<span class=\"va-rn\">This position, with your teams</span>\n");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "class", "va-rs");
        builder.AddContent(112, "What ");
        builder.AddContent(113, RoleName);
        builder.AddContent(114, " grants, applied to the teams you already see.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The person option is drawn only when the rules allow it; _mode itself is not reset when
        // it is hidden, but Steps and Title test PersonOffered or a picked person before using it.
        if (PersonOffered)
        {
            var asPerson = _mode == ViewAsMode.Person;
            builder.OpenElement(115, "button");
            builder.AddAttribute(116, "type", "button");
            builder.AddAttribute(117, "class", "va-opt");
            builder.AddAttribute(118, "data-on", asPerson ? "1" : "0");
            builder.AddAttribute(119, "disabled", _starting);
            builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _mode = ViewAsMode.Person; }));
            builder.OpenElement(121, "span");
            builder.AddAttribute(122, "class", "va-mark");
            builder.AddAttribute(123, "data-on", asPerson ? "1" : "0");
            builder.CloseElement();
            builder.AddMarkupContent(124, "\n");
            builder.OpenElement(125, "span");
            builder.AddAttribute(126, "class", "va-opt-t");
            builder.AddMarkupContent(127, "<span class=\"va-rn\">As somebody who holds it</span>\n");
            builder.OpenElement(128, "span");
            builder.AddAttribute(129, "class", "va-rs");
            builder.AddContent(130, ViewAsRules.PersonOptionLine(HolderCount));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(131, "\n");
        builder.AddMarkupContent(132, "<span class=\"va-glab\">What changes</span>");

        // While the detail reads, a placeholder takes the place of the bundle and key counts.
        if (_detailLoading)
        {
            builder.OpenComponent<DsStateLoading>(133);
            builder.AddComponentParameter(134, "Lines", 2);
            builder.AddComponentParameter(135, "Label", "Reading the position");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "va-thru");
            builder.AddMarkupContent(138, "<span class=\"va-glab\">Bundles</span>\n");
            builder.OpenElement(139, "span");
            builder.AddAttribute(140, "class", "va-thruv");
            // Both counts fall back to 0 when no detail was read, for example after a failed read.
            builder.AddContent(141, ViewAsRules.BundlesLine(_detail?.Bundles.Count ?? 0));
            builder.CloseElement();
            builder.AddMarkupContent(142, "\n");
            builder.AddMarkupContent(143, "<span class=\"va-glab\">Permission keys</span>\n");
            builder.OpenElement(144, "span");
            builder.AddAttribute(145, "class", "va-thruv");
            builder.AddContent(146, (_detail?.EffectiveKeys.Count ?? 0).ToString("N0"));
            builder.AddContent(147, " instead of yours");
            builder.CloseElement();
            builder.CloseElement();
        }

        // These bullets follow _mode, not EffectiveMode, so they describe the chosen route before
        // a person is picked.
        builder.AddMarkupContent(148, "<span class=\"va-glab\">What does not change</span>\n");
        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "va-will");
        builder.AddMarkupContent(151, "<span class=\"va-wl\"><span>›</span><span>You stay signed in as yourself. Anything recorded while you are looking is recorded against your name.</span></span>\n");
        builder.OpenElement(152, "span");
        builder.AddAttribute(153, "class", "va-wl");
        builder.AddMarkupContent(154, "<span>›</span>");
        builder.OpenElement(155, "span");
        builder.AddContent(156, ViewAsRules.TeamsBullet(_mode, _person?.FullName));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(157, "\n");
        builder.OpenElement(158, "span");
        builder.AddAttribute(159, "class", "va-wl");
        builder.AddMarkupContent(160, "<span>›</span>");
        builder.OpenElement(161, "span");
        builder.AddContent(162, ViewAsRules.ActBullet(_mode, _demo));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Search box, holder list and, once someone is picked, a panel with that person's teams.
    /// </summary>
    private void RenderWho(RenderTreeBuilder builder)
    {
        builder.OpenElement(163, "div");
        builder.AddAttribute(164, "class", "va-sec va-who");

        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "va-sh");
        builder.OpenElement(167, "span");
        builder.AddAttribute(168, "class", "va-sn");
        builder.AddContent(169, _step);
        builder.CloseElement();
        builder.AddMarkupContent(170, "<span class=\"va-st\">Who</span>");
        builder.CloseElement();
        builder.AddMarkupContent(171, "\n");

        builder.OpenElement(172, "span");
        builder.AddAttribute(173, "class", "va-srch");
        builder.AddMarkupContent(174, "<span class=\"va-srch-g\" aria-hidden=\"true\">⌕</span>\n");
        builder.OpenElement(175, "input");
        builder.AddAttribute(176, "type", "search");
        // Bound one way: OnSearch updates _query on each input event, and the next render writes
        // it back.
        builder.AddAttribute(177, "value", _query);
        builder.AddAttribute(178, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearch));
        builder.AddAttribute(179, "placeholder", ViewAsRules.SearchPlaceholder(HolderCount));
        builder.AddAttribute(180, "aria-label", "Search the people who hold this position");
        builder.AddAttribute(181, "disabled", _starting);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(182, "\n");

        builder.OpenElement(183, "div");
        builder.AddAttribute(184, "class", "va-valist");
        builder.AddAttribute(185, "role", "radiogroup");
        builder.AddAttribute(186, "aria-label", "People who hold this position");

        // While the holders read, a placeholder replaces the list; the count line below still
        // renders.
        if (_holdersLoading)
        {
            builder.OpenComponent<DsStateLoading>(187);
            builder.AddComponentParameter(188, "Lines", 5);
            builder.AddComponentParameter(189, "Label", "Reading who holds it");
            builder.CloseComponent();
        }
        else
        {
            foreach (var holder in Shown)
            {
                // Selection is compared by user id, so a picked person stays marked when the
                // filtered list is rebuilt.
                var on = _person?.UserId == holder.UserId;

                builder.OpenElement(190, "button");
                builder.AddAttribute(191, "type", "button");
                builder.AddAttribute(192, "class", "va-prow");
                builder.AddAttribute(193, "role", "radio");
                builder.AddAttribute(194, "aria-checked", on ? "true" : "false");
                builder.AddAttribute(195, "data-on", on ? "1" : "0");
                builder.AddAttribute(196, "disabled", _starting);
                // Picking only sets _person; it is kept when the query later hides that row, and
                // cleared only by a new position or a fresh opening.
                builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _person = holder; }));
                builder.OpenElement(198, "span");
                builder.AddAttribute(199, "class", "va-mark");
                builder.AddAttribute(200, "data-on", on ? "1" : "0");
                builder.CloseElement();
                builder.AddMarkupContent(201, "\n");
                builder.OpenElement(202, "span");
                builder.AddAttribute(203, "class", "va-av");
                builder.AddAttribute(204, "aria-hidden", "true");
                builder.AddContent(205, ViewAsRules.Initials(holder.FullName));
                builder.CloseElement();
                builder.AddMarkupContent(206, "\n");
                builder.OpenElement(207, "span");
                builder.AddAttribute(208, "class", "va-opt-t");
                builder.OpenElement(209, "span");
                builder.AddAttribute(210, "class", "va-rn");
                builder.AddContent(211, holder.FullName);
                builder.CloseElement();
                builder.AddMarkupContent(212, "\n");
                builder.OpenElement(213, "span");
                builder.AddAttribute(214, "class", "va-rs");
                builder.AddContent(215, ViewAsRules.TeamsLine(holder));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(216, "\n");
                builder.OpenElement(217, "span");
                builder.AddAttribute(218, "class", "va-seen");
                builder.AddContent(219, ViewAsRules.SeenLine(holder.LastSignedInAt, NzClock.Now));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Empty for two reasons with different wording: nobody holds the role at all, or the
            // query matches nobody.
            if (Shown.Count == 0)
            {
                builder.OpenElement(220, "span");
                builder.AddAttribute(221, "class", "va-hint va-none");
                builder.AddContent(222, _holders.Count == 0
                    ? "Nobody below your rank holds " + RoleName + ", so there is nobody to view as."
                    : ViewAsRules.NobodyMatches(RoleName));
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(223, "\n");

        builder.OpenElement(224, "span");
        builder.AddAttribute(225, "class", "va-hint");
        // A query that is only whitespace does not count as filtering for the count line.
        builder.AddContent(226, ViewAsRules.CountLine(Shown.Count, _holders.Count, _query.Trim().Length > 0));
        builder.CloseElement();

        // The panel follows the picked person, not the current filter.
        if (_person is { } person)
        {
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "va-thru");
            builder.OpenElement(229, "span");
            builder.AddAttribute(230, "class", "va-glab");
            builder.AddContent(231, ViewAsRules.FirstName(person.FullName));
            builder.AddContent(232, "'s teams");
            builder.CloseElement();
            builder.AddMarkupContent(233, "\n");
            builder.OpenElement(234, "span");
            builder.AddAttribute(235, "class", "va-thruv");
            builder.AddContent(236, ViewAsRules.TeamsLine(person));
            builder.CloseElement();
            builder.AddMarkupContent(237, "\n");
            builder.OpenElement(238, "span");
            builder.AddAttribute(239, "class", "va-thruk");
            builder.AddContent(240, ViewAsRules.TeamsBullet(ViewAsMode.Person, person.FullName));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Summary before starting; it uses EffectiveMode, so a person route with nobody picked is
    /// described as a position view.
    /// </summary>
    private void RenderLast(RenderTreeBuilder builder)
    {
        builder.OpenElement(241, "div");
        builder.AddAttribute(242, "class", "va-sec");

        builder.OpenElement(243, "div");
        builder.AddAttribute(244, "class", "va-sh");
        builder.OpenElement(245, "span");
        builder.AddAttribute(246, "class", "va-sn");
        builder.AddContent(247, _step);
        builder.CloseElement();
        builder.AddMarkupContent(248, "<span class=\"va-st\">Before you start</span>");
        builder.CloseElement();
        builder.AddMarkupContent(249, "\n");

        builder.OpenElement(250, "div");
        builder.AddAttribute(251, "class", "va-will");
        builder.AddMarkupContent(252, "<span class=\"va-wt\">While you look</span>\n");
        builder.OpenElement(253, "span");
        builder.AddAttribute(254, "class", "va-wl");
        builder.AddMarkupContent(255, "<span>›</span>");
        builder.OpenElement(256, "span");
        // The band and log bullets both name the person when one is picked, matching the call
        // StartAsync will make.
        builder.AddContent(257, ViewAsRules.BandBullet(EffectiveMode, _person?.FullName));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(258, "\n");
        builder.OpenElement(259, "span");
        builder.AddAttribute(260, "class", "va-wl");
        builder.AddMarkupContent(261, "<span>›</span>");
        builder.OpenElement(262, "span");
        builder.AddContent(263, ViewAsRules.LeaveBullet(RoleName, HasPositionsTab));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(264, "\n");
        builder.OpenElement(265, "span");
        builder.AddAttribute(266, "class", "va-wl");
        builder.AddMarkupContent(267, "<span>›</span>");
        builder.OpenElement(268, "span");
        builder.AddContent(269, ViewAsRules.LogBullet(EffectiveMode, _person?.FullName));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Foot with the step's rule, the step counter and the Back and Next or Start buttons.
    /// </summary>
    private void RenderFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(271, "div");
        builder.AddAttribute(272, "class", "dfoot");

        builder.OpenElement(273, "span");
        builder.AddAttribute(274, "class", "va-frule");
        builder.AddContent(275, FootRule);
        builder.CloseElement();
        builder.AddMarkupContent(276, "\n");

        builder.OpenElement(277, "div");
        builder.AddAttribute(278, "class", "va-frow");

        builder.OpenElement(279, "span");
        builder.AddAttribute(280, "class", "va-k");
        builder.AddContent(281, "Step ");
        builder.AddContent(282, _step);
        builder.AddContent(283, " of ");
        builder.AddContent(284, Steps.Count);
        builder.CloseElement();
        builder.AddMarkupContent(285, "\n<span class=\"va-gap\"></span>\n");

        builder.OpenElement(286, "button");
        builder.AddAttribute(287, "type", "button");
        builder.AddAttribute(288, "class", "dcancel");
        // Back is off on the first question, since Back cannot go below step 1, and during a
        // start.
        builder.AddAttribute(289, "disabled", _starting || _step == 1);
        builder.AddAttribute(290, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        builder.AddContent(291, "Back");
        builder.CloseElement();
        builder.AddMarkupContent(292, "\n");

        builder.OpenComponent<DsButtonPrimary>(293);
        // The label follows the same branch as NextAsync: start on the last step, advance
        // otherwise.
        builder.AddComponentParameter(294, "Label", _starting ? "Starting…" : IsLast ? "Start viewing" : "Next");
        // The primary hotkey is given only to Next, not to the final Start.
        builder.AddComponentParameter(295, "Hotkey", IsLast ? null : "primary");
        // Uses the same guards as the top of NextAsync, so the button is disabled in the same
        // cases.
        builder.AddComponentParameter(296, "Disabled", _starting || !CanGoOn);
        builder.AddComponentParameter(297, "OnClick", EventCallback.Factory.Create(this, NextAsync));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
