using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// What a step's form does when it is approved. Actions are listed in the
/// order they run, can be added from a menu grouped by kind, opened to set
/// their parts, moved or taken off; built-in actions stay in place.
/// </summary>
public partial class FdStepActions
{
    /// <summary>
    /// The When choice for "some days after it is approved", kept beside the
    /// form's date fields.
    /// </summary>
    private const string DaysChoice = "+days";
    /// <summary>The action open for its parts, or null.</summary>
    private int? _open;
    private bool _menu;
    /// <summary>The designer's context: the form being edited and the lists
    /// its choices are read from.</summary>
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;
    /// <summary>The actions the form carries once this step is approved.</summary>
    [Parameter, EditorRequired] public List<FormStepAction> Actions { get; set; } = [];
    [Parameter, EditorRequired] public EventCallback<List<FormStepAction>> ActionsChanged { get; set; }
    /// <summary>
    /// Built in by the kind of step rather than chosen from the menu. They
    /// are shown, and can be added to but never taken away.
    /// </summary>
    private List<FormStepAction> Presets => [.. Actions.Where(a => a.Preset)];
    /// <summary>The kinds a placed action may be re-pointed to. A kind no
    /// longer in the list stays selectable rather than going blank.</summary>
    private IReadOnlyList<FormPropertyKindDto> KindsWith(FormStepAction a)
    {
        // A stored kind missing from Ctx.PropertyKinds is added back under its saved Label, so the
        // select still shows it instead of falling to "Choose a kind".
        if (a.PropertyTypeId is int id && Ctx.PropertyKinds.All(k => k.Id != id))
            return [.. Ctx.PropertyKinds, new(id, a.Label ?? "A kind no longer in Property")];
        return Ctx.PropertyKinds;
    }
    private Task Put(int at, FormStepAction a)
    {
        // Every change goes out as a new list through ActionsChanged; Actions itself is never
        // changed here.
        var list = Actions.ToList(); list[at] = a; return ActionsChanged.InvokeAsync(list);
    }
    private Task SetKind(int at, string? value)
    {
        var a = Actions[at];
        // A value that does not parse, or names no listed kind, clears both PropertyTypeId and
        // Label together.
        var kind = int.TryParse(value, out var k) ? KindsWith(a).FirstOrDefault(x => x.Id == k) : null;
        return Put(at, a with { PropertyTypeId = kind?.Id, Label = kind?.Name });
    }
    private static string WhenOf(FormStepAction a)
        => a.Map.GetValueOrDefault("on") ?? (a.Days is int ? DaysChoice : "");
    private Task SetWhen(int at, string? value)
    {
        var a = Actions[at];
        // "on" is removed first so that "As soon as it is approved" and "+days" leave no date
        // field behind.
        var map = new Dictionary<string, string>(a.Map); map.Remove("on");
        if (!string.IsNullOrEmpty(value) && value != DaysChoice) map["on"] = value;
        // Days survives only while "+days" is chosen, and the first pick starts it at 7; any other
        // choice clears it, so WhenOf reads a date field or "" again.
        return Put(at, a with { Map = map, Days = value == DaysChoice ? a.Days ?? 7 : null });
    }
    private Task SetPart(int at, string part, string? fieldKey)
    {
        var a = Actions[at]; var map = new Dictionary<string, string>(a.Map);
        if (string.IsNullOrEmpty(fieldKey)) map.Remove(part); else map[part] = fieldKey;
        return Put(at, a with { Map = map });
    }
    private async Task Add(string key)
    {
        _menu = false;
        var list = Actions.ToList();
        var a = new FormStepAction { Kind = key };
        // A new tell starts with the form's author as its one recipient.
        if (key == "tell") a = a with { Who = [new FormWho { Kind = FormWhoKind.Author }] };
        list.Add(a);
        await ActionsChanged.InvokeAsync(list);
        var def = FormStepActions.KindOf(key);
        // Tell with no parts opens only when its kind lists parts; every other known kind opens at
        // once, at its new last index.
        if (def is not null && (def.Parts.Count > 0 || key != "tell")) _open = list.Count - 1;
    }
    private Task Move(int at, int by)
    {
        var list = Actions.ToList();
        (list[at], list[at + by]) = (list[at + by], list[at]);
        // The open action follows the one moved, so its parts stay on screen.
        _open = at + by;
        return ActionsChanged.InvokeAsync(list);
    }
    private Task Remove(int at)
    {
        var list = Actions.ToList(); list.RemoveAt(at); _open = null;
        return ActionsChanged.InvokeAsync(list);
    }
}
