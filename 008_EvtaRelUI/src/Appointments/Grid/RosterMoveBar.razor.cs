/*
 * Shows a ribbon for the current move note and closes it on its own by raising OnDismiss after a
 * delay. A countdown starts only when a new note instance arrives, so re-renders with the same
 * note leave it running. Pointing at the ribbon or focusing inside it cancels the countdown, and
 * leaving starts a full one again. A Busy note shows only its text, with no buttons and no
 * countdown. The running countdown's CancellationTokenSource lives in _timer; Stop cancels and
 * disposes it, and Dispose calls Stop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>
/// The ribbon along the bottom of the calendar after a shift is moved, with an Undo
/// when the note carries a move to undo it by.
///
/// It leaves on its own, a little later when the move failed, and holds for as long as
/// it is pointed at or has the focus.
/// </summary>
public class RosterMoveBar : ComponentBase, IDisposable
{
    /// <summary>
    /// While this is null the ribbon renders nothing. Closing it only raises OnDismiss, so it
    /// disappears when the parent passes null here.
    /// </summary>
    [Parameter] public MoveNote? Note { get; set; }

    /// <summary>
    /// Receives the note's Undo request, read at click time.
    /// </summary>
    [Parameter] public EventCallback<RosterMoveRequest> OnUndo { get; set; }

    [Parameter] public EventCallback OnDismiss { get; set; }

    /// <summary>
    /// The note instance the current countdown was started for. It is compared by reference, not by
    /// record equality.
    /// </summary>
    private MoveNote? _timed;
    private CancellationTokenSource? _timer;
    /// <summary>
    /// True while the ribbon is pointed at or focused. Restart will not start a countdown while it
    /// is set.
    /// </summary>
    private bool _held;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        RosterMoveBar.MoveNote? note = this.Note;
        if (note is null)
        {
            return;
        }
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rgd-pick");
        __builder.AddAttribute(2, "role", "region");
        __builder.AddAttribute(3, "aria-label", "Moved shift");
        __builder.AddAttribute(4, "data-move", "1");
        __builder.AddAttribute(5, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(this.Hold)));
        __builder.AddAttribute(6, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(this.Release)));
        __builder.AddAttribute(7, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Action(this.Hold)));
        __builder.AddAttribute(8, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Action(this.Release)));
        __builder.OpenElement(9, "span");
        __builder.AddAttribute(10, "class", "rgd-pn");
        __builder.AddAttribute(11, "role", "status");
        // Only a failed note gets data-t "err". For any other note the null value leaves the
        // attribute off.
        __builder.AddAttribute(12, "data-t", note.Failed ? "err" : null);
        __builder.AddContent(13, note.Text);
        __builder.CloseElement();
        // Undo is offered only when the note carries a move to undo and is not busy.
        if (note.Undo != null && !note.Busy)
        {
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "button");
            __builder.AddAttribute(16, "class", "rgd-pb");
            __builder.AddAttribute(17, "data-t", "accent");
            __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<Task>(this.UndoAsync)));
            __builder.AddContent(19, "Undo");
            __builder.CloseElement();
        }
        if (!note.Busy)
        {
            __builder.OpenElement(20, "button");
            __builder.AddAttribute(21, "type", "button");
            __builder.AddAttribute(22, "class", "rgd-pb");
            __builder.AddAttribute(23, "aria-label", "Close");
            __builder.AddAttribute(24, "title", "Close");
            __builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, this.OnDismiss));
            __builder.AddMarkupContent(26, "✕");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // A fresh record with the same values is still a different reference, so it restarts the
        // countdown.
        if (object.ReferenceEquals((object?)this.Note, (object?)this._timed))
        {
            return;
        }
        this._timed = this.Note;
        this.Restart();
    }

    private void Hold()
    {
        this._held = true;
        this.Stop();
    }

    private void Release()
    {
        this._held = false;
        this.Restart();
    }

    private void Restart()
    {
        // Stopping first means at most one countdown is ever live.
        this.Stop();
        MoveNote? note = this.Note;
        if (note == null || note.Busy || this._held)
        {
            return;
        }
        CancellationTokenSource cancellationTokenSource = (this._timer = new CancellationTokenSource());
        // The delay is started and not awaited. It ends either by cancellation through this token
        // or by dismissing the ribbon.
        this.GoLaterAsync(note, cancellationTokenSource.Token);
    }

    private async Task GoLaterAsync(MoveNote n, CancellationToken token)
    {
        try
        {
            // That is 15 seconds, or 20 for a failed note. Cancelling throws
            // TaskCanceledException, which just ends the wait.
            await Task.Delay(TimeSpan.FromSeconds(n.Seconds), token);
        }
        catch (TaskCanceledException)
        {
            return;
        }
        // Dismisses only if Note is still the note this wait began with, so a countdown left over
        // from a replaced note cannot close the new one. InvokeAsync raises the callback on the
        // component's dispatcher.
        if (!token.IsCancellationRequested && object.ReferenceEquals((object?)this.Note, (object)n))
        {
            await this.InvokeAsync((Func<Task>)(() => this.OnDismiss.InvokeAsync()));
        }
    }

    private void Stop()
    {
        // When no countdown is running, both calls do nothing.
        this._timer?.Cancel();
        this._timer?.Dispose();
        this._timer = null;
    }

    private Task UndoAsync()
    {
        // Without an Undo request the click is a no-op.
        RosterMoveRequest? roster = this.Note?.Undo;
        if (roster == null)
        {
            return Task.CompletedTask;
        }
        return this.OnUndo.InvokeAsync(roster);
    }

    public void Dispose() => this.Stop();

    /// <summary>
    /// Text is the ribbon's line, Busy hides the buttons and the countdown, Failed marks it as an
    /// error and lengthens the delay, and Undo is the move that reverses it.
    /// </summary>
    public sealed record MoveNote(string Text, bool Busy = false, bool Failed = false, RosterMoveRequest? Undo = null)
    {
        /// <summary>A moment to read it in, a little longer when it is the bad news.</summary>
        public int Seconds => this.Failed ? 20 : 15;
    }
}
