/*
 * Renders an admin editor for the permission key sets held by positions and by band defaults. It
 * has two views: one subject's keys grouped by area and bundle, or one key across every subject.
 * OnParametersSetAsync picks the starting subject and calls LoadAsync. LoadAsync fetches the
 * editor data and builds the subjects, key catalogue and new-key markers that rendering reads.
 * Edits never change a subject's saved Keys; they replace that subject's whole set in _drafts, and
 * Effective lays the draft over the saved set for display, counts and saving. Saves pass through
 * AskThenAsync, which may hold them behind a confirmation for low bands, then SaveOneAsync writes
 * the set and takes the server's reply as the new saved keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The permissions of every position and of every band's defaults, edited either
/// one position at a time or one permission at a time.
/// </summary>
public class PermissionsPage : ComponentBase, IDisposable
{
    [Inject] EvtaRel.UI.Services.Editors.EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public Services.FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registration with the cascaded freshness tracker. It is made once, on the first parameter
    /// set that sees a tracker, told Loaded after each successful load, and disposed in Dispose.
    /// </summary>
    private Services.FreshnessSource? _freshnessSource;
    [CascadingParameter] public Services.WindowLifetime? Lifetime { get; set; }
    /// <summary>The bundles the permissions are grouped into.</summary>
    [Parameter] public IReadOnlyList<BundleDto> Catalogue { get; set; } = [];
    /// <summary>
    /// Handle for the dirty-state callback registered in OnInitialized; Dispose ends that
    /// registration.
    /// </summary>
    private IDisposable? _tracked;
    protected override void OnInitialized()
    {
        // The registry gets a callback rather than a value, so it reads the dirty state whenever
        // it asks. The callback returns null while no subject's draft differs from its saved keys.
        // Otherwise it returns a name built from "Permissions" and the dirty subjects' names
        // joined with ", ", e.g. "Clerk, Manager". Lifetime's Closed token scopes the
        // registration, falling back to a default token when no lifetime cascades.
        _tracked = Editors.Track(() =>
        {
            var dirty = _subjects.Where(IsDirty).Select(s => s.Name).ToList();
            return dirty.Count == 0 ? null : EditorRegistry.Name("Permissions", string.Join(", ", dirty));
        }, Lifetime?.Closed ?? default);
    }
    /// <summary>
    /// Read only when Bands is false; OnParametersSetAsync turns it into the position's subject id
    /// through PositionId.
    /// </summary>
    [Parameter] public int StartRoleId { get; set; }

    /// <summary>Whether the page edits the band defaults rather than the positions.</summary>
    [Parameter] public bool Bands { get; set; }
    /// <summary>The band to open on when editing band defaults.</summary>
    [Parameter] public string? StartBand { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Invoked with the role id after a position's keys save successfully; band-default saves do
    /// not invoke it.
    /// </summary>
    [Parameter] public EventCallback<int> Saved { get; set; }

    /// <summary>
    /// What the page shows first: its position list, or the keys themselves.
    /// "" and "position" are the position list; "permission" only when asked
    /// for by name.
    /// </summary>
    [Parameter] public string? StartMode { get; set; }
    /// <summary>
    /// The key the permission list is scrolled to, so clicking a permission in a
    /// position's drawer lands on that permission's page rather than at the top.
    /// </summary>
    [Parameter] public string? StartKey { get; set; }

    /// <summary>
    /// Either "position" or "permission". IsKeyMode tests for the latter, so any other value
    /// renders the position view.
    /// </summary>
    private string _mode = "position";
    /// <summary>
    /// Search text and "all"/"new" filter of the permission view. They are kept apart from _q and
    /// _show, so each view keeps its own filters across mode switches.
    /// </summary>
    private string _kq = string.Empty;
    private string _kShow = "all";
    /// <summary>
    /// New keys with the time the server says each was added. Membership here is what makes
    /// IsUndecided true, and the time feeds the New tag's text.
    /// </summary>
    private Dictionary<string, DateTime> _newKeys = new(StringComparer.Ordinal);
    /// <summary>
    /// New key to (positions holding it, band defaults holding it). A key absent here reads as (0,
    /// 0) through HeldBy and BandsHolding.
    /// </summary>
    private Dictionary<string, (int Holders, int Bands)> _newHeld = new(StringComparer.Ordinal);
    /// <summary>Keys you have decided about this visit.</summary>
    private readonly HashSet<string> _decided = new(StringComparer.Ordinal);

    /// <summary>
    /// Positions first, then band defaults, in the order LoadAsync builds them. Editing, Positions,
    /// Rail and the pickers all filter this one list.
    /// </summary>
    private List<Subject> _subjects = [];
    /// <summary>
    /// Every key in the server's order. Area grouping follows the order in which keys first appear
    /// here, and SelectedKey falls back along it.
    /// </summary>
    private List<string> _all = [];
    private Dictionary<string, PermissionEntryDto> _entries = new(StringComparer.Ordinal);
    /// <summary>
    /// Subject id to the complete edited key set, not a list of changes. An entry lives from the
    /// first edit until Discard, DiscardKey or a successful save. Effective uses any entry, while
    /// IsDirty ignores one equal to the saved keys.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _drafts = new(StringComparer.Ordinal);
    /// <summary>
    /// Id of the subject on screen. It must match a subject in _subjects, or the loading
    /// placeholder shows instead of the board.
    /// </summary>
    private string _curId = string.Empty;
    /// <summary>
    /// Compare target's id; an empty string means no comparison, which is also what the picker's
    /// "Nobody" option writes.
    /// </summary>
    private string _cmpId = string.Empty;
    private string _q = string.Empty;
    /// <summary>
    /// One of "all", "held", "not" or "diff". BuildBoard renders "diff" as "all" while no
    /// comparison is picked, but keeps the stored value.
    /// </summary>
    private string _show = "all";
    /// <summary>
    /// Catalogue bundles that are not platform-only and have keys, in SortOrder; rebuilt by
    /// BuildCatalogue on every parameter set.
    /// </summary>
    private List<BundleDto> Bundles = [];
    private List<(string Domain, List<BundleDto> Bundles)> Domains = [];
    /// <summary>
    /// Key to the bundles containing it, used for a row's bundle tags and the drawer's bundle list.
    /// </summary>
    private Dictionary<string, List<BundleDto>> _inBundles = new(StringComparer.Ordinal);
    /// <summary>
    /// Low-band grants shown in the confirmation dialog. They are set when AskThenAsync holds a
    /// save back, and are not cleared afterwards.
    /// </summary>
    private List<PermissionEditorRules.LowBandGrant> _lowGrants = [];

    /// <summary>
    /// One thing that can hold keys: a position or a band's defaults. Both share the id space from
    /// PositionId and BandId, so one dictionary of drafts serves both.
    /// </summary>
    private sealed class Subject
    {
        public required string Id { get; init; }
        public required string Name { get; init; }
        public required bool IsBand { get; init; }
        /// <summary>
        /// RoleId, Rank and People are filled only for positions; band subjects leave them at zero.
        /// </summary>
        public int RoleId { get; init; }
        public int Rank { get; init; }
        public required string AuthorityLevel { get; init; }
        public required string BandLabel { get; init; }
        public int People { get; init; }
        public required bool CanEdit { get; init; }
        /// <summary>
        /// The saved set. SaveOneAsync replaces it with the server's reply; edits go to _drafts
        /// instead.
        /// </summary>
        public HashSet<string> Keys { get; set; } = new(StringComparer.Ordinal);
    }

    /// <summary>
    /// Null until the first successful load; while null the page shows the loading placeholder.
    /// </summary>
    private PermissionEditorDto? _editor;
    /// <summary>
    /// Key chosen in the permission view. SelectedKey ignores it when it is no longer in _all.
    /// </summary>
    private string? _key;
    private string? _failure;
    /// <summary>
    /// Error text from the last save or keep attempt. Most navigation and edits clear it so a stale
    /// message does not follow the user.
    /// </summary>
    private string? _saveFailure;
    /// <summary>
    /// True while a save is in flight; checkboxes, switches and save buttons render disabled.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Bundle whose keys alone are listed in the position view; null shows keys from every bundle.
    /// </summary>
    private int? _bundleId;
    /// <summary>
    /// Area filter; null means every area. A value no longer among the current groups is rendered
    /// as every area.
    /// </summary>
    private string? _area;
    /// <summary>
    /// Key whose drawer is open, set by a row's name button and cleared by the drawer's OnClose.
    /// </summary>
    private string? _openKey;
    /// <summary>
    /// Subject id the data was last loaded for. A parameter set that resolves to the same id does
    /// not reload.
    /// </summary>
    private string? _loadedFor;
    /// <summary>
    /// Ensures StartMode and StartKey are applied on the first successful load only.
    /// </summary>
    private bool _startApplied;
    /// <summary>
    /// True while KeepAsync runs; it disables only the keep button.
    /// </summary>
    private bool _keeping;

    /// <summary>
    /// The body has three states: a load error with a retry, a loading placeholder, or the board
    /// for the current subject. The key drawer and the low-band confirmation follow the body
    /// whichever state it is in.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pm");
        if (_failure is { } failure)
        {
            // Retry calls LoadAsync directly. Because _failure is cleared at its start, the next
            // render shows the placeholder or the board.
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "The permissions did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(6, "button");
                inner.AddAttribute(7, "class", "pctl");
                inner.AddAttribute(8, "type", "button");
                inner.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(10, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_editor is null || Current is not { } cur)
        {
            // Shown before the first load, and also when _curId matches no subject. An example is
            // band mode with no band subjects, where LoadAsync leaves _curId empty.
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "pm-card pm-wait");
            builder.OpenComponent<DsStateLoading>(13);
            builder.AddComponentParameter(14, "Lines", 8);
            builder.AddComponentParameter(15, "Label", "Loading the permissions");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            BuildBoard(builder, cur);
        }
        builder.CloseElement();
        builder.AddMarkupContent(390, " ");

        // The drawer's parameters come from the Open… properties, which all return null or empty
        // while _openKey is null.
        builder.OpenComponent<PermissionKeyDrawer>(391);
        builder.AddComponentParameter(392, "PermissionKey", _openKey);
        builder.AddComponentParameter(393, "Entry", OpenEntry);
        builder.AddComponentParameter(394, "Subtitle", OpenSubtitle);
        builder.AddComponentParameter(395, "Bundles", OpenBundles);
        builder.AddComponentParameter(396, "Holders", OpenHolders);
        // Counts every position, not only the editable ones, and includes positions while band
        // defaults are being edited.
        builder.AddComponentParameter(397, "PositionCount", Positions.Count());
        builder.AddComponentParameter(398, "OnClose", EventCallback.Factory.Create(this, () => _openKey = null));
        builder.AddAttribute(399, "Lead", (RenderFragment)(lead =>
        {
            // Renders nothing unless a key is open and a current subject exists, so the drawer
            // never offers a switch without a subject to apply it to.
            if (_openKey is not { } openKey || Current is not { } on) return;
            // Held is judged on the draft, so the switch reflects unsaved edits. SwitchLine also
            // gets the saved state to tell the two apart.
            var held = Effective(on).Contains(openKey);
            // Only when the key is not held does the title list what adding it brings. These are
            // the names of its required keys the subject lacks, e.g. requirements {view, edit}
            // with view already held lists only edit's name.
            var also = held ? null : PermissionEditorRules.AlsoAdds(
                RequiresOf(openKey).Where(r => !Effective(on).Contains(r)).Select(NameOf).ToList());
            lead.OpenElement(400, "div");
            lead.AddAttribute(401, "class", "pm-sw");
            lead.OpenElement(402, "span");
            lead.AddAttribute(403, "class", "pm-sw-t");
            lead.OpenElement(404, "b");
            lead.AddContent(405, on.Name);
            lead.CloseElement();
            lead.AddMarkupContent(406, " ");
            lead.OpenElement(407, "span");
            lead.AddContent(408, PermissionEditorRules.SwitchLine(held, on.Keys.Contains(openKey), on.IsBand, on.CanEdit));
            lead.CloseElement();
            lead.CloseElement();
            lead.AddMarkupContent(409, " ");
            lead.OpenComponent<DsSwitch>(410);
            lead.AddComponentParameter(411, "On", held);
            // The new value from the switch is ignored; Toggle flips the key from its current
            // effective state.
            lead.AddComponentParameter(412, "OnChanged", EventCallback.Factory.Create<bool>(this, _ => Toggle(on, openKey)));
            lead.AddComponentParameter(413, "Small", true);
            // Locked for read-only subjects and during a save, matching the row checkboxes.
            lead.AddComponentParameter(414, "Disabled", !on.CanEdit || _saving);
            lead.AddComponentParameter(415, "Title", also);
            lead.AddComponentParameter(416, "AriaLabel", PermissionEditorRules.SwitchLabel(on.Name, on.IsBand, NameOf(openKey)));
            lead.CloseComponent();
            lead.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(417, " ");

        builder.OpenComponent<DsConfirm>(418);
        // The dialog is open exactly while a save is held back in _afterAsk. Confirming or
        // cancelling clears it, which closes the dialog on the next render.
        builder.AddComponentParameter(419, "Open", _afterAsk is not null);
        builder.AddComponentParameter(420, "Title", PermissionEditorRules.LowBandTitle(_lowGrants));
        builder.AddComponentParameter(421, "Body", PermissionEditorRules.LowBandBody(_lowGrants));
        builder.AddComponentParameter(422, "ConfirmLabel", "Give it to them");
        builder.AddComponentParameter(423, "CancelLabel", "Go back");
        builder.AddComponentParameter(424, "OnConfirm", EventCallback.Factory.Create(this, ConfirmLowBandAsync));
        builder.AddComponentParameter(425, "OnCancel", EventCallback.Factory.Create(this, CancelLowBand));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the header bar, then the permission view or the position view, then the footer.
    /// Every count and tick here comes from Effective, so drafts show before they are saved.
    /// </summary>
    private void BuildBoard(RenderTreeBuilder builder, Subject cur)
    {
        var eff = Effective(cur);
        var cmp = Compare(cur);
        // One lock for the position view: a read-only subject or a save in progress disables its
        // ticks.
        var locked = !cur.CanEdit || _saving;
        var keyMode = IsKeyMode;
        var scope = Scope();
        // Groups are formed from the scope after bundle filter and search, so area tiles count
        // only what those filters leave.
        var groups = Groups(scope).ToList();
        // A stored area that the current search or bundle filter has emptied falls back to every
        // area, instead of leaving an empty list.
        var area = groups.Any(g => g.Area == _area) ? _area : null;
        var inArea = area is null ? scope : groups.First(g => g.Area == area).Keys;
        var show = _show == "diff" && cmp is null ? "all" : _show;
        var picked = Bundles.FirstOrDefault(b => b.Id == _bundleId);
        // Key search results are built only in the permission view; the position view uses scope
        // and groups instead.
        var keys = keyMode ? KeyScope() : new List<string>();
        var selected = keyMode ? SelectedKey : null;

        // Compares the draft against the other subject's saved keys, not its draft. E.g. here {a,
        // b} against {b, c} differs on a and c.
        bool Differs(string k) => cmp is not null && eff.Contains(k) != cmp.Keys.Contains(k);
        bool Shows(string k) => show switch
        {
            "held" => eff.Contains(k),
            "not" => !eff.Contains(k),
            "diff" => Differs(k),
            _ => true,
        };

        // Tile counts follow the same set the list shows. In the permission view that is the
        // searched keys, with "new" counting the undecided ones; in the position view it is the
        // chosen area.
        List<DsSegmentScope.Segment> tiles;
        if (keyMode)
            tiles = [new("all", "All", keys.Count), new("new", "New", keys.Count(IsUndecided))];
        else
            tiles =
            [
                new("all", "All", inArea.Count),
                new("held", "Held", inArea.Count(eff.Contains)),
                new("not", "Not held", inArea.Count(k => !eff.Contains(k))),
            ];
        // The "Different" tile appears only while a comparison is picked, which is why a stored
        // "diff" falls back to "all" above.
        if (!keyMode && cmp is not null)
            tiles.Add(new("diff", "Different", inArea.Count(Differs)));

        // Arrows need the position view, at least two subjects in the rail and the current subject
        // in it. Without the last check, at would be -1 and the labels would index a wrong
        // neighbour.
        var rail = Rail();
        var at = rail.FindIndex(s => s.Id == cur.Id);
        var arrows = !keyMode && rail.Count > 1 && at >= 0;
        var back = Bands ? "Back to the bands" : "Back to the positions";

        builder.OpenComponent<DsDateBar>(16);
        // In the permission view the header names the selected key, or "No permission" when there
        // are no keys.
        builder.AddComponentParameter(17, "DateLabel", !keyMode ? cur.Name : selected is null ? "No permission" : NameOf(selected));
        builder.AddComponentParameter(18, "Caption", keyMode
            ? KeyCaption(selected)
            : PermissionEditorRules.HeadLine(eff.Count, _all.Count, cur.IsBand, cur.BandLabel, cur.People));
        builder.AddComponentParameter(19, "Arrows", arrows);
        // Neighbour labels use StepTo with the same arguments Step uses, so the label names the
        // subject the arrow moves to.
        builder.AddComponentParameter(20, "PrevLabel", arrows ? rail[PermissionEditorRules.StepTo(rail.Count, at, -1)].Name : string.Empty);
        builder.AddComponentParameter(21, "NextLabel", arrows ? rail[PermissionEditorRules.StepTo(rail.Count, at, 1)].Name : string.Empty);
        builder.AddComponentParameter(22, "OnStep", EventCallback.Factory.Create<int>(this, Step));
        builder.AddComponentParameter(23, "Name", keyMode ? null : SubjectName(cur));
        builder.AddComponentParameter(24, "Right", keyMode || cur.IsBand ? null : RankLine(cur));
        // Back button that raises OnClose through CloseAsync; its title advertises Alt+← as the
        // shortcut.
        builder.AddAttribute(25, "Left", (RenderFragment)(left =>
        {
            left.OpenElement(26, "button");
            left.AddAttribute(27, "type", "button");
            left.AddAttribute(28, "class", "adm-back-sq");
            left.AddAttribute(29, "title", back + " (Alt+←)");
            left.AddAttribute(30, "aria-label", back);
            left.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            left.AddMarkupContent(32, "‹");
            left.CloseElement();
        }));
        builder.AddAttribute(33, "Under", (RenderFragment)(under =>
        {
            under.OpenComponent<DsKindStrip>(34);
            under.AddComponentParameter(35, "Bare", true);
            under.AddComponentParameter(36, "AriaLabel", "View");
            under.AddComponentParameter(37, "Segments", ModeTabs);
            under.AddComponentParameter(38, "Value", keyMode ? "permission" : "position");
            under.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, SetMode));
            under.AddAttribute(40, "ChildContent", (RenderFragment)(strip =>
            {
                strip.OpenComponent<DsKindStrip>(41);
                strip.AddComponentParameter(42, "Bare", true);
                strip.AddComponentParameter(43, "Class", "pm-tiles");
                strip.AddComponentParameter(44, "AriaLabel", "Show");
                strip.AddComponentParameter(45, "Segments", (IReadOnlyList<DsSegmentScope.Segment>)tiles);
                strip.AddComponentParameter(46, "Value", keyMode ? _kShow : show);
                // One callback serves both views; it writes to whichever filter belongs to the
                // mode that was active when the strip rendered.
                strip.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    if (keyMode) _kShow = v;
                    else _show = v;
                }));
                strip.CloseComponent();
            }));
            under.CloseComponent();
        }));
        builder.CloseComponent();

        if (keyMode)
        {
            // With "new" picked, only undecided keys are listed. The "New" tile's count used the
            // same test, so count and list agree.
            var listed = keys.Where(k => _kShow != "new" || IsUndecided(k)).ToList();
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "pm-split");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "pm-card pm-side");
            builder.AddAttribute(52, "data-w", "key");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "dsg-bar pm-gbar");
            builder.OpenElement(55, "label");
            builder.AddAttribute(56, "class", "dsg-srch");
            builder.OpenElement(57, "span");
            builder.OpenComponent<DsStrokeIcon>(58);
            builder.AddComponentParameter(59, "Kind", "search");
            builder.AddComponentParameter(60, "Size", "13");
            builder.AddComponentParameter(61, "StrokeWidth", 1.6);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(62, " ");
            builder.OpenElement(63, "input");
            builder.AddAttribute(64, "type", "search");
            builder.AddAttribute(65, "placeholder", "Search permissions");
            builder.AddAttribute(66, "aria-label", "Search permissions");
            builder.AddAttribute(67, "autocomplete", "off");
            builder.AddAttribute(68, "value", _kq);
            builder.AddAttribute(69, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _kq = e.Value?.ToString() ?? string.Empty));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(70, " ");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "pm-scroll");
            // Groups preserve the order in which areas first appear among the listed keys.
            foreach (var (groupArea, groupKeys) in Groups(listed))
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "pm-gh");
                builder.OpenElement(75, "span");
                builder.AddContent(76, groupArea);
                builder.CloseElement();
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "pm-n");
                builder.AddContent(79, groupKeys.Count);
                builder.CloseElement();
                builder.CloseElement();
                foreach (var k in groupKeys)
                {
                    builder.OpenElement(80, "button");
                    builder.AddAttribute(81, "type", "button");
                    builder.AddAttribute(82, "class", "pm-krow");
                    builder.AddAttribute(83, "aria-current", k == selected ? "true" : "false");
                    // Each row captures its own k, so clicking a row picks that key rather than
                    // the loop's last value.
                    builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickKey(k)));
                    builder.OpenElement(85, "span");
                    builder.AddAttribute(86, "class", "pm-krn");
                    builder.OpenElement(87, "span");
                    builder.AddAttribute(88, "class", "pm-bn");
                    builder.AddContent(89, NameOf(k));
                    builder.CloseElement();
                    if (IsUndecided(k))
                        builder.AddMarkupContent(90, "<span class=\"pm-tg\" data-t=\"new\">New</span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(91, " ");
                    builder.OpenElement(92, "span");
                    builder.AddAttribute(93, "class", "pm-bs");
                    // Counts subjects of the half being edited that hold the key, drafts included.
                    var holding = Editing.Count(s => Effective(s).Contains(k));
                    builder.AddContent(94, Bands
                        ? PermissionEditorRules.BandCount(holding)
                        : PermissionEditorRules.PositionCount(holding));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            if (listed.Count == 0)
            {
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "pm-k pm-none");
                builder.AddContent(97, "No permission matches the search.");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(98, " ");
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "pm-card pm-main");
            // No key selected only happens when _all is empty; the main card then renders empty.
            if (selected is { } open)
            {
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "pm-khead");
                if (IsUndecided(open) || InBundles(open).Count > 0)
                {
                    builder.OpenElement(103, "span");
                    builder.AddAttribute(104, "class", "pm-kb");
                    if (IsUndecided(open))
                    {
                        builder.OpenElement(105, "span");
                        builder.AddAttribute(106, "class", "pm-tg");
                        builder.AddAttribute(107, "data-t", "new");
                        // IsUndecided has already confirmed the key is in _newKeys, so the indexer
                        // finds its added time, which is shown in NZ time.
                        builder.AddContent(108, PermissionEditorRules.NewTag(NzClock.ToNz(_newKeys[open])));
                        builder.CloseElement();
                    }
                    foreach (var bundle in InBundles(open))
                    {
                        builder.OpenElement(109, "span");
                        builder.AddAttribute(110, "class", "pm-tg");
                        builder.AddContent(111, bundle.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.OpenElement(112, "span");
                builder.AddAttribute(113, "class", "pm-kl");
                builder.AddAttribute(114, "data-missing", LineOf(open) is null ? "1" : "0");
                // LineOf returns null for a key with no entry or no line; data-missing lets
                // styling mark the fallback text.
                builder.AddContent(115, LineOf(open) ?? "This permission has no description yet.");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(116, " ");
                builder.AddMarkupContent(117, "<div class=\"pm-colh\" data-h=\"1\"><span></span><span>Position</span><span>People</span></div> ");
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "pm-scroll");
                // One header row per group with a group tick, then one row per subject.
                // HolderGroups yields a single band group in band mode, and positions by band
                // label otherwise.
                foreach (var (label, subjects, single) in HolderGroups())
                {
                    // Read-only subjects are left out of the tick state and the tick action, but
                    // still count in the "n of m" beside it. E.g. 3 editable with 2 holding gives
                    // Some, and clicking gives the key to all 3; 3 of 3 gives Full, and clicking
                    // takes it from all 3.
                    var editable = subjects.Where(s => s.CanEdit).ToList();
                    var heldCount = editable.Count(s => Effective(s).Contains(open));
                    var hold = editable.Count > 0 && heldCount == editable.Count
                        ? BundleHold.Full
                        : heldCount > 0 ? BundleHold.Some : default(BundleHold);
                    var tick = PermissionEditorRules.BandTickLabel(hold == BundleHold.Full, label, single);
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "pm-gh");
                    builder.AddAttribute(122, "data-tick", "1");
                    builder.OpenElement(123, "button");
                    builder.AddAttribute(124, "type", "button");
                    builder.AddAttribute(125, "class", "pm-cb");
                    builder.AddAttribute(126, "data-s", Hold(hold));
                    builder.AddAttribute(127, "role", "checkbox");
                    builder.AddAttribute(128, "aria-checked", Checked(hold));
                    builder.AddAttribute(129, "aria-label", tick);
                    builder.AddAttribute(130, "title", tick);
                    // With no editable subject in the group, the tick is disabled, so TickGroup is
                    // never called with an empty list from here.
                    builder.AddAttribute(131, "disabled", editable.Count == 0 || _saving);
                    builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => TickGroup(editable, open, hold != BundleHold.Full)));
                    builder.AddContent(133, PermissionEditorRules.Glyph(hold));
                    builder.CloseElement();
                    builder.AddMarkupContent(134, " ");
                    builder.OpenElement(135, "span");
                    builder.AddContent(136, label);
                    builder.CloseElement();
                    builder.AddMarkupContent(137, " ");
                    builder.OpenElement(138, "span");
                    builder.AddAttribute(139, "class", "pm-n");
                    builder.AddContent(140, subjects.Count(s => Effective(s).Contains(open)));
                    builder.AddContent(141, " of ");
                    builder.AddContent(142, subjects.Count);
                    builder.CloseElement();
                    builder.CloseElement();
                    foreach (var s in subjects)
                    {
                        // Comparing effective with saved drives both the row's data-ch marker and
                        // the Added/Removed tag.
                        var on = Effective(s).Contains(open);
                        var was = s.Keys.Contains(open);
                        var rowLabel = (on ? "Take it from " : "Give it to ") + s.Name;
                        builder.OpenElement(143, "div");
                        builder.AddAttribute(144, "class", "pm-kr");
                        builder.AddAttribute(145, "data-h", "1");
                        builder.AddAttribute(146, "data-ch", on != was ? "1" : "0");
                        builder.OpenElement(147, "button");
                        builder.AddAttribute(148, "type", "button");
                        builder.AddAttribute(149, "class", "pm-cb");
                        builder.AddAttribute(150, "data-s", on ? "full" : "none");
                        builder.AddAttribute(151, "role", "checkbox");
                        builder.AddAttribute(152, "aria-checked", on ? "true" : "false");
                        builder.AddAttribute(153, "aria-label", rowLabel);
                        builder.AddAttribute(154, "title", rowLabel);
                        builder.AddAttribute(155, "disabled", !s.CanEdit || _saving);
                        // Toggle applies to this subject only; other subjects' drafts are
                        // untouched.
                        builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(s, open)));
                        builder.AddContent(157, on ? "✓" : "");
                        builder.CloseElement();
                        builder.AddMarkupContent(158, " ");
                        builder.OpenElement(159, "span");
                        builder.AddAttribute(160, "class", "pm-krn");
                        builder.OpenElement(161, "span");
                        builder.AddAttribute(162, "class", "pm-kn");
                        builder.AddContent(163, s.Name);
                        builder.CloseElement();
                        if (on != was)
                        {
                            builder.OpenElement(164, "span");
                            builder.AddAttribute(165, "class", "pm-tg");
                            builder.AddAttribute(166, "data-t", on ? "add" : "rem");
                            builder.AddContent(167, on ? "Added" : "Removed");
                            builder.CloseElement();
                        }
                        if (!s.CanEdit)
                        {
                            builder.OpenElement(168, "span");
                            builder.AddAttribute(169, "class", "pm-k");
                            builder.AddContent(170, PermissionEditorRules.ReadOnlyNote(s.IsBand));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(171, " ");
                        builder.OpenElement(172, "span");
                        builder.AddAttribute(173, "class", "pm-cmp");
                        // Band defaults show "New positions" instead of a head count, since their
                        // People is zero.
                        builder.AddContent(174, s.IsBand ? "New positions" : PermissionEditorRules.PeopleCount(s.People));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Position view: a bundle list on the left, and on the right the key list for the
            // chosen subject with compare and search tools.
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "pm-split");
            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "pm-card pm-side");
            builder.OpenElement(179, "div");
            builder.AddAttribute(180, "class", "pm-cap");
            builder.AddMarkupContent(181, "<span class=\"pm-capt\">Bundles</span> ");
            builder.OpenElement(182, "span");
            builder.AddAttribute(183, "class", "pm-k");
            // Counts bundles the subject holds fully and partly, from the draft; bundles with no
            // held key add to neither count.
            builder.AddContent(184, PermissionEditorRules.BundleLine(
                Bundles.Count(b => PermissionEditorRules.StateOf(b, eff).Hold == BundleHold.Full),
                Bundles.Count(b => PermissionEditorRules.StateOf(b, eff).Hold == BundleHold.Some)));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(185, " ");
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "pm-scroll");
            foreach (var (domain, domainBundles) in Domains)
            {
                builder.OpenElement(188, "div");
                builder.AddAttribute(189, "class", "pm-dl");
                builder.AddContent(190, domain);
                builder.CloseElement();
                foreach (var bundle in domainBundles)
                {
                    // StateOf gives the hold and the keys missing from the bundle. Missing names
                    // are shown only for a partly held bundle, because a fully held one lacks
                    // nothing and an unheld one lacks everything.
                    var state = PermissionEditorRules.StateOf(bundle, eff);
                    var filtered = _bundleId == bundle.Id;
                    var missing = state.Hold == BundleHold.Some
                        ? PermissionEditorRules.NamesLine(state.Missing.Select(NameOf).ToList())
                        : null;
                    builder.OpenElement(191, "div");
                    builder.AddAttribute(192, "class", "pm-brow");
                    builder.AddAttribute(193, "data-f", filtered ? "1" : "0");
                    builder.OpenElement(194, "button");
                    builder.AddAttribute(195, "type", "button");
                    builder.AddAttribute(196, "class", "pm-cb");
                    builder.AddAttribute(197, "data-s", Hold(state.Hold));
                    builder.AddAttribute(198, "role", "checkbox");
                    builder.AddAttribute(199, "aria-checked", Checked(state.Hold));
                    builder.AddAttribute(200, "aria-label", PermissionEditorRules.TickLabel(state));
                    builder.AddAttribute(201, "title", PermissionEditorRules.TickLabel(state));
                    builder.AddAttribute(202, "disabled", locked);
                    // Captures cur and state from this render; TickBundle applies Tick to the
                    // subject's effective set at click time.
                    builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TickBundle(cur, state)));
                    builder.AddContent(204, PermissionEditorRules.Glyph(state.Hold));
                    builder.CloseElement();
                    builder.AddMarkupContent(205, " ");
                    builder.OpenElement(206, "button");
                    builder.AddAttribute(207, "type", "button");
                    builder.AddAttribute(208, "class", "pm-bt");
                    builder.AddAttribute(209, "aria-pressed", filtered ? "true" : "false");
                    builder.AddAttribute(210, "title", filtered ? "Show every bundle" : "Show only what " + bundle.Name + " contains");
                    // Clicking the chosen bundle's name again clears the filter; see FilterBundle.
                    builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FilterBundle(bundle.Id)));
                    builder.OpenElement(212, "span");
                    builder.AddAttribute(213, "class", "pm-bn");
                    builder.AddContent(214, bundle.Name);
                    builder.CloseElement();
                    if (missing is not null)
                    {
                        builder.OpenElement(215, "span");
                        builder.AddAttribute(216, "class", "pm-bm");
                        builder.AddContent(217, "Not held: ");
                        builder.AddContent(218, missing);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(219, " ");
                    builder.OpenElement(220, "span");
                    builder.AddAttribute(221, "class", "pm-bs");
                    builder.AddAttribute(222, "data-s", Hold(state.Hold));
                    builder.AddContent(223, PermissionEditorRules.StateLabel(state));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(224, " ");

            builder.OpenElement(225, "div");
            builder.AddAttribute(226, "class", "pm-card pm-main");
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "dsg-bar pm-gbar");
            builder.OpenComponent<DsPick>(229);
            builder.AddComponentParameter(230, "Class", "pm-pick");
            builder.AddComponentParameter(231, "Label", "Compare with");
            builder.AddComponentParameter(232, "Title", "Compare with another position or a band's defaults");
            // Offers "Nobody" and every subject except the current one, positions by band, then
            // band defaults, whichever half is being edited.
            builder.AddComponentParameter(233, "Groups", (IReadOnlyList<DsPick.Group>)PickGroups(cur.Id, true, false));
            builder.AddComponentParameter(234, "Value", cmp?.Id ?? string.Empty);
            // The value is stored as given. Compare then ignores an id equal to the current
            // subject's.
            builder.AddComponentParameter(235, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _cmpId = v));
            builder.AddComponentParameter(236, "SearchLabel", "Find a position");
            builder.AddComponentParameter(237, "Columns", 2);
            builder.CloseComponent();
            builder.AddMarkupContent(238, " ");
            builder.OpenElement(239, "label");
            builder.AddAttribute(240, "class", "dsg-srch");
            builder.OpenElement(241, "span");
            builder.OpenComponent<DsStrokeIcon>(242);
            builder.AddComponentParameter(243, "Kind", "search");
            builder.AddComponentParameter(244, "Size", "13");
            builder.AddComponentParameter(245, "StrokeWidth", 1.6);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(246, " ");
            builder.OpenElement(247, "input");
            builder.AddAttribute(248, "type", "search");
            builder.AddAttribute(249, "placeholder", "Search permissions");
            builder.AddAttribute(250, "aria-label", "Search permissions");
            builder.AddAttribute(251, "autocomplete", "off");
            builder.AddAttribute(252, "value", _q);
            builder.AddAttribute(253, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _q = e.Value?.ToString() ?? string.Empty));
            builder.CloseElement();
            builder.CloseElement();
            if (picked is not null)
            {
                builder.OpenElement(254, "span");
                builder.AddAttribute(255, "class", "pm-chip");
                builder.AddContent(256, "Bundle: ");
                builder.AddContent(257, picked.Name);
                builder.OpenElement(258, "button");
                builder.AddAttribute(259, "type", "button");
                builder.AddAttribute(260, "aria-label", "Show every bundle");
                // Clears the bundle filter; the chip appears only while a bundle filter is set.
                builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _bundleId = null; }));
                builder.AddMarkupContent(262, "×");
                builder.CloseElement();
                builder.CloseElement();
            }
            // Copy and merge are offered only with a comparison picked and an editable current
            // subject.
            if (cmp is { } other && cur.CanEdit)
            {
                builder.OpenElement(263, "span");
                builder.AddAttribute(264, "class", "pm-fill");
                builder.OpenElement(265, "button");
                builder.AddAttribute(266, "type", "button");
                builder.AddAttribute(267, "class", "tm-btn");
                builder.AddAttribute(268, "title", "Replace every permission here with theirs");
                builder.AddAttribute(269, "disabled", _saving);
                builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => SetDraft(cur, new HashSet<string>(other.Keys, StringComparer.Ordinal))));
                builder.AddContent(271, "Copy theirs");
                builder.CloseElement();
                builder.AddMarkupContent(272, " ");
                builder.OpenElement(273, "button");
                builder.AddAttribute(274, "type", "button");
                builder.AddAttribute(275, "class", "tm-btn");
                builder.AddAttribute(276, "title", "Keep these and add any of theirs");
                builder.AddAttribute(277, "disabled", _saving);
                builder.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => SetDraft(cur, new HashSet<string>(eff.Concat(other.Keys), StringComparer.Ordinal))));
                builder.AddContent(279, "Merge in theirs");
                builder.CloseElement();
                builder.AddMarkupContent(280, " ");
                builder.OpenComponent<DsInfoTip>(281);
                builder.AddComponentParameter(282, "Label", "What Copy theirs and Merge in theirs do");
                builder.AddComponentParameter(283, "Text", PermissionEditorRules.CopyMergeTip(cur.IsBand, other.Name, other.IsBand, other.BandLabel));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(284, " ");
            builder.OpenElement(285, "div");
            builder.AddAttribute(286, "class", "pm-list");
            builder.OpenElement(287, "div");
            builder.AddAttribute(288, "class", "pm-areas");
            // "*" stands for every area in the strip. The callback maps it back to a null _area,
            // so "*" is never stored.
            IReadOnlyList<DsSegmentScope.Segment> areaTiles =
            [
                new("*", "Every area", scope.Count),
                .. groups.Select(g => new DsSegmentScope.Segment(g.Area, g.Area, g.Keys.Count)),
            ];
            builder.OpenComponent<DsKindStrip>(289);
            builder.AddComponentParameter(290, "Bare", true);
            builder.AddComponentParameter(291, "Spread", true);
            builder.AddComponentParameter(292, "AriaLabel", "Area");
            builder.AddComponentParameter(293, "MoreNoun", "area");
            builder.AddComponentParameter(294, "MoreNouns", "areas");
            builder.AddComponentParameter(295, "Value", area ?? "*");
            builder.AddComponentParameter(296, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _area = v == "*" ? null : v));
            builder.AddComponentParameter(297, "Segments", areaTiles);
            builder.CloseComponent();
            builder.CloseElement();
            if (cmp is not null)
            {
                builder.OpenElement(298, "div");
                builder.AddAttribute(299, "class", "pm-colh");
                builder.AddMarkupContent(300, "<span></span>");
                builder.OpenElement(301, "span");
                builder.AddContent(302, cur.Name);
                builder.CloseElement();
                builder.OpenElement(303, "span");
                builder.AddContent(304, cmp.Name);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "pm-scroll");
            // Saved keys for this subject, against which each row decides Added or Removed.
            var saved = cur.Keys;
            var anyShown = false;
            foreach (var (groupArea, groupKeys) in groups)
            {
                // Skips other areas when one is chosen; a group left empty by the held/not/diff
                // filter is skipped without a header.
                if (area is not null && groupArea != area) continue;
                var rows = groupKeys.Where(Shows).ToList();
                if (rows.Count == 0) continue;
                anyShown = true;
                builder.OpenElement(307, "div");
                builder.AddAttribute(308, "class", "pm-gh");
                builder.OpenElement(309, "span");
                builder.AddContent(310, groupArea);
                builder.CloseElement();
                builder.OpenElement(311, "span");
                builder.AddAttribute(312, "class", "pm-n");
                // Header counts cover the whole group, not just the shown rows. E.g. a group of 5
                // with 2 held under "Not held" reads "2 of 5 held" above 3 rows.
                builder.AddContent(313, groupKeys.Count(eff.Contains));
                builder.AddContent(314, " of ");
                builder.AddContent(315, groupKeys.Count);
                builder.AddContent(316, " held");
                builder.CloseElement();
                builder.CloseElement();
                foreach (var k in rows)
                {
                    var on = eff.Contains(k);
                    var was = saved.Contains(k);
                    // Same also-adds wording as the drawer's switch, appended to the label so
                    // screen readers hear what adding brings.
                    var also = on ? null : PermissionEditorRules.AlsoAdds(
                        RequiresOf(k).Where(r => !eff.Contains(r)).Select(NameOf).ToList());
                    var rowLabel = (on ? "Remove " : "Add ") + NameOf(k) + (also is null ? "" : ". " + also);
                    builder.OpenElement(317, "div");
                    builder.AddAttribute(318, "class", "pm-kr");
                    builder.AddAttribute(319, "data-ch", on != was ? "1" : "0");
                    builder.AddAttribute(320, "data-cmp", cmp is not null ? "1" : "0");
                    // Null removes the attribute, so only the row whose drawer is open is marked
                    // current.
                    builder.AddAttribute(321, "aria-current", _openKey == k ? "true" : null);
                    builder.OpenElement(322, "button");
                    builder.AddAttribute(323, "type", "button");
                    builder.AddAttribute(324, "class", "pm-cb");
                    builder.AddAttribute(325, "data-s", on ? "full" : "none");
                    builder.AddAttribute(326, "role", "checkbox");
                    builder.AddAttribute(327, "aria-checked", on ? "true" : "false");
                    builder.AddAttribute(328, "aria-label", rowLabel);
                    builder.AddAttribute(329, "title", rowLabel);
                    builder.AddAttribute(330, "disabled", locked);
                    builder.AddAttribute(331, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(cur, k)));
                    builder.AddContent(332, on ? "✓" : "");
                    builder.CloseElement();
                    builder.AddMarkupContent(333, " ");
                    builder.OpenElement(334, "span");
                    builder.AddAttribute(335, "class", "pm-kc");
                    builder.OpenElement(336, "button");
                    builder.AddAttribute(337, "type", "button");
                    builder.AddAttribute(338, "class", "pm-kt");
                    builder.AddAttribute(339, "title", "What this permission does");
                    builder.AddAttribute(340, "aria-haspopup", "dialog");
                    // Opens the drawer for this key without changing the selection in the
                    // permission view.
                    builder.AddAttribute(341, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _openKey = k; }));
                    builder.OpenElement(342, "span");
                    builder.AddAttribute(343, "class", "pm-kn");
                    builder.AddContent(344, NameOf(k));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(345, " ");
                    builder.OpenElement(346, "span");
                    builder.AddAttribute(347, "class", "pm-kb");
                    if (IsUndecided(k))
                        builder.AddMarkupContent(348, "<span class=\"pm-tg\" data-t=\"new\">New</span>");
                    if (on != was)
                    {
                        builder.OpenElement(349, "span");
                        builder.AddAttribute(350, "class", "pm-tg");
                        builder.AddAttribute(351, "data-t", on ? "add" : "rem");
                        builder.AddContent(352, on ? "Added" : "Removed");
                        builder.CloseElement();
                    }
                    foreach (var bundle in InBundles(k))
                    {
                        // Copied to a local so the click handler keeps this bundle's id.
                        var bid = bundle.Id;
                        builder.OpenElement(353, "button");
                        builder.AddAttribute(354, "type", "button");
                        builder.AddAttribute(355, "class", "pm-tg");
                        builder.AddAttribute(356, "title", "Show only " + bundle.Name);
                        builder.AddAttribute(357, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FilterBundle(bid)));
                        builder.AddContent(358, bundle.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    if (cmp is not null)
                    {
                        builder.OpenElement(359, "span");
                        builder.AddAttribute(360, "class", "pm-cmp");
                        builder.AddAttribute(361, "data-d", Differs(k) ? "1" : "0");
                        // The compare cell shows the other subject's saved holding; data-d marks
                        // rows where it differs from this draft.
                        builder.AddContent(362, PermissionEditorRules.CompareCell(cmp.Keys.Contains(k)));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            // Tracked across groups, because the message must appear only when no group rendered
            // any row.
            if (!anyShown)
            {
                builder.OpenElement(363, "div");
                builder.AddAttribute(364, "class", "pm-k pm-none");
                builder.AddContent(365, "No permission matches what is applied above.");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (keyMode)
        {
            // The permission view's footer is built by KeyBar, since its save applies to one key
            // across subjects.
            builder.AddContent(366, KeyBar());
        }
        else
        {
            // Added and removed count the draft against saved keys. E.g. saved {a, b} with draft
            // {b, c} gives 1 added and 1 removed.
            var added = eff.Count(k => !cur.Keys.Contains(k));
            var removed = cur.Keys.Count(k => !eff.Contains(k));
            // Other subjects with unsaved drafts are named in the footer line; this save writes
            // only the current subject.
            var others = _subjects.Where(x => x.Id != cur.Id && IsDirty(x)).Select(x => x.Name).ToList();
            builder.OpenElement(367, "div");
            builder.AddAttribute(368, "class", "pm-card pm-bar");
            builder.AddAttribute(369, "data-page-foot");
            builder.OpenElement(370, "span");
            builder.AddAttribute(371, "class", "pm-diff");
            builder.AddContent(372, cur.CanEdit
                ? PermissionEditorRules.DiffLine(cur.Name, added, removed, cur.IsBand, cur.BandLabel, cur.People, others)
                : PermissionEditorRules.ReadOnlyLine(cur.Name, cur.IsBand, cur.BandLabel, others));
            builder.CloseElement();
            if (_saveFailure is { } saveFailure)
            {
                builder.OpenElement(373, "span");
                builder.AddAttribute(374, "class", "adm-board-bad");
                builder.AddAttribute(375, "role", "alert");
                builder.AddContent(376, saveFailure);
                builder.CloseElement();
            }
            // Discard and Save appear only when this subject has changes and can be edited.
            if (added + removed > 0 && cur.CanEdit)
            {
                builder.OpenElement(377, "button");
                builder.AddAttribute(378, "type", "button");
                builder.AddAttribute(379, "class", "tm-btn");
                builder.AddAttribute(380, "disabled", _saving);
                builder.AddAttribute(381, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Discard(cur)));
                builder.AddContent(382, "Discard");
                builder.CloseElement();
                builder.AddMarkupContent(383, " ");
                builder.OpenComponent<DsButtonPrimary>(384);
                builder.AddComponentParameter(385, "Label", "Save permissions");
                builder.AddComponentParameter(386, "Hotkey", "save");
                builder.AddComponentParameter(387, "Busy", _saving);
                builder.AddComponentParameter(388, "Disabled", _saving);
                // Goes through AskThenAsync, so a low-band grant can be held for confirmation
                // before anything is sent.
                builder.AddComponentParameter(389, "OnClick", EventCallback.Factory.Create(this, () => SaveAsync(cur)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Event callbacks re-render on their own, but this one is handed to the freshness tracker. It
    /// reloads, then asks for a render through InvokeAsync so the render runs on the component's
    /// dispatcher.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Ends both registrations so neither the freshness tracker nor the editor registry keeps
    /// calling into a disposed page.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// The freshness registration is attempted on every parameter set until a tracker cascades,
    /// then kept. The catalogue is rebuilt each time, but data is reloaded only when the starting
    /// subject id changes.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        BuildCatalogue();
        // A missing StartBand becomes an empty string before BandId, so band mode without a start
        // band still yields an id.
        var id = Bands
            ? PermissionEditorRules.BandId(StartBand ?? string.Empty)
            : PermissionEditorRules.PositionId(StartRoleId);
        // Re-renders from the parent with the same start keep drafts, selection and filters
        // untouched.
        if (_loadedFor == id) return;
        _loadedFor = id;
        // Set before loading; LoadAsync moves it to the first editable-half subject if the id is
        // absent.
        _curId = id;
        await LoadAsync();
    }

    /// <summary>
    /// Derives the bundle list, the domain grouping and the key-to-bundle index from Catalogue. It
    /// runs before the board can render, so these three stay consistent with each other.
    /// </summary>
    private void BuildCatalogue()
    {
        Bundles = Catalogue
            .Where(b => !b.IsPlatformOnly && b.PermissionKeys.Count > 0)
            .OrderBy(b => b.SortOrder)
            .ToList();
        // DomainOrder supplies the domain sequence; bundles are matched to a domain ignoring case,
        // and domains with no bundles are dropped.
        Domains = PositionPaneRules.DomainOrder(Bundles)
            .Select(d => (d, Bundles.Where(b => string.Equals(b.Domain, d, StringComparison.OrdinalIgnoreCase)).ToList()))
            .Where(g => g.Item2.Count > 0)
            .ToList();
        // Inverts bundles into key to bundles. E.g. A {x, y} and B {y} give x: [A] and y: [A, B],
        // in bundle sort order.
        _inBundles = Bundles
            .SelectMany(b => b.PermissionKeys.Select(k => (Key: k, Bundle: b)))
            .GroupBy(x => x.Key, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Select(x => x.Bundle).ToList(), StringComparer.Ordinal);
    }

    /// <summary>
    /// Fetches the editor data and rebuilds everything derived from it. On any exception only
    /// _failure is set, and the previous data stays in memory. Drafts are not cleared, so unsaved
    /// edits survive a refresh and are laid over the new saved keys.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            var ed = await Api.GetPermissionEditorAsync();
            _editor = ed;
            // Throws if the server lists a key twice; that exception lands in the catch like a
            // failed request.
            _entries = ed.Permissions.ToDictionary(p => p.Key, p => p, StringComparer.Ordinal);
            _all = ed.Permissions.Select(p => p.Key).ToList();
            // Positions and band defaults become one list of Subjects with ids from PositionId and
            // BandId; each key set uses ordinal comparison.
            _subjects = ed.Positions.Select(p => new Subject
            {
                Id = PermissionEditorRules.PositionId(p.RoleId), Name = p.RoleName, IsBand = false,
                RoleId = p.RoleId, Rank = p.Rank, AuthorityLevel = p.AuthorityLevel,
                BandLabel = PermissionEditorRules.BandLabel(p.AuthorityLevel),
                People = p.HolderCount, CanEdit = p.CanEdit,
                Keys = p.Keys.ToHashSet(StringComparer.Ordinal),
            }).Concat(ed.Bands.Select(b => new Subject
            {
                Id = PermissionEditorRules.BandId(b.AuthorityLevel),
                Name = PermissionEditorRules.BandLabel(b.AuthorityLevel) + " defaults",
                IsBand = true, AuthorityLevel = b.AuthorityLevel,
                BandLabel = PermissionEditorRules.BandLabel(b.AuthorityLevel), CanEdit = b.CanEdit,
                Keys = b.Keys.ToHashSet(StringComparer.Ordinal),
            })).ToList();
            // Keeps the page on a real subject. If the requested one is not in the half being
            // edited, the first one there is used, or an empty id when that half is empty.
            if (Editing.All(s => s.Id != _curId))
                _curId = Editing.FirstOrDefault()?.Id ?? string.Empty;
            _newKeys = ed.NewKeys.ToDictionary(
                n => n.Key, n => n.AddedAt, StringComparer.Ordinal);
            // What each untried key is held by today.
            _newHeld = ed.NewKeys.ToDictionary(
                n => n.Key, n => (n.HolderPositions, n.BandDefaults), StringComparer.Ordinal);
            // Decisions are per visit: after a reload, a key the server still lists as new reads
            // as New again.
            _decided.Clear();
            // Applied once: a later refresh keeps whatever mode and key are in use.
            if (!_startApplied)
            {
                _startApplied = true;
                // Only "permission", in any case, switches mode; anything else leaves the position
                // view.
                if (string.Equals(StartMode, "permission", StringComparison.OrdinalIgnoreCase))
                    _mode = "permission";
                var want = StartKey;
                // A start key the loaded data does not contain is ignored, leaving SelectedKey to
                // choose.
                if (want is { Length: > 0 } && _all.Contains(want)) _key = want;
            }
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Null when _curId matches no subject; the render then shows the loading placeholder.
    /// </summary>
    private Subject? Current => _subjects.FirstOrDefault(s => s.Id == _curId);

    /// <summary>
    /// Whichever one the compare picker points at, so this one's differences can be
    /// shown against it live.
    /// </summary>
    private Subject? Compare(Subject cur) =>
        _cmpId.Length > 0 && _cmpId != cur.Id
            ? _subjects.FirstOrDefault(s => s.Id == _cmpId)
            : null;

    /// <summary>The subjects grouped under their band's label.</summary>
    private static IEnumerable<IGrouping<string, Subject>> ByBand(IEnumerable<Subject> positions) =>
        positions.GroupBy(s => s.BandLabel);

    /// <summary>
    /// The one ordering behind both the headers and the stepping between them, so
    /// "next band" can never mean a different band from the one the list shows.
    /// </summary>
    private List<Subject> Rail() =>
        Bands ? [.. Editing] : [.. ByBand(Editing).SelectMany(g => g)];

    /// <summary>
    /// Moves the current subject along Rail by the given step, with StepTo choosing the index.
    /// </summary>
    private void Step(int by)
    {
        var rail = Rail();
        var i = rail.FindIndex(s => s.Id == _curId);
        // Nothing to step to when the current subject is off the rail or the rail has fewer than
        // two subjects.
        if (i < 0 || rail.Count < 2) return;
        _curId = rail[PermissionEditorRules.StepTo(rail.Count, i, by)].Id;
        // A save error belonged to the subject just left, so it is cleared.
        _saveFailure = null;
    }

    /// <summary>
    /// The one place drafts override saved keys. Every count, tick and save reads through this, so
    /// a draft shows everywhere at once.
    /// </summary>
    private HashSet<string> Effective(Subject s) =>
        _drafts.TryGetValue(s.Id, out var d) ? d : s.Keys;
    /// <summary>
    /// A draft that has been edited back to equal the saved keys is not dirty, so it does not block
    /// leaving or show in the footer's other-changes list.
    /// </summary>
    private bool IsDirty(Subject s) =>
        _drafts.TryGetValue(s.Id, out var d) && !d.SetEquals(s.Keys);

    /// <summary>
    /// Stores the whole set as the draft, replacing any earlier one.
    /// </summary>
    private void SetDraft(Subject s, HashSet<string> keys)
    {
        _saveFailure = null;
        _drafts[s.Id] = keys;
    }

    /// <summary>
    /// Works on a copy so the saved set is never mutated. Removing a held key takes only that key;
    /// adding one also passes it through WithRequired with RequiresOf.
    /// </summary>
    private void Toggle(Subject s, string key)
    {
        var n = new HashSet<string>(Effective(s), StringComparer.Ordinal);
        // Remove returns false when the key was not held, which makes this branch the "add" case.
        if (!n.Remove(key))
        {
            n.Add(key);
            PermissionEditorRules.WithRequired(n, [key], RequiresOf);
        }
        SetDraft(s, n);
    }

    /// <summary>
    /// Ticks a bundle as <see cref="PermissionEditorRules.Tick"/> decides; a bundle
    /// that was not fully held also brings what its keys require.
    /// </summary>
    private void TickBundle(Subject s, BundleState state)
    {
        // Tick computes the new set from the bundle state. Only when the bundle was not already
        // full is WithRequired applied, which mirrors Toggle's add case.
        var next = PermissionEditorRules.Tick(state, Effective(s));
        if (state.Hold != BundleHold.Full)
            PermissionEditorRules.WithRequired(next, state.Bundle.PermissionKeys, RequiresOf);
        SetDraft(s, next);
    }

    /// <summary>
    /// What <paramref name="key"/> needs in order to mean anything, as the page holds
    /// it.
    /// </summary>
    private IReadOnlyList<string> RequiresOf(string key) =>
        _entries.GetValueOrDefault(key)?.Requires ?? Array.Empty<string>();

    /// <summary>
    /// Drops the subject's draft so Effective falls back to its saved keys.
    /// </summary>
    private void Discard(Subject s)
    {
        _drafts.Remove(s.Id);
        _saveFailure = null;
    }

    /// <summary>
    /// Ignores null and unknown ids from the picker.
    /// </summary>
    private void Pick(string? id)
    {
        if (id is null || _subjects.All(s => s.Id != id)) return;
        _curId = id;
        _saveFailure = null;
        // Clears the comparison when it would point at the subject now shown, since Compare would
        // ignore it anyway.
        if (_cmpId == id) _cmpId = string.Empty;
    }

    /// <summary>
    /// Toggles: picking the filtered bundle again clears it. E.g. with 3 chosen, clicking 3 gives
    /// null and clicking 5 gives 5.
    /// </summary>
    private void FilterBundle(int id)
    {
        _bundleId = _bundleId == id ? null : id;
    }

    /// <summary>
    /// Falls back to the raw key when there is no entry or no name.
    /// </summary>
    private string NameOf(string key) => _entries.GetValueOrDefault(key)?.Name ?? key;
    private string? LineOf(string key) => _entries.GetValueOrDefault(key)?.Line;
    /// <summary>
    /// A key in no displayed bundle gets an empty list.
    /// </summary>
    private IReadOnlyList<BundleDto> InBundles(string key) => _inBundles.GetValueOrDefault(key) ?? [];

    /// <summary>
    /// Keys for the position view: first the bundle filter, then a case-insensitive search across
    /// name, line and subject together.
    /// </summary>
    private List<string> Scope()
    {
        var picked = Bundles.FirstOrDefault(b => b.Id == _bundleId);
        var q = _q.Trim();
        // Null parts interpolate as empty, so a key without a line still matches on its name.
        return _all
            .Where(k => picked is null || picked.PermissionKeys.Contains(k))
            .Where(k => q.Length == 0
                || $"{NameOf(k)} {LineOf(k)} {_entries.GetValueOrDefault(k)?.Subject}"
                       .Contains(q, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Keys without an entry or subject gather under "Not described".
    /// </summary>
    private IEnumerable<(string Area, List<string> Keys)> Groups(List<string> keys) =>
        keys.GroupBy(k => _entries.GetValueOrDefault(k)?.Subject ?? "Not described")
            .Select(g => (g.Key, g.ToList()));

    /// <summary>
    /// Wraps the single subject so the low-band check sees exactly what will be saved.
    /// </summary>
    private Task SaveAsync(Subject s) => AskThenAsync(new[] { s }, () => SaveNowAsync(s));

    /// <summary>
    /// Asks before a save that would give new permissions to a low band's position or
    /// defaults. Anything else saves without asking.
    /// </summary>
    private Task AskThenAsync(
        IEnumerable<Subject> subjects, Func<Task> save)
    {
        var lows = subjects.Where(s => s.CanEdit && PermissionEditorRules.IsLowBand(s.AuthorityLevel))
            .Select(s => new PermissionEditorRules.LowBandGrant(
                s.Name, s.IsBand, s.BandLabel,
                Effective(s).Where(k => !s.Keys.Contains(k))
                    .Select(NameOf).OrderBy(n => n, StringComparer.CurrentCulture).ToList()))
            .Where(g => g.Names.Count > 0).ToList();
        // The caller awaits the real save only in this branch; the held case finishes when the
        // user answers.
        if (lows.Count == 0) return save();
        _lowGrants = lows;
        _afterAsk = save;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Pending save waiting for the low-band confirmation; non-null keeps the dialog open.
    /// </summary>
    private Func<Task>? _afterAsk;

    private async Task ConfirmLowBandAsync()
    {
        // Cleared before awaiting, so the dialog closes and a second confirm finds nothing to run.
        var save = _afterAsk;
        _afterAsk = null;
        if (save is not null) await save();
    }

    /// <summary>
    /// Drops the held save; drafts stay, so the user can adjust and save again.
    /// </summary>
    private void CancelLowBand() => _afterAsk = null;

    /// <summary>
    /// Saves one subject, then marks as decided the new keys whose holding the save actually
    /// changed.
    /// </summary>
    private async Task SaveNowAsync(Subject s)
    {
        _saving = true;
        _saveFailure = null;
        try
        {
            // Copy of the saved keys taken before the save, because SaveOneAsync replaces s.Keys
            // with the server's reply.
            var before = s.Keys.ToHashSet(StringComparer.Ordinal);
            if (await SaveOneAsync(s))
            {
                // What this save actually changed, so a new key that was already
                // held and only re-asked about is not recorded as decided.
                before.SymmetricExceptWith(s.Keys);
                // E.g. before {a, b} and after {b, c} leaves {a, c}; MarkDecided keeps only those
                // in _newKeys.
                MarkDecided(before);
            }
        }
        finally { _saving = false; }
    }

    /// <summary>
    /// Writes one subject's keys. Returns false when the server refused them, leaving
    /// the draft in place and the reason in the save failure.
    /// </summary>
    private async Task<bool> SaveOneAsync(Subject s)
    {
        // Sends the whole effective set, so every draft change on this subject goes in one
        // request.
        var keys = Effective(s).ToList();
        try
        {
            var saved = s.IsBand
                ? await Api.UpdateBandDefaultsAsync(s.AuthorityLevel, new UpdateKeySetRequest { Keys = keys })
                : await Api.UpdatePositionKeySetAsync(s.RoleId, new UpdateKeySetRequest { Keys = keys });
            // The server's reply becomes the saved set, so any keys it added or dropped show as
            // saved.
            s.Keys = saved.Keys.ToHashSet(StringComparer.Ordinal);
            _drafts.Remove(s.Id);
            // Only positions raise Saved, with their role id.
            if (!s.IsBand) await Saved.InvokeAsync(s.RoleId);
            return true;
        }
        catch (Exception ex) { _saveFailure = s.Name + ": " + ex.ToUserMessage(); return false; }
    }

    /// <summary>
    /// Called only for work that actually reached the server.
    /// </summary>
    private void MarkDecided(IEnumerable<string> keys)
    {
        // Keys not in _newKeys are skipped, so only new keys are ever recorded as decided.
        foreach (var k in keys)
            if (_newKeys.ContainsKey(k)) _decided.Add(k);
    }

    // ---------- keys ----------

    private bool IsKeyMode => _mode == "permission";
    /// <summary>
    /// Switching views clears a save error that belonged to the other view.
    /// </summary>
    private void SetMode(string mode) { _mode = mode; _saveFailure = null; }

    /// <summary>
    /// Untried and not yet decided on this visit.
    /// </summary>
    private bool IsUndecided(string key) => _newKeys.ContainsKey(key) && !_decided.Contains(key);

    /// <summary>
    /// A missing key yields the default tuple, so both counts read zero.
    /// </summary>
    private int HeldBy(string key) => _newHeld.GetValueOrDefault(key).Holders;
    private int BandsHolding(string key) => _newHeld.GetValueOrDefault(key).Bands;

    /// <summary>
    /// Counts keys still undecided on this visit, for the badge on the permission tab.
    /// </summary>
    private int NewCount => _all.Count(IsUndecided);

    /// <summary>
    /// The permission tab carries a count badge only while undecided keys remain.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> ModeTabs =>
    [
        new("position", "By position"),
        new("permission", "By permission", null, null,
            NewCount > 0 ? PermissionEditorRules.NewCount(NewCount) : null),
    ];

    /// <summary>The positions you are defining, as distinct from the band defaults.</summary>
    private IEnumerable<Subject> Positions => _subjects.Where(s => !s.IsBand);

    /// <summary>
    /// The subjects this half is about: the positions, or the band defaults.
    /// </summary>
    private IEnumerable<Subject> Editing => _subjects.Where(s => s.IsBand == Bands);

    /// <summary>
    /// The key the permission list is looking at: yours if you chose one, otherwise the
    /// first one left untried, so opening Permissions leads somewhere actionable.
    /// </summary>
    private string? SelectedKey
    {
        // A chosen key still present wins; otherwise the first undecided key, then the first key,
        // then null when there are none.
        get
        {
            var k = _key;
            return k is not null && _all.Contains(k)
                ? k
                : _all.FirstOrDefault(IsUndecided) ?? _all.FirstOrDefault();
        }
    }

    /// <summary>
    /// Picking another key clears the save error, since the footer now speaks about a different
    /// key.
    /// </summary>
    private void PickKey(string key) { _key = key; _saveFailure = null; }

    /// <summary>
    /// Same search as Scope but without the bundle filter, which only the position view uses.
    /// </summary>
    private List<string> KeyScope()
    {
        var q = _kq.Trim();
        return _all
            .Where(k => q.Length == 0
                || $"{NameOf(k)} {LineOf(k)} {_entries.GetValueOrDefault(k)?.Subject}"
                       .Contains(q, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// How many of the subjects being edited hold the key, drafts included.
    /// </summary>
    private string? KeyCaption(string? key)
    {
        // Band mode reports only how many defaults hold the key; position mode adds the holders'
        // people, e.g. two positions with 4 and 6 people give 2 and 10.
        if (key is null) return null;
        var holding = Editing.Where(s => Effective(s).Contains(key)).ToList();
        return Bands
            ? PermissionEditorRules.BandKeyCaption(holding.Count)
            : PermissionEditorRules.KeyCaption(holding.Count, holding.Sum(s => s.People));
    }

    /// <summary>
    /// Uses saved keys only, so the drawer's holder list ignores drafts. Positions are ordered by
    /// rank, highest first, e.g. ranks 5, 9 and 2 give 9, 5, 2.
    /// </summary>
    private List<string> HoldersOf(string key) =>
        Positions.Where(s => s.Keys.Contains(key))
            .OrderByDescending(s => s.Rank).Select(s => s.Name).ToList();

    private PermissionEntryDto? OpenEntry => _openKey is null ? null : _entries.GetValueOrDefault(_openKey);

    private string? OpenSubtitle
    {
        get
        {
            // Needs both an open key and a current subject; OpenLine gets the draft and saved
            // holding so it can describe pending changes.
            if (_openKey is not { } k || Current is not { } s) return null;
            return PermissionEditorRules.OpenLine(
                Effective(s).Contains(k), s.Keys.Contains(k), s.Name, s.IsBand, s.BandLabel);
        }
    }
    private IReadOnlyList<BundleDto> OpenBundles => _openKey is null ? [] : InBundles(_openKey);
    /// <summary>
    /// Null, not empty, when no key is open; the other drawer lists return empty instead.
    /// </summary>
    private IReadOnlyList<string>? OpenHolders => _openKey is null ? null : HoldersOf(_openKey);

    /// <summary>
    /// Who can hold a permission, as groups of subjects: the band defaults as a
    /// single group, or the positions grouped by band.
    /// </summary>
    private IEnumerable<(string Label, List<Subject> Subjects, bool Single)> HolderGroups()
    {
        // Band mode yields one group of all band defaults, or nothing when there are none.
        if (Bands)
        {
            var all = _subjects.Where(s => s.IsBand).ToList();
            if (all.Count > 0) yield return ("Band defaults", all, true);
            yield break;
        }
        // Groups follow the order in which band labels first appear among the positions.
        foreach (var g in Positions.GroupBy(s => s.BandLabel))
            yield return (g.Key, g.ToList(), false);
    }

    /// <summary>
    /// Ticks or clears one key across a set of subjects; ticking also brings what
    /// the key requires.
    /// </summary>
    private void TickGroup(IEnumerable<Subject> editable, string key, bool give)
    {
        // Each subject gets its own copied set, so subjects never share one draft instance.
        foreach (var s in editable)
        {
            var n = new HashSet<string>(Effective(s), StringComparer.Ordinal);
            // Giving adds the key and then applies WithRequired; taking removes only the key and
            // leaves its requirements held.
            if (give) { n.Add(key); PermissionEditorRules.WithRequired(n, [key], RequiresOf); }
            else n.Remove(key);
            SetDraft(s, n);
        }
    }

    /// <summary>
    /// Subjects across both halves whose draft differs from saved on this one key; other keys do
    /// not count.
    /// </summary>
    private List<Subject> TouchedBy(string key) =>
        _subjects.Where(s => Effective(s).Contains(key) != s.Keys.Contains(key)).ToList();

    /// <summary>
    /// The low-band question covers every subject this key touches, in either half.
    /// </summary>
    private Task SaveKeyAsync(string key) => AskThenAsync(TouchedBy(key), () => SaveKeyNowAsync(key));

    /// <summary>
    /// Saves each touched subject in turn and stops at the first failure; earlier successes stay
    /// saved. The key is marked decided only if every save succeeded.
    /// </summary>
    private async Task SaveKeyNowAsync(string key)
    {
        _saving = true;
        _saveFailure = null;
        try
        {
            var all = true;
            foreach (var s in TouchedBy(key))
                if (!await SaveOneAsync(s)) { all = false; break; }
            // Settled, so it stops reading as untried.
            if (all) MarkDecided([key]);
        }
        finally { _saving = false; }
    }

    /// <summary>
    /// Reverts one key on each touched subject, keeping the rest of each draft. E.g. saved {a} with
    /// draft {a, b, c}: discarding b leaves the draft {a, c}; discarding c then matches saved, and
    /// the draft is removed.
    /// </summary>
    private void DiscardKey(string key)
    {
        foreach (var s in TouchedBy(key))
        {
            // Only this key goes back to its saved state; the draft's other changes stay.
            var n = new HashSet<string>(Effective(s), StringComparer.Ordinal);
            if (s.Keys.Contains(key)) n.Add(key); else n.Remove(key);
            if (n.SetEquals(s.Keys)) _drafts.Remove(s.Id); else _drafts[s.Id] = n;
        }
        _saveFailure = null;
    }

    /// <summary>
    /// Leaves a new key held by Administrators and settles it, without a diff or a
    /// confirmation.
    /// </summary>
    private async Task KeepAsync(string key)
    {
        // Uses its own busy flag, so keeping does not lock the checkboxes the way a save does.
        _keeping = true;
        _saveFailure = null;
        try
        {
            // Drafts and saved keys are untouched; only the decided set changes on success.
            await Api.KeepPermissionWithAdministratorsAsync(key);
            _decided.Add(key);
        }
        catch (Exception ex) { _saveFailure = ex.ToUserMessage(); }
        finally { _keeping = false; }
    }

    /// <summary>
    /// Footer for the permission view. It describes who gains and loses the selected key and offers
    /// keep, discard or save depending on the state.
    /// </summary>
    private RenderFragment KeyBar() => builder =>
    {
        var key = SelectedKey;
        // The touched subjects are split into those that will gain the key and those that will
        // lose it, for the diff line.
        var touched = key is null ? new List<Subject>() : TouchedBy(key);
        var diff = key is null ? string.Empty : PermissionEditorRules.KeyDiffLine(
            NameOf(key),
            [.. touched.Where(s => Effective(s).Contains(key)).Select(Touched)],
            [.. touched.Where(s => !Effective(s).Contains(key)).Select(Touched)],
            IsUndecided(key), HeldBy(key), BandsHolding(key));
        builder.OpenElement(426, "div");
        builder.AddAttribute(427, "class", "pm-card pm-bar");
        builder.AddAttribute(428, "data-page-foot");
        builder.OpenElement(429, "span");
        builder.AddAttribute(430, "class", "pm-diff");
        builder.AddContent(431, diff);
        builder.CloseElement();
        if (_saveFailure is { } failure)
        {
            builder.OpenElement(432, "span");
            builder.AddAttribute(433, "class", "adm-board-bad");
            builder.AddAttribute(434, "role", "alert");
            builder.AddContent(435, failure);
            builder.CloseElement();
        }
        // Keep is offered only for an undecided key nobody has changed in the draft; once any
        // subject is touched, Discard and Save take its place.
        if (key is not null && IsUndecided(key) && touched.Count == 0)
        {
            builder.OpenElement(436, "button");
            builder.AddAttribute(437, "type", "button");
            builder.AddAttribute(438, "class", "tm-btn");
            builder.AddAttribute(439, "disabled", _keeping);
            builder.AddAttribute(440, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepAsync(key)));
            builder.AddContent(441, PermissionEditorRules.KeepFor(HeldBy(key), BandsHolding(key)));
            builder.CloseElement();
        }
        if (key is not null && touched.Count > 0)
        {
            builder.OpenElement(442, "button");
            builder.AddAttribute(443, "type", "button");
            builder.AddAttribute(444, "class", "tm-btn");
            builder.AddAttribute(445, "disabled", _saving);
            builder.AddAttribute(446, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DiscardKey(key)));
            builder.AddContent(447, "Discard");
            builder.CloseElement();
            builder.AddMarkupContent(448, " ");
            builder.OpenComponent<DsButtonPrimary>(449);
            builder.AddComponentParameter(450, "Label", "Save permissions");
            builder.AddComponentParameter(451, "Hotkey", "save");
            builder.AddComponentParameter(452, "Busy", _saving);
            builder.AddComponentParameter(453, "Disabled", _saving);
            builder.AddComponentParameter(454, "OnClick", EventCallback.Factory.Create(this, () => SaveKeyAsync(key)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Reduces a subject to what the footer line needs about it.
    /// </summary>
    private static PermissionEditorRules.Touched Touched(Subject s) =>
        new(s.IsBand, s.BandLabel, s.People);

    private Task CloseAsync() => OnClose.InvokeAsync();

    // ---------- markup bindings ----------

    private static string Hold(BundleHold h) => h switch
    {
        BundleHold.Full => "full",
        BundleHold.Some => "some",
        _ => "none",
    };

    /// <summary>
    /// Maps the hold to aria-checked, with "mixed" for a partly held bundle or group.
    /// </summary>
    private static string Checked(BundleHold h) => h switch
    {
        BundleHold.Full => "true",
        BundleHold.Some => "mixed",
        _ => "false",
    };

    /// <summary>
    /// Header picker for switching subjects. It lists only the half being edited and marks subjects
    /// with unsaved drafts; Pick ignores unknown ids.
    /// </summary>
    private RenderFragment SubjectName(Subject cur) => builder =>
    {
        builder.OpenComponent<DsPick>(455);
        builder.AddComponentParameter(456, "Name", true);
        builder.AddComponentParameter(457, "Title", Bands ? "Pick a band" : "Pick a position");
        builder.AddComponentParameter(458, "Groups", (IReadOnlyList<DsPick.Group>)PickGroups(null, withNobody: false, editingOnly: true));
        builder.AddComponentParameter(459, "Value", cur.Id);
        builder.AddComponentParameter(460, "ValueChanged", EventCallback.Factory.Create<string>(this, Pick));
        builder.AddComponentParameter(461, "Text", cur.Name);
        builder.AddComponentParameter(462, "SearchLabel", Bands ? null : "Find a position");
        builder.AddComponentParameter(463, "Columns", Bands ? 1 : 2);
        builder.AddComponentParameter(464, "Foot", PermissionEditorRules.PickFoot(Bands, Editing.Any(s => !s.CanEdit)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Rank line for a position's header; shown as text and title so truncated text stays readable.
    /// </summary>
    private static RenderFragment RankLine(Subject cur) => builder =>
    {
        builder.OpenElement(465, "span");
        builder.AddAttribute(466, "class", "ds-datebar-k");
        builder.AddAttribute(467, "title", PermissionEditorRules.RankLine(cur.BandLabel, cur.Rank));
        builder.AddContent(468, PermissionEditorRules.RankLine(cur.BandLabel, cur.Rank));
        builder.CloseElement();
    };

    /// <summary>
    /// The picker's groups: the positions by band, then the band defaults.
    /// </summary>
    private List<DsPick.Group> PickGroups(string? except, bool withNobody,
        bool editingOnly = false)
    {
        // The compare picker and the header picker share this builder. The flags decide the
        // "Nobody" entry, which half is listed, and whether dirty marks appear.
        var groups = new List<DsPick.Group>();
        if (withNobody)
            groups.Add(new(null, [new DsPick.Option(string.Empty, "Nobody")]));
        // With editingOnly in band mode, the position groups are empty and dropped by the filter;
        // otherwise positions are grouped by band label, leaving out the given id.
        foreach (var g in ByBand(_subjects.Where(s => !s.IsBand && s.Id != except
            && (!editingOnly || !Bands))))
            groups.Add(new(g.Key, g.Select(s => new DsPick.Option(s.Id, s.Name,
                PermissionEditorRules.PickNote(s.IsBand, s.People,
                    editingOnly && IsDirty(s)))).ToList()));
        // Band defaults join only when not limited to editing, or when editing bands.
        var bands = _subjects.Where(s => s.IsBand && s.Id != except
            && (!editingOnly || Bands)).ToList();
        // In the header picker the band group has no label, since it is the only group there.
        if (bands.Count > 0)
            groups.Add(new(editingOnly ? null : "Band defaults", bands.Select(s => new DsPick.Option(s.Id, s.Name,
                PermissionEditorRules.PickNote(s.IsBand, s.People,
                    editingOnly && IsDirty(s)))).ToList()));
        return groups;
    }
}
