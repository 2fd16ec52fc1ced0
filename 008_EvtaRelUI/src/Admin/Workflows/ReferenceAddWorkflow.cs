using Raldalio.Application.DTOs.Admin;
using Raldalio.Client;
using Raldalio.Client.Admin;

namespace EvtaRel.UI.Admin.Workflows;

#pragma warning disable CS8618, CS8625, CS8974

/// <summary>
///     Adding a value to a fixed-choice list, in one step.
/// </summary>
public sealed class ReferenceAddWorkflow : AdminWorkflow
{
    /// <summary>
    /// Adds one value to a fixed-choice list in a single step, with field checks and a
    /// near-duplicate warning.
    /// </summary>
    private readonly IRaldalioApiClient _api;
    private readonly ReferenceListDto _list;
    /// <summary>
    /// Ordinal keys, so column names must match exactly as the list sends them.
    /// </summary>
    private readonly Dictionary<string, string> _fields = new(StringComparer.Ordinal);

    public string Name { get; private set; } = string.Empty;

    public ReferenceAddWorkflow
    (
        IRaldalioApiClient api,
        ReferenceListDto list,
        IReadOnlyList<ReferenceValue> values
    )
    {
        _api = api;
        _list = list;

        Subtitle = list.Name + " · a list your organisation owns, so this is a setting rather than a release.";

        foreach (var f in list.Fields)
        {
            // Every column starts at its default, or empty when it has none. Field and IsOn
            // therefore read a real value before the user touches anything.
            _fields[f.Column] = f.Default ?? string.Empty;
        }

        // A value retired because another superseded it is quoted as the precedent against near-duplicates.
        var retired = values.FirstOrDefault(v =>
            v.IsRetired && (v.Note?.Contains("superseded by", StringComparison.OrdinalIgnoreCase) ?? false));

        // The reason quoted is the text after the last '·' in the note. A note without '·' is
        // quoted whole.
        Precedent = retired is null
            ? null
            : retired.Name + " was retired from this list for exactly that reason — "
                + retired.Note!.Split('·').Last().Trim() + ".";
    }

    public override string Title => "Add a value";

    public override IReadOnlyList<string> StepNames => ["The new value"];

    public override string FinishLabel => "Add the value";

    public override string Rule =>
        "Fixed-choice fields exist so the data can be counted. A value that nearly duplicates another destroys that.";

    public string ListName => _list.Name;
    public IReadOnlyList<ReferenceFieldDto> Fields => _list.Fields;
    public string Placeholder => _list.Placeholder ?? "e.g. a new value";
    public bool NameOnly => _list.Fields.Count == 0;

    /// <summary>For a list with no columns, this line is the whole of what the page says about what adding does —
    /// the server's own <c>AddNote</c>, should it send one.</summary>
    public string NameOnlyLine =>
        _list.AddNote
        ?? _list.Name + " holds a name and nothing else — no description, no order, no active flag. So this is the "
            + "whole form" + (_list.CanRetire ? "." : ", and it is also why a value here cannot be retired: there is no "
            + "column to record that it was.");

    public string AddHint =>
        "Shown in every picker that uses " + _list.Name + ", exactly as you type it. 1 to 60 characters, no case "
        + "folding.";

    /// <summary>Set when a value of this list was retired as superseded by another: the sentence that cites
    /// it.</summary>
    public string? Precedent { get; }

    public string DupeWarning =>
        "Read the values already in " + _list.Name + " first. A value that nearly duplicates another splits a count "
        + "that people make decisions from, which is the whole reason a fixed-choice field exists."
        + (Precedent is null ? string.Empty : " " + Precedent);

    public string AddEffect =>
        "The value appears in every " + _list.Name + " picker straight away, held by no records yet.";

    public string? NameError
    {
        get
        {
            // Checks the trimmed length, so blanks alone count as empty. 60 is the same limit
            // AddHint states.
            var name = Name.Trim();
            return name.Length switch
            {
                0 => "A value needs a name.",
                > 60 => "A value's name is at most 60 characters.",
                _ => null
            };
        }
    }

    public void SetName(string v)
    {
        Name = v;
        Notify();
    }

    public string Field(string column) => _fields.GetValueOrDefault(column) ?? string.Empty;

    public void SetField(string column, string value)
    {
        _fields[column] = value;
        Notify();
    }

    public bool IsOn(string column)
    {
        var v = Field(column);
        // Any other stored value, such as "0" or empty, reads as off. Toggle always writes "0" or
        // "1".
        return v is "1" or "true" or "True";
    }

    public void Toggle(string column) => SetField(column, IsOn(column) ? "0" : "1");

    /// <summary>An indented column belongs to the switch above it, so it shows only while that switch is on.</summary>
    public bool IsShown(ReferenceFieldDto f)
    {
        if (!f.Indent)
        {
            return true;
        }

        // Walks back to the nearest switch above an indented field. An indented field with no
        // switch above it is always shown.
        for (var i = _list.Fields.ToList().IndexOf(f) - 1; i >= 0; i--)
        {
            if (_list.Fields[i].Kind == "Toggle")
            {
                return IsOn(_list.Fields[i].Column);
            }
        }

        return true;
    }

    /// <summary>Said for a field the form holds back: a required one left blank, or a whole-number one that does not
    /// hold a whole number.</summary>
    public string? FieldError(ReferenceFieldDto f)
    {
        // Blank optional fields pass. A whole-number field is parsed only when it holds something.
        var v = Field(f.Column).Trim();
        if (v.Length == 0)
        {
            return f.Required ? f.Label + " is required." : null;
        }

        return f.Kind == "Int" && !int.TryParse(v, out _) ? f.Label + " takes a whole number." : null;
    }

    /// <summary>
    /// Hidden fields are not checked, so a required field under a switch that is off does not block
    /// finishing.
    /// </summary>
    public override bool CanNext =>
        !IsBusy && NameError is null && _list.Fields.Where(IsShown).All(f => FieldError(f) is null);

    public override bool IsDirty => Name.Trim().Length > 0;

    public override string DiscardLine => "Nothing has been added to " + _list.Name + ".";

    protected override async Task FinishAsync()
    {
        // Only shown fields are sent, each trimmed, and the name is trimmed too.
        var request = new AddReferenceValueRequest
        {
            Name = Name.Trim(),
            Fields = _list.Fields
                .Where(IsShown)
                .ToDictionary(f => f.Column, f => Field(f.Column).Trim(), StringComparer.Ordinal)
        };

        ReferenceListDetailDto? detail = null;

        if (!await RunAsync(async () =>
            {
                detail = await _api.AddReferenceValueAsync(_list.Key, request);
            }))
        {
            return;
        }

        // The server may accept the request and still return nothing.
        if (detail is null)
        {
            // The wizard stays open with this message rather than finishing, because the value may
            // exist already.
            Failure = "The server accepted the request but returned nothing. Check the list before trying again — the "
                + "value may already be in it.";
            Notify();
            return;
        }

        Done(null);
    }
}
