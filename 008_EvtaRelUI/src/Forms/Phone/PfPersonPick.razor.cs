/*
 * Lets a phone form choose one person, or one client, or clear the choice, and reports every
 * change through Picked. With no choice held it shows an open button; with one held it shows the
 * name, plus Change and, when allowed, Clear. Open shows a modal sheet, and OnAfterRenderAsync
 * then focuses its search box. SearchAsync debounces typing: each keystroke cancels the previous
 * wait and queries the server only after 250 ms with at least two trimmed characters. _term,
 * _results, _searched and _failure are shared by the search, the Status text and the sheet's
 * rendering.
 */
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>A person relationship's edit home on the phone: search the server by name
/// behind a debounce, tap to choose, and <b>Clear</b> to "none".
/// <list type="bullet">
/// <item><b>Chosen</b> - the chosen name with <b>Change</b>/<b>Clear</b> beside it, and
/// only while not disabled.</item>
/// <item><b>Open</b> - a full-width modal <b>sheet</b> with the search box and its
/// results.</item>
/// </list>
/// No bare "Something went wrong"; no premade data.</summary>
public class PfPersonPick : ComponentBase
{
    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The person hierarchy levels the search is scoped to. Empty when none
    /// apply.</summary>
    [Parameter] public IReadOnlyList<Raldalio.Core.Enums.AuthorityLevel> Levels { get; set; }
        = Array.Empty<Raldalio.Core.Enums.AuthorityLevel>();

    /// <summary>The positions the person search is scoped to; not used when searching
    /// clients.</summary>
    [Parameter] public IReadOnlyList<int> Positions { get; set; }
        = Array.Empty<int>();

    /// <summary>A further rule the person must also meet, passed to the search.</summary>
    [Parameter] public int AskOn { get; set; }

    /// <summary>The carrier's record, passed to the search (0 on the try-it).</summary>
    [Parameter] public int RecordId { get; set; }

    /// <summary>The field the search is made for, if any.</summary>
    [Parameter] public string? FieldKey { get; set; }

    /// <summary>The <c>aria-labelledby</c> for the open button.</summary>
    [Parameter] public string? LabelledBy { get; set; }

    /// <summary>The <c>aria-describedby</c> for the open button - the part's warning/failure
    /// message.</summary>
    [Parameter] public string? DescribedBy { get; set; }

    /// <summary>The carried person (null = none).</summary>
    [Parameter] public int? Id { get; set; }

    /// <summary>Their name - the read-only face of the chosen field.</summary>
    [Parameter] public string? Name { get; set; }

    /// <summary>The noun on the controls - "Person", "Client", "Author".</summary>
    [Parameter] public string Label { get; set; } = "Person";

    /// <summary><b>Client</b> mode: searches the clients rather than people.</summary>
    [Parameter] public bool Clients { get; set; }

    /// <summary>Whether <b>Clear</b> is offered while a person is held (default true).</summary>
    [Parameter] public bool Clearable { get; set; } = true;

    /// <summary>Whether the choice may be changed at all.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>The new choice: the id and name, or both null for none.</summary>
    [Parameter] public EventCallback<(int?, string?)> Picked { get; set; }

