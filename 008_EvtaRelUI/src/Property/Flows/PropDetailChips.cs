/*
 * Offers the preset details an item lacks as one-click chips, plus a "Something else" chip that
 * toggles an inline form for a custom name and kind. Every choice, preset or custom, leaves only
 * through OnAdd as a NewPropertyDetail. The component never changes Taken itself, so an added
 * preset stays offered until the parent passes a Taken list that includes it. The form's draft
 * lives in three private fields that each render reads, and they are reset only after a custom add
 * completes.
 */
using Raldalio.Application.DTOs.Property;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Flows;

/// <summary>The "add a detail" list: a row of ready-made detail names the
/// item does not have yet, and an open choice for anything else. Choosing a
/// ready one adds it directly; anything else opens a small name-and-kind
/// form first.</summary>
public class PropDetailChips : ComponentBase
{
    /// <summary>
    /// Presets in the order they are shown; each pairs the offered name with the kind it is added
    /// as, and the name is also what is matched against Taken.
    /// </summary>
    private static readonly (string Name, PropertyDetailType Type)[] Ready =
    {
        ("Serial number", PropertyDetailType.Text),
        ("Purchase date", PropertyDetailType.Date),
        ("Cost", PropertyDetailType.Number),
        ("Warranty ends", PropertyDetailType.Date),
        ("Expiry date", PropertyDetailType.Date),
    };

    /// <summary>
    /// Whether the custom form is open; it drives both the form's rendering and the chip's
    /// aria-expanded value.
    /// </summary>
    private bool _else;
    /// <summary>
    /// Draft name for the custom form; closing the form with the chip keeps it, so reopening shows
    /// what was typed.
    /// </summary>
    private string _name = "";
    private PropertyDetailType _type = PropertyDetailType.Text;

    /// <summary>Names an item already has, so they are not offered again.</summary>
    [Parameter] public IReadOnlyList<string> Taken { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Receives each chosen detail: custom names arrive trimmed, and presets arrive with their
    /// preset name and kind.
    /// </summary>
    [Parameter] public EventCallback<NewPropertyDetail> OnAdd { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-fld");
        builder.AddMarkupContent(2, "<span class=\"pf-lbl\">Add a detail</span>\r\n    ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ds-chips");
        builder.AddAttribute(5, "data-cols", "3");
        // Hides presets already taken, ignoring case, so a Taken entry of "cost" removes the Cost
        // chip; with nothing taken, all five show. Each iteration's name and type are fresh
        // variables, so every chip's handler adds its own preset.
        foreach (var (name, type) in Ready.Where(r => !Taken.Contains(r.Name, StringComparer.OrdinalIgnoreCase)))
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "ds-chip");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnAdd.InvokeAsync(new NewPropertyDetail { Name = name, Type = type })));
            builder.AddContent(10, "+ ");
            builder.AddContent(11, name);
            builder.CloseElement();
        }
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "ds-chip");
        builder.AddAttribute(15, "aria-expanded", _else ? "true" : "false");
        // Toggling only flips the flag; the draft name and kind are left as they were.
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _else = !_else));
        builder.AddContent(17, "+ Something else");
        builder.CloseElement();
        builder.CloseElement();

        if (_else)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "pf-g2 pf-inset");

            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "class", "pf-fld");
            builder.AddMarkupContent(22, "<span class=\"pf-lbl\">Detail name</span>\r\n                ");
            builder.OpenElement(23, "input");
            builder.AddAttribute(24, "class", "pf-inp");
            builder.AddAttribute(25, "type", "text");
            builder.AddAttribute(26, "placeholder", "Colour");
            builder.AddAttribute(27, "value", BindConverter.FormatValue(_name));
            // Binding on input rather than change rerenders on every keystroke, which keeps the
            // Add button's disabled state in step with what is typed.
            builder.AddAttribute(28, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value, _name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n            ");

            builder.OpenElement(30, "label");
            builder.AddAttribute(31, "class", "pf-fld");
            builder.AddMarkupContent(32, "<span class=\"pf-lbl\">It is</span>\r\n                ");
            builder.OpenElement(33, "select");
            builder.AddAttribute(34, "class", "pf-inp");
            builder.AddAttribute(35, "value", BindConverter.FormatValue(_type));
            // The options' values are enum members, so the binder can turn the chosen one back
            // into a PropertyDetailType.
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder<PropertyDetailType>(this, value => _type = value, _type));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(37, "option");
            builder.AddAttribute(38, "value", PropertyDetailType.Text);
            builder.AddContent(39, "Words");
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n                    ");
            builder.OpenElement(41, "option");
            builder.AddAttribute(42, "value", PropertyDetailType.Number);
            builder.AddContent(43, "A number");
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n                    ");
            builder.OpenElement(45, "option");
            builder.AddAttribute(46, "value", PropertyDetailType.Date);
            builder.AddContent(47, "A date");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n                    ");
            builder.OpenElement(49, "option");
            builder.AddAttribute(50, "value", PropertyDetailType.YesNo);
            builder.AddContent(51, "Yes or no");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n            ");

            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "pf-row-end");
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "type", "button");
            builder.AddAttribute(57, "class", "dcancel");
            // Blocks names that are empty or only spaces: "  " trims to length 0, so the button
            // stays disabled.
            builder.AddAttribute(58, "disabled", _name.Trim().Length == 0);
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddElseAsync));
            builder.AddContent(60, "Add detail");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Awaits the parent before resetting, so if OnAdd throws, the draft and the open form stay as
    /// they are. On success the form closes and its kind returns to Text, matching the initial
    /// state.
    /// </summary>
    private async Task AddElseAsync()
    {
        await OnAdd.InvokeAsync(new NewPropertyDetail { Name = _name.Trim(), Type = _type });
        _name = "";
        _type = PropertyDetailType.Text;
        _else = false;
    }
}
