/*
 * A Blazor component, built by hand through BuildRenderTree, that lists default-dashboard targets
 * from the API. Bands are grouped with their positions beneath them, and client purchase and
 * client position defaults sit in a group of their own. While one target is being edited, a
 * DashboardBoard editor takes the list's place. LoadAsync fetches the targets and derives the
 * groups and client lists through DashboardDefaultRules; it runs on initialization, on retry,
 * after a saved edit, after a removal, and whenever the cascading freshness tracker asks. Per-line
 * buttons set _editing and _removing, which decide what renders, and failures from loading or
 * removal land in _failure and show an inline error with a retry button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.People;
using Raldalio.Core;
using Raldalio.Core.Dashboards;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Default dashboards: the dashboard a person falls back on while they have
/// arranged none of their own. This canvas gathers up every default Admin could
/// pick between - one per authority band and position, plus the client defaults
/// for purchase and client position - builds each one behind
/// <see cref="Manager.DashboardBoard"/>, and lets one be taken away.
/// </summary>
public class DashboardDefaultsBoard : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The enclosing page's freshness start, when there is one.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registered once in OnInitializedAsync; stays null when no FreshnessTracker cascades in, so
    /// every use goes through the null-conditional operator.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Set only by a successful load and never reset, so after a later failed reload it stays true
    /// and the count line and client group keep showing the last loaded data.
    /// </summary>
    private bool _loaded;
    private List<DashboardDefaultTargetDto> _targets = new();
    /// <summary>
    /// Empty until the first load so an early render iterates nothing.
    /// </summary>
    private IReadOnlyList<DashboardDefaultRules.Group> _groups = Array.Empty<DashboardDefaultRules.Group>();
    private DashboardDefaultRules.ClientGroup _clients = new(Array.Empty<DashboardDefaultTargetDto>(), Array.Empty<DashboardDefaultTargetDto>());
    /// <summary>
    /// While set, the editor replaces both the list and the error view, and freshness refreshes
    /// skip reloading.
    /// </summary>
    private DashboardDefaultTargetDto? _editing;
    /// <summary>
    /// The target awaiting confirmation; its presence opens the confirm dialog and supplies its
    /// title and body.
    /// </summary>
    private DashboardDefaultTargetDto? _removing;
    private string? _failure;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The editor takes precedence over the failure and the list; the confirm dialog further
        // down sits outside this chain and renders in every branch.
        if (_editing is { } editing)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ddf-edit");
            builder.OpenComponent<DashboardBoard>(2);
            builder.AddComponentParameter(3, "Role", DashboardDefaultRules.Role(editing));
            builder.AddComponentParameter(4, "Client", DashboardDefaultRules.IsClient(editing));
            builder.AddComponentParameter(5, "Holds", DashboardDefaultRules.Holds(editing));
            builder.AddComponentParameter(6, "Kept", editing.Tabs);
            builder.AddComponentParameter(7, "DefaultFor", editing.Name);
            builder.AddComponentParameter(8, "Target", editing.Target);
            // ClosedAsync gets the saved tabs or null and reloads only on a non-null result.
            builder.AddComponentParameter(9, "Closed", EventCallback.Factory.Create<DashboardTabs?>(this, ClosedAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(10);
            builder.AddComponentParameter(11, "Title", "The default dashboards did not load");
            builder.AddComponentParameter(12, "Message", failure);
            // The retry button is passed as child content so it appears inside the error block.
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(14, "button");
                retry.AddAttribute(15, "class", "pctl");
                retry.AddAttribute(16, "type", "button");
                // LoadAsync clears _failure first, so a retry leaves the error view as soon as the
                // fetch begins.
                retry.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(18, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "ds-card");
            builder.OpenComponent<DsListBar>(21);
            builder.AddComponentParameter(22, "About", "The dashboard people open on until they arrange their own: their position's, failing that their band's, failing that the one Raldalio gives. A default never changes a dashboard someone has arranged, and a card or button a person's permissions do not allow is left off for them. Clients have defaults of their own, at the end.");
            builder.AddComponentParameter(23, "AboutLabel", "About default dashboards");
            builder.AddAttribute(24, "Before", (RenderFragment)(before =>
            {
                if (_loaded)
                {
                    before.OpenElement(25, "span");
                    before.AddAttribute(26, "class", "adm-board-n");
                    before.AddContent(27, DashboardDefaultRules.CountLine(_targets));
                    before.CloseElement();
                }
            }));
            builder.CloseComponent();

            // Until the first successful load a placeholder shows above the list container, which
            // still renders but holds no groups.
            if (!_loaded)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "sr-load");
                builder.OpenComponent<DsStateLoading>(30);
                builder.AddComponentParameter(31, "Lines", 6);
                builder.AddComponentParameter(32, "Label", "Loading the default dashboards");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "sr-list");
            foreach (var group in _groups)
            {
                builder.OpenComponent<DsLineGroup>(35);
                // BandToken can return null when the band string does not parse, in which case the
                // group gets a null Band.
                builder.AddComponentParameter(36, "Label", AuthorityOption.For(group.Band.Band).Label);
                builder.AddComponentParameter(37, "Band", BandToken(group.Band));
                builder.AddAttribute(38, "ChildContent", (RenderFragment)(lines =>
                {
                    lines.OpenComponent<DsLine>(39);
                    lines.AddComponentParameter(40, "Name", "Everyone in the band");
                    // The band line passes null as the band argument, while each position line
                    // passes its group's band to DashboardDefaultRules.Line.
                    lines.AddAttribute(41, "Detail", Status(group.Band, null));
                    lines.AddAttribute(42, "ChildContent", Actions(group.Band));
                    lines.CloseComponent();

                    foreach (var position in group.Positions)
                    {
                        lines.OpenComponent<DsLine>(43);
                        lines.AddComponentParameter(44, "Name", position.Name);
                        // N0 adds group separators and drops decimals, so a rank of 1200 shows as
                        // "Rank 1,200" under an English culture.
                        lines.AddComponentParameter(45, "Meta", $"Rank {position.Rank:N0}");
                        lines.AddAttribute(46, "Detail", Status(position, group.Band));
                        lines.AddAttribute(47, "ChildContent", Actions(position));
                        lines.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }

            // The client group appears only after a load and only when at least one purchase or
            // client position target exists.
            if (_loaded && (_clients.Purchases.Count > 0 || _clients.Positions.Count > 0))
            {
                builder.OpenComponent<DsLineGroup>(48);
                builder.AddComponentParameter(49, "Label", "Clients");
                builder.AddAttribute(50, "ChildContent", (RenderFragment)(lines =>
                {
                    lines.OpenElement(51, "div");
                    lines.AddAttribute(52, "class", "sr-note");
                    lines.AddContent(53, "A client opens on the default for what their services purchase (flexible support first, when they have more than one), failing that their position's, failing that their own record's dashboard.");
                    lines.CloseElement();

                    foreach (var purchase in _clients.Purchases)
                    {
                        lines.OpenComponent<DsLine>(54);
                        lines.AddComponentParameter(55, "Name", purchase.Name);
                        lines.AddComponentParameter(56, "Meta", "Service purchased");
                        lines.AddAttribute(57, "Detail", Status(purchase, null));
                        lines.AddAttribute(58, "ChildContent", Actions(purchase));
                        lines.CloseComponent();
                    }

                    foreach (var position in _clients.Positions)
                    {
                        lines.OpenComponent<DsLine>(59);
                        lines.AddComponentParameter(60, "Name", position.Name);
                        lines.AddComponentParameter(61, "Meta", "Client position");
                        lines.AddAttribute(62, "Detail", Status(position, null));
                        lines.AddAttribute(63, "ChildContent", Actions(position));
                        lines.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // The dialog is always in the tree and only its Open flag changes; while _removing is null
        // the title concatenation treats the missing name as an empty string.
        builder.OpenComponent<DsConfirm>(64);
        builder.AddComponentParameter(65, "Open", _removing is not null);
        builder.AddComponentParameter(66, "Title", "Take away the default for " + _removing?.Name + "?");
        builder.AddComponentParameter(67, "ConfirmLabel", "Take it away");
        builder.AddComponentParameter(68, "Danger", true);
        builder.AddComponentParameter(69, "Body", RemoveBody);
        builder.AddComponentParameter(70, "OnConfirm", EventCallback.Factory.Create(this, RemoveAsync));
        // Cancelling only clears the pending target, which closes the dialog without any API call.
        builder.AddComponentParameter(71, "OnCancel", EventCallback.Factory.Create(this, () => { _removing = null; }));
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override Task OnInitializedAsync()
    {
        // Guards against registering a second refresh callback on the same instance.
        if (_freshnessSource is null)
        {
            _freshnessSource = Freshness?.Register(async () =>
            {
                // A refresh while the editor is open is skipped; the list reloads when the editor
                // closes with a save instead.
                if (_editing is not null)
                {
                    return;
                }
                await LoadAsync();
                // The refresh arrives outside Blazor's own event handling, so the re-render is
                // marshalled onto the renderer through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            });
        }
        // Returning the load task lets Blazor render the loading state first and render again once
        // the load completes.
        return LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Cleared before the fetch so a retry shows the list view rather than the old error while
        // it waits.
        _failure = null;
        try
        {
            _targets = await Api.GetDashboardDefaultsAsync();
            _groups = DashboardDefaultRules.Groups(_targets);
            _clients = DashboardDefaultRules.Clients(_targets);
            // Only a successful fetch reaches here; on failure the earlier targets, groups and
            // client lists are kept.
            _loaded = true;
            // The freshness source is told of a load only when it succeeded.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Releases the freshness registration so the tracker stops calling back into a disposed
    /// component.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Renders the rule-derived description and, when SetLine returns a value, a second span
    /// carrying that stamp.
    /// </summary>
    private RenderFragment Status(DashboardDefaultTargetDto target, DashboardDefaultTargetDto? band) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ddf-st");
        builder.OpenElement(2, "span");
        builder.AddContent(3, DashboardDefaultRules.Line(target, band));
        builder.CloseElement();
        if (DashboardDefaultRules.SetLine(target) is { } stamp)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "bnd-k");
            builder.AddContent(6, stamp);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private RenderFragment Actions(DashboardDefaultTargetDto target) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ddf-acts");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "adm-lnk");
        builder.AddAttribute(5, "title", "Arrange the default dashboard for " + target.Name);
        // The click captures this target instance, and the next render swaps the list for the
        // editor.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _editing = target; }));
        // A null Tabs marks a target with no default, which is offered "Set a default" instead of
        // "Arrange".
        builder.AddContent(7, target.Tabs is null ? "Set a default" : "Arrange");
        builder.CloseElement();
        // Removal is only offered when a default exists.
        if (target.Tabs is not null)
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "adm-lnk");
            builder.AddAttribute(11, "title", "Take away the default for " + target.Name);
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _removing = target; }));
            builder.AddContent(13, "Remove");
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Arms are tried in order: a client target without a purchase, then any other client target,
    /// then a non-client target with a RoleId, then everything else. A null _removing also falls
    /// through to the last arm.
    /// </summary>
    private string RemoveBody => _removing switch
    {
        { } t when DashboardDefaultRules.IsClient(t) && t.Purchase is null
            => "Its clients who have not arranged their own dashboard, and whose services purchase nothing with a default, open on their own record's dashboard.",
        { } t when DashboardDefaultRules.IsClient(t)
            => "Its clients who have not arranged their own dashboard open on their position's default, or their own record's dashboard.",
        { RoleId: not null } => "Its people who have not arranged their own dashboard open on their band's default, or the dashboard Raldalio gives.",
        _ => "Its people who have not arranged their own dashboard, and whose position has no default of its own, open on the dashboard Raldalio gives.",
    };

    private async Task ClosedAsync(DashboardTabs? saved)
    {
        // The editor always closes, whether or not anything was saved.
        _editing = null;
        if (saved is not null)
        {
            await LoadAsync();
        }
    }

    private async Task RemoveAsync()
    {
        // Returns when nothing is pending, as when the confirm fires after the target was already
        // cleared.
        if (_removing is not { } target)
        {
            return;
        }

        // Cleared before awaiting so the dialog closes at once and a repeated confirm hits the
        // guard above.
        _removing = null;
        try
        {
            // LoadAsync catches its own errors, so this catch mainly receives a failed removal,
            // which then shows as the inline error.
            await Api.RemoveDashboardDefaultAsync(target.Target);
            await LoadAsync();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Enum.TryParse is case-sensitive here and also accepts numeric strings; any string it cannot
    /// parse yields a null token.
    /// </summary>
    private static string? BandToken(DashboardDefaultTargetDto band)
        => Enum.TryParse<AuthorityLevel>(band.Band, out var level)
            ? AuthorityBandRules.ForPosition(level).Token
            : null;
}
