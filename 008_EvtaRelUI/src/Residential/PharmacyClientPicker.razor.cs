using Raldalio.Application.DTOs.ResidentialHouses;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// Picks a client without a pharmacy, out of the full list.
///
/// It is a combobox that filters as you type: every word typed narrows the list,
/// and the count says how many clients match.
/// </summary>
public class PharmacyClientPicker : ComponentBase
{
    /// <summary>How many clients to show at once, so the list cannot grow without bound.</summary>
    public const int FirstShown = 50;

    [Parameter] public int Value { get; set; }
    [Parameter] public EventCallback<int> ValueChanged { get; set; }

    /// <summary>Element id of the input; the label is associated with it.</summary>
    [Parameter] public string Id { get; set; } = "rs-client-pick";

    /// <summary>Clients that could be given a pharmacy now.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<PharmacyCandidateDto> Candidates { get; set; } = Array.Empty<PharmacyCandidateDto>();

    [Parameter] public string ListLabel { get; set; } = "Clients with no pharmacy";
    [Parameter] public string NoneWords { get; set; } = "No client is waiting for a pharmacy.";

    string ListId => Id + "-list";
    string OptionId(int index) => $"{Id}-opt-{index}";
    string? ActiveId => _shown.Count > 0 && _active >= 0 && _active < _shown.Count
        ? OptionId(_active) : null;

    private string _term = "";
    private List<PharmacyCandidateDto> _shown = new();
    private int _active;
    private int _matchCount;

    /// <summary>The client the parent reports as chosen; null when nothing is chosen.</summary>
    PharmacyCandidateDto? Chosen => Value != 0 ? Candidates.FirstOrDefault(c => c.ClientId == Value) : null;

    /// <summary>What to say about the list as it is filtered, so a count is announced.</summary>
    string Status => _matchCount == 0 ? "" :
        _matchCount > _shown.Count
            ? $"Showing the first {_shown.Count:N0} of {_matchCount:N0} clients. Type more of the name to narrow them."
            : _matchCount == 1 ? "1 client matches." : $"{_matchCount:N0} clients match.";

    private bool _focusInput;
    private bool _focusChange;
    private ElementReference _input;
    private ElementReference _changeButton;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rs-pick");

