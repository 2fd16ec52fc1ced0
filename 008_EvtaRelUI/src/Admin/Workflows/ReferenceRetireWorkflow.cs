using Raldalio.Application.DTOs.Admin;
using Raldalio.Client;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Retire reads as an irreversible action, so reaching the confirm step is
/// a workflow. Two steps: say what will happen to the records that hold the
/// value, then confirm. Bring-back is the same object, one step shorter.
/// </summary>
public sealed class ReferenceRetireWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly ReferenceListDto _list;
    private readonly ReferenceValue _value;

    public ReferenceRetireWorkflow(
        IRaldalioApiClient api, ReferenceListDto list, ReferenceValue value, RetireMode mode)
    {
        _api = api; _list = list; _value = value; Mode = mode;
        Subtitle = $"{list.Name} · {value.Name} · held by {UseWord}.";
    }

    public RetireMode Mode { get; }
    public bool IsRetire => Mode == RetireMode.Retire;

    public override string Title => IsRetire ? "Retire a value" : "Bring a value back";

    public override IReadOnlyList<string> StepNames => IsRetire
        ? new[] { "Where it is used", "Confirm" }
        : new[] { "Bring it back" };

    public override string FinishLabel => IsRetire ? "Retire the value" : "Bring it back";
    public override bool IsDanger => IsRetire;

    /// <summary>
    /// Step 1 is the usage step; every later step, including confirm, shows the bring-back
    /// reassurance.
    /// </summary>
    public override string Rule => IsRetire
        ? (Step == 1
            ? "Nothing is deleted. Retiring takes the value out of the pickers and leaves it on the records that hold it."
            : "You can bring it back, and it returns to the pickers unchanged.")
        : "Bringing a value back changes nothing but where it is offered. The records that held it all along are untouched.";

    public string ListName => _list.Name;
    public string ValueName => _value.Name;
    /// <summary>
    /// A null count reads as zero here, so anything worded from Use must also check UseKnown;
    /// RetireMeta and UseWord both do.
    /// </summary>
    private int Use => _value.UsageCount ?? 0;
    public bool UseKnown => _value.UsageCount is not null;

    // Unknown is said as unknown. "0" from a query that does not count this
    // list would promise a retire with nothing to worry about.

    private string UseWord => UseKnown ? $"{Use:N0} record" + (Use == 1 ? "" : "s") : "an uncounted number of records";
    public string UseCount => UseKnown ? Use.ToString("N0") : "—";

    public string KeepLine => UseKnown
        ? $"Those {Use:N0} keep the value and keep reading normally. Nothing is deleted — a value that records hold cannot be deleted at all, because a blank field and a removed option would look the same afterwards."
        : "Nothing counts this list's usage, so the number of records holding it is not known — but every one of them keeps it. Nothing is deleted: a value that records hold cannot be deleted at all, because a blank field and a removed option would look the same afterwards.";

    public string PickerLine => _value.Name + " disappears from every " + _list.Name + " picker. Nobody can be given it again.";
    public string RetireLine => "Retire " + _value.Name;
    /// <summary>
    /// "keeps" only when exactly one counted record holds it; an unknown count always takes the
    /// plural.
    /// </summary>
    public string RetireMeta => $"{_list.Name} · {UseWord} {(Use == 1 && UseKnown ? "keeps" : "keep")} it";
    public string RestoreLine => _value.Name + " returns to every " + _list.Name + " picker, unchanged. The records that held it while it was retired are exactly as they were.";

    public override bool CanNext => !IsBusy;

    // "Dirty" means there is something to throw away. Neither of these steps
    // collects anything to throw away — nothing changes until Finish.
    public override bool IsDirty => false;

    public override string DiscardLine => IsRetire
        ? _value.Name + " has not been retired."
        : _value.Name + " has not been brought back.";

    protected override async Task FinishAsync()
    {
        ReferenceListDetailDto? detail = null;
        // RunAsync returning false means the call itself failed and has already been reported;
        // only the null-body case is handled below.
        if (!await RunAsync(async () => detail = IsRetire
                ? await _api.RetireReferenceValueAsync(_list.Key, _value.Id)
                : await _api.RestoreReferenceValueAsync(_list.Key, _value.Id))) return;

        if (detail is null)
        {
            // A 200 that says "no list" is a different problem from a failed one.
            Failure = "The server accepted the request but returned nothing. Check the list before trying again.";
            Notify();
            return;
        }
        // Done gets the value id so the caller can find the row it came from.
        Done(_value.Id);
    }
}
