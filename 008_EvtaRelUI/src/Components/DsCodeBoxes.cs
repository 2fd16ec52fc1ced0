/*
 * Renders a code entry as one real text input followed by aria-hidden boxes that mirror each
 * character of Value, with a gap mark between groups. Each input event is cleaned by Clean, stored
 * in Value and raised through ValueChanged. OnEnter fires on the Enter key and when the code goes
 * from short to full length. State sets data-state, aria-invalid and disabled, and focus is
 * tracked only to set data-focus.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

public class DsCodeBoxes : ComponentBase
{
    [Parameter] public string Id { get; set; }
    [Parameter] public string Value { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public int Length { get; set; } = 8;
    [Parameter] public int Group { get; set; } = 4;
    [Parameter] public string Allowed { get; set; } = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
    [Parameter] public bool Digits { get; set; }
    [Parameter] public string State { get; set; } = "rest";
    [Parameter] public string DescribedBy { get; set; }
    [Parameter] public EventCallback OnEnter { get; set; }

    private bool _focused;

    /// <summary>
    /// Uppercases first, then keeps allowed characters (or only ASCII digits when digits is set) up
    /// to length; with the default set, "ab-12 o" becomes "AB2", since '-', ' ', '1' and 'O' are
    /// not in it, and null becomes empty.
    /// </summary>
    public static string Clean(string typed, string allowed, bool digits, int length) =>
        new((typed ?? string.Empty).ToUpperInvariant()
            .Where(c => digits ? char.IsAsciiDigit(c) : allowed.Contains(c))
            .Take(length)
            .ToArray());

    private async Task OnInput(ChangeEventArgs e)
    {
        var clean = Clean(e.Value?.ToString(), Allowed, Digits, Length);
        var was = Value;
        Value = clean;
        await ValueChanged.InvokeAsync(clean);
        // Comparing with the old length makes OnEnter fire once on reaching full length, not again
        // on later edits that stay full.
        if (clean.Length == Length && was.Length < Length) await OnEnter.InvokeAsync();
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await OnEnter.InvokeAsync();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "ds-codeboxes");
        b.AddAttribute(2, "data-state", State);
        b.AddAttribute(3, "data-focus", _focused ? "true" : null);
        b.AddAttribute(4, "style", $"--ds-code-length:{Length}");
        b.OpenElement(5, "input");
        b.AddAttribute(6, "id", Id);
        b.AddAttribute(7, "class", "ds-codeboxes-input");
        b.AddAttribute(8, "type", "text");
        b.AddAttribute(9, "inputmode", Digits ? "numeric" : "text");
        b.AddAttribute(10, "autocomplete", "one-time-code");
        b.AddAttribute(11, "autocapitalize", "characters");
        b.AddAttribute(12, "autocorrect", "off");
        b.AddAttribute(13, "spellcheck", "false");
        // Leaves room for separators and spaces that Clean strips later: Length 8 with Group 4
        // gives 8 + 2 + 4 = 14.
        b.AddAttribute(14, "maxlength", Length + (Length / Math.Max(Group, 1)) + 4);
        b.AddAttribute(15, "aria-invalid", State == "error" ? "true" : null);
        b.AddAttribute(16, "aria-describedby", DescribedBy);
        b.AddAttribute(17, "disabled", State == "disabled");
        b.AddAttribute(18, "value", Value);
        b.AddAttribute(19, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        b.AddAttribute(20, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => _focused = true));
        b.AddAttribute(21, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => _focused = false));
        b.AddAttribute(22, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        b.CloseElement();
        for (int i = 0; i < Length; i++)
        {
            var k = i;
            // Puts a gap before each group after the first: with Length 8 and Group 4, one gap
            // before box 4; a Group of 0 or less gives none.
            if (Group > 0 && k > 0 && k % Group == 0)
                b.AddMarkupContent(23, "<span class=\"ds-codeboxes-gap\" aria-hidden=\"true\">–</span>");
            b.OpenElement(24, "span");
            b.AddAttribute(25, "class", "ds-codeboxes-box");
            b.AddAttribute(26, "aria-hidden", "true");
            b.AddAttribute(27, "data-filled", k < Value.Length ? "true" : null);
            // Marks the box for the next character, held on the last box once the code is full:
            // "ABC" marks box 3, eight characters mark box 7.
            b.AddAttribute(28, "data-next", k == Math.Min(Value.Length, Length - 1) ? "true" : null);
            b.AddContent(29, k < Value.Length ? Value[k].ToString() : "");
            b.CloseElement();
        }
        b.CloseElement();
    }
}
