/*
 * Reads one leave-in-advance record through the API and shows its standing, its summary and at
 * most one action: opening the Leave form it went into, or putting it in. OnParametersSetAsync
 * reads again only when the record id, the start date or the After reference changes. It also
 * registers once with a cascading FreshnessTracker so that refreshes from outside read too.
 * PutInAsync asks the server to put the days into the Leave form and hands the started id to
 * OnOpen. While that call runs, _busy disables the put-in button and makes a refresh skip its
 * read, and Dispose releases the freshness registration.
 */
using System;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Where a leave-in-advance request stands: being asked, waiting, approved, used, lapsed, declined, or withdrawn. Once the
/// request allows it, its days can be put into the person's own Leave form from here, and that form can then be opened.
/// </summary>
public class FormLeaveAdvancePart : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The request being followed.</summary>
    [Parameter, EditorRequired]
    public int RecordId { get; set; }

    /// <summary>The day of leave it was asked for.</summary>
    [Parameter]
    public DateTime? Start { get; set; }

    /// <summary>Lead to the form it was put into.</summary>
    [Parameter]
    public EventCallback<int> OnOpen { get; set; }

    /// <summary>
    /// When this is given a new value, the request is read again, so what this says is what the record now holds.
    /// </summary>
    [Parameter]
    public object? After { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The last After seen, compared by reference and not by value.
    /// </summary>
    private object? _after;
    /// <summary>
    /// Key of the last read; it is null until the first read, so the first parameter set always
    /// reads.
    /// </summary>
    private (int RecordId, DateTime? Start)? _read;
    private FreshnessSource? _freshnessSource;

    private LeaveAdvanceDto? _dto;
    private string? _failure;
    private bool _busy;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-lv");
        __builder.AddAttribute(2, "aria-live", "polite");
        // A failed read keeps the record from before, so the message can show above an older
        // record.
        if (_failure is not null)
        {
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "fm-lv-bad");
            __builder.AddAttribute(5, "role", "alert");
            __builder.AddContent(6, _failure);
            __builder.CloseElement();
        }

        if (_dto is null)
        {
            if (_failure is null)
            {
                __builder.AddMarkupContent(7, "<span class=\"fm-k\" role=\"status\">Reading your leave…</span>");
            }
        }
        else
        {
            if (_dto.ToUseWords is { } sum)
            {
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "fm-lv-sum");
                __builder.AddContent(10, sum);
                __builder.CloseElement();
            }

            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "fm-lv-call");
            __builder.AddAttribute(13, "role", "note");
            // ToneOf gives null for Withdrawn or any unknown standing, which leaves data-tone off.
            __builder.AddAttribute(14, "data-tone", ToneOf(_dto.Standing));
            __builder.OpenElement(15, "b");
            __builder.AddContent(16, HeadOf(_dto.Standing));
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n            ");
            __builder.OpenElement(18, "span");
            __builder.AddContent(19, _dto.Words);
            __builder.CloseElement();
            __builder.CloseElement();

            // An existing Leave form wins over the put-in offer, so only one action shows.
            if (_dto.LeaveFormId is { } leaveId)
            {
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "fm-lv-acts");
                __builder.OpenElement(22, "button");
                __builder.AddAttribute(23, "type", "button");
                __builder.AddAttribute(24, "class", "fm-lnk");
                __builder.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnOpen.InvokeAsync(leaveId)));
                __builder.AddContent(26, "Open ");
                __builder.AddContent(27, _dto.LeaveFormReference ?? "the Leave form");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (_dto.CanPutInLeaveForm)
            {
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "fm-lv-acts");
                __builder.OpenElement(30, "button");
                __builder.AddAttribute(31, "type", "button");
                __builder.AddAttribute(32, "class", "fm-btn");
                __builder.AddAttribute(33, "disabled", _busy);
                __builder.AddAttribute(34, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PutInAsync));
                __builder.AddContent(35, "Put in the leave form");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registers only while no source is held, so it happens once; if Freshness is null at
        // first, a later parameter set can still register. A refresh is skipped while a put-in
        // runs, and InvokeAsync moves the re-render onto the component's dispatcher.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            if (_busy) return;
            await ReadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // A new value in After means the record may have changed and is read again. The same value, or none, is not.
        bool moved = After is not null && !ReferenceEquals(After, _after);
        // Kept even when null. For After going A, then null, then A again: the null step does not
        // read, and the return to A does, since A differs from the null held.
        _after = After;
        int recordId = RecordId;
        // Only the date is compared, so a start of 09:00 and one of 17:00 on the same day do not
        // read again, though ReadAsync passes Start with its time.
        DateTime? start = Start?.Date;
        if (_read is ({ } last, var lastStart) && last == recordId && lastStart == start && !moved)
        {
            return;
        }

        // The key is stored before reading, so a failed read is not tried again until a key
        // changes, After moves or a refresh comes.
        _read = (recordId, start);
        await ReadAsync();
    }

    private async Task ReadAsync()
    {
        try
        {
            _dto = await Api.GetLeaveAdvanceAsync(RecordId, Start);
            _failure = _dto is null ? "This form's leave could not be read." : null;
            // Freshness is told of a load only when a record came back.
            if (_dto is not null) _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            _failure = "Your leave could not be read: " + ex.ToClause();
        }
    }

    private async Task PutInAsync()
    {
        _busy = true;
        _failure = null;

        try
        {
            // Nothing is read again here; the shown standing changes only on the next After, key
            // change or refresh.
            LeaveAdvanceResultDto result = await Api.PutInLeaveFormFromAdvanceAsync(RecordId);
            if (result.Problem is { } problem) _failure = problem;
            if (result.StartedId is { } started) await OnOpen.InvokeAsync(started);
        }
        catch (Exception ex)
        {
            // ApiException messages are shown as they are; anything else gets a fixed message.
            _failure = ex is ApiException ? ex.Message : "The server did not answer. Nothing was changed.";
        }
        finally
        {
            // Cleared in finally so the button comes back, and refreshes read again, even after an
            // exception.
            _busy = false;
        }
    }

    /// <summary>The leading words for a standing.</summary>
    internal static string HeadOf(string standing) => standing switch
    {
        "Asking" => "Ask before the Leave form",
        "Waiting" => "Waiting to be approved",
        "Approved" => "Approved",
        "Used" => "Approved and used",
        "Lapsed" => "Lapsed",
        "Declined" => "Declined",
        _ => "Withdrawn",
    };

    /// <summary>The tone a standing is shown in. Standings without a tone carry none.</summary>
    internal static string? ToneOf(string standing) => standing switch
    {
        "Approved" or "Used" => "ok",
        "Lapsed" or "Declined" => "bad",
        "Asking" or "Waiting" => "info",
        _ => null,
    };
}
