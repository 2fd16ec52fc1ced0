/*
 * Renders a minus button, a number input and a plus button. All three routes end in SetAsync,
 * which clamps the number to Min..Max. It raises ValueChanged only when the clamped number differs
 * from Value. The component never stores the new number itself, so the parent must bind Value back
 * for the display to change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A whole number with a step down and a step up, kept between Min and Max.
/// </summary>
public class DsStepper : ComponentBase
{
    [Parameter] public int Value { get; set; }
    [Parameter] public int Min { get; set; }
    [Parameter] public int Max { get; set; } = int.MaxValue;
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<int> ValueChanged { get; set; }

    /// <summary>
    /// Steps from the current parameter Value. Two clicks before the parent writes back therefore
    /// both start from the same number.
    /// </summary>
    private Task StepAsync(int by) => SetAsync(Value + by);

    private Task SetAsync(int value)
    {
        // Example: with Min 1 and Max 5, a typed 9 becomes 5. If Value is already 5, nothing is
        // raised. Math.Clamp throws when Min is greater than Max.
        value = Math.Clamp(value, Min, Max);
        return value == Value ? Task.CompletedTask : ValueChanged.InvokeAsync(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "ds-stepper");
        __builder.AddAttribute(2, "role", "group");
        __builder.AddAttribute(3, "aria-label", Label);
        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "type", "button");
        __builder.AddAttribute(6, "aria-label", "Fewer");
        // Each button is disabled at its end of the range, so a step past the range is not offered
        // there.
        __builder.AddAttribute(7, "disabled", Disabled || Value <= Min);
        __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create(this, () => StepAsync(-1)));
        __builder.AddContent(9, "−");
        __builder.CloseElement();
        __builder.OpenElement(10, "input");
        __builder.AddAttribute(11, "type", "number");
        __builder.AddAttribute(12, "min", Min);
        __builder.AddAttribute(13, "max", Max);
        __builder.AddAttribute(14, "value", Value);
        __builder.AddAttribute(15, "disabled", Disabled);
        __builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => int.TryParse(e.Value?.ToString(), out var v) ? SetAsync(v) : Task.CompletedTask));
        __builder.CloseElement();
        __builder.OpenElement(17, "button");
        __builder.AddAttribute(18, "type", "button");
        __builder.AddAttribute(19, "aria-label", "More");
        __builder.AddAttribute(20, "disabled", Disabled || Value >= Max);
        __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create(this, () => StepAsync(1)));
        __builder.AddContent(22, "+");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
