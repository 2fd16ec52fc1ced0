namespace EvtaRel.UI.Services.SaveStatus;

using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Where a save or a back-up stands, as both the control that writes it and the bar that
/// reports it read it.
/// </summary>
public enum SaveStatusPhase
{
    /// <summary>Nothing is happening.</summary>
    Idle,
    /// <summary>A save is in flight and fast enough that nothing is shown.</summary>
    Holding,
    /// <summary>A save is in flight and has been for long enough to show.</summary>
    Saving,
    /// <summary>The save took and left the screen.</summary>
    Saved,
    /// <summary>The save did not take and left the screen open to be corrected.</summary>
    Failed,
    /// <summary>A long job is running in the background, so it has got its own space.</summary>
    Running,
    /// <summary>A running job went behind its button rather than having been finished.</summary>
    Minimised,
    /// <summary>Done, with a way back in (a download link, a count, a next step).</summary>
    Completed,
    /// <summary>The panel asked and the person's answer was to give up.</summary>
    NotKept,
    /// <summary>The panel had nothing to ask about, so the save was kept.</summary>
    Kept,
}

/// <summary>
/// The life of one save or back-up, written by the control that is doing it rather than by the bar
/// that reports it. Several controls can begin one in turn, and the most recent one is the one the
/// bar reports; a save that finishes after another has begun leaves the bar alone.
/// </summary>
public sealed class SaveStatusState
{
    /// <summary>No movement comes from the save inside this, so a fast one shows nothing.</summary>
    public static readonly TimeSpan PopupDelay = TimeSpan.FromMilliseconds(400);

    /// <summary>How long a save that did show stays up once it has finished, so it does not flash.</summary>
    public static readonly TimeSpan MinimumShown = TimeSpan.FromMilliseconds(600);

    /// <summary>How long "Saved" stays up before the bar lets go.</summary>
    public static readonly TimeSpan SavedHold = TimeSpan.FromMilliseconds(1500);

    private readonly ISaveStatusClock _clock;
    /// <summary>
    /// Bumped by every Begin and BeginJob; each handle carries the value it was given, so a late
    /// answer from an older save sees a mismatch and changes nothing.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Counts attached layouts; Begin and BeginJob hand out inert handles while this is zero.
    /// </summary>
    private int _hosts;
    /// <summary>
    /// Clock reading when the popup last became visible, the base for the minimum shown time.
    /// </summary>
    private TimeSpan _shownAt;
    /// <summary>
    /// Cancelled by every restart and every ending, so a pending popup delay from an older save
    /// never fires.
    /// </summary>
    private CancellationTokenSource? _timer;
    /// <summary>
    /// Kept privately and cleared by ToIdle, so a finished job's action cannot run after the bar
    /// has let go.
    /// </summary>
    private Action? _open;

    /// <summary>A state on the system clock.</summary>
    public SaveStatusState() : this(SystemSaveStatusClock.Instance)
    {
    }

    /// <summary>A state whose timing can be driven by the host, so a test owns the clock.</summary>
    public SaveStatusState(ISaveStatusClock clock)
    {
        _clock = clock;
        Title = string.Empty;
    }

    /// <summary>Raised whenever anything a reporting control reads has changed.</summary>
    public event Action? Changed;

    /// <summary>Where the save stands.</summary>
    public SaveStatusPhase Phase { get; private set; }

    /// <summary>What is being saved, whatever the panel calls it.</summary>
    public string Title { get; private set; }

    /// <summary>What is happening, or why a save did not take.</summary>
    public string? Detail { get; private set; }

    /// <summary>How far along a measurable save is, 0 to 1, or unknown while it is unmeasured.</summary>
    public double? Progress { get; private set; }

    /// <summary>The words for how far along it is, after the caller's own count.</summary>
    public string? ProgressText { get; private set; }

    /// <summary>The label for opening what a finished job was for.</summary>
    public string? OpenLabel { get; private set; }

