/*
 * Lets an administrator declare or clear which other value in the same list a value transfers
 * into. Picked holds the chosen id as text, with NoneValue meaning clear. Wanted parses that text
 * to an id or null, and WantedValue looks the id up in the list loaded at construction. PickError
 * packs the current and wanted successor, whether the wanted value exists or is retired, and
 * SuccessorUses into a PairChange, then leaves the verdict to ServiceTransferPairRules.Refuse.
 * Options applies MayBeSuccessor the same way. The explanatory lines switch on IsClearing, and
 * FinishAsync sends Wanted, where null clears the pair.
 */
using Raldalio.Application.DTOs.Admin;
using Raldalio.Client;
using Raldalio.Core.Services;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// "Transfers into" declares a pair, and a pair can be declared once — after
/// the first exit is written against it, it is fixed. Two steps: the pair,
/// then what declaring it fixes.
/// </summary>
public sealed class ReferenceSuccessorWorkflow : AdminWorkflow
{
    /// <summary>
    /// The empty string does not parse as an int, so picking it makes Wanted null and the workflow
    /// clears the pair.
    /// </summary>
    public const string NoneValue = "";       // clear the pair — "transfers into nothing"

    private readonly IRaldalioApiClient _api;
    private readonly ReferenceListDto _list;
    private readonly ReferenceValue _value;
    private readonly IReadOnlyList<ReferenceValue> _all;

    public ReferenceSuccessorWorkflow(
        IRaldalioApiClient api, ReferenceListDto list, ReferenceValue value,
        IReadOnlyList<ReferenceValue> all)
    {
        _api = api; _list = list; _value = value; _all = all;
        // Seeding from the current SuccessorId means Wanted equals it at the start, so IsDirty
        // begins false; with no successor the pick is NoneValue.
        Picked   = value.SuccessorId?.ToString() ?? NoneValue;
        Subtitle = value.SuccessorName is { Length: > 0 } name
            ? $"{list.Name} · {value.Name} · transfers into {name}."
            : $"{list.Name} · {value.Name} · transfers into nothing today.";
    }

    public override string Title => "Set what " + _value.Name + " transfers into";

    public override IReadOnlyList<string> StepNames => new[] { "The pair", "What it fixes" };

    /// <summary>
    /// Follows Wanted, so the button text flips as soon as the pick parses or stops parsing.
    /// </summary>
    public override string FinishLabel => Wanted is null
        ? "Clear the pair"
        : "Declare the pair";

    public override string Rule => Step == 1
        ? "A transfer runs between two of the provider's own services. Naming one here is what makes the exit form offer a transfer at all."
        : "A pair can be declared once. After the first exit is written against it, it is fixed — those records mean “transferred to” this service.";

    public string ListName  => _list.Name;
    public string ValueName => _value.Name;
    public string Label     => _list.SuccessorLabel ?? "Transfers into";
    public string Was       => _value.SuccessorName is { Length: > 0 } n ? n : "Nothing — this service does not transfer";

    public string Provenance => _value.UsageCount is { } n
        ? $"{_list.Name} · " + (n == 1 ? "1 line" : $"{n:N0} lines") + " on this service"
        : _list.Name;

    /// <summary>
    /// Every other service this one could transfer into, as the pair rules
    /// allow. Built from the loaded list rather than asked for again.
    /// </summary>
    public IReadOnlyList<ReferenceValue> Options => _all
        .Where(v => ServiceTransferPairRules.MayBeSuccessor(_value.Id, v.Id, v.IsRetired))
        .ToList();

    public string Picked { get; private set; }
    public void SetPicked(string v) { Picked = v; Notify(); }

    /// <summary>
    /// Any text that fails to parse counts as clearing, not only NoneValue: "12" gives 12, while ""
    /// or "x" gives null.
    /// </summary>
    private int? Wanted => int.TryParse(Picked, out var n) ? n : null;

    /// <summary>
    /// Null both when clearing and when the id is not in the loaded list; the second case reaches
    /// the rules as WantedExists false.
    /// </summary>
    private ReferenceValue? WantedValue => Wanted is { } id
        ? _all.FirstOrDefault(v => v.Id == id) : null;

    /// <summary>What the pair rules refuse about the picked successor, if anything.</summary>
    public string? PickError
    {
        get
        {
            // ExitsWritten carries SuccessorUses, which the rules receive for deciding whether the
            // current pair is already fixed.
            var change = new ServiceTransferPairRules.PairChange(
                _value.Id, _value.Name,
                _value.SuccessorId, Wanted,
                _value.SuccessorName, WantedValue?.Name,
                WantedExists:    WantedValue is not null,
                WantedIsRetired: WantedValue?.IsRetired ?? false,
                ExitsWritten:    _value.SuccessorUses);

            // The change is passed by reference; whatever Refuse returns, null or a message,
            // becomes PickError unchanged.
            return ServiceTransferPairRules.Refuse(ref change);
        }
    }

    public override bool CanNext => !IsBusy && PickError is null;
    /// <summary>
    /// Compares nullable ids, so null against null, meaning no successor before or after, is not
    /// dirty.
    /// </summary>
    public override bool IsDirty => Wanted != _value.SuccessorId;

    public override string DiscardLine => $"Nothing has been declared. {_value.Name} transfers into {(_value.SuccessorName is { Length: > 0 } n ? n : "nothing")}, as before.";

    public bool IsClearing => Wanted is null;

    public string WillLine => IsClearing
        ? "An exit on a " + _value.Name + " line offers ENDING only. The transfer branch is absent from the form — not a picker with nothing in it."
        : $"An exit on a {_value.Name} line can hand the support to the client's {WantedValue?.Name} line, or start one the day after it ends.";

    public string ChainLine => IsClearing
        ? "Exits already written keep whatever they named. Clearing the pair changes what can be recorded from now on, not what was."
        : "The exit reads back as “Transferred to · " + WantedValue?.Name + "”, and the two lines are one continuous episode of support with one agreement behind them.";

    public string LockLine => IsClearing
        ? "Nothing has been written against this pair, which is the only reason it can be cleared at all."
        : $"Once one exit has been written, this pair is fixed: {_value.Name} keeps transferring into {WantedValue?.Name} for good. To change it after that, retire {_value.Name} and declare the pair on the service that replaces it.";

    public string ApprovalLine =>
        "A transfer needs no approval — the person has not stopped receiving support — so nobody signs one off and the exit takes effect on save.";

    protected override async Task FinishAsync()
    {
        ReferenceListDetailDto? detail = null;
        // Sends Wanted as it stands, so a null here asks the server to clear the pair.
        if (!await RunAsync(async () => detail
                = await _api.SetReferenceSuccessorAsync(_list.Key, _value.Id,
                    new SetReferenceSuccessorRequest { SuccessorId = Wanted })))
            return;

        // A completed call that returns no detail becomes a Failure message, and Done is not
        // called.
        if (detail is null)
        {
            Failure = "The server accepted the request but returned nothing. Check the list before trying again.";
            Notify();
            return;
        }
        Done(_value.Id);
    }
}
