/*
 * Renders a section asking why the named staff member is coming off, with a radio group of reasons
 * and a line saying what the current pick means. The reasons come from OffSickRules.Reasons, with
 * SickLeave dropped unless OffersSick is set. A pick is not stored here but sent out through
 * ValueChanged, so the radios and the line only change once the parent passes the new Value back
 * in.
 */
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments.Detail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Drawer;

public class BookOffReason : ComponentBase
{
    [Parameter, EditorRequired]
    public string Name { get; set; } = "";

    [Parameter]
    public OffReason? Value { get; set; }

    [Parameter]
    public EventCallback<OffReason?> ValueChanged { get; set; }
    [Parameter]
    public bool OffersSick { get; set; }
    /// <summary>
    /// Rebuilt on every read. Each reason is cast to OffReason? so the list's element type matches
    /// the VisitRadios&lt;OffReason?&gt; it feeds and the nullable Value.
    /// </summary>
    IReadOnlyList<(OffReason? Reason, string Label)> Offered =>
        OffSickRules.Reasons.Where(r => OffersSick || r.reason != OffReason.SickLeave).Select(r => ((OffReason?)r.reason, r.label)).ToList();

    // What the pick means for this book-off, said plainly so the reason is chosen on purpose.
    string Line => Value switch
    {
        OffReason.SickLeave => $"Sick leave is recorded for {Name} over this shift, approved. Change only the staff member in this save.",
        OffReason.StaffCannotCome => $"{Name} is not paid for it, as with Staff cannot come.",
        OffReason.Other or OffReason.PlainChange => "A plain change of staff, kept in the shift's history.",
        _ => "Choose one before saving. The new staff member's card shows who it was.",
    };

    /// <summary>
    /// Only forwards the pick. Value stays as it was until the parent rebinds it.
    /// </summary>
    Task Pick(OffReason? reason) => ValueChanged.InvokeAsync(reason);

    /// <summary>
    /// The h3 id "abk-off" is the target of both the section's aria-labelledby and the radios'
    /// LabelledBy, so renaming it means changing all three strings.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "abk-cd");
        builder.AddAttribute(2, "aria-labelledby", "abk-off");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "abk-cdh");
        builder.OpenElement(5, "h3");
        builder.AddAttribute(6, "class", "abk-cdt");
        builder.AddAttribute(7, "id", "abk-off");
        builder.AddContent(8, $"Why {Name} is coming off");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "abk-cdb");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "abk-fr");

        // The type argument must stay OffReason? to match Offered, Value and the OnPick callback.
        builder.OpenComponent<VisitRadios<OffReason?>>(13);
        builder.AddComponentParameter(14, "LabelledBy", "abk-off");
        builder.AddComponentParameter(15, "Choices", Offered);
        builder.AddComponentParameter(16, "Value", Value);
        builder.AddComponentParameter(17, "OnPick", EventCallback.Factory.Create<OffReason?>(this, Pick));
        builder.CloseComponent();

        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "abk-k");
        // With no reason picked, or one not named in the switch, this shows the prompt to choose
        // before saving.
        builder.AddContent(20, Line);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