    /// <summary>The panel's own word for the things a background job is moving ("dates", "rows", "staff").</summary>
    public string? JobWord { get; private set; }

    /// <summary>Whether the blocking popup is up, as against being held back for the quick ones.</summary>
    public bool IsBlocking => Phase is SaveStatusPhase.Holding or SaveStatusPhase.Saving
        or SaveStatusPhase.Saved or SaveStatusPhase.Failed or SaveStatusPhase.Running or SaveStatusPhase.Completed;

    /// <summary>Whether the popup is up rather than held back.</summary>
    public bool IsPopupShown => IsBlocking && Phase is not SaveStatusPhase.Holding;

    /// <summary>Whether there is something in flight to see.</summary>
    public bool IsBusy => Phase is not (SaveStatusPhase.Idle or SaveStatusPhase.NotKept or SaveStatusPhase.Kept);

    /// <summary>Whether the panel is held, waiting to be settled.</summary>
    public bool IsHeld => Phase is SaveStatusPhase.NotKept or SaveStatusPhase.Kept;

    /// <summary>What was said about it when it was given up, in words the person was meant to hear.</summary>
    public string? NotKeptWhy { get; private set; }

    /// <summary>What the person can put into a message when a save would not take.</summary>
    public string? CopyText { get; private set; }

    /// <summary>True when the save's outcome is known not to be success though the work may have
    /// landed; the bar words it "Not confirmed" not "couldn't be saved".</summary>
    public bool NotConfirmed { get; private set; }

    /// <summary>
    /// Attaches a layout to this state and returns what detaches it, so the state sees the host
    /// come and go. A state with no host does no timing, because there is nothing visible to time.
    /// </summary>
    public IDisposable Attach()
    {
        // Two layouts attached at once count as two, so one detaching does not stop timing for the
        // other.
        _hosts++;
        return new Detacher(this);
    }

    /// <summary>Whether a layout is watching, so whether a state may time anything.</summary>
    public bool HasHost => _hosts > 0;

    /// <summary>
    /// Starts a save that will say so itself, and decides later whether anyone was meant to see it.
    /// The caller holds the returned handle through the save and ends it exactly once; a host that
    /// was never there returns <see cref="SaveStatusHandle.Inert"/>.
    /// </summary>
    public SaveStatusHandle Begin(string title)
    {
        if (!HasHost)
        {
            return SaveStatusHandle.Inert;
        }

        // Holding keeps the popup hidden; only ShowAfterDelayAsync moves it to Saving after
        // PopupDelay.
        var generation = Restart(SaveStatusPhase.Holding, title);
        // Not awaited, because the save itself goes on meanwhile; a cancelled or superseded delay
        // ends quietly.
        _ = ShowAfterDelayAsync(generation, _timer!.Token);
        return new SaveStatusHandle(this, generation);
    }

    /// <summary>
    /// Starts a long job whose progress the caller reports, shown as soon as it is live because it
    /// is not holding anybody up — it is the thing the person came to start.
    /// </summary>
    public SaveJobHandle BeginJob(string title, string? step = null, string? word = null)
    {
        if (!HasHost)
        {
            return SaveJobHandle.Inert;
        }

        var generation = Restart(SaveStatusPhase.Running, title);
        Detail = step;
        JobWord = word;
        // A job is visible at once, so its minimum shown time starts now rather than after a
        // delay.
        _shownAt = _clock.Now;
        Raise();
        return new SaveJobHandle(this, generation);
    }

    /// <summary>
    /// Every field a reporting control reads is reset here, so nothing from the previous save leaks
    /// into the new one.
    /// </summary>
    private int Restart(SaveStatusPhase phase, string title)
    {
        // Cancels the older save's popup delay before the generation moves on.
        _timer?.Cancel();
        _timer = new CancellationTokenSource();
        _generation++;
        Phase = phase;
        Title = title;
        Detail = null;
        Progress = null;
        ProgressText = null;
        OpenLabel = null;
        JobWord = null;
        NotKeptWhy = null;
        CopyText = null;
        NotConfirmed = false;
        _open = null;
        Raise();
        return _generation;
    }