    /// <summary>
    /// Whether the search sheet is showing. Open sets it, and Close or ChooseAsync clears it.
    /// </summary>
    bool _open;
    /// <summary>
    /// Asks the next render to focus the search box. It is cleared as soon as it is used, so focus
    /// is taken once per opening.
    /// </summary>
    bool _focus;
    /// <summary>
    /// True only after a search for the current term finished, with or without results. Status uses
    /// it to tell "keep typing" from "nobody matches".
    /// </summary>
    bool _searched;
    string? _failure;
    /// <summary>
    /// Belongs to the newest keystroke's search. Replacing or cancelling it drops an older pending
    /// search.
    /// </summary>
    CancellationTokenSource? _cts;
    ElementReference _search;
    /// <summary>
    /// Unique per instance, so several pickers on one page keep distinct title and button ids. The
    /// "-open" suffix names the open button's text span.
    /// </summary>
    readonly string _titleId = $"pf-pick-{Guid.NewGuid():N}";
    string _term = string.Empty;
    List<FormPersonRow> _results = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PfScope>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            // Id alone picks the face, so a held id with no name shows "Chosen".
            if (Id.HasValue)
            {
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "pf-picked");
                content.OpenElement(4, "span");
                content.AddAttribute(5, "class", "pf-picked-name");
                content.AddContent(6, Name ?? "Chosen");
                content.CloseElement();
                // When disabled, the chosen face shows only the name, with no Change or Clear.
                if (!Disabled)
                {
                    content.OpenElement(7, "span");
                    content.AddAttribute(8, "class", "pf-picked-acts");
                    content.OpenElement(9, "button");
                    content.AddAttribute(10, "type", "button");
                    content.AddAttribute(11, "class", "pf-link");
                    content.AddAttribute(12, "aria-label", "Change " + Label);
                    content.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
                    content.AddContent(14, "Change");
                    content.CloseElement();
                    if (Clearable)
                    {
                        content.OpenElement(15, "button");
                        content.AddAttribute(16, "type", "button");
                        content.AddAttribute(17, "class", "pf-link");
                        content.AddAttribute(18, "aria-label", "Clear " + Label);
                        content.AddAttribute(19, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Picked.InvokeAsync((null, null))));
                        content.AddContent(20, "Clear");
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
                content.CloseElement();
            }
            else
            {
                content.OpenElement(21, "button");
                content.AddAttribute(22, "type", "button");
                content.AddAttribute(23, "class", "pf-pick-open");
                // Joins the outside label id with this button's own text span, so the button is
                // read as the field label followed by "Choose a person" or "Choose a client". With
                // no LabelledBy the attribute is left out.
                content.AddAttribute(24, "aria-labelledby", LabelledBy == null ? null : LabelledBy + " " + _titleId + "-open");
                content.AddAttribute(25, "aria-describedby", DescribedBy);
                content.AddAttribute(26, "disabled", Disabled);
                content.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
                content.OpenComponent<DsStrokeIcon>(28);
                content.AddComponentParameter(29, "Kind", "search");
                content.AddComponentParameter(30, "Size", "18px");
                content.AddComponentParameter(31, "StrokeWidth", 1.8);
                content.CloseComponent();
                content.AddMarkupContent(32, "\r\n ");
                content.OpenElement(33, "span");
                content.AddAttribute(34, "id", _titleId + "-open");
                content.AddContent(35, Clients ? "Choose a client" : "Choose a person");
                content.CloseElement();
                content.CloseElement();
            }
            // The sheet renders after either face, so Change opens it over the chosen name.
            if (_open)
            {
                content.OpenElement(36, "div");
                content.AddAttribute(37, "class", "pf-pick");
                content.AddAttribute(38, "role", "dialog");
                content.AddAttribute(39, "aria-modal", "true");
                content.AddAttribute(40, "aria-labelledby", _titleId);
                // Only Escape is handled here. It closes the sheet the same way Cancel does.
                content.AddAttribute(41, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));

                content.OpenElement(42, "div");
                content.AddAttribute(43, "class", "pf-pick-head");
                content.OpenElement(44, "h2");
                content.AddAttribute(45, "class", "pf-pick-title");
                content.AddAttribute(46, "id", _titleId);
                content.AddContent(47, Label);
                content.CloseElement();
                content.AddMarkupContent(48, "\r\n ");
                content.OpenElement(49, "button");
                content.AddAttribute(50, "type", "button");
                content.AddAttribute(51, "class", "pf-pick-cancel");
                content.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                content.AddContent(53, "Cancel");
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(54, "\r\n ");

