/*
 * Lets a form pick one active staff member. While the Id parameter has a value and the user is not
 * editing, it shows the chosen Name with Change and Clear buttons; otherwise it shows a search box
 * whose input drives SearchAsync. Each keystroke cancels the previous search's token, waits 250ms,
 * then asks the API for up to eight active staff matching the trimmed term. Results, failure text
 * and a searched flag sit in fields that the next render reads. Choosing or clearing reports
 * through Picked, and the locked view returns only once the parent passes an Id back in.
 */
using System.Threading;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// Picks one staff member by name for a visitor form. Active staff are searched once at least two
/// characters are typed, after a ~250ms pause, and a newer search cancels an older one so a slower
/// earlier answer cannot overwrite a newer one. A search that fails says so rather than reading as
/// "nobody matches".
/// </summary>
public class VisitorStaffPick : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Whether this has a value, not what the value is, decides between the locked chosen view and
    /// the search box.
    /// </summary>
    [Parameter] public int? Id { get; set; }
    /// <summary>
    /// Shown only in the locked view; a null falls back to the word Chosen.
    /// </summary>
    [Parameter] public string Name { get; set; } = null!;
    [Parameter] public string Label { get; set; } = "Staff member";
    /// <summary>
    /// Drawn as an extra hint below the field only when it is non-empty.
    /// </summary>
    [Parameter] public string Hint { get; set; } = null!;

    /// <summary>The chosen id and name, or null when cleared - both committed together.</summary>
    [Parameter] public EventCallback<(int? Id, string Name)> Picked { get; set; }

    /// <summary>
    /// The eight-character prefix plus the first eight hex digits of a fresh GUID, so each instance
    /// on a page gets its own id for the aria-labelledby links from the label to the input and the
    /// list.
    /// </summary>
    private readonly string _labelId = $"vi-pick-{Guid.NewGuid():N}"[..16];

    /// <summary>
    /// Set by the Change button so the search box shows even though Id still has a value; choosing
    /// or clearing resets it.
    /// </summary>
    private bool _editing;
    private string _term = "";

    /// <summary>
    /// Message of the last failed search; when it is set, it replaces the no-match text.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// True only after a search has finished, so the no-match hint does not appear while a search
    /// is still waiting or running.
    /// </summary>
    private bool _searched;
    /// <summary>
    /// Owned by the latest search; cancelling it tells any earlier SearchAsync to drop its result.
    /// </summary>
    private CancellationTokenSource? _cts;
    private List<UserListDto> _results = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dfield");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "dlab");
        builder.AddAttribute(4, "id", _labelId);
        builder.OpenElement(5, "span");
        builder.AddContent(6, Label);
        builder.CloseElement();
        builder.AddMarkupContent(7, "<span>Optional</span>");
        builder.CloseElement();

        if (Id.HasValue && !_editing)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "vi-picked");

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "dlocked");
            builder.AddContent(12, Name ?? "Chosen");
            builder.CloseElement();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "pctl");
            builder.AddAttribute(16, "aria-label", "Change " + Label.ToLowerInvariant());
            // Only flips the flag; the event callback re-renders the component, which then takes
            // the search branch.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editing = true));
            builder.AddContent(18, "Change");
            builder.CloseElement();

            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "pctl");
            builder.AddAttribute(22, "aria-label", "Clear " + Label.ToLowerInvariant());
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
            builder.AddContent(24, "Clear");
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "dsug");

            builder.OpenElement(27, "input");
            builder.AddAttribute(28, "type", "search");
            builder.AddAttribute(29, "placeholder", "Search staff by name");
            builder.AddAttribute(30, "aria-labelledby", _labelId);
            builder.AddAttribute(31, "autocomplete", "off");
            // The value is written from _term and read back only through oninput, so clearing
            // _term in ChooseAsync empties the box.
            builder.AddAttribute(32, "value", _term);
            builder.AddAttribute(33, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SearchAsync));
            builder.CloseElement();

            if (_results.Count > 0)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "dsug-list");
                builder.AddAttribute(36, "role", "listbox");
                builder.AddAttribute(37, "aria-labelledby", _labelId);
                foreach (var person in _results)
                {
                    builder.OpenElement(38, "button");
                    builder.AddAttribute(39, "type", "button");
                    builder.AddAttribute(40, "role", "option");
                    builder.AddAttribute(41, "aria-selected", "false");
                    builder.AddAttribute(42, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(person.Id, person.FullName)));
                    builder.AddContent(43, person.FullName);
                    builder.OpenElement(44, "span");
                    builder.AddAttribute(45, "class", "dsug-meta");
                    builder.AddContent(46, person.RoleName);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();

            // The no-match hint needs a finished search and a term still at least two characters
            // long, so a one-character term shows nothing.
            if (_failure is not null || (_searched && _results.Count == 0 && _term.Trim().Length >= 2))
            {
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "dhint");
                builder.AddAttribute(49, "role", "status");
                builder.AddContent(50, _failure ?? "Nobody on staff matches “" + _term.Trim() + "”.");
                builder.CloseElement();
            }
        }

        if (!string.IsNullOrEmpty(Hint))
        {
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "dhint");
            builder.AddContent(53, Hint);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task SearchAsync(ChangeEventArgs e)
    {
        _term = e.Value?.ToString() ?? "";
        // Cancelling before replacing the source makes an earlier SearchAsync still in its delay
        // throw, or lets it see its token cancelled after the API returns.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _failure = null;
        _searched = false;

        // Trimmed length decides: typing " a " trims to "a", length 1, so the list is cleared and
        // no request is made.
        if (_term.Trim().Length < 2)
        {
            _results = [];
            return;
        }

        try
        {
            // A live picker would otherwise fire on every keystroke; wait out the burst first.
            await Task.Delay(250, token);

            // The token is not passed to this call, so a request already sent runs to the end and
            // the check below discards its answer.
            var page = await Api.GetUsersAsync(
                userTypes: [UserType.Staff],
                isActive: true,
                search: _term.Trim(),
                pageSize: 8);

            // For example, typing "jo" then "jon" 300ms later: the "jo" request is already out,
            // its token is now cancelled, so its page is dropped here and only "jon" fills the
            // list.
            if (token.IsCancellationRequested) return;
            _results = page.Items.ToList();
            _searched = true;
        }
        catch (TaskCanceledException) { }
        catch (Exception ex)
        {
            // A search that failed must not read as "no staff anywhere", so the failure is named
            // rather than swallowed; a typed name still leaves the form usable.
            if (token.IsCancellationRequested) return;
            // Clearing the list and marking the search done keeps the hint branch true in the
            // render, and _failure then supplies its text.
            _results = [];
            _searched = true;
            _failure = $"The search did not finish: {ex.ToClause()}";
        }
    }

    /// <summary>
    /// Empties the term and list before reporting, so the box starts blank if the user edits again;
    /// the picked name shows once the parent feeds Id and Name back.
    /// </summary>
    private async Task ChooseAsync(int id, string name)
    {
        _editing = false;
        _term = "";
        _results = [];
        await Picked.InvokeAsync((id, name));
    }

    /// <summary>
    /// Reports a null id and name together; _term and _results are left as they were, so they
    /// reappear if the parent drops Id and the search box returns.
    /// </summary>
    private Task ClearAsync()
    {
        _editing = false;
        return Picked.InvokeAsync((null, null));
    }
}
