/*
 * Renames one value on a reference list over two steps. The constructor seeds Name with the
 * current label. SetName replaces it and notifies, and NameError checks the trimmed text so
 * CanNext can block a bad label. The remaining lines change their wording according to the list's
 * NamedInHistory and AddRefused settings and the value's usage count. FinishAsync sends the
 * trimmed name and calls Done with the value's id only when the server returns the list detail.
 */
using Raldalio.Application.DTOs.Admin;
using Raldalio.Client;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>Renames one value on a reference list — the label every record holding it
/// carries.</summary>
/// <remarks>
/// Peer wizard pattern. A rename keeps the value, so everything that pointed at it still
/// points there, and what it does is untouched. Only its label changes.
/// </remarks>
public sealed class ReferenceRenameWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;

    private readonly ReferenceListDto _list;
    private readonly ReferenceValue _value;

    public ReferenceRenameWorkflow(IRaldalioApiClient api, ReferenceListDto list, ReferenceValue value)
    {
        _api = api;
        _list = list;
        _value = value;
        // Because Name starts as the current label, IsDirty is false and NameError reports
        // "already has" until the user edits it.
        Name = value.Name;
        Subtitle = $"{list.Name} · {value.Name} · held by {UseWord}.";
    }

    public override string Title => "Rename a value";
    public override IReadOnlyList<string> StepNames => new[] { "The new label", "What it rewrites" };
    public override string FinishLabel => "Rename the value";

    public override string Rule => Step switch
    {
        1 => "Kept exactly as typed, 1 to 60 characters, so a label can be in lower case.",
        _ => _list.NamedInHistory
            ? "Every picker, card and export shows the new label. History entries written before "
              + "today keep the label they were written with."
            : "Every record and every log entry shows the new label, including entries "
              + "written before today.",
    };

    public string HistoryLine => _list.NamedInHistory
        ? "History entries written before today keep the old label: they were written in "
          + "words, and say what was done at the time."
        : "Log entries written before today show it too — there is one label, not a history of labels.";

    /// <summary>
    /// Null, so no warning is shown, when the list is named in history or AddRefused is set.
    /// </summary>
    public string? CheckLine => _list.NamedInHistory || _list.AddRefused is not null
        ? null
        : "If an audit needs to see what the label said at the time, this is the wrong action — "
          + "retire and add instead, and the old wording stays on the records that were assessed "
          + "under it.";

    public string ListName => _list.Name;
    public string Was => _value.Name;

    /// <summary>
    /// An unknown count reads as 0 here, so UseKnown is what tells "none" from "not counted".
    /// </summary>
    private int Use => _value.UsageCount ?? 0;
    private bool UseKnown => _value.UsageCount is not null;
    /// <summary>
    /// A count of 1 gives "1 record", 2500 gives "2,500 records", and no count gives "an uncounted
    /// number of records".
    /// </summary>
    private string UseWord => UseKnown
        ? Use == 1 ? "1 record" : $"{Use:N0} records"
        : "an uncounted number of records";

    /// <summary>The list, and how much uses the value.</summary>
    public string Provenance => $"{_list.Name} · held by {UseWord}";

    /// <summary>Why a rename is not the way to change what a value means.</summary>
    public string RenameCaution => _list.AddRefused is null
        ? "Renaming is for a label that was always meant to say this. If the meaning is "
          + "changing, retire this value and add the new one instead — otherwise "
          + UseWord + " silently claim something they were never assessed for."
        : $"Renaming is for a label that was always meant to say this. What {_value.Name} does "
          + $"stays as it is, so a name that says something else would mislabel {UseWord}.";

    public string UseCount => UseKnown ? Use.ToString("N0") : "—";
    public string UseLabel => UseKnown
        ? "records show the new label"
        : "records show the new label — nothing counts this list";
    /// <summary>
    /// An unknown count reads as 0, so it takes the plural branch, which uses the "uncounted"
    /// wording.
    /// </summary>
    public string SameHolders => Use == 1
        ? "The same record holds the same thing. Nobody gains or loses one."
        : "The same " + UseWord + " hold the same thing. Nobody gains or loses one.";

    public string Name { get; private set; }
    public void SetName(string v) { Name = v; Notify(); }

    /// <summary>Null where the name may be sent.</summary>
    public string? NameError
    {
        get
        {
            // "  Housing  " trims to "Housing" and is rejected if that is the current label. The
            // comparison is case-sensitive, so "housing" is accepted as a new name.
            var trimmed = Name.Trim();
            return trimmed.Length is 0 or > 60
                ? trimmed.Length == 0
                    ? "A value needs a name."
                    : "A value's name is at most 60 characters."
                : trimmed == _value.Name
                    ? "That is the label it already has."
                    : null;
        }
    }

    public override bool CanNext => !IsBusy && NameError is null;
    /// <summary>
    /// Compares the trimmed text, so adding only spaces around the old label does not count as a
    /// change.
    /// </summary>
    public override bool IsDirty => Name.Trim() != _value.Name;

    public override string DiscardLine =>
        "Nothing has been renamed. " + _value.Name + " is as it was.";

    protected override async Task FinishAsync()
    {
        ReferenceListDetailDto? detail = null;
        if (!await RunAsync(async () =>
        {
            // Sends the trimmed name, the same text NameError validated.
            detail = await _api.RenameReferenceValueAsync(_list.Key, _value.Id,
                new RenameReferenceValueRequest { Name = Name.Trim() });
        }))
        {
            return;
        }
        // A successful call that returns null sets Failure and notifies, and does not call Done.
        if (detail is null)
        {
            Failure = "The server accepted the request but returned nothing. Check the list before trying again.";
            Notify();
            return;
        }
        Done(_value.Id);
    }
}
