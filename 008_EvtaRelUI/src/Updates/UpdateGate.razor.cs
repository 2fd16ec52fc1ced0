using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Updates;

/// <summary>
/// The main window's front door. It stands where the sign-in form would stand and looks for an update
/// before anyone can sign in, because a restart at that point loses nothing.
/// </summary>
public class UpdateGate : ComponentBase
{
    /// <summary>Set when the gate stands in for the app's opening, so the check shows the opening screen.</summary>
    [Parameter] public bool Opening { get; set; }

    protected override void OnInitialized()
    {
        // A disabled service has nothing to check, so the form is showing before the first render.
        if (Opening && Updates.IsEnabled) _stage = UpdateGateStage.Checking;
    }

    private UpdateGateStage _stage;
    private string _version = string.Empty;
    private int _percent;
    private DateTime _startedAt;

    public static readonly TimeSpan CheckTimeout = LaunchUpdateRules.DecisionLimit;

    /// <summary>True while the gate is standing where the form usually does.</summary>
    public bool IsOpen => _stage != UpdateGateStage.Idle;

    /// <summary>Why the last decision passed an update by, in words a user is meant to read. Null when nothing was held.</summary>
    public string? HeldBecause { get; private set; }

    private string Headline => _stage switch
    {
        UpdateGateStage.Checking => "Checking for updates",
        UpdateGateStage.Downloading => $"Updating to v{_version} —",
        UpdateGateStage.Installing => $"Installing v{_version}",
        _ => string.Empty,
    };

    private string Body => _stage switch
    {
        UpdateGateStage.Checking => "This takes a second or two. If the update service cannot be reached "
                                  + "within ten seconds it gives up and lets "
                                  + "you sign in as normal.",
        UpdateGateStage.Downloading =>
            "The app restarts by itself when this finishes, then you sign in. Nothing is open and nothing is "
            + "unsaved, which is the reason updates only ever happen here.",
        UpdateGateStage.Installing => "Raldalio closes for a few seconds while the new version is put in place, "
                                    + "then opens again by itself. There is nothing to do and the computer "
                                    + "can be left alone.",
        _ => string.Empty,
    };

    private string FootNote => _stage switch
    {
        UpdateGateStage.Downloading => "Started at " + _startedAt.ToString("h:mmtt").ToLowerInvariant()
                                     + " · about 20 seconds on a normal connection",
        UpdateGateStage.Installing => "Started at " + _startedAt.ToString("h:mmtt").ToLowerInvariant() + " · nearly done",
        _ => string.Empty,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While the opening check runs, the app's opening screen stands in for the gate's own
        // card.
        if (Opening && _stage == UpdateGateStage.Checking)
        {
            builder.OpenComponent<ShellOpening>(0);
            builder.AddComponentParameter(1, "Label", "Checking for updates");
            builder.CloseComponent();
            return;
        }

        // Idle renders nothing, which is what lets the sign-in form show.
        if (_stage == UpdateGateStage.Idle) return;

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ug");
        builder.AddAttribute(4, "role", "status");
        builder.AddAttribute(5, "aria-live", "polite");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "ug-card");

