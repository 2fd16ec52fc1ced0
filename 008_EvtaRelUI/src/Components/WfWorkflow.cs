using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using Raldalio.Client;
using Raldalio.Client.Teams;

namespace EvtaRel.UI.Components;

/// <summary>
/// A staged piece of work — a wizard — for work that earns several screens. It pages through a
/// body per step, with Back and Next at the foot, and asks before closing when work could be lost.
/// </summary>
public abstract class WfWorkflow
{
    /// <summary>
    /// Which body the step-router shows, 1-based. Starts on the first step.
    /// </summary>
    public int Step { get; protected set; } = 1;

    /// <summary>
    /// Whether the modal is in the tree. The flow flips this to close, and the caller learns
    /// of it through <see cref="Closed"/>. A new instance opens it again.
    /// </summary>
    public bool IsOpen { get; private set; } = true;

    /// <summary>The uppercase eyebrow over the title.</summary>
    public abstract string Eyebrow { get; }

    /// <summary>The heading — what is being assembled.</summary>
    public abstract string Title { get; }

    /// <summary>
    /// The heading's right-hand annotation — the running progress, "Step 2 of 3". Computed, so
    /// the step router can move on without anyone remembering to refresh a second field; null on
    /// a flow that is a single page.
    /// </summary>
    public virtual string? Progress => TotalSteps > 1 ? $"Step {Step} of {TotalSteps}" : null;

    /// <summary>The numbered steps, in order.</summary>
    public abstract IReadOnlyList<string> StepNames { get; }

    /// <summary>The trailing detail rendered once for the whole flow. Null hides it.</summary>
    public abstract string? Rule { get; }

    /// <summary>How many steps there are.</summary>
    public int TotalSteps => StepNames.Count;

    /// <summary>Whether the body earns a step rail — more than one step to be on.</summary>
    public bool ShowRail => TotalSteps > 1;

    /// <summary>The last step's button. Earlier steps say Next.</summary>
    public abstract string FinishLabel { get; }

    /// <summary>The button beside it — "Next" everywhere but the last step, then the flow's own verb.</summary>
    public virtual string NextLabel => Step == TotalSteps ? FinishLabel : "Next";

    /// <summary>Whether the last step's button should carry the danger look.</summary>
    public virtual bool IsDanger => false;

    /// <summary>Whether the flow fills the modal it opens in.</summary>
    public virtual bool Fill => false;

    /// <summary>Whether the host opens the wide modal.</summary>
    public virtual bool Wide => true;

    /// <summary>Whether the host opens the broad modal.</summary>
    public virtual bool Broad => false;

    /// <summary>Whether the current step lets the user go on.</summary>
    public abstract bool CanNext { get; }

    /// <summary>Whether the run could be lost — the user is asked before the modal closes behind it.</summary>
    public abstract bool IsDirty { get; }

    /// <summary>The sentence in that question — the run's own stakes.</summary>
    public abstract string DiscardLine { get; }

    /// <summary>Commits the run on the last step.</summary>
    protected abstract Task FinishAsync();

    /// <summary>
    /// Whether the run is busy; the footer's buttons stay and are disabled meanwhile.
    /// </summary>
    public bool IsBusy { get; protected set; }

    /// <summary>The save pill the last step's commit reports to; null runs the commit plainly.</summary>
    public SaveStatusState? SaveStatus { get; set; }

    /// <summary>True only while the ✓Saved tick renders.</summary>
    public bool IsSavedTick { get; private set; }

    /// <summary>What the pill is titled — the flow's <see cref="Title"/>.</summary>
    public virtual string SaveStatusTitle => Title;

    /// <summary>What happened last time and why it stopped — the flow's alert. Null hides it.</summary>
    public string? Failure { get; protected set; }

    /// <summary>
    /// Why the last step refused to pass. A refusal is about the step the user is still on, so
    /// their pick is never lost from view; a <see cref="Failure"/> is about a save that went wrong.
    /// </summary>
    public string? Notice { get; protected set; }

    /// <summary>The right-hand grey note at the top of the modal.</summary>
    public string? Subtitle { get; protected set; }