                content.OpenElement(55, "div");
                content.AddAttribute(56, "class", "pf-pick-body");
                content.OpenElement(57, "input");
                content.AddAttribute(58, "class", "pf-in");
                content.AddAttribute(59, "type", "search");
                content.AddAttribute(60, "placeholder", Clients ? "Search clients by name" : "Search people by name");
                content.AddAttribute(61, "aria-label", "Search for " + Label);
                // The value is bound one way from _term. Open resets _term to empty, so a reopened
                // sheet starts with a blank box.
                content.AddAttribute(62, "value", _term);
                content.AddAttribute(63, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SearchAsync));
                // Captured so OnAfterRenderAsync can focus the box once the sheet exists.
                content.AddElementReferenceCapture(64, element => _search = element);
                content.CloseElement();
                // With no results, the sheet shows the Status text in their place.
                if (_results.Count > 0)
                {
                    content.OpenElement(65, "div");
                    content.AddAttribute(66, "class", "pf-pick-list");
                    content.AddAttribute(67, "role", "list");
                    foreach (var person in _results)
                    {
                        content.OpenElement(68, "div");
                        content.AddAttribute(69, "role", "listitem");
                        content.OpenElement(70, "button");
                        content.AddAttribute(71, "type", "button");
                        content.AddAttribute(72, "class", "pf-pick-row");
                        content.AddAttribute(73, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(person.Id, person.Name)));
                        content.OpenElement(74, "span");
                        content.AddAttribute(75, "class", "pf-pick-name");
                        content.AddContent(76, person.Name);
                        content.CloseElement();
                        if (person.Line is { Length: > 0 } line)
                        {
                            content.OpenElement(77, "span");
                            content.AddAttribute(78, "class", "pf-meta");
                            content.AddContent(79, line);
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(80, "p");
                    content.AddAttribute(81, "class", "pf-meta");
                    content.AddAttribute(82, "role", "status");
                    content.AddContent(83, Status);
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Picks the sheet's message. A failure comes first. Next is the prompt, shown while no search
    /// has finished for the term or it has fewer than two trimmed characters. Otherwise it says
    /// nobody matches. For example, "Jo" shows the prompt during the 250 ms wait, and "Nobody
    /// matches “Jo”." if the search returns nothing.
    /// </summary>
    string Status
    {
        get
        {
            if (_failure is { } failure)
            {
                return failure;
            }
            if (!_searched || _term.Trim().Length < 2)
            {
                return "Type two letters or more of the name.";
            }
            return "Nobody matches “" + _term.Trim() + "”.";
        }
    }

    /// <summary>
    /// Resets every search field, so a reopened sheet shows no leftover term, results or failure.
    /// </summary>
    void Open()
    {
        _open = true;
        _focus = true;
        _term = string.Empty;
        _results = new List<FormPersonRow>();
        _searched = false;
        _failure = null;
    }

    void Close()
    {
        // Cancelling stops a pending search from setting results after the sheet is gone.
        _cts?.Cancel();
        _open = false;
    }

    Task KeyAsync(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            Close();
        }
        return Task.CompletedTask;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only on the render that follows Open, when the sheet and its input exist.
        if (!_focus || !_open)
        {
            return;
        }
        _focus = false;
        try
        {
            // A failed focus leaves the sheet usable. Only JS interop errors and invalid-operation
            // errors are swallowed here.
            await _search.FocusAsync();
        }
        catch (Exception ex) when (ex is JSException || ex is InvalidOperationException)
        {
        }
    }

    async Task SearchAsync(ChangeEventArgs e)
    {
        // A null event value is treated as an empty term.
        _term = e.Value?.ToString() ?? string.Empty;
        // Each keystroke cancels the search before it and gets a fresh token, so only the last
        // keystroke within 250 ms reaches the server.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _failure = null;
        _searched = false;
        // Under two trimmed characters the results are cleared with no server call, and Status
        // shows the prompt again.
        if (_term.Trim().Length < 2)
        {
            _results = new List<FormPersonRow>();
            return;
        }
        try
        {
            // Throws TaskCanceledException if another keystroke or Close cancels during the wait.
            // That exception is caught below and nothing changes.
            await Task.Delay(250, token);
            // Asks for at most 12 matches using the trimmed term. Positions are passed only when
            // searching people, and null in client mode.
            var found = await FormPersonRow.SearchAsync(Api, Clients, Levels, RecordId, FieldKey, _term.Trim(), 12,
                Clients ? null : Positions, AskOn);
            // The token is checked again after the search returns, so results from a term that has
            // since been replaced are thrown away.
            if (token.IsCancellationRequested)
            {
                return;
            }
            _results = found;
            _searched = true;
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception ex)
        {
            // A failure from a search that was already cancelled is ignored, so it cannot replace
            // the newer search's state.
            if (token.IsCancellationRequested)
            {
                return;
            }
            _results = new List<FormPersonRow>();
            _searched = true;
            _failure = "The search did not finish: " + ex.ToClause();
        }
    }

    async Task ChooseAsync(int id, string? name)
    {
        // The sheet is closed before Picked runs, and the parent then passes back the new Id and
        // Name to show the chosen face.
        _open = false;
        await Picked.InvokeAsync((id, name));
    }
}
