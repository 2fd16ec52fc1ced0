/*
 * Renders a position's permission keys as a searchable, filterable list grouped by subject, with a
 * drawer that explains whichever key was clicked. OnParametersSet rebuilds lookup tables only when
 * the Editor or Catalogue reference changes, and the render helpers read from those tables. Each
 * render computes the search scope from the typed query once. It feeds that scope's counts to the
 * show strip and filters the scope again by the chosen tab when listing keys. Clicking a key
 * stores it in _open, which the drawer properties read, and closing the drawer clears it.
 */
using Raldalio.Application.DTOs.Roles;

using EvtaRel.UI.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

public class PositionKeyList : ComponentBase
{
    /// <summary>
    /// Only changes wording ("in the defaults" instead of "held"); filtering and counting work the
    /// same either way.
    /// </summary>
    [Parameter] public bool Defaults { get; set; }
    [Parameter, EditorRequired] public string PositionName { get; set; } = string.Empty;
    [Parameter, EditorRequired] public IReadOnlySet<string> Held { get; set; } = new HashSet<string>();

    /// <summary>
    /// When null, the keys listed come from the bundles plus Held (see AllKeys), and the drawer
    /// gets no holders list.
    /// </summary>
    [Parameter] public PermissionEditorDto? Editor { get; set; }

    [Parameter] public IReadOnlyList<BundleDto> Catalogue { get; set; } = Array.Empty<BundleDto>();

