using Raldalio.Core.Enums;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Names of people and clients for a person field.
/// <para>Type two letters, pick the name, get the id. <see cref="Id"/> and <see cref="Name"/> are a
/// pair, and <see cref="Picked"/> hands both over when somebody chooses.</para>
/// <para><see cref="Clients"/> searches client names rather than named people.</para></summary>
public class FormPersonPick : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The current person's id, <c>null</c> for nobody chosen.</summary>
    [Parameter] public int? Id { get; set; }

    /// <summary>The current person's name, shown when the picker rests.</summary>
    [Parameter] public string? Name { get; set; }

    /// <summary>Search client names rather than named people.</summary>
    [Parameter] public bool Clients { get; set; }

    /// <summary>Positions a picked person must hold — named people only. Empty asks nobody's
    /// position.</summary>
    [Parameter] public IReadOnlyList<int> Positions { get; set; } = Array.Empty<int>();

    /// <summary>The option the named person is asked about; zero when there is none.</summary>
    [Parameter] public int AskOn { get; set; }

    /// <summary>The form answer ID the search runs for; <c>0</c> when there is none.</summary>
    [Parameter] public int RecordId { get; set; }

    /// <summary>The form field the search runs for; empty when there is none.</summary>
    [Parameter] public string FieldKey { get; set; } = "";

    /// <summary>What the list is offered as.</summary>
    [Parameter] public string Label { get; set; } = "Person";

    /// <summary>Fires when somebody is picked or cleared: the id and the name.</summary>
    [Parameter] public EventCallback<(int? Id, string? Name)> Picked { get; set; }

    /// <summary>The Auth Levels that may appear in the list; empty is everybody.</summary>
    [Parameter] public IReadOnlyList<AuthorityLevel> Levels { get; set; } = Array.Empty<AuthorityLevel>();

    private string _term = "";
    private bool _editing;
    private bool _searched;
    private List<FormPersonRow> _results = new();
    private string? _failure;
    private CancellationTokenSource? _cts;

    private string Placeholder => Clients ? "Search clients" : "Search people";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-pick");
        // A chosen person shows as a name with Change and Clear; Change only flips editing,
        // keeping Id until a new pick arrives.
        if (Id is not null && !_editing)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fm-pick-v");
            builder.OpenElement(4, "span");
            builder.AddContent(5, Name ?? "Chosen");
            builder.CloseElement();
            builder.AddMarkupContent(6, " ");
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "fm-tbtn");
            builder.AddAttribute(10, "aria-label", "Change " + Label);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _editing = true; }));
            builder.AddContent(12, "Change");
            builder.CloseElement();
            builder.AddMarkupContent(13, " ");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "fm-tbtn");
            builder.AddAttribute(17, "aria-label", "Clear " + Label);
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Picked.InvokeAsync((null, null))));
            builder.AddContent(19, "Clear");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "class", "fm-in");
            builder.AddAttribute(22, "type", "search");
            builder.AddAttribute(23, "placeholder", Placeholder);
            builder.AddAttribute(24, "aria-label", Label);
            builder.AddAttribute(25, "value", _term);
            builder.AddAttribute(26, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SearchAsync));
            builder.CloseElement();
            if (_results.Count > 0)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "fm-pick-list");
                builder.AddAttribute(29, "role", "listbox");
                builder.AddAttribute(30, "aria-label", Label);
                foreach (var person in _results)
                {
                    builder.OpenElement(31, "button");
                    builder.AddAttribute(32, "type", "button");
                    builder.AddAttribute(33, "role", "option");
                    builder.AddAttribute(34, "class", "fm-pick-opt");
                    builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => ChooseAsync(person.Id, person.Name)));
                    builder.OpenElement(36, "span");
                    builder.AddContent(37, person.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(38, " ");
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "fm-k");
                    builder.AddContent(41, person.Line);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else if (_failure is not null || (_searched && _term.Length >= 2))
            {
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "fm-k");
                builder.AddAttribute(44, "role", "status");
                builder.AddContent(45, _failure ?? $"Nobody matches “{_term}”.");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    private async Task SearchAsync(ChangeEventArgs e)
    {
        _term = e.Value?.ToString() ?? "";
        // Each keystroke cancels the search before it, so only the latest term can set the list; a
        // reply for an older term sees its token cancelled and returns.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _failure = null;
        _searched = false;

        // Two letters before the search is asked for.
        if (_term.Trim().Length < 2) { _results = new(); _searched = false; return; }

        try
        {
            // Waits 250 ms before asking, so typing "Mar" quickly sends one search instead of
            // three; a newer keystroke cancels the delay here.
            await Task.Delay(250, token);
            var hits = await FormPersonRow.SearchAsync(Api, Clients, Levels, RecordId, FieldKey,
                _term.Trim(), 8, Clients ? null : Positions, AskOn);
            // A search cancelled after the call started still returns; its hits are dropped so a
            // slower older reply never overwrites newer results.
            if (token.IsCancellationRequested) return;
            _results = hits;
            _searched = true;
        }
        catch (TaskCanceledException) { }
        catch (Exception ex)
        {
            // A failure on a cancelled search belongs to an old term and would hide the newer
            // one's state.
            if (token.IsCancellationRequested) return;
            _results = new();
            _searched = true;
            _failure = $"The search did not finish: {ex.ToClause()}";
        }
    }

    private async Task ChooseAsync(int id, string name)
    {
        // Editing ends and the term and list empty before the parent hears, so the resting name
        // shows once Id and Name come back.
        _editing = false;
        _term = "";
        _results = new();
        await Picked.InvokeAsync((id, name));
    }
}
