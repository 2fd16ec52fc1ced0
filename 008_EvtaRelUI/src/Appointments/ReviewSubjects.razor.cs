/*
 * Renders a search box above a list of buttons for the team queue, staff and matching clients, and
 * reports each click to the parent through the three callbacks; which row is marked comes only
 * from the PersonId and ClientId parameters. Keystrokes go through TypedAsync, which waits 250 ms,
 * loads the full staff roster once, then asks the API for matching people and keeps only clients.
 * A sequence counter lets only the newest search write results, and a cancellation source lets a
 * later keystroke or disposal end a pending wait. After the first render a JS module is imported
 * and handed the list element, and DisposeAsync releases both JS handles.
 */
namespace EvtaRel.UI.Appointments;

using System.Threading;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

/// <summary>
/// The one way you move around the roster: staff first, clients behind a phrase you type. The Team
/// queue is the first line while nothing is typed.
/// </summary>
public class ReviewSubjects : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = null!;

    [Parameter]
    public string ListClass { get; set; } = "pl";

    [Parameter]
    public ApptReviewWorkersDto? Workers { get; set; }

    [Parameter]
    public int? PersonId { get; set; }

    [Parameter]
    public int? ClientId { get; set; }

    [Parameter]
    public EventCallback OnTeam { get; set; }

    [Parameter]
    public EventCallback<int> OnPerson { get; set; }

    [Parameter]
    public EventCallback<int> OnClient { get; set; }

    // The first row is the whole-queue view: nothing under it, and the queue still to check.
    private bool OnTeamQueue => !this.PersonId.HasValue && !this.ClientId.HasValue;

    /// <summary>
    /// Full roster fetched with a null argument on the first search after the box was emptied;
    /// reset to null when the box is cleared, so the next search fetches it again.
    /// </summary>
    private ApptReviewWorkersDto? _everyone;
    private string _q = "";
    /// <summary>
    /// Null means no search result is held (none finished, it failed, or the box was cleared); an
    /// empty list means a search found no clients, which is what lets "Nobody found" appear.
    /// </summary>
    private List<ApptPersonDto>? _clients;
    private string? _clientFailure;
    /// <summary>
    /// Bumped by each non-empty keystroke; a fetch whose captured number no longer matches has been
    /// overtaken and drops its result.
    /// </summary>
    private int _seq;
    private CancellationTokenSource? _wait;
    private ElementReference _list;
    private IJSObjectReference? _module;
    private IJSObjectReference? _walk;

    // Every typed word must be contained in the name, in any case.
    private IEnumerable<ApptReviewWorkerDto> StaffShown
    {
        get
        {
            // With no words, All is true for every worker, so the whole list shows. Example: "an
            // sm" keeps "Ann Smith", since both pieces are contained ignoring case.
            var words = this._q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // With no words the Workers parameter is used even if the full roster is loaded; with
            // words the full roster is preferred, falling back to Workers while it is null or
            // failed.
            var staff = (words.Length == 0 ? this.Workers : this._everyone ?? this.Workers)?.Workers ?? [];
            return staff.Where(w => words.All(t => w.Name.Contains(t, StringComparison.OrdinalIgnoreCase)));
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", "rsh-pq");
        builder.AddAttribute(2, "type", "search");
        builder.AddAttribute(3, "value", this._q);
        builder.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, this.TypedAsync));
        builder.AddAttribute(5, "placeholder", "Find staff or a client");
        builder.AddAttribute(6, "aria-label", "Find staff or a client");
        builder.AddAttribute(7, "autocomplete", "off");
        builder.AddAttribute(8, "spellcheck", "false");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", this.ListClass);
        builder.AddAttribute(12, "role", "group");
        builder.AddAttribute(13, "aria-label", "Staff and clients you review");
        // Captured here so OnAfterRenderAsync can pass the element to the JS "walkList" call.
        builder.AddElementReferenceCapture(14, value => this._list = value);

        // Whitespace-only text counts as not typing, matching the trim in TypedAsync, so the team
        // row stays and no client section appears.
        var typing = this._q.Trim().Length > 0;
        if (!typing)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "data-on", RosterMarks.On(this.OnTeamQueue));
            builder.AddAttribute(18, "aria-current", this.OnTeamQueue ? "true" : null);
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.TeamAsync));
            builder.AddMarkupContent(20, "<b>Everyone in your teams</b>");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "k");
            // Sums over the Workers parameter, not the full roster, and shows 0 when the parameter
            // is null.
            var toCheck = this.Workers is null ? 0 : this.Workers.Workers.Sum(w => w.ToCheck);
            builder.AddContent(23, toCheck);
            builder.AddContent(24, " to check");
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (var w in this.StaffShown)
        {
            // A staff row is marked only while no client is selected, so choosing a client unmarks
            // every staff row.
            var on = !this.ClientId.HasValue && this.PersonId == w.Id;
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "data-on", RosterMarks.On(on));
            builder.AddAttribute(28, "aria-current", on ? "true" : null);
            // The lambda captures this iteration's worker, so each row reports its own id.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.OnPerson.InvokeAsync(w.Id)));
            builder.OpenElement(30, "b");
            builder.AddContent(31, w.Name);
            builder.CloseElement();
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "k");
            builder.AddContent(34, ShellPeople.ReviewWorkerLine(w.ToCheck, w.LeftOn));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (typing)
        {
            // A failure message takes precedence; TypedAsync clears the client list whenever it
            // records one.
            if (this._clientFailure is { } failure)
            {
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "k rsh-ph");
                builder.AddAttribute(37, "role", "status");
                builder.AddContent(38, "Clients did not load. ");
                builder.AddContent(39, failure);
                builder.CloseElement();
            }
            else if (this._clients is { Count: > 0 } clients)
            {
                builder.AddMarkupContent(40, "<span class=\"k rsh-ph\" aria-hidden=\"true\">Clients</span>");
                foreach (var c in clients)
                {
                    var on = this.ClientId == c.Id;
                    builder.OpenElement(41, "button");
                    builder.AddAttribute(42, "type", "button");
                    builder.AddAttribute(43, "data-on", RosterMarks.On(on));
                    builder.AddAttribute(44, "aria-current", on ? "true" : null);
                    builder.AddAttribute(45, "aria-label", c.Name + ", client");
                    builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.OnClient.InvokeAsync(c.Id)));
                    builder.OpenElement(47, "b");
                    builder.AddContent(48, c.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(49, "<span class=\"k\">Client</span>");
                    builder.CloseElement();
                }
            }
            else if (this._clients != null && !this.StaffShown.Any())
            {
                builder.AddMarkupContent(50, "<span class=\"k rsh-ph\" role=\"status\">Nobody found</span>");
            }
        }

        builder.CloseElement();
    }

    private async Task TypedAsync(ChangeEventArgs e)
    {
        // The raw text, spaces included, is kept for the input's value; searching uses the trimmed
        // copy below.
        this._q = e.Value?.ToString() ?? "";
        // Cancelling ends the previous keystroke's wait, so only the last keystroke within 250 ms
        // goes on to call the API.
        this._wait?.Cancel();

        var q = this._q.Trim();
        if (q.Length == 0)
        {
            // Clearing drops results, error and roster together, so the team row returns with no
            // stale client section.
            this._clients = null;
            this._clientFailure = null;
            this._everyone = null;
            return;
        }

        var cts = this._wait = new CancellationTokenSource();
        var seq = ++this._seq;
        try
        {
            await Task.Delay(250, cts.Token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        // A roster failure is swallowed: the field stays null, staff filtering falls back to
        // Workers, and the next search tries again.
        if (this._everyone is null)
        {
            try
            {
                var everyone = await this.Api.GetReviewWorkersAsync(null);
                if (seq != this._seq)
                {
                    return;
                }

                this._everyone = everyone;
            }
            catch (Exception)
            {
            }
        }

        try
        {
            // Both kinds are requested but only clients are kept; staff matches come from
            // StaffShown instead.
            var found = await this.Api.FindApptPeopleAsync(q, ApptPeopleKind.Both);
            if (seq != this._seq)
            {
                return;
            }

            this._clients = [.. found.Where(p => p.IsClient)];
            this._clientFailure = null;
        }
        catch (Exception ex)
        {
            // A stale failure is dropped too, so an older error cannot overwrite a newer result.
            if (seq != this._seq)
            {
                return;
            }

            var message = ex.ToUserMessage();
            // Clearing the list here keeps the failure branch the only one that renders.
            this._clients = null;
            this._clientFailure = message;
        }
    }

    private async Task TeamAsync()
    {
        // The JS call runs only when leaving a person or client view; on the queue itself just the
        // callback fires. The module is imported for a single call and released at once.
        if (!this.OnTeamQueue)
        {
            try
            {
                var timeline = await this.Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-timeline.js");
                try
                {
                    await timeline.InvokeVoidAsync("armFocus");
                }
                finally
                {
                    if (timeline != null)
                    {
                        await timeline.DisposeAsync();
                    }
                }
            }
            catch (JSException)
            {
            }
            catch (JSDisconnectedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        // Reached even when the JS import or call failed, since those errors are caught above.
        await this.OnTeam.InvokeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module and list handle are set up once; later renders reuse them.
        if (!firstRender)
        {
            return;
        }

        try
        {
            this._module = await this.Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-shell.js");
            // The returned handle is kept until DisposeAsync, which tells it to "dispose" before
            // releasing it.
            this._walk = await this._module.InvokeAsync<IJSObjectReference>("walkList", this._list, "button");
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Ends a pending 250 ms wait, so a keystroke made just before disposal returns instead of
        // calling the API.
        this._wait?.Cancel();
        try
        {
            // Both handles are null if the first-render setup never completed, in which case
            // nothing is released; JS errors during teardown are ignored.
            if (this._walk != null)
            {
                await this._walk.InvokeVoidAsync("dispose");
                await this._walk.DisposeAsync();
            }

            if (this._module != null)
            {
                await this._module.DisposeAsync();
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