    private string _q = string.Empty;
    /// <summary>
    /// Expected to be "all", "held" or "not"; any other value behaves like "all" in Passes.
    /// </summary>
    private string _show = "all";
    /// <summary>
    /// Key whose drawer is open; null means the drawer shows nothing.
    /// </summary>
    private string? _open;
    /// <summary>
    /// Last Editor and Catalogue instances the caches were built from, compared by reference, so
    /// changing the same instance in place does not rebuild them.
    /// </summary>
    private PermissionEditorDto? _builtFrom;
    private IReadOnlyList<BundleDto>? _bundlesFrom;
    private Dictionary<string, PermissionEntryDto> _entries = new(StringComparer.Ordinal);
    /// <summary>
    /// Maps each key to the bundles containing it, already in bundle SortOrder.
    /// </summary>
    private Dictionary<string, List<BundleDto>> _inBundles = new(StringComparer.Ordinal);
    private HashSet<string> _new = new(StringComparer.Ordinal);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-keys-tb");
        RenderSearch(builder);
        // Computed once so the strip's counts and the listed rows come from the same filtered set.
        var scope = Scope();
        RenderShowStrip(builder, scope);
        builder.CloseElement();
        // Sequence numbers are fixed per source position and distinct across helpers so Blazor can
        // diff the tree; loop bodies reuse theirs on every iteration.
        builder.AddMarkupContent(25, "\r\n");
        RenderKeys(builder, scope);
        builder.AddMarkupContent(77, "\r\n\r\n");
        RenderDrawer(builder);
    }

    private void RenderSearch(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "dsg-srch");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "aria-hidden", "true");
        builder.OpenComponent<DsStrokeIcon>(6);
        builder.AddComponentParameter(7, "Kind", "search");
        builder.AddComponentParameter(8, "Size", "13");
        builder.AddComponentParameter(9, "StrokeWidth", 1.6);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n        ");

        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "search");
        builder.AddAttribute(13, "placeholder", "Search permissions");
        builder.AddAttribute(14, "aria-label", "Search permissions");
        builder.AddAttribute(15, "autocomplete", "off");
        builder.AddAttribute(16, "value", _q);
        // The callback re-renders the component, so Scope is recomputed on every keystroke.
        builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _q = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderShowStrip(RenderTreeBuilder builder, List<string> scope)
    {
        builder.OpenComponent<DsKindStrip>(18);
        builder.AddComponentParameter(19, "Bare", true);
        builder.AddComponentParameter(20, "Class", "pos-keys-flt");
        builder.AddComponentParameter(21, "AriaLabel", "Show");
        builder.AddComponentParameter(22, "Value", _show);
        builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this,
            v => _show = v));
        // Tile counts cover only keys matching the search, not every key.
        builder.AddComponentParameter(24, "Segments", ShowTiles(scope));
        builder.CloseComponent();
    }

    private void RenderKeys(RenderTreeBuilder builder, List<string> scope)
    {
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "pm-scroll pos-keys");

        // The loop below still runs, so keys the position does not hold can still be listed under
        // this message.
        if (Held.Count == 0)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "adm-empty");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "adm-empty-t");
            builder.AddContent(32, "This position holds no permissions");
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n            ");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "tm-k");
            builder.AddContent(36, "Anybody in it can sign in and do nothing else.");
            builder.CloseElement();
            builder.CloseElement();
        }

        var shown = false;
        foreach (var (subject, keys) in Groups(scope))
        {
            // Groups with no key passing the tab filter are skipped, heading included.
            var visible = keys.Where(Passes).ToList();
            if (visible.Count == 0)
            {
                continue;
            }

            shown = true;
            // The heading gets every scoped key in the group, not just the visible ones. For
            // example, 5 keys with 2 held on the "not" tab shows "2 of 5 held" above 3 rows.
            RenderGroupHead(builder, subject, keys);
            foreach (var key in visible)
            {
                RenderKey(builder, key);
            }
        }

        // Requires Held to be non-empty so this message never stacks under the no-permissions
        // message.
        if (!shown && Held.Count > 0)
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "adm-empty");
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "tm-k");
            builder.AddContent(76, "No permission matches what is applied above.");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private bool Passes(string key) => _show switch
    {
        "held" => Held.Contains(key),
        "not" => !Held.Contains(key),
        _ => true,
    };

    private void RenderGroupHead(RenderTreeBuilder builder, string subject, List<string> keys)
    {
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "pm-gh");
        builder.OpenElement(39, "span");
        builder.AddContent(40, subject);
        builder.CloseElement();
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "pm-n");
        builder.AddContent(43, keys.Count(Held.Contains));
        builder.AddContent(44, " of ");
        builder.AddContent(45, keys.Count);
        builder.AddContent(46, " ");
        builder.AddContent(47, Defaults ? "in the defaults" : "held");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderKey(RenderTreeBuilder builder, string key)
    {
        var held = Held.Contains(key);

        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "type", "button");
        builder.AddAttribute(50, "class", "pos-kr");
        builder.AddAttribute(51, "data-held", held ? "1" : "0");
        // A null value omits the attribute, so only the open key is marked current.
        builder.AddAttribute(52, "aria-current", _open == key ? "true" : null);
        builder.AddAttribute(53, "title", "What this permission does");
        builder.AddAttribute(54, "aria-label", $"{NameOf(key)}, {(held ? "held" : "not held")}. What it does");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _open = key));

        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "pm-cb");
        builder.AddAttribute(58, "data-s", held ? "full" : "none");
        builder.AddAttribute(59, "aria-hidden", "true");
        builder.AddContent(60, held ? "✓" : "");
        builder.CloseElement();

        builder.AddMarkupContent(61, "\r\n                ");

        builder.OpenElement(62, "span");
        builder.AddAttribute(63, "class", "pm-kn");
        builder.AddContent(64, NameOf(key));
        builder.CloseElement();

        builder.AddMarkupContent(65, "\r\n                ");

        builder.OpenElement(66, "span");
        builder.AddAttribute(67, "class", "pm-kb");
        if (IsNew(key))
        {
            // The "New" tag always comes before the bundle tags.
            builder.AddMarkupContent(68, "<span class=\"pm-tg\" data-t=\"new\">New</span>");
        }
        foreach (var bundle in InBundles(key))
        {
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "pm-tg");
            builder.AddContent(71, bundle.Name);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderDrawer(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PermissionKeyDrawer>(78);
        builder.AddComponentParameter(79, "PermissionKey", _open);
        builder.AddComponentParameter(80, "Entry", OpenEntry);
        builder.AddComponentParameter(81, "Subtitle", OpenSubtitle);
        builder.AddComponentParameter(82, "Bundles", OpenBundles);
        builder.AddComponentParameter(83, "Holders", OpenHolders);
        // Falls back to 0 when there is no editor.
        builder.AddComponentParameter(84, "PositionCount", Editor?.Positions.Count ?? 0);
        builder.AddComponentParameter(85, "OnClose", EventCallback.Factory.Create(this, () => _open = null));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // ToDictionary throws ArgumentException if two permissions share a key.
        if (!ReferenceEquals(_builtFrom, Editor))
        {
            _builtFrom = Editor;
            _entries = (Editor?.Permissions ?? [])
                .ToDictionary(p => p.Key, p => p, StringComparer.Ordinal);
            _new = (Editor?.NewKeys ?? []).Select(n => n.Key).ToHashSet(StringComparer.Ordinal);
        }

        if (!ReferenceEquals(_bundlesFrom, Catalogue))
        {
            _bundlesFrom = Catalogue;
            // Platform-only and empty bundles are dropped. Sorting before grouping keeps each
            // key's list in SortOrder, because GroupBy preserves order. For example, a key in
            // bundles with SortOrder 2 and 1 lists the SortOrder 1 bundle first.
            _inBundles = Catalogue
                .Where(b => !b.IsPlatformOnly && b.PermissionKeys.Count > 0)
                .OrderBy(b => b.SortOrder)
                .SelectMany(b => b.PermissionKeys.Select(k => (k, b)))
                .GroupBy(x => x.k, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.Select(x => x.b).ToList(), StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// With an editor, only its permissions are listed in its order, so held keys missing from it
    /// never appear. Without one, the list is the ordinal union of bundled and held keys.
    /// </summary>
    private IEnumerable<string> AllKeys => Editor is null
        ? _inBundles.Keys.Union(Held, StringComparer.Ordinal)
        : Editor.Permissions.Select(p => p.Key);

    /// <summary>
    /// Falls back to the raw key when the editor has no entry for it.
    /// </summary>
    private string NameOf(string key) => _entries.GetValueOrDefault(key)?.Name ?? key;
    private string? LineOf(string key) => _entries.GetValueOrDefault(key)?.Line;
    private bool IsNew(string key) => _new.Contains(key);
    private IReadOnlyList<BundleDto> InBundles(string key)
        => _inBundles.GetValueOrDefault(key) ?? [];

    /// <summary>
    /// Names the positions containing the key, highest Rank first.
    /// </summary>
    private List<string> HoldersOf(string key) =>
        (Editor?.Positions ?? [])
        .Where(p => p.Keys.Contains(key))
        .OrderByDescending(p => p.Rank)
        .Select(p => p.RoleName)
        .ToList();

    private PermissionEntryDto? OpenEntry =>
        _open is null ? null : _entries.GetValueOrDefault(_open);

    private string? OpenSubtitle => _open is null ? null
        : Raldalio.Client.Admin.PermissionEditorRules.HeldLine(
            Held.Contains(_open), PositionName, false, string.Empty);

    private IReadOnlyList<BundleDto> OpenBundles =>
        _open is null ? Array.Empty<BundleDto>() : InBundles(_open);

    /// <summary>
    /// Null, not empty, when there is no editor, which tells the drawer that holders are unknown.
    /// </summary>
    private IReadOnlyList<string>? OpenHolders =>
        _open is null || Editor is null ? null : HoldersOf(_open);

    /// <summary>
    /// Three tiles in fixed order whose ids match the values Passes checks.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> ShowTiles(List<string> scope) => new[]
    {
        new DsSegmentScope.Segment("all", "All", scope.Count),
        new DsSegmentScope.Segment("held",
            Defaults ? "In the defaults" : "Held",
            scope.Count(Held.Contains)),
        new DsSegmentScope.Segment("not",
            Defaults ? "Not" : "Not held",
            scope.Count(k => !Held.Contains(k))),
    };

    private List<string> Scope()
    {
        // An empty or whitespace-only query keeps every key.
        var q = _q.Trim();
        // Matches case-insensitively against name, line and subject joined by spaces; missing
        // parts become empty. A key without an entry is matched by the key itself, through
        // NameOf's fallback. For example, "edit" matches a key named "Edit roles".
        return AllKeys
            .Where(k => q.Length == 0
                || $"{NameOf(k)} {LineOf(k)} {_entries.GetValueOrDefault(k)?.Subject}"
                    .Contains(q, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Subjects appear in the order they first occur in the scope; keys without an entry are
    /// grouped under "Not described".
    /// </summary>
    private IEnumerable<(string Subject, List<string> Keys)> Groups(List<string> keys) =>
        keys.GroupBy(k => _entries.GetValueOrDefault(k)?.Subject ?? "Not described")
            .Select(g => (g.Key, g.ToList()));
}
