using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// A row of radio options drawn as a segment. The options are the caller's, in the order given; this
/// draws them and says which holds.
/// </summary>
public class VisitRadios<TValue> : ComponentBase
{
    /// <summary>The options, each a value and its label, in the order drawn.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<(TValue Value, string Label)> Choices { get; set; } = Array.Empty<(TValue Value, string Label)>();

    /// <summary>The value that holds.</summary>
    [Parameter] public TValue? Value { get; set; }

    /// <summary>Once on a pick.</summary>
    [Parameter] public EventCallback<TValue> OnPick { get; set; }

    /// <summary>The row's class; "avd-pk" lets the options wrap.</summary>
    [Parameter] public string Class { get; set; } = "avd-seg";

    // Stretch the options across the row. Off by default.
    [Parameter] public bool Fill { get; set; }

    // The set's accessible name, or the id of the element that labels it.
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? LabelledBy { get; set; }

    /// <summary>
    /// Equal by the type's default comparer, so a null Value matches an option whose value is null
    /// and none other.
    /// </summary>
    private bool Picked(TValue? v) => EqualityComparer<TValue?>.Default.Equals(v, Value);

    // Each option keyed by its position.
    private IReadOnlyList<DsSegment.Option> Keyed =>
        Choices.Select((c, i) => new DsSegment.Option(i.ToString(), c.Label)).ToList();

    /// <summary>
    /// The position of the first option equal to Value, as text; null when no option holds, so the
    /// segment shows none picked. Two equal options mark only the first.
    /// </summary>
    private string? PickedKey
    {
        get
        {
            for (var i = 0; i < Choices.Count; i++)
                if (Picked(Choices[i].Value)) return i.ToString();
            return null;
        }
    }

    private Task PickAsync(string key)
    {
        // Keys are positions as text; a key that does not parse or runs past the list, as after
        // Choices shrank, is dropped without a pick.
        if (!int.TryParse(key, out var i) || i >= Choices.Count)
            return Task.CompletedTask;
        return OnPick.InvokeAsync(Choices[i].Value);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DsSegment>(0);
        __builder.AddComponentParameter(1, "Options", Keyed);
        __builder.AddComponentParameter(2, "Value", PickedKey);
        __builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, PickAsync));
        // Wrapping follows the class name only: any class other than "avd-pk" keeps the options on
        // one line.
        __builder.AddComponentParameter(4, "Wrap", Class == "avd-pk");
        __builder.AddComponentParameter(5, "Fill", Fill);
        __builder.AddComponentParameter(6, "AriaLabel", Label);
        __builder.AddComponentParameter(7, "LabelledBy", LabelledBy);
        __builder.AddComponentParameter(8, "data-arrows", true);
        __builder.CloseComponent();
    }
}