    /// <summary>True while the user is being asked whether to discard the run.</summary>
    public bool IsConfirming { get; private set; }

    /// <summary>Whether the flow has moved itself into a window of its own; <c>Body</c> reads this.</summary>
    public bool IsWindowed { get; private set; }

    /// <summary>
    /// Moves the flow out of the modal and into a window of its own. The modal's close handler
    /// runs once and is dropped, while <c>Saved</c> stays subscribed. Returns false when popping
    /// out is not sensible right now — mid-save, or with the leave-dialog up.
    /// </summary>
    public bool PopOut()
    {
        // Refuses a second pop-out, a closed flow, a running commit and an open discard question,
        // so none of these is lifted out of the modal half-done.
        if (IsWindowed || !IsOpen || IsBusy || IsConfirming)
        {
            return false;
        }
        // Both handlers are captured before the events are cleared, because the modal's close
        // handler must still run once to take the modal down.
        Action<int?>? saved = Saved;
        Action? closed = Closed;
        // The modal's repaint and close subscribers are dropped before closed runs, so neither
        // reaches the modal again after this point.
        Changed = null;
        Closed = null;
        // Set before the close handler runs, so whatever that handler renders already sees the
        // flow as windowed.
        IsWindowed = true;
        closed?.Invoke();
        // Saved is put back after the close handler, so the caller that opened the flow still
        // hears about writes made in the window.
        Saved = saved;
        return true;
    }

    /// <summary>Raised whenever the flow's state changes and the host should repaint.</summary>
    public event Action? Changed;

    /// <summary>Raises <see cref="Changed"/>.</summary>
    protected void Notify()
    {
        Changed?.Invoke();
    }

    /// <summary>Raised once a run has written something — the caller reloads its list. Carries the record it wrote, or null.</summary>
    public event Action<int?>? Saved;

    /// <summary>Raised once the modal is gone, whether by commit or discard.</summary>
    public event Action? Closed;

    /// <summary>
    /// Advances one step, committing when the step being left is the last. A step may hold the
    /// advance through <see cref="LeavingStepAsync"/>.
    /// </summary>
    public async Task NextAsync()
    {
        if (!CanNext || IsBusy)
        {
            return;
        }
        // A failure from an earlier attempt is cleared before each advance, so a stale alert never
        // sits over a fresh try.
        Failure = null;
        if (Step < TotalSteps)
        {
            // A held step does not move and does not repaint here; the step is expected to report
            // why through Notice.
            if (!await LeavingStepAsync())
            {
                return;
            }
            Step++;
            OnStepEntered();
            Notify();
            return;
        }
        // Reached only on the last step, so the commit runs in place of an advance.
        await FinishUnderStatusAsync();
    }

    private async Task FinishUnderStatusAsync()
    {
        // A flow built without a pill keeps the plain run.
        if (SaveStatus is not { } obs)
        {
            // Without a pill, a Done called during the commit closes the modal straight away,
            // because _finishing is never set on this path.
            await FinishAsync();
            return;
        }
        using SaveStatusHandle status = obs.Begin(SaveStatusTitle);
        // While the commit runs, Done defers its close to the tick below.
        _finishing = true;
        _donePending = false;
        try
        {
            await FinishAsync();
        }
        finally
        {
            // Cleared in finally, so a commit that throws does not leave later Done calls deferred
            // forever.
            _finishing = false;
        }
        if (_donePending)
        {
            _donePending = false;
            // The flow stays busy while the tick shows, so Back, Next and close are all refused
            // until it has finished.
            IsBusy = true;
            IsSavedTick = true;
            Notify();
            try
            {
                await status.SucceededAsync();
            }
            finally
            {
                IsBusy = false;
                IsSavedTick = false;
            }
            // The close runs only after the tick, using the record Done stored.
            Close(_doneRecord, saved: true);
        }
        else if ((Failure ?? Notice) is { Length: > 0 } why)
        {
            // Failure wins over Notice. A commit that neither called Done nor set either message
            // leaves the pill untouched, apart from disposing its handle.
            await status.FailedAsync(why);
        }
    }

    /// <summary>Runs before the step counter moves forward. False holds the step and should say why through <see cref="Notice"/>.</summary>
    protected virtual Task<bool> LeavingStepAsync() => Task.FromResult(true);

