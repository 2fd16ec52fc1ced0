/*
 * A Blazor drawer that shows and edits who belongs to one system team. The parent passes `Team`,
 * and `OnParametersSet` copies its members into a working list only when a different `Team`
 * instance arrives, so edits survive re-renders. Typing in the finder runs a delayed staff search
 * whose hits can be added, and chips can be removed. Save sends the whole list of user IDs and
 * hands the returned team to `OnSaved`, with refusals or errors shown through the drawer's
 * `Failure` slot. Editing controls and the save label appear only when the team's `CanChange` is
 * true.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Core.Teams;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams;

/// <summary>Who belongs to one system team. Team changes the people, not which team they are in.</summary>
public class SystemTeamDrawer : ComponentBase

{
    public const string Kicker = "Team";
    public const string Save = "Save";
    public const string Saving = "Saving…";
    public const string About = "Kept beside the hierarchy, not in it. Being in it gives nobody reach and changes no one's manager. Staff can choose it under To in Skywire, like any team.";
    public const string Nobody = "Nobody is in it yet.";
    public const string AddLabel = "Add someone by name";
    public const string AddWord = "Add";
    public const string NobodyFound = "No current staff match that name.";
    public const string NotYet = "Changes can be saved once Raldalio has been updated.";

    [Parameter] public SystemTeamDto? Team { get; set; }
    [Parameter, EditorRequired] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<SystemTeamDto> OnSaved { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// False when `Team` is null, so a closed drawer is always read-only.
    /// </summary>
    bool CanChange => Team is { CanChange: true };

    List<SystemTeamPersonDto> _members = new();

    /// <summary>
    /// Compares sorted user-ID sequences, so order does not count: original [3,1] against working
    /// [1,3] is unchanged, and adding then removing the same person returns to unchanged. False
    /// when `Team` is null.
    /// </summary>
    bool Changed => Team is { } t && !t.Members.Select(m => m.UserId).Order().SequenceEqual(_members.Select(m => m.UserId).Order());

    /// <summary>
    /// The `Team` instance the working state was last loaded from.
    /// </summary>
    SystemTeamDto? _opened;

    protected override void OnParametersSet()
    {
        // A reference comparison: a parent re-render with the same object keeps unsaved edits,
        // while any different instance, even one with equal content, resets the list, search and
        // failure.
        if (ReferenceEquals(Team, _opened)) return;
        _opened = Team;
        // `ToList` makes a separate list, so removing chips leaves `Team.Members` untouched and
        // `Changed` still has the original to compare against.
        _members = Team?.Members.ToList() ?? new();
        _found = null;
        _term = string.Empty;
        _failure = null;
    }

    string _term = string.Empty;
    List<SystemTeamPersonDto>? _found;
    string? _failure;
    bool _saving;
    CancellationTokenSource? _cts;

    async Task FindAsync(ChangeEventArgs e)
    {
        _term = e.Value?.ToString() ?? string.Empty;
        // Cancels the previous pending search so only the latest keystroke's search can set
        // results; a cancelled delay ends in the silent `OperationCanceledException` catch.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        // A blank term clears results without a request; the earlier search is already cancelled,
        // so it cannot refill them.
        if (_term.Trim().Length == 0) { _found = null; return; }
        try
        {
            // A short pause, so a name being typed does not send a request for every letter.
            await Task.Delay(250, token);
            // The call is not given the token, so it runs to completion; the check below drops its
            // hits if a newer keystroke arrived meanwhile.
            var hits = await Api.FindSystemTeamStaffAsync(_term.Trim());
            if (token.IsCancellationRequested) return;
            _found = hits;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // A failure from a superseded search is ignored as well.
            if (token.IsCancellationRequested) return;
            // A failed search names why instead of looking like nobody matched.
            _found = new();
            _failure = ex.ToUserMessage();
        }
    }

    void Add(SystemTeamPersonDto p)
    {
        // Duplicates are ignored by user ID.
        if (_members.Any(m => m.UserId == p.UserId)) return;
        _members.Add(p);
        // Keeps chips sorted by name, case-insensitively; the list is replaced by a new one, while
        // removal keeps the current order.
        _members = _members.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    async Task SaveAsync()
    {
        // Guards against a closed drawer and against a second save while one is in flight.
        if (Team is not { } t || _saving) return;
        // A non-null refusal from `SystemTeams.MembersRefusal` is shown as the failure and nothing
        // is sent.
        if (SystemTeams.MembersRefusal(_members.Count, 0) is { } refusal) { _failure = refusal; return; }
        _saving = true;
        _failure = null;
        try
        {
            // Sends the full set of member IDs, not only the additions and removals.
            var saved = await Api.SaveSystemTeamMembersAsync(t.Role, _members.Select(m => m.UserId).ToList());
            // The working list is not reset here; it reloads only if the parent then passes a
            // different `Team` instance.
            await OnSaved.InvokeAsync(saved);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A named refusal is a rule the member broke, not a fault of ours.
            _failure = ex.IsRefusal() ? ex.Message : ex.ToUserMessage();
        }
        finally { _saving = false; }
    }

    Task CloseAsync() => OnClose.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The drawer is open whenever `Team` is non-null, so the parent closes it by passing null.
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", Team is not null);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(3, "Kicker", Kicker);
        builder.AddComponentParameter(4, "Title", Team?.Name ?? string.Empty);
        // A read-only team gets no save label and asks for a close button instead (see
        // `ShowClose`).
        builder.AddComponentParameter(5, "SaveLabel", CanChange ? Save : null);
        // Saving needs an editable team, a real change by user ID and no save already running.
        builder.AddComponentParameter(6, "CanSave", CanChange && Changed && !_saving);
        builder.AddComponentParameter(7, "Busy", _saving);
        builder.AddComponentParameter(8, "BusyLabel", Saving);
        builder.AddComponentParameter(9, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
        builder.AddComponentParameter(10, "ShowClose", !CanChange);
        builder.AddComponentParameter(11, "Failure", _failure);
        builder.AddComponentParameter(12, "Dirty", Changed);
        // The method group becomes the drawer's body fragment.
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    void RenderBody(RenderTreeBuilder b)
    {
        b.OpenElement(14, "div");
        b.AddAttribute(15, "class", "dfield");
        b.OpenElement(16, "span");
        b.AddAttribute(17, "class", "dhint");
        b.AddContent(18, About);
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(19, "\n");

        RenderMembers(b);

        // Read-only teams show the members without the search box or remove buttons.
        if (CanChange)
        {
            RenderFinder(b);
        }
    }

    void RenderMembers(RenderTreeBuilder b)
    {
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "dfield");
        b.OpenElement(22, "span");
        b.AddAttribute(23, "class", "dlab");
        b.OpenElement(24, "span");
        b.AddContent(25, MembersLabel(_members.Count));
        b.CloseElement();
        b.CloseElement();

        if (_members.Count == 0)
        {
            b.OpenElement(26, "span");
            b.AddAttribute(27, "class", "dhint");
            b.AddContent(28, Nobody);
            b.CloseElement();
        }
        else
        {
            b.OpenElement(29, "div");
            b.AddAttribute(30, "class", "ml-to");
            b.AddAttribute(31, "role", "group");
            b.AddAttribute(32, "aria-label", MembersLabel(_members.Count));
            foreach (var m in _members)
            {
                // The remove handler below captures this member.
                var member = m;
                b.OpenElement(33, "span");
                b.AddAttribute(34, "class", "ml-chip");
                b.OpenElement(35, "span");
                var position = member.Position;
                // The position follows the name with a middle dot only when present, e.g. "Name ·
                // Position".
                b.AddContent(36, string.IsNullOrEmpty(position) ? member.Name : member.Name + " · " + position);
                b.CloseElement();
                if (CanChange)
                {
                    b.OpenElement(37, "button");
                    b.AddAttribute(38, "type", "button");
                    b.AddAttribute(39, "class", "ml-chip-x");
                    b.AddAttribute(40, "title", TakeOff(member.Name));
                    b.AddAttribute(41, "aria-label", TakeOff(member.Name));
                    // Removes from the working list; `Changed` and the member count update on the
                    // next render.
                    b.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _members.Remove(member); }));
                    b.AddMarkupContent(43, "✕");
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    void RenderFinder(RenderTreeBuilder b)
    {
        b.OpenElement(44, "div");
        b.AddAttribute(45, "class", "dfield");
        b.OpenElement(46, "label");
        b.AddAttribute(47, "class", "dlab");
        b.AddAttribute(48, "for", "tm-systeam-find");
        b.OpenElement(49, "span");
        b.AddContent(50, AddLabel);
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(51, "\n");

        b.OpenElement(52, "label");
        b.AddAttribute(53, "class", "dsg-srch");
        b.OpenElement(54, "span");
        b.OpenComponent<DsStrokeIcon>(55);
        b.AddComponentParameter(56, "Kind", "search");
        b.AddComponentParameter(57, "Size", "13");
        b.AddComponentParameter(58, "StrokeWidth", 1.6);
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(59, "\n");
        b.OpenElement(60, "input");
        b.AddAttribute(61, "type", "search");
        b.AddAttribute(62, "id", "tm-systeam-find");
        b.AddAttribute(63, "placeholder", AddLabel);
        b.AddAttribute(64, "autocomplete", "off");
        b.AddAttribute(65, "value", _term);
        b.AddAttribute(66, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, FindAsync));
        b.CloseElement();
        b.CloseElement();

        // `_found` is null before any search, empty after a search with no hits or a failed one.
        if (_found is { Count: > 0 } found)
        {
            b.OpenElement(67, "div");
            b.AddAttribute(68, "class", "ml-pick");
            b.AddAttribute(69, "role", "group");
            b.AddAttribute(70, "aria-label", AddLabel);
            // Hides people already in the team and shows at most eight; if every hit is already a
            // member, the group renders with no rows.
            foreach (var person in found.Where(f => _members.All(m => m.UserId != f.UserId)).Take(8))
            {
                var p = person;
                b.OpenElement(71, "div");
                b.AddAttribute(72, "class", "ml-pick-r");
                b.OpenComponent<DsAvatar>(73);
                b.AddComponentParameter(74, "Name", p.Name);
                b.AddComponentParameter(75, "Size", 26);
                b.CloseComponent();
                b.AddMarkupContent(76, "\n");
                b.OpenElement(77, "span");
                b.AddAttribute(78, "class", "ml-pick-t");
                b.OpenElement(79, "span");
                b.AddAttribute(80, "class", "ml-pick-n");
                b.AddContent(81, p.Name);
                b.CloseElement();
                b.AddMarkupContent(82, "\n");
                b.OpenElement(83, "span");
                b.AddAttribute(84, "class", "ml-pick-s");
                b.AddContent(85, p.Position);
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(86, "\n");
                b.OpenElement(87, "button");
                b.AddAttribute(88, "type", "button");
                b.AddAttribute(89, "class", "pctl");
                b.AddAttribute(90, "aria-label", "Add " + p.Name);
                b.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Add(p)));
                b.AddContent(92, AddWord);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        else if (_found != null && _term.Trim().Length > 0)
        {
            b.OpenElement(93, "span");
            b.AddAttribute(94, "class", "dhint");
            b.AddContent(95, NobodyFound);
            b.CloseElement();
        }

        // `RenderFinder` is reached only when `CanChange` is true, which needs a non-null `Team`.
        if (!Team!.Ready)
        {
            b.OpenElement(96, "span");
            b.AddAttribute(97, "class", "dhint");
            b.AddContent(98, NotYet);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// 1 gives "1 member"; 0 and 2 give "0 members" and "2 members".
    /// </summary>
    public static string MembersLabel(int n) => n == 1 ? "1 member" : $"{n} members";
    /// <summary>
    /// Used as both the tooltip and the accessible name of a chip's remove button.
    /// </summary>
    public static string TakeOff(string name) => "Take " + name + " out";
}
