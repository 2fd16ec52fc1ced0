using System.Globalization;
using Raldalio.Client.Governance;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Governance;

/// <summary>
/// Picks a document's owners: any number of people and at most one body. Each one picked is a chip
/// that can be removed; one select adds a person or sets the body.
/// </summary>
public class GovOwnersPick : ComponentBase
{
    [Parameter, EditorRequired] public GovIndex Index { get; set; } = default!;
    [Parameter, EditorRequired] public string Label { get; set; } = "";
    /// <summary>
    /// This list is changed in place by Add and Remove. The parent sees the change through the same
    /// list, and no callback is raised for people.
    /// </summary>
    [Parameter, EditorRequired] public List<int> Ids { get; set; } = [];

    // The bodies that may be picked; the one already picked is left out of the select.
    [Parameter] public IReadOnlyList<string> Bodies { get; set; } = [];

    /// <summary>Half width, so it sits beside another field in a dialog's pair of halves.</summary>
    [Parameter] public bool Half { get; set; }

    /// <summary>Inside a table cell: no label of its own.</summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>The class of the select that adds someone.</summary>
    [Parameter] public string? SelectClass { get; set; }

    /// <summary>The picked body, if any. At most one is kept.</summary>
    [Parameter] public string? Body { get; set; }
    [Parameter] public EventCallback<string?> BodyChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty string counts the same as no body.
        var hasBody = !string.IsNullOrEmpty(Body);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Compact ? "gv-owners-c" : Half ? "dfield half" : "dfield");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", Label);
        if (!Compact)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "dlab");
            builder.AddAttribute(6, "aria-hidden", "true");
            builder.OpenElement(7, "span");
            builder.AddContent(8, Label);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The chip row is left out entirely when nothing is picked.
        if (hasBody || Ids.Count > 0)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "gvm-chips gv-owners");
            if (hasBody)
            {
                var word = Index.BodyWord(Body!);
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "gvm-lchip gvm-lchip-e");
                builder.OpenElement(13, "span");
                builder.AddContent(14, word);
                builder.CloseElement();
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "gvm-x");
                builder.AddAttribute(18, "aria-label", "Remove " + word);
                // Removing the body sets it to null and raises BodyChanged.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetBody(null)));
                builder.AddMarkupContent(20, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }
            // Enumerates a copy, so changes to Ids cannot break the loop while the tree is being
            // built.
            foreach (var id in Ids.ToList())
            {
                var name = Index.Name(id);
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "gvm-lchip gvm-lchip-e");
                builder.OpenElement(23, "span");
                builder.AddContent(24, name);
                builder.CloseElement();
                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "type", "button");
                builder.AddAttribute(27, "class", "gvm-x");
                builder.AddAttribute(28, "aria-label", "Remove " + name);
                // Each iteration's id is captured separately, so each chip removes only its own
                // person.
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Remove(id); }));
                builder.AddMarkupContent(30, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(31, "select");
        builder.AddAttribute(32, "class", SelectClass);
        builder.AddAttribute(33, "aria-label", "Add to " + Label.ToLowerInvariant());
        // Always rendered as the empty placeholder, so the select resets after each pick and is
        // ready for the next.
        builder.AddAttribute(34, "value", "");
        builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Add));
        builder.OpenElement(36, "option");
        // The empty value neither carries the body mark nor parses as a number, so choosing it
        // changes nothing.
        builder.AddAttribute(37, "value");
        builder.AddContent(38, Ids.Count > 0 || hasBody ? "+ Add someone" : "Pick someone");
        builder.CloseElement();
        // The body already picked is not offered again. Picking another replaces it, keeping at
        // most one.
        foreach (var body in Bodies.Where(b => b != Body))
        {
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value", "b:" + body);
            builder.AddContent(41, Index.BodyWord(body));
            builder.CloseElement();
        }
        // People already picked are left out, so each person appears once.
        foreach (var person in Index.Owners.Where(p => !Ids.Contains(p.Id)))
        {
            builder.OpenElement(42, "option");
            // Written as plain invariant digits so that Add can parse it back to the same id.
            builder.AddAttribute(43, "value", person.Id.ToString(CultureInfo.InvariantCulture));
            builder.AddContent(44, person.Name);
            builder.AddContent(45, string.IsNullOrEmpty(person.Role) ? "" : " · " + person.Role);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    // The select holds both people and bodies, so picking either is handled here.
    private async Task Add(ChangeEventArgs e)
    {
        // A null value is treated as empty, which then matches neither case and is ignored.
        var value = e.Value?.ToString() ?? string.Empty;
        // A body, marked off the staff ids by its text, so one select holds both.
        if (value.StartsWith("b:", StringComparison.Ordinal)) await SetBody(value[2..]);
        else if (int.TryParse(value, out var id) && !Ids.Contains(id)) Ids.Add(id);
    }
    private void Remove(int id) => Ids.Remove(id);

    /// <summary>
    /// Sets the body locally and raises BodyChanged for two-way binding. The value replaces any
    /// earlier body, and null clears it.
    /// </summary>
    private Task SetBody(string? body) { Body = body; return BodyChanged.InvokeAsync(body); }
}