    /// <summary>Steps back; a no-op on the first step or while busy.</summary>
    public void Back()
    {
        if (Step <= 1 || IsBusy)
        {
            return;
        }
        // OnStepEntered runs after the counter moves, so it rebuilds for the step now current.
        Step--;
        OnStepEntered();
        Notify();
    }

    /// <summary>
    /// Returns to a step already passed. A no-op on a step not yet reached, the current step,
    /// a step below one, or while <see cref="IsBusy"/>.
    /// </summary>
    public void GoTo(int step)
    {
        // Only earlier steps can be reached, so the step rail can never skip past a step whose
        // CanNext was never checked.
        if (step >= Step || step < 1 || IsBusy)
        {
            return;
        }
        Step = step;
        OnStepEntered();
        Notify();
    }

    /// <summary>A step just became current — rebuild anything it owns that the steps before it determined.</summary>
    protected virtual void OnStepEntered()
    {
    }

    /// <summary>Reports a write without closing, carrying the record it wrote.</summary>
    protected void Wrote(int? recordId) => Saved?.Invoke(recordId);

    /// <summary>A save finished and the flow has nothing left — the modal closes and <see cref="Closed"/> carries the host back.</summary>
    protected void Done(int? recordId)
    {
        // Defers while FinishUnderStatusAsync runs the commit; otherwise, as for a Done from
        // RunAsync, the modal closes at once.
        if (_finishing)
        {
            _donePending = true; _doneRecord = recordId;
        }
        else
        {
            Close(recordId, saved: true);
        }
    }

    private bool _finishing, _donePending;
    private int? _doneRecord;

    private void Close(int? recordId, bool saved)
    {
        // Open and confirming are both cleared before the handlers run, so any handler that reads
        // the flow sees it closed.
        IsOpen = false;
        IsConfirming = false;
        if (saved)
        {
            // Saved is raised before Closed, so the caller can reload its list before the host
            // tears the modal down.
            Saved?.Invoke(recordId);
        }
        Closed?.Invoke();
        Notify();
    }

    /// <summary>
    /// Commits one or more writes under the busy state, so a flow's per-action saves share the
    /// same failure handling and repaint discipline as its final commit. Returns whether
    /// they all landed.
    /// </summary>
    protected async Task<bool> RunAsync(Func<Task> write)
    {
        // The busy flag and the cleared failure are painted before the write starts, so the
        // buttons disable during it.
        IsBusy = true;
        Failure = null;
        Notify();
        try
        {
            await write();
            return true;
        }
        catch (Exception ex)
        {
            // The exception is turned into the alert rather than rethrown, and the false result
            // tells the calling flow it failed.
            Failure = ex.ToUserMessage();
            return false;
        }
        finally
        {
            IsBusy = false;
            Notify();
        }
    }

    /// <summary>
    /// The modal's own Esc and X land here. A dirty flow asks first; anything else closes
    /// without ceremony.
    /// </summary>
    public void RequestClose()
    {
        // No close while busy, so a commit or the saved tick is never cut off.
        if (IsBusy)
        {
            return;
        }
        if (IsDirty)
        {
            IsConfirming = true;
            Notify();
            return;
        }
        Close();
    }

    /// <summary>The user decided to stay — back into the field, nothing lost.</summary>
    public void KeepEditing()
    {
        IsConfirming = false;
        Notify();
    }

    /// <summary>The user is leaving, so no commit: the run is simply not written.</summary>
    public void Discard() => Close();

    private void Close() => Close(recordId: null, saved: false);

    /// <summary>
    /// The abbreviated team name. Delegates to <see cref="TeamHierarchyRules.Abbr"/>.
    /// </summary>
    protected static string Abbr(string? name) => TeamHierarchyRules.Abbr(name);

    /// <summary>Marks the hit when any of the given fields holds the needle; empty needle matches every row.</summary>
    protected static bool Matches(string needle, params string?[] fields) =>
        needle.Length == 0 || fields.Any(f => f?.Contains(needle, StringComparison.OrdinalIgnoreCase) ?? false);
}
