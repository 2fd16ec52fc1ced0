using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Application.DTOs.Roles;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Which positions may work offline, laid out as a grid: one row per
/// position, one column per task, and a tick where the position is allowed that task.
///
/// Draft, with the clearance tab's one rule: changes show, Save commits, discarding
/// reloads, and a change does not wait to be saved before you look at another position.
///
/// The ticks have to say who they are for. The accessible name carries both the task
/// and the position, and the column line sits under the task so the state is showing
/// as well.
///
/// Administrators have every task, so the grid does not offer their row as ticks and
/// says "Always" instead.
/// </summary>
public class OfflineTasksBoard : ComponentBase, IDisposable
{
    /// <summary>
    /// Advances whenever the controls on the page have changed, which is the board's
    /// cue to reload unless changes are waiting.
    /// </summary>
    [Parameter] public int Version { get; set; }

    /// <summary>
    /// How many changes are waiting, sent up so the footer can show it and confirm a
    /// leave, the way the other forms on the page do.
    /// </summary>
    [Parameter] public EventCallback<int> ChangesChanged { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// What the signed-in person holds.
    /// </summary>
    /// <remarks>
    /// Asked whether the person may manage roles, which decides whether the ticks can
    /// be changed.
    /// </remarks>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    /// <summary>
    /// Each permission's line from the server, looked up by its key.
    /// </summary>
    /// <remarks>
    /// Used as the column head's title. The dictionary is filled in once the profile
    /// arrives; until then a column head has no <c>title</c>.
    /// </remarks>
    private Dictionary<string, string> _lines = new(StringComparer.Ordinal);

    private FreshnessSource? _freshnessSource;
    private IDisposable? _tracked;
    private int _loadedVersion = -1;

    private OfflineTickDraft? _draft;
    private string? _failure;
    private string? _saveFailure;
    private bool _saving;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-board ofl-board");

        // The failure is checked first, so an error wins over both the loading state and a stale
        // grid.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "What works offline did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(6, "button");
                content.AddAttribute(7, "class", "pctl");
                content.AddAttribute(8, "type", "button");
                // Try again calls the same load as a version bump, but it does not check for
                // waiting changes. The draft is already null whenever this button shows.
                content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(10, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_draft is not { } d)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "padding:14px");
            builder.OpenComponent<DsStateLoading>(13);
            builder.AddComponentParameter(14, "Lines", 6);
            builder.AddComponentParameter(15, "Label", "Loading the positions");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "adm-board-h");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "adm-board-rule");
            // The two texts differ only in the closing sentence explaining why the ticks are read
            // only.
            builder.AddContent(20, d.ManagesPositions
                ? "Tick a task to give it to everyone in that position. Administrators always have every task. A person also needs the organisation's switch on in Settings, and for Sign in offline a computer approved in Computers."
                : "Tick a task to give it to everyone in that position. Administrators always have every task. A person also needs the organisation's switch on in Settings, and for Sign in offline a computer approved in Computers. Ticks here are read only for you: changing them needs Manage positions and permissions.");
            builder.CloseElement();
            builder.CloseElement();
            // Sequence numbers are fixed per place in this method and are reused on every loop
            // pass, which is what Blazor's diffing expects. They must stay literal constants.
            builder.AddMarkupContent(21, "\r\n        ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "ofl-scroll");
            builder.OpenElement(24, "table");
            builder.AddAttribute(25, "class", "ofl-t");
            builder.AddAttribute(26, "aria-label", "What works offline, by position");

            builder.OpenElement(27, "thead");
            builder.OpenElement(28, "tr");
            builder.AddMarkupContent(29, "<th class=\"ofl-c0\" scope=\"col\"><span class=\"ofl-tn\">Position</span></th>");
            foreach (OfflineTask heading in d.Tasks)
            {
                builder.OpenElement(30, "th");
                builder.AddAttribute(31, "scope", "col");
                // A null title is left off the element, so columns without a server line carry no
                // title attribute.
                builder.AddAttribute(32, "title", LineOf(heading.Key));
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "ofl-tn");
                builder.AddContent(35, heading.Name);
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n                                ");
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "ofl-td");
                builder.AddContent(39, heading.Caption);
                builder.CloseElement();
                builder.AddMarkupContent(40, "\r\n                                ");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "ofl-tc");
                builder.AddContent(43, d.HoldingLine(heading));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n                ");

            builder.OpenElement(45, "tbody");

            builder.OpenElement(46, "tr");
            builder.OpenElement(47, "th");
            builder.AddAttribute(48, "class", "ofl-c0");
            builder.AddAttribute(49, "scope", "row");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "ofl-pn");
            builder.AddContent(52, "Administrators");
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n                            ");
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "ofl-pm");
            builder.AddContent(56, d.AdministratorsNote);
            builder.CloseElement();
            builder.CloseElement();
            // One "Always" cell is written per task so the administrators row lines up with the
            // task columns.
            foreach (OfflineTask _ in d.Tasks)
            {
                builder.OpenElement(57, "td");
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "ofl-always");
                builder.AddContent(60, "Always");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            if (d.Rows.Count == 0)
            {
                builder.OpenElement(61, "tr");
                builder.OpenElement(62, "td");
                builder.AddAttribute(63, "class", "ofl-c0");
                // The span covers the position column plus every task. For example, 4 tasks give a
                // colspan of 5.
                builder.AddAttribute(64, "colspan", d.Tasks.Count + 1);
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "ofl-pm");
                builder.AddContent(67, "This organisation has no positions below administrator.");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            foreach ((string group, IReadOnlyList<OfflineTickRow> rows) in d.Groups)
            {
                builder.OpenElement(68, "tr");
                builder.AddAttribute(69, "class", "ofl-grp");
                builder.OpenElement(70, "td");
                // Group rows use the same span as the empty-state row, so the group heading
                // stretches across the whole table.
                builder.AddAttribute(71, "colspan", d.Tasks.Count + 1);
                builder.AddContent(72, group);
                builder.CloseElement();
                builder.CloseElement();

                foreach (OfflineTickRow row in rows)
                {
                    // Every tick is disabled while a save runs, so the draft cannot change under
                    // the request that is sending it.
                    bool mayTick = d.MayTick(row) && !_saving;

                    builder.OpenElement(73, "tr");
                    // The row is marked changed if any of its cells differs from what was loaded,
                    // so the styling can highlight the whole row.
                    builder.AddAttribute(74, "data-ch", d.Tasks.Any(t => d.Changed(row, t.Key)) ? "1" : "0");
                    builder.OpenElement(75, "th");
                    builder.AddAttribute(76, "class", "ofl-c0");
                    builder.AddAttribute(77, "scope", "row");
                    builder.OpenElement(78, "span");
                    builder.AddAttribute(79, "class", "ofl-pn");
                    builder.AddContent(80, row.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(81, "\r\n                                    ");
                    builder.OpenElement(82, "span");
                    builder.AddAttribute(83, "class", "ofl-pm");
                    // The rank note appears only for people who manage positions. For everyone
                    // else every tick is read only, which the heading already says.
                    builder.AddContent(84, d.ManagesPositions && !row.CanEdit
                        ? PositionPaneRules.People(row.People) + " · At or above your rank, so you cannot change it"
                        : PositionPaneRules.People(row.People));
                    builder.CloseElement();
                    builder.CloseElement();

                    foreach (OfflineTask task in d.Tasks)
                    {
                        builder.OpenElement(85, "td");
                        builder.OpenElement(86, "span");
                        builder.AddAttribute(87, "class", "ofl-cell");
                        builder.OpenComponent<DsInputCheckbox>(88);
                        builder.AddComponentParameter(89, "Checked", d.Has(row, task.Key));
                        builder.AddComponentParameter(90, "Disabled", !mayTick);
                        // The accessible name joins the task and the position, because the
                        // checkbox itself has no visible text.
                        builder.AddComponentParameter(91, "AriaLabel", OfflineTasks.TickLabel(task, row.Name));
                        builder.AddComponentParameter(92, "CheckedChanged", EventCallback.Factory.Create<bool>(this, on => Tick(row, task.Key, on)));
                        builder.CloseComponent();
                        if (d.Changed(row, task.Key))
                        {
                            builder.OpenComponent<DsChip>(93);
                            builder.AddComponentParameter(94, "Label", "Unsaved");
                            builder.AddComponentParameter(95, "Tone", "info");
                            builder.CloseComponent();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The footer also stays up when only a save error remains, so the error is not lost
            // once nothing is waiting.
            if (d.Changes > 0 || _saveFailure != null)
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "adm-board-f");
                builder.OpenElement(98, "span");
                builder.AddAttribute(99, "class", "adm-board-fs");
                if (_saveFailure is { } saveFailure)
                {
                    builder.OpenElement(100, "span");
                    builder.AddAttribute(101, "class", "adm-board-bad");
                    builder.AddAttribute(102, "role", "alert");
                    builder.AddContent(103, saveFailure);
                    builder.CloseElement();
                }
                if (d.Changes > 0)
                {
                    builder.OpenElement(104, "span");
                    builder.AddAttribute(105, "class", "adm-board-fl");
                    builder.AddContent(106, d.ChangeLine);
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (d.Changes > 0)
                {
                    builder.OpenElement(107, "button");
                    builder.AddAttribute(108, "type", "button");
                    builder.AddAttribute(109, "class", "tm-btn");
                    builder.AddAttribute(110, "disabled", _saving);
                    builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Discard));
                    builder.AddContent(112, "Discard");
                    builder.CloseElement();
                    builder.AddMarkupContent(113, "\r\n                    ");
                    builder.OpenElement(114, "button");
                    builder.AddAttribute(115, "type", "button");
                    builder.AddAttribute(116, "class", "tm-btn");
                    builder.AddAttribute(117, "data-t", "accent");
                    builder.AddAttribute(118, "data-key", "save");
                    builder.AddAttribute(119, "disabled", _saving);
                    builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                    builder.AddContent(121, _saving ? "Saving" : "Save changes");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The ??= keeps a second initialisation from registering a second callback with the
        // freshness tracker.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // While changes are waiting, the tracker gets this board's name so a leave can be
        // confirmed. Once nothing is waiting it gets null, and the board drops out of the
        // confirmation.
        _tracked = Editors.Track(() => _draft is { Changes: > 0 } ? "What works offline" : null, Lifetime?.Closed ?? default);
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// Refreshes the grid from the server, but only when no changes are waiting: if the
    /// admin has unsaved ticks, this board is the only place those edits exist.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // This is the same guard as in OnParametersSetAsync. A refresh that arrives while ticks
        // are waiting is dropped, not deferred.
        if (_draft is { Changes: > 0 })
        {
            return;
        }

        // The freshness tracker calls this from outside the component's own event handling, so the
        // load and the re-render go through InvokeAsync to reach the renderer's context.
        await InvokeAsync(LoadAsync);
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // The version is recorded before the check for waiting changes, so a skipped reload is not
        // retried when the same version arrives again. Only the next bump reloads, and then only
        // if nothing is waiting.
        if (_loadedVersion == Version)
        {
            return;
        }

        _loadedVersion = Version;

        // Unsaved ticks exist only in this draft, so a parameter-driven reload must not replace it
        // while any are waiting.
        if (_draft is { Changes: > 0 })
        {
            return;
        }

        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            _failure = null;

            PermissionEditorDto profile = await Api.GetPermissionEditorAsync();
            // ToDictionary throws on a repeated key. That lands in the catch below and shows the
            // error panel instead of a partial grid.
            _lines = profile.Permissions.ToDictionary(p => p.Key, p => p.Line, StringComparer.Ordinal);
            // Whether the ticks can be changed is fixed when the draft is built. A change in what
            // the person holds shows only after the next load.
            _draft = new OfflineTickDraft(profile, Holds("TENANT_ADMIN_MANAGE_ROLES"));
            // Freshness is marked only after a load succeeds, so a failed load leaves the source
            // still counted as stale.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // Clearing the draft means that, after a retry fails, the old grid is not shown
            // beneath the error.
            _draft = null;
            _failure = ex.ToUserMessage();
        }

        // The parent is told zero after both success and failure. A fresh draft starts with no
        // changes, and a failed load leaves no draft to hold any.
        await ChangesChanged.InvokeAsync(0);
    }

    /// <summary>
    /// A task's line from the server, or nothing when it sent none, so the title
    /// attribute is left out rather than rendered empty.
    /// </summary>
    private string? LineOf(string key) =>
        _lines.GetValueOrDefault(key);

    private async Task Tick(OfflineTickRow row, string key, bool on)
    {
        if (_draft is null)
        {
            return;
        }

        // A new tick clears the previous save error, because the draft it described has now
        // changed.
        _saveFailure = null;

        _draft.Set(row, key, on);
        await ChangesChanged.InvokeAsync(_draft.Changes);
    }

    private async Task Discard()
    {
        _draft?.Discard();
        // Discard clears the save error too. With nothing waiting and no error, the footer
        // disappears entirely.
        _saveFailure = null;
        await ChangesChanged.InvokeAsync(0);
    }

    private async Task SaveAsync()
    {
        // Nothing to save, or a save already underway.
        if (_draft is not { Changes: > 0 } d || _saving)
        {
            return;
        }

        _saving = true;
        _saveFailure = null;

        try
        {
            // A non-null result is shown as an alert in the footer. The draft itself decides what
            // remains waiting afterwards.
            _saveFailure = await d.SaveAsync(Api);
        }
        finally
        {
            // The flag is reset in finally, so a throwing save still re-enables the ticks and
            // buttons. The exception itself is not caught here.
            _saving = false;
        }

        // The count is re-read after the save, so the parent's footer matches whatever the draft
        // still holds.
        await ChangesChanged.InvokeAsync(d.Changes);
    }
}