        builder.OpenElement(8, "h2");
        builder.AddAttribute(9, "class", "ug-head");
        builder.AddContent(10, Headline);
        if (_stage == UpdateGateStage.Downloading)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "ug-pct");
            builder.AddContent(13, _percent);
            builder.AddContent(14, "%");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (_stage == UpdateGateStage.Downloading)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "ug-track");
            builder.AddAttribute(17, "role", "progressbar");
            builder.AddAttribute(18, "aria-valuemin", "0");
            builder.AddAttribute(19, "aria-valuemax", "100");
            builder.AddAttribute(20, "aria-valuenow", _percent);
            builder.AddAttribute(21, "aria-label", "Download progress");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "ug-fill");
            builder.AddAttribute(24, "style", "width:" + _percent + "%");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "ug-body");
        builder.AddContent(27, Body);
        builder.CloseElement();

        string foot = FootNote;
        if (!string.IsNullOrEmpty(foot))
        {
            builder.OpenElement(28, "p");
            builder.AddAttribute(29, "class", "ug-foot");
            builder.AddContent(30, foot);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Looks for an update and, when there is one, installs it before the form appears.</summary>
    public async Task RunAsync()
    {
        // Asked for before the decision is made. The flag only clears on the manager, so when this run is
        // the second one the kill rules still get their say.
        bool asked = Watch.TakeInstallRequest();

        // Started even when updates are disabled, so the hold tracking runs whatever this launch
        // decides.
        Holds.Start();

        // Returns before any stage change, so the gate never stands in front of the form when the
        // service is off.
        if (!Updates.IsEnabled) return;

        try
        {
            await SetStageAsync(UpdateGateStage.Checking);

            // The ten-second limit covers both questions. Reading the live item count is a request of its
            // own, so it runs with the version check rather than behind it.
            var deciding = System.Diagnostics.Stopwatch.StartNew();

            // One token bounds the feed check; the count and the minimum question are bounded
            // separately by the stopwatch.
            using var cts = new CancellationTokenSource(CheckTimeout);
            Task<int> counting = Holds.ItemsWaitingInTimeAsync();

            var result = await Updates.CheckAsync(cts.Token);
            Log.LogInformation("Gate on {Current}{Asked}: feed {Outcome} {Version}, downloaded here {Downloaded}",
                Updates.CurrentVersion, asked ? ", Sign out and update was pressed" : string.Empty,
                result.Outcome, result.Version ?? "-", Updates.DownloadedVersion ?? "none");

            // Counted only for what this launch might install.
            bool installable = result.Outcome == UpdateCheckOutcome.Available || Updates.DownloadedVersion is not null;
            // Awaited only when something could be installed; otherwise the count task is left
            // running and its result is never read, so a slow count cannot delay a launch with
            // nothing to install.
            int itemsWaiting = installable ? await counting : 0;

            // Required, not merely offered. The question can time out within what is left of the budget,
            // and when the feed did not answer it counts as No.
            bool required = LaunchUpdateRules.AsksMinimumVersion(
                result, Updates.AppliesUpdatesAtLaunch, Updates.DownloadedVersion, itemsWaiting > 0);
            // Only asked when the rules say the minimum could change the outcome, so most launches
            // skip a second request.
            if (required)
                required = await BelowMinimumAsync(LaunchUpdateRules.DecisionLimit - deciding.Elapsed);

            var plan = LaunchUpdateRules.Choose(
                result, Updates.DownloadedVersion, Updates.AppliesUpdatesAtLaunch,
                required, Updates.WithdrawnVersion);

            if (plan is null)
            {
                if (installable)
                    Log.LogInformation("Not installing: nothing this launch may install (applies at launch {Applies}, required {Required}, withdrawn {Withdrawn})",
                        Updates.AppliesUpdatesAtLaunch, required, Updates.WithdrawnVersion ?? "none");

                // The wait ends when there is nothing to install, not only when the count reaches zero.
                if (LaunchUpdateRules.EndsItemWait(result))
                    Holds.ForgetItemWait();

                await SetStageAsync(UpdateGateStage.Idle);
                return;
            }

            // Holds are asked only once there is a plan, so a launch with nothing to install never
            // records a hold.
            var held = await Holds.CheckAsync(required, itemsWaiting);
            if (held.Holds)
            {
                Log.LogInformation("Not installing {Version}: held for {Reason} ({Count})",
                    plan.Version, held.Reason, held.Count);

                // Said here because the form opens a moment later. The row keeps the answer for next time.
                HeldBecause = UpdateHoldWording.Sentence(held, UpdateMoment.Launch, Holds.NowUtc);
                // Remembered after the sentence is built, so the wording reflects this decision
                // rather than the previous one.
                Holds.Remember(held);
                await SetStageAsync(UpdateGateStage.Idle);
                return;
            }
            // Another open copy would be replaced under its user, so the install waits for a
            // launch where this copy is alone.
            if (Updates.OtherCopiesOpen)
            {
                Log.LogInformation("Not installing {Version}: another copy of the app is open", plan.Version);
                await SetStageAsync(UpdateGateStage.Idle);
                return;
            }
            // A pressed Sign out and update skips the launch policy; without the press the service
            // decides whether this version may apply now.
            if (!asked && !Updates.MayApplyAtLaunch(plan.Version))
            {
                await SetStageAsync(UpdateGateStage.Idle);
                return;
            }

            // Set before the download so the headline and foot note show this version and start
            // time from the first frame.
            _version = plan.Version;
            _percent = 0;
            _startedAt = DateTime.Now;

            // An already downloaded plan goes straight to installing; a failed or stalled download
            // leaves the form to show.
            if (!plan.Downloaded && !await DownloadAsync())
            {
                Log.LogInformation("Not installing {Version}: the download did not finish", plan.Version);
                await SetStageAsync(UpdateGateStage.Idle);
                return;
            }

            await SetStageAsync(UpdateGateStage.Installing);

            // A beat lets the words be read before the app is replaced under them.
            await Task.Delay(400);

            Log.LogInformation("Installing {Version}", plan.Version);

            // On success the app restarts and nothing after this runs; a refusal is the only way
            // back to the form here.
            if (!Updates.ApplyAndRestart())
            {
                Log.LogInformation("Not installing {Version}: the install was refused before it began", plan.Version);
                await SetStageAsync(UpdateGateStage.Idle);
            }
        }
        catch (Exception ex)
        {
            // A failure reveals the form rather than leaving the gate standing in front of it.
            Log.LogWarning(ex, "The gate failed and revealed the form");
            // The catch also covers an exception from the count task and from the minimum question
            // other than a timeout.
            await SetStageAsync(UpdateGateStage.Idle);
        }
    }

    /// <summary>
    /// Whether the minimum-version question is still owed a say once <paramref name="left"/> of the
    /// budget is spent. Judged against the budget rather than against a clock started elsewhere.
    /// </summary>
    private async Task<bool> BelowMinimumAsync(TimeSpan left)
    {
        // A spent budget answers No without asking, so the gate never waits past the limit.
        if (left <= TimeSpan.Zero) return false;

        try
        {
            // WaitAsync stops waiting, not the request itself; the request may still finish later
            // with its answer ignored.
            var (below, _) = await Updates.CheckMinimumVersionAsync().WaitAsync(left);
            return below;
        }
        catch (TimeoutException)
        {
            // Silence is not a yes. The budget ran out and the form stands. Other failures reach the
            // caller's handler, which lets the form through.
            return false;
        }
    }

    /// <summary>
    /// Runs the download with a stall limit under it. The watchdog dies with the download,
    /// including when the limit cancels it. A stall is reported as such rather than as a
    /// cancellation.
    /// </summary>
    private async Task<bool> DownloadAsync()
    {
        await SetStageAsync(UpdateGateStage.Downloading);

        using var watchdog = new StallWatchdog(
            LaunchUpdateRules.DownloadStallLimit, new Progress<int>(p =>
                _ = InvokeAsync(() => { _percent = p; StateHasChanged(); })));
        try
        {
            // The same token cancels the download and abandons the wait, so a download that
            // ignores the token still cannot hold the gate.
            return await Updates.DownloadAsync(watchdog, watchdog.Token).WaitAsync(watchdog.Token);
        }
        catch (OperationCanceledException) when (watchdog.HasStalled)
        {
            Log.LogInformation("The download stalled for {Limit} and was stopped",
                LaunchUpdateRules.DownloadStallLimit);
            return false;
        }
    }

    private async Task SetStageAsync(UpdateGateStage stage)
    {
        _stage = stage;
        // Called from background continuations, so the render is always dispatched through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    [Inject] private ILogger<UpdateGate> Log { get; set; } = null!;
    [Inject] private UpdateWatch Watch { get; set; } = null!;
    [Inject] private UpdateHolds Holds { get; set; } = null!;
    [Inject] private IUpdateService Updates { get; set; } = null!;
}
