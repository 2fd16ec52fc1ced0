/*
 * A Blazor control that adds whole groups or teams of people to the chosen list, and lets the user
 * save those chosen as a group of her own or take such a group away. The groups she can pick from
 * are loaded once at start and drawn under headings in a picker. A pick fetches the group's
 * people, adds those not already chosen up to a ceiling through ChosenChanged, and notes the group
 * in Groups. Saving and removing change the loaded list in place, so it never has to be fetched
 * again. One status line, _said, reports the result of whichever step ran last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Group or team chooser. A group is a shortcut to people: picking one adds its
/// people one at a time to those chosen. A user can also save those chosen as a
/// group of her own, and take that saved group away again.
/// </summary>
public class MailGroupPick : ComponentBase
{
    /// <summary>Who is picked.</summary>
    [Parameter, EditorRequired]
    public List<MailPersonPickDto> Chosen { get; set; } = new();

    /// <summary>The picked groups, one record for each, with who is in it.</summary>
    [Parameter, EditorRequired]
    public List<MailToGroup> Groups { get; set; } = new();

    /// <summary>
    /// True when the room left is counted against Chosen alone; otherwise one more
    /// place is taken besides those chosen.
    /// </summary>
    [Parameter] public bool Each { get; set; }

    /// <summary>
    /// Gets a new list made of Chosen plus those added; Chosen itself is never changed here.
    /// </summary>
    [Parameter] public EventCallback<List<MailPersonPickDto>> ChosenChanged { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>What she can choose from, loaded once when the control starts.</summary>
    private List<MailGroupChoiceDto>? _choices;

    /// <summary>
    /// The status text; null means no status line is drawn.
    /// </summary>
    private string? _said;
    /// <summary>
    /// Set while a pick is loading, so a second pick made meanwhile is ignored.
    /// </summary>
    private bool _adding;

    protected override async Task OnInitializedAsync()
    {
        // On failure the list stays null and no picker is drawn; a cancellation is not caught and
        // goes on to the caller.
        try { _choices = await Api.GetMailGroupsAsync(); }
        catch (System.Exception ex) when (ex is not System.OperationCanceledException) { _choices = null; }
    }

    /// <summary>
    /// How many more people a group may still add, under a ceiling of 1000. Those
    /// past it are left out and counted as such.
    /// </summary>
    private int Room => System.Math.Max(0, 1000
        - (Each ? Chosen.Count : 1 + Chosen.Count));

    /// <summary>The groups she may pick from, under their headings.</summary>
    private static IReadOnlyList<DsPick.Group> Headed(List<MailGroupChoiceDto> choices)
    {
        // Headings with no rows are dropped, so an empty heading is never shown.
        var into = new List<DsPick.Group>();
        void head(string heading, IEnumerable<MailGroupChoiceDto> of)
        {
            var options = of.Select(Option).ToList();
            if (options.Count > 0) into.Add(new DsPick.Group(heading, options));
        }

        head("My groups", choices.Where(c => c.Kind == "mine"));
        // One heading for each office, in the order offices first appear; it holds every choice
        // with that office, whatever its kind.
        foreach (var office in choices.Where(c => c.OfficeName is not null).Select(c => c.OfficeName).Distinct())
            head(office!, choices.Where(c => c.OfficeName == office));
        head("Groups", choices.Where(c => c.Kind == "group"));
        head("Teams", choices.Where(c => c.Kind is "system" or "team"));
        return into;
    }

    /// <summary>One group as a row, told in people rather than by number.</summary>
    private static DsPick.Option Option(MailGroupChoiceDto c) => new(
        $"{c.Kind}:{c.Id}",
        c.Name,
        c.People is { } p ? MailWords.PeopleCount(p) : null,
        null,
        c.Kind switch
        {
            "system" => "System team",
            "team" when c.Under is { } boss => MailWords.TeamUnder(boss),
            _ => null,
        });

    /// <summary>
    /// Takes the picker key "kind:id" that Option builds, for example "mine:7", and adds that
    /// group's people.
    /// </summary>
    private async Task PickAsync(string key)
    {
        if (_adding) return;
        // A key that does not split into exactly two parts, or whose second part is not a whole
        // number, is ignored without a word.
        if (key.Split(':') is not [var kind, var raw] || !int.TryParse(raw, out var id)) return;

        _adding = true;
        // Blazor redraws when the handler first awaits, so this shows while the people load.
        _said = "Finding who is in it…";
        // The remove offer belongs to the previous result and goes with it.
        _removable = null;
        try
        {
            var group = await Api.GetMailGroupPeopleAsync(kind, id);
            if (group is null) { _said = "That group or team is not there any more."; return; }

            // For example, a group of 10 with 3 already chosen and Room 4: fresh holds 7, fits
            // takes the first 4, and already gets 7, leaving 3 out for lack of room.
            var fresh = group.People.Where(p => Chosen.All(c => c.UserId != p.UserId)).ToList();
            var fits = fresh.Take(Room).ToList();
            // Only those who end up chosen are kept with the group; those left out for room are
            // not.
            var already = group.People.Where(p => Chosen.Any(c => c.UserId == p.UserId)
                                               || fits.Any(f => f.UserId == p.UserId)).ToList();

            // One record per group, so a second pick of the same group adds what it
            // brings rather than recording the group twice.
            var had = Groups.FirstOrDefault(g => g.Key == key);
            // The record is changed in place; only people it does not yet hold are added, and its
            // name follows the latest read.
            if (had is not null)
            {
                had.Name = group.Name;
                had.People.AddRange(already.Where(p => had.People.All(h => h.UserId != p.UserId)));
            }
            else if (already.Count > 0)
            {
                // A group that brought no one chosen is not recorded. The new record takes
                // ownership of the list already.
                Groups.Add(new MailToGroup { Key = key, Name = group.Name, People = already });
            }

            // With nothing added, the parent is not told of any change.
            if (fits.Count > 0)
                await ChosenChanged.InvokeAsync([.. Chosen, .. fits]);

            // group.People.Count less fresh.Count is how many were chosen before, 3 in the example
            // above.
            _said = MailWords.GroupAdded(group.Name, fits.Count, group.People.Count - fresh.Count,
                group.LeftOut, fresh.Count - fits.Count);
            // The remove offer appears only for her own groups, and only if that group is among
            // those loaded.
            if (kind == "mine") _removable = _choices?.FirstOrDefault(c => c.Kind == kind && c.Id == id);
        }
        catch (System.Exception ex) when (ex is not System.OperationCanceledException)
        {
            // When IsRefusal reports true, the exception's own message is shown; otherwise a fixed
            // one. Either way the finally clears _adding, even after the early return above.
            _said = ex.IsRefusal() ? ex.Message : "Who is in it could not be read. Try again, or choose people by name.";
        }
        finally { _adding = false; }
    }

    /// The saved group she has just added, held so it can be taken away.
    private MailGroupChoiceDto? _removable;

    /// <summary>
    /// Ties the label to the input through for and id.
    /// </summary>
    private const string NameId = "ml-new-groupname";

    /// <summary>The name being typed for the group she saves.</summary>
    private string _name = string.Empty;
    /// <summary>
    /// True while the name box is open.
    /// </summary>
    private bool _naming;
    /// <summary>
    /// Set while a save is under way; it disables both buttons and stops a second save.
    /// </summary>
    private bool _saving;

    /// A saved group she is being asked about, held until the question is answered.
    private MailGroupChoiceDto? _removing;

    /// <summary>
    /// Saving needs at least two people and none of them marked IsClient.
    /// </summary>
    private bool CanSave => Chosen.Count >= 2 && Chosen.All(p => !p.IsClient);

    protected override void OnParametersSet()
    {
        // When the chosen people change so that saving is no longer allowed, the open name box
        // closes.
        if (!CanSave) _naming = false;
    }

    /// True while there is anything for the row to say or do, so an empty list with
    /// nowhere to go is left empty rather than printed over.
    private bool Shows => _choices is { Count: > 0 } || CanSave || _naming || _said is not null;

    /// <summary>
    /// Sequence numbers are fixed constants, one for each place in the code, so Blazor can match
    /// the tree from one render to the next; they must stay unique and unchanged.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The bar is drawn only when Shows is true, but the confirm dialog below is drawn either
        // way.
        if (Shows)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ml-suggest");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ml-groupbar");
            if (_choices is { Count: > 0 } choices)
            {
                builder.OpenComponent<DsPick>(4);
                builder.AddComponentParameter(5, "Groups", Headed(choices));
                // Value is passed as null on every render; a pick reaches PickAsync through
                // ValueChanged and is not kept here.
                builder.AddComponentParameter(6, "Value", (string?)null);
                builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, PickAsync));
                builder.AddComponentParameter(8, "Text", "Add a group or team");
                builder.AddComponentParameter(9, "Title", "Add a group or team");
                builder.AddComponentParameter(10, "SearchLabel", "Find a group or team");
                builder.AddComponentParameter(11, "Label", "Add a group or team");
                builder.CloseComponent();
            }
            else
            {
                // An empty span takes the picker's place when there is nothing to pick.
                builder.AddMarkupContent(12, "<span></span>");
            }
            // The offer to save hides once the name box is open.
            if (CanSave && !_naming)
            {
                builder.OpenComponent<DsButtonTextPrimary>(13);
                builder.AddComponentParameter(14, "Label", MailWords.SaveAsGroup(Chosen.Count));
                builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, StartNaming));
                builder.CloseComponent();
            }
            builder.CloseElement();

            if (_naming)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "dfield");

                builder.OpenElement(18, "label");
                builder.AddAttribute(19, "class", "dlab");
                builder.AddAttribute(20, "for", NameId);
                builder.OpenElement(21, "span");
                builder.AddContent(22, MailWords.SaveAsGroup(Chosen.Count));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, " ");

                builder.OpenElement(24, "input");
                builder.AddAttribute(25, "id", NameId);
                builder.AddAttribute(26, "type", "text");
                builder.AddAttribute(27, "maxlength", 60);
                builder.AddAttribute(28, "autocomplete", "off");
                builder.AddAttribute(29, "placeholder", "e.g. My house leaders");
                // _name is set on every keystroke, so the value written back matches what she
                // typed.
                builder.AddAttribute(30, "value", _name);
                builder.AddAttribute(31, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    _name = e.Value?.ToString() ?? string.Empty;
                }));
                // Enter saves and Escape closes, the same as the Save and Cancel buttons.
                builder.AddAttribute(32, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, NameKeyAsync));
                builder.CloseElement();
                builder.AddMarkupContent(33, " ");

                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "ml-groupsave");
                builder.OpenComponent<DsButtonControl>(36);
                builder.AddComponentParameter(37, "Label", "Cancel");
                builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, StopNaming));
                builder.AddComponentParameter(39, "Disabled", _saving);
                builder.CloseComponent();
                builder.AddMarkupContent(40, " ");
                builder.OpenComponent<DsButtonControl>(41);
                builder.AddComponentParameter(42, "Label", "Save");
                builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
                builder.AddComponentParameter(44, "Disabled", _saving);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            if (_said is { } said)
            {
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "dhint");
                builder.AddAttribute(47, "role", "status");
                builder.AddContent(48, said);
                // The remove button only opens the question; nothing is removed until she
                // confirms.
                if (_removable is { } mine)
                {
                    builder.OpenComponent<DsButtonTextPrimary>(49);
                    builder.AddComponentParameter(50, "Label", MailWords.RemoveOwnGroup(mine.Name));
                    builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create(this, () =>
                    {
                        _removing = mine;
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The dialog is open exactly while _removing holds a group; Cancel clears it.
        builder.OpenComponent<DsConfirm>(52);
        builder.AddComponentParameter(53, "Open", _removing is not null);
        builder.AddComponentParameter(54, "Title", "Remove the group?");
        builder.AddComponentParameter(55, "Body", MailWords.RemoveOwnGroupBody(_removing?.Name));
        builder.AddComponentParameter(56, "ConfirmLabel", "Remove");
        builder.AddComponentParameter(57, "Danger", true);
        builder.AddComponentParameter(58, "OnConfirm", EventCallback.Factory.Create(this, RemoveAsync));
        builder.AddComponentParameter(59, "OnCancel", EventCallback.Factory.Create(this, () =>
        {
            _removing = null;
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each new naming starts from an empty name.
    /// </summary>
    private void StartNaming() { _naming = true; _name = string.Empty; }
    private void StopNaming() => _naming = false;

    private async Task NameKeyAsync(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await SaveAsync();
        else if (e.Key == "Escape") StopNaming();
    }

    private async Task SaveAsync()
    {
        if (_saving) return;
        // The names of her own groups, passed so that the rules can refuse a name already taken.
        var taken = _choices?.Where(c => c.Kind == "mine").Select(c => c.Name).ToList() ?? new();
        // A refusal is shown in the status line and nothing is sent.
        if (MailRules.OwnGroupRefusal(_name, Chosen.Count, taken) is { } why) { _said = why; return; }

        _saving = true;
        try
        {
            var saved = await Api.SaveMailOwnGroupAsync(new MailOwnGroupRequest
            {
                Name = _name.Trim(),
                UserIds = Chosen.Select(p => p.UserId).ToList(),
            });
            // Her own groups, with the new one added, are sorted by name without regard to case
            // and placed first; the rest follow in their old order. If the list never loaded, it
            // now holds only the saved group.
            _choices = (_choices ?? new()).Where(c => c.Kind == "mine").Append(saved)
                .OrderBy(c => c.Name, System.StringComparer.OrdinalIgnoreCase)
                .Concat((_choices ?? new()).Where(c => c.Kind != "mine")).ToList();
            _naming = false;
            _removable = null;
            _said = MailWords.OwnGroupSaved(saved.Name);
        }
        catch (System.Exception ex) when (ex is not System.OperationCanceledException)
        {
            // On failure the name box stays open and keeps the name, so she can try again.
            _said = ex.IsRefusal() ? ex.Message : "The group was not saved. Try again.";
        }
        finally { _saving = false; }
    }

    /// Takes her saved group away once she has confirmed, and drops it from the list.
    private async Task RemoveAsync()
    {
        // _removing is cleared before the call, so the dialog closes even if the call fails, and a
        // second confirm finds nothing to do.
        var gone = _removing;
        if (gone is null) return;
        _removing = null;
        try
        {
            await Api.RemoveMailOwnGroupAsync(gone.Id);
            // Kind and id together pick out the group to drop.
            _choices = _choices?.Where(c => c.Kind != gone.Kind || c.Id != gone.Id).ToList();
            _removable = null;
            _said = MailWords.OwnGroupRemoved(gone.Name);
        }
        catch (System.Exception ex) when (ex is not System.OperationCanceledException)
        {
            // On failure the group stays in the list and the remove button stays offered.
            _said = ex.IsRefusal() ? ex.Message : "The group was not removed. Try again.";
        }
    }
}