        var chosen = Chosen;
        if (chosen is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rs-pick-chosen");
            builder.OpenElement(4, "span");
            builder.AddContent(5, chosen.Name);
            builder.CloseElement();
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "pctl");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "aria-label", "Choose a client other than " + chosen.Name);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeAsync));
            builder.AddElementReferenceCapture(12, value => _changeButton = value);
            builder.AddContent(13, "Change");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "id", Id);
            builder.AddAttribute(16, "class", "ds-input");
            builder.AddAttribute(17, "type", "search");
            builder.AddAttribute(18, "autocomplete", "off");
            builder.AddAttribute(19, "spellcheck", "false");
            builder.AddAttribute(20, "placeholder", "Search by name");
            builder.AddAttribute(21, "role", "combobox");
            // The list is always drawn while no client is chosen, so the combobox is always
            // expanded.
            builder.AddAttribute(22, "aria-expanded", "true");
            builder.AddAttribute(23, "aria-autocomplete", "list");
            builder.AddAttribute(24, "aria-controls", ListId);
            builder.AddAttribute(25, "aria-activedescendant", ActiveId);
            builder.AddAttribute(26, "value", _term);
            builder.AddAttribute(27, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.AddAttribute(28, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
            // Escape clears the search here rather than closing whatever holds the picker.
            builder.AddEventStopPropagationAttribute(29, "onkeydown", _term.Length > 0);
            builder.AddElementReferenceCapture(30, value => _input = value);
            builder.CloseElement();

            builder.OpenElement(32, "ul");
            builder.AddAttribute(33, "id", ListId);
            builder.AddAttribute(34, "class", "rs-pick-list");
            builder.AddAttribute(35, "role", "listbox");
            builder.AddAttribute(36, "aria-label", ListLabel);
            for (var i = 0; i < _shown.Count; i++)
            {
                // The loop index is copied so that each option's aria-selected and id use their
                // own position.
                var index = i;
                var client = _shown[i];
                builder.OpenElement(37, "li");
                builder.AddAttribute(38, "id", OptionId(index));
                builder.AddAttribute(39, "role", "option");
                builder.AddAttribute(40, "class", "rs-pick-opt");
                builder.AddAttribute(41, "aria-selected", index == _active ? "true" : "false");
                // The lambda captures this row's client, so a click chooses the client drawn here,
                // not the one at the loop's final position.
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(client)));
                builder.AddContent(43, Highlighted(client.Name));
                builder.CloseElement();
            }
            if (_shown.Count == 0)
            {
                builder.OpenElement(44, "li");
                builder.AddAttribute(45, "class", "rs-pick-none");
                builder.AddAttribute(46, "role", "presentation");
                builder.AddContent(47, _term.Trim().Length == 0 ? NoneWords : $"Nobody matches “{_term.Trim()}”.");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "rs-k");
            builder.AddAttribute(51, "role", "status");
            builder.AddAttribute(52, "aria-live", "polite");
            builder.AddContent(53, Status);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // A chosen client that is no longer among the candidates is forgotten,
        // so it is never submitted.
        if (Value != 0 && Chosen is null)
        {
            Value = 0;
            _ = ValueChanged.InvokeAsync(0);
        }

        Refresh();
    }

    /// <summary>
    /// Every client whose name holds every word typed, in the order given. A word
    /// matching nowhere yields an empty list rather than everything — typing more
    /// must narrow the list, never silently stop filtering.
    ///
    /// Clients whose name starts with the first typed word come first, because those
    /// are the ones the operator means; within each group the clients are ordered
    /// by name.
    ///
    /// Static and non-private, so the rule can be tested without rendering anything.
    /// </summary>
    public static IReadOnlyList<PharmacyCandidateDto> Match(IEnumerable<PharmacyCandidateDto> candidates, string term)
    {
        // Only spaces and tabs separate words, so a term made only of those matches every
        // candidate.
        var words = (term ?? "").Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

        var matching = words.Length == 0
            ? candidates
            : candidates.Where(c => words.All(w => c.Name.Contains(w, StringComparison.OrdinalIgnoreCase)));

        var ranked = new List<PharmacyCandidateDto>();
        // Ties on the first key are broken by name, ignoring case. With the term "ann", "Annika"
        // comes before "Joanna", although both contain the word.
        ranked.AddRange(
            matching.OrderBy(c => words.Length > 0 && c.Name.StartsWith(words[0], StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                    .ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase));
        return ranked;
    }

    /// <summary>
    /// The name broken into pieces, with the bool marking the ones to show strong.
    /// Which letters those are is decided here rather than in the page, because that
    /// decision — the first occurrence of every word, including two words overlapping —
    /// is worth testing alone, and a piece the test sees is one the page cannot fail
    /// to show, since the page only draws them.
    /// </summary>
    public static IReadOnlyList<(string Text, bool Mark)> Pieces(string name, string term)
    {
        var words = (term ?? "").Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

        // One flag per character of the name. Overlapping words both set the same flags, so their
        // letters merge into one strong run. Only the first occurrence of each word is marked.
        var mark = new bool[name.Length];
        foreach (var word in words)
        {
            var at = name.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            if (at < 0) continue;

            for (var i = at; i < at + word.Length; i++) mark[i] = true;
        }

        var pieces = new List<(string Text, bool Mark)>();
        var start = 0;
        // This joins runs of equal flags into pieces. For "Anna Berg" and the term "an be" it
        // gives "An" (strong), "na ", "Be" (strong) and "rg". An empty name gives no pieces at
        // all.
        for (var i = 1; i <= name.Length; i++)
        {
            if (i >= name.Length || mark[i] != mark[start])
            {
                pieces.Add((name[start..i], mark[start]));
                start = i;
            }
        }
        return pieces;
    }

    /// <summary>
    /// The client's name with the typed letters shown strong. The pieces are added
    /// as text, never as markup, so a name is never read as html.
    /// </summary>
    private RenderFragment Highlighted(string name) => builder =>
    {
        // Sequence numbers start at zero inside this fragment. They are counted apart from the
        // outer tree, so every name can number its pieces freely.
        var seq = 0;
        foreach (var (text, mark) in Pieces(name, _term))
        {
            if (mark)
            {
                builder.OpenElement(seq++, "mark");
                builder.AddContent(seq++, text);
                builder.CloseElement();
            }
            else builder.AddContent(seq++, text);
        }
    };

    void OnInput(ChangeEventArgs e)
    {
        _term = e.Value?.ToString() ?? "";
        // A new term starts the highlight on the best match.
        _active = 0;
        Refresh();
    }

    async Task OnKey(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            // Moving past either end wraps round: with three clients shown, ArrowUp from 0 gives
            // (0 - 1 + 3) % 3 = 2, and ArrowDown from 2 gives 0.
            case "ArrowDown": if (_shown.Count > 0) _active = (_active + 1) % _shown.Count; break;
            case "ArrowUp": if (_shown.Count > 0) _active = (_active - 1 + _shown.Count) % _shown.Count; break;
            // Home and End act only with Ctrl, so the plain keys still move the caret within the
            // typed text.
            case "Home": if (e.CtrlKey && _shown.Count > 0) _active = 0; break;
            case "End": if (e.CtrlKey && _shown.Count > 0) _active = _shown.Count - 1; break;
            // ActiveId is non-null only when _active is a valid index into _shown, so this lookup
            // cannot go out of range.
            case "Enter": if (ActiveId is not null) await ChooseAsync(_shown[_active]); break;
            // With nothing typed, Escape is left alone and is not stopped from propagating, so it
            // can reach whatever holds the picker.
            case "Escape": if (_term.Length > 0) { _term = ""; _active = 0; Refresh(); } break;
        }
    }

    async Task ChooseAsync(PharmacyCandidateDto client)
    {
        // Value is set locally before the parent is told, so the next render already shows the
        // chosen client.
        Value = client.ClientId;
        // The term is cleared so that Change later opens on the full list.
        _term = "";
        // The Change button takes the field's place in the tab order, so without
        // moving focus the keyboard user's position would fall to the document.
        _focusChange = true;
        await ValueChanged.InvokeAsync(client.ClientId);
    }

    async Task ChangeAsync()
    {
        Value = 0;
        _active = 0;
        _focusInput = true;
        // The list is rebuilt so the field reappears with a current list and a valid active
        // option.
        Refresh();
        await ValueChanged.InvokeAsync(0);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The Change button wins if both flags are set. Both flags are cleared before the await,
        // so a render that happens while focusing does not move focus again.
        var target = _focusChange ? _changeButton : _focusInput ? _input : default;
        var move = _focusChange || _focusInput;
        _focusChange = _focusInput = false;
        if (!move) return;

        try { await target.FocusAsync(); }
        catch (Microsoft.JSInterop.JSException) { } // pre-rendering has no document to focus yet
        catch (Microsoft.JSInterop.JSDisconnectedException) { }
        catch (InvalidOperationException) { } // the element is not connected yet
    }

    private void Refresh()
    {
        var matches = Match(Candidates, _term);
        _matchCount = matches.Count;
        // With 120 matches, 50 are shown, and Status tells the user to type more.
        _shown = matches.Take(FirstShown).ToList();
        // An empty list sets _active to -1, so no option is marked active and Enter chooses
        // nothing. Otherwise the old position is kept within range: with _active at 7 and only 3
        // shown, it becomes 2.
        _active = _shown.Count == 0 ? -1 : Math.Clamp(_active, 0, _shown.Count - 1);
    }
}
