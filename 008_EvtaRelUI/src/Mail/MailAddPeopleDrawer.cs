/*
 * Shows a drawer where the user picks more people for a mail thread and sends them to the API in
 * one request. The picker child reports each new selection through Choose, and the drawer's save
 * button runs ConfirmAsync, which hands the updated thread to OnDone on success. The fields _busy,
 * _chosen and _failure are shared by both handlers and the render. They set the save label,
 * whether saving is allowed, the busy state and the failure text. Below the picker, a note from
 * MailWords.AddMeans appears when it returns any lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Adding more people to a thread, in a drawer, with a note beneath the list on what adding
/// them means for what was already sent.
/// </summary>
/// <remarks>
/// The picking itself is <c>MailPeoplePick</c>; nothing here duplicates its search.
/// </remarks>
public class MailAddPeopleDrawer : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The thread being changed.
    /// </summary>
    [Parameter, EditorRequired] public MailThreadDto Thread { get; set; } = new();

    /// <summary>Raised when the drawer closes.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Handed back with the updated thread after a successful add.
    /// </summary>
    [Parameter] public EventCallback<MailThreadDto> OnDone { get; set; }

    /// <summary>
    /// Passed straight to the drawer.
    /// </summary>
    [Parameter] public bool Windowed { get; set; }

    private bool _busy;
    private List<MailPersonPickDto> _chosen = new();
    private string? _failure;

    /// <summary>
    /// Replaces the whole selection with the list the picker sends back. It also clears any earlier
    /// failure, so an old error does not stay on screen after the choice changes.
    /// </summary>
    private void Choose(List<MailPersonPickDto> chosen)
    {
        _chosen = chosen;
        _failure = null;
    }

    private async Task ConfirmAsync()
    {
        // Returns at once while a send is still running, so a second click cannot send the same
        // people twice. It also returns when nobody is chosen, matching CanSave below.
        if (_busy || _chosen.Count == 0) return;
        // Clears the failure before the call, so a message from an earlier attempt does not show
        // beside this one.
        _busy = true; _failure = null;
        try
        {
            var updated = await Api.AddMailPeopleAsync(Thread.Id,
                new MailAddPeopleRequest { UserIds = _chosen.Select(p => p.UserId).ToList() });
            if (updated is null)
            {
                // Returned null rather than thrown: the thread is no longer on this person's list.
                _failure = "This thread is not on your list any more.";
                return;
            }
            // Reached only when the API returned a thread. The finally block resets _busy on every
            // path, including the null return and any exception.
            await OnDone.InvokeAsync(updated);
        }
        catch (Exception e)
        {
            // The wording depends on e.MayHaveLanded(). When it is true, the user is told to check
            // the thread before retrying. Otherwise the text starts with "Nobody was added." and
            // adds e.ToClause().
            _failure = e.MayHaveLanded()
                ? "The answer did not come back, so they may have been added. Close this and look at the thread before trying again."
                : "Nobody was added. " + e.ToClause();
        }
        finally { _busy = false; }
    }

    private Task CloseAsync() => OnClose.InvokeAsync();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<EvtaRel.UI.Components.DsDrawer>(0);
        // Open is always true. Whether the drawer shows depends on the parent rendering this
        // component, and closing only raises OnClose.
        __builder.AddComponentParameter(1, "Open", (object?)(bool)(true));
        __builder.AddComponentParameter(2, "OnClose", (object?)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, CloseAsync));
        __builder.AddComponentParameter(3, "Kicker", (object?)(Thread.Subject));
        __builder.AddComponentParameter(4, "Title", (object?)("Add people"));
        __builder.AddComponentParameter(5, "Windowed", (object?)(Windowed));
        __builder.AddComponentParameter(6, "SaveLabel", (object?)(MailWords.AddButton(_chosen.Select(p => p.Name).ToList())));
        __builder.AddComponentParameter(7, "OnSave", (object?)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ConfirmAsync));
        // Uses the same rule as the guard in ConfirmAsync, so the button is disabled exactly when
        // a click would do nothing.
        __builder.AddComponentParameter(8, "CanSave", (object?)(_chosen.Count > 0));
        __builder.AddComponentParameter(9, "Busy", (object?)(_busy));
        __builder.AddComponentParameter(10, "CancelLabel", (object?)("Cancel"));
        __builder.AddComponentParameter(11, "Failure", (object?)(_failure));
        __builder.AddAttribute(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(13, "div");
            __builder2.AddAttribute(14, "class", "dfield");
            __builder2.OpenComponent<global::EvtaRel.UI.Mail.MailPeoplePick>(15);
            __builder2.AddComponentParameter(16, "Chosen", (object?)(_chosen));
            // Together with Chosen above, this forms a two-way binding. The picker reads _chosen,
            // and Choose stores what it sends back.
            __builder2.AddComponentParameter(17, "ChosenChanged", (object?)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Collections.Generic.List<global::Raldalio.Application.DTOs.Mail.MailPersonPickDto>>(this, Choose));
            __builder2.AddComponentParameter(18, "ThreadId", (object?)(Thread.Id));
            __builder2.AddComponentParameter(19, "OnThread", (object?)(Thread.People.Count));
            __builder2.AddComponentParameter(20, "Tall", (object?)(true));
            __builder2.AddComponentParameter(21, "Placeholder", (object?)("Search the staff you can write to"));
            __builder2.AddComponentParameter(22, "Label", (object?)("People you can add"));
            __builder2.AddComponentParameter(23, "NobodyNote", (object?)("Everyone you can write to is already on this thread."));
            __builder2.CloseComponent();
            // The hint appears only when the thread has a client name, which the pattern binds to
            // about.
            if (Thread.ClientName is { } about)
            {
                __builder2.OpenElement(24, "span");
                __builder2.AddAttribute(25, "class", "dhint");
                __builder2.AddContent(26, MailWords.OnlyOpenersAdded(about));
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            // Rebuilt on every render using the current time from NzClock.Now. The note therefore
            // follows each change of selection.
            var means = MailWords.AddMeans(_chosen.Select(p => p.FirstName).ToList(),
                Thread.SentMessages, Thread.SentFiles, Thread.FirstSentAt, Raldalio.Core.Time.NzClock.Now);
            // A null or empty result draws nothing.
            if (means is { Count: > 0 })
            {
                __builder2.OpenElement(27, "div");
                __builder2.AddAttribute(28, "class", "ml-note");
                __builder2.AddAttribute(29, "role", "status");
                __builder2.OpenElement(30, "b");
                // The first line is drawn in bold and the rest as plain spans. For example, three
                // lines give one bold element followed by two spans.
                __builder2.AddContent(31, means[0]);
                __builder2.CloseElement();
                foreach (var line in means.Skip(1))
                {
                    __builder2.OpenElement(32, "span");
                    __builder2.AddContent(33, line);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }
        }
        ));
        __builder.CloseComponent();
    }
}
