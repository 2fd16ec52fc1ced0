using Raldalio.Client.Teams;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components
{
    /// <summary>
    /// The listing toolbar's team scope, in ONE control.
    /// <para>
    /// A single dropdown whose button shows the scope's label and count.
    /// <b>The selection is plural and empty means Everyone</b>: the menu offers
    /// an everyone row (when <see cref="CanSeeAll"/> is set) and a checkable
    /// row per team. The rules for what the selection effectively is live in
    /// <c>TeamScopeRules</c>.
    /// </para>
    /// </summary>
    public partial class DsMenuTeamScope : ComponentBase
    {
        private bool _open;

        /// <summary>Every team to offer, already ordered the way the consumer reads them.</summary>
        [Parameter, EditorRequired] public IReadOnlyList<TeamScopeTeam> Teams { get; set; } = Array.Empty<TeamScopeTeam>();

        /// <summary>
        /// The picked teams. EMPTY means Everyone and is the DEFAULT state.
        /// </summary>
        [Parameter] public IReadOnlyList<string> Value { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Fires with the new selection; an empty list means Everyone.
        /// </summary>
        [Parameter] public EventCallback<IReadOnlyList<string>> ValueChanged { get; set; }

        /// <summary>What the top row is called in the SCOPE's own vocabulary.</summary>
        [Parameter] public string AllLabel { get; set; } = "Everyone";

        /// <summary>
        /// The count on the top row — every team together. When it is not set,
        /// the top row shows the sum of the teams' counts.
        /// </summary>
        [Parameter] public int? AllCount { get; set; }

        /// <summary>Whether the button shows the count.</summary>
        [Parameter] public bool ShowCount { get; set; } = true;

        /// <summary>
        /// Whether the caller may see every team. When false, the everyone row
        /// is not offered.
        /// </summary>
        [Parameter] public bool CanSeeAll { get; set; } = true;

        /// <summary>A few words for the menu's footer.</summary>
        [Parameter] public string? Note { get; set; }

        /// <summary>Popover alignment to the button: "start" or "end".</summary>
        [Parameter] public string Align { get; set; } = "end";

        /// <summary>
        /// These derived values are rebuilt on each read, so they always follow the current Teams,
        /// Value and CanSeeAll without caching.
        /// </summary>
        private IReadOnlyList<string> TeamKeys => Teams.Select(t => t.Key).ToList();
        private IReadOnlyList<string> Effective => TeamScopeRules.Effective(Value, TeamKeys, CanSeeAll);
        private bool Everything => TeamScopeRules.IsEverything(Effective, TeamKeys, CanSeeAll);
        private string Label => TeamScopeRules.Label(Effective, Teams, CanSeeAll, AllLabel);
        private int Shown => TeamScopeRules.Shown(Effective, Teams, CanSeeAll, AllCount);

        private async Task PickAll()
        {
            // The menu closes on the everyone row, but a team toggle leaves it open so several
            // teams can be picked in turn.
            _open = false;
            // Empty, not a list of every team — see TeamScopeRules.Normalise.
            await ValueChanged.InvokeAsync(Array.Empty<string>());
        }

        /// <summary>
        /// Adds a team to the scope, or takes it away.
        /// </summary>
        private async Task Toggle(string key)
        {
            // When everyone is in scope, toggling starts from an empty list. Picking one team then
            // yields just that team rather than everyone minus it. Example: teams A, B, C with
            // Everything; Toggle("B") sends [B].
            var current = CanSeeAll && Everything ? new List<string>() : Effective.ToList();
            // A second toggle of the same key removes it. Removing the last picked team leaves an
            // empty list, which means Everyone.
            var next = current.Contains(key)
                ? current.Where(k => k != key).ToList()
                : current.Concat(new[] { key }).ToList();
            // The result goes through Normalise before it leaves. Unlike PickAsync in DsMenuScope,
            // this fires even without a bound handler and even when the selection is unchanged.
            await ValueChanged.InvokeAsync(TeamScopeRules.Normalise(next, TeamKeys, CanSeeAll));
        }
    }
}