    private async Task ShowAfterDelayAsync(int generation, CancellationToken token)
    {
        try
        {
            await _clock.Delay(PopupDelay, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // Either a newer save has begun or this one has already ended, and in both cases the popup
        // must not appear.
        if (generation != _generation || Phase != SaveStatusPhase.Holding)
        {
            return;
        }

        Phase = SaveStatusPhase.Saving;
        _shownAt = _clock.Now;
        Raise();
    }

    /// <summary>
    /// Only a save that actually showed is held up; a Holding save ends at once. For example, 250
    /// ms after showing gives 600 - 250 = 350 ms still to wait.
    /// </summary>
    private TimeSpan RemainingMinimum()
    {
        if (Phase is not (SaveStatusPhase.Saving or SaveStatusPhase.Running))
        {
            return TimeSpan.Zero;
        }

        var remaining = MinimumShown - (_clock.Now - _shownAt);
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    /// <summary>
    /// Idle also counts as not current, so a handle whose save was cancelled or closed can change
    /// nothing.
    /// </summary>
    internal bool IsCurrent(int generation) => generation == _generation && Phase != SaveStatusPhase.Idle;

    internal void Step(int generation, string step)
    {
        if (!IsCurrent(generation))
        {
            return;
        }

        Detail = step;
        Raise();
    }

    internal async Task SucceededAsync(int generation)
    {
        if (!IsCurrent(generation))
        {
            return;
        }

        // Stops a still-pending popup delay, so a save that ends quickly never shows Saving at
        // all.
        _timer?.Cancel();
        var remaining = RemainingMinimum();
        if (remaining > TimeSpan.Zero)
        {
            // Not cancellable; the generation check after each wait is what drops a save that was
            // overtaken meanwhile.
            await _clock.Delay(remaining, CancellationToken.None);
            if (!IsCurrent(generation))
            {
                return;
            }
        }

        Phase = SaveStatusPhase.Saved;
        Detail = null;
        Raise();
        // Saved stays up for SavedHold, then goes idle only if nothing else has begun in the
        // meantime.
        await _clock.Delay(SavedHold, CancellationToken.None);
        if (!IsCurrent(generation))
        {
            return;
        }

        ToIdle();
    }

    internal async Task FailedAsync(int generation, string reason, bool notConfirmed = false)
    {
        if (!IsCurrent(generation))
        {
            return;
        }

        _timer?.Cancel();
        var remaining = RemainingMinimum();
        if (remaining > TimeSpan.Zero)
        {
            await _clock.Delay(remaining, CancellationToken.None);
            if (!IsCurrent(generation))
            {
                return;
            }
        }

        // Failed stays up until the person leaves with BackToForm or Close; no timer clears it.
        Phase = SaveStatusPhase.Failed;
        Detail = reason;
        NotConfirmed = notConfirmed;
        Raise();
    }

    /// <summary>
    /// Ends a save with the panel's answer: kept, or not kept with why and what to copy.
    /// </summary>
    internal async Task HeldAsync(int generation, SaveStatusPhase phase, string? why, string? copyText)
    {
        if (!IsCurrent(generation))
        {
            return;
        }

        _timer?.Cancel();
        var remaining = RemainingMinimum();
        if (remaining > TimeSpan.Zero)
        {
            await _clock.Delay(remaining, CancellationToken.None);
            if (!IsCurrent(generation))
            {
                return;
            }
        }

        Phase = phase;
        Detail = null;
        // Why and what to copy are kept only for NotKept, so Kept always carries neither.
        NotKeptWhy = phase == SaveStatusPhase.NotKept ? why : null;
        CopyText = phase == SaveStatusPhase.NotKept ? copyText : null;
        Raise();
    }

    /// <summary>Dismisses a held panel, so the page underneath can move on.</summary>
    public void Settle()
    {
        if (!IsHeld)
        {
            return;
        }

        ToIdle();
    }

    internal void Cancel(int generation)
    {
        // A failure is left on screen for the person to read, even when its handle is disposed
        // afterwards.
        if (!IsCurrent(generation) || Phase == SaveStatusPhase.Failed)
        {
            return;
        }

        _timer?.Cancel();
        ToIdle();
    }

    internal void Report(int generation, double? progress, string? progressText, string? step)
    {
        if (!IsCurrent(generation))
        {
            return;
        }

        // Values outside the range are clamped, so 1.3 is shown as 1 and -0.2 as 0; null leaves
        // the progress unmeasured.
        Progress = progress is { } shown ? Math.Clamp(shown, 0d, 1d) : null;
        ProgressText = progressText;
        // A null step keeps the last step shown rather than blanking it.
        if (step is not null)
        {
            Detail = step;
        }

        Raise();
    }

    internal async Task CompletedAsync(int generation, string title, string? detail, string? openLabel, Action? open)
    {
        if (!IsCurrent(generation))
        {
            return;
        }

        // The minimum is only waited out while Running; a Minimised job completes at once.
        if (Phase == SaveStatusPhase.Running)
        {
            var remaining = RemainingMinimum();
            if (remaining > TimeSpan.Zero)
            {
                await _clock.Delay(remaining, CancellationToken.None);
                if (!IsCurrent(generation))
                {
                    return;
                }
            }
        }

        Phase = SaveStatusPhase.Completed;
        Title = title;
        Detail = detail;
        // A completed job always reads as full, whatever it last reported.
        Progress = 1;
        OpenLabel = openLabel;
        _open = open;
        Raise();
    }

    /// <summary>Moves a running job out of the way without finishing it.</summary>
    public void Minimise()
    {
        if (Phase != SaveStatusPhase.Running)
        {
            return;
        }

        Phase = SaveStatusPhase.Minimised;
        Raise();
    }

    /// <summary>Brings a minimised job back to the centre of the screen.</summary>
    public void Show()
    {
        if (Phase != SaveStatusPhase.Minimised)
        {
            return;
        }

        Phase = SaveStatusPhase.Running;
        // Coming back into view restarts the minimum shown time.
        _shownAt = _clock.Now;
        Raise();
    }

    /// <summary>Closes a save that did not take, returning to the screen that still holds its work.</summary>
    public void BackToForm()
    {
        if (Phase != SaveStatusPhase.Failed)
        {
            return;
        }

        ToIdle();
    }

    /// <summary>Dismisses a finished save or job, without opening what it was for.</summary>
    public void Close()
    {
        if (Phase is not (SaveStatusPhase.Failed or SaveStatusPhase.Completed))
        {
            return;
        }

        ToIdle();
    }

    /// <summary>Opens what a finished job was for, then closes it: <c>open</c> takes the person away.</summary>
    public void Open()
    {
        if (Phase != SaveStatusPhase.Completed)
        {
            return;
        }

        // The action is taken before ToIdle clears it, and run last, so any navigation it does
        // leaves the state already idle.
        var open = _open;
        ToIdle();
        open?.Invoke();
    }

    private void ToIdle()
    {
        Phase = SaveStatusPhase.Idle;
        Title = string.Empty;
        Detail = null;
        Progress = null;
        ProgressText = null;
        OpenLabel = null;
        JobWord = null;
        NotKeptWhy = null;
        CopyText = null;
        NotConfirmed = false;
        _open = null;
        Raise();
    }

    private void Raise() => Changed?.Invoke();

    private sealed class Detacher : IDisposable
    {
        private readonly SaveStatusState state;
        private bool _done;

        public Detacher(SaveStatusState state) => this.state = state;

        public void Dispose()
        {
            // Disposing twice must not lower the host count twice.
            if (_done)
            {
                return;
            }

            _done = true;
            state._hosts--;
        }
    }
}
