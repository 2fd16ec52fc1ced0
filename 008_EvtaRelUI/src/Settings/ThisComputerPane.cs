namespace EvtaRel.UI.Settings;

using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Updates;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

/// <summary>
/// The machine's own record, shown in the page's own sections.
///
/// It cannot show anyone else's, and deliberately does not: this pane holds nothing about any client, staff member or
/// record, so a shared computer holds nothing that could leak between sign-ins.
/// </summary>
public class ThisComputerPane : ComponentBase
{
    /// <summary>
    /// Injected by the container before OnInitializedAsync runs, so the null! initialisers are
    /// never read as null in any lifecycle method.
    /// </summary>
    [Inject] private IDraftInventory Drafts { get; set; } = null!;
    [Inject] private ICrashReporter Problems { get; set; } = null!;
    [Inject] private WhatsNewHub WhatsNew { get; set; } = null!;
    [Inject] private UpdateHolds Holds { get; set; } = null!;
    [Inject] private UpdateWatch Watch { get; set; } = null!;
    [Inject] private IUpdateService Updates { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private ThemeState Themes { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;

    /// <summary>
    /// The localStorage key for the remembered sign-in name. It is kept per browser storage and
    /// origin, so renaming it silently forgets every name already remembered on this computer.
    /// </summary>
    private const string RememberedUserKey = "evtarel.rememberedUsername";

    private IReadOnlyList<DraftEntry> _drafts = Array.Empty<DraftEntry>();
    private string? _remembered;
    private string? _rememberFailure;
    private string? _copyState;
    private bool _checking;
    private string? _checkResult;
    /// <summary>
    /// The page's own update state machine: Idle, then Downloading, then Ready, then Restarting.
    /// Each handler checks the stage before acting, so a second click or a late async return cannot
    /// start a step out of order.
    /// </summary>
    private UpdateStage _stage = UpdateStage.Idle;
    private int _percent;
    private string? _updateFailure;
    private string? _heldBecause;
    /// <summary>
    /// These two busy flags are separate from _stage. A hold check can be in flight while the stage
    /// is still Idle or Ready, and the flags disable the buttons without moving the stage.
    /// </summary>
    private bool _checkingRestart;
    private string? _downloadHeldBecause;
    private bool _checkingDownload;
    /// <summary>
    /// Set only at initialisation, when a download finished before an earlier close. Once set, it
    /// outranks Available in ReadyVersion.
    /// </summary>
    private string? _earlierDownload;
    /// <summary>
    /// Captured from the rendered offline section, so it stays null when that section is not
    /// rendered (IsValraNix) or before the first render. SupportLines falls back to a computed line
    /// in that case.
    /// </summary>
    private ThisComputerOffline? _offline;

    /// <summary>
    /// The newer version on offer, if there is one.
    /// </summary>
    private string? Available => Watch.AvailableVersion ?? Updates.AvailableVersion;

    /// <summary>
    /// The version a downloaded update is ready for — the one just finished, or one downloaded to <i>earlier</i>, which
    /// the plugin no longer reports once it knows the app is on that version.
    /// </summary>
    private string ReadyVersion => _earlierDownload ?? Available!;

    /// <summary>The last time this computer looked, in words the user would say back.</summary>
    private string CheckedLine
    {
        get
        {
            // A null LastCheckedUtc means no check has been recorded for this install. That case
            // gets its own sentence rather than a stamp built from a default time.
            if (Updates.LastCheckedUtc is not { } when)
            {
                return "Not checked since this copy was installed. Raldalio checks by itself every hour.";
            }

            var nz = NzClock.ToNz(when);
            // The freshness stamp starts with "Updated ", and that prefix is stripped so it reads
            // after "Checked ". If Stamp's wording changes, the Replace does nothing and the line
            // reads "Checked Updated …".
            var by = FreshnessRules.Stamp(nz).Replace("Updated ", string.Empty);

            return "Checked " + by + ". Raldalio checks by itself every hour.";
        }
    }

    private string Version => Updates.CurrentVersion;

    /// <summary>
    /// Capitalises only the first letter, so "beta" shows as "Beta". An empty or null channel shows
    /// "Unknown", because the Length &gt; 0 pattern guards c[0] against an index error.
    /// </summary>
    private string Channel => Updates.Channel is { Length: > 0 } c ? char.ToUpperInvariant(c[0]) + c[1..] : "Unknown";

    /// <summary>What the page prints as a section's own facts line.</summary>
    private string VersionSub => Updates.IsEnabled && Updates.InstalledOnUtc is { } installed
        ? Channel + " channel · installed " + NzStamp.ToStamp(NzClock.ToNz(installed), "d MMM yyyy")
        : Updates.IsEnabled ? Channel + " channel" : "This copy cannot update itself.";

    /// <summary>The small corner flag at the version section's right edge, so the one update to act on is glanceable
    /// while the versions below stay neutral.</summary>
    private string? VersionFlag => !Updates.IsEnabled ? null : _stage switch
    {
        UpdateStage.Ready => "Update ready",
        UpdateStage.Downloading => "Downloading",
        UpdateStage.Restarting => "Restarting",
        _ => Available is { Length: > 0 } ? "Available" : null,
    };

    /// <summary>The corner flag for the drafts section: how many typings are held on this computer.</summary>
    private string DraftsFigure => _drafts.Count switch
    {
        0 => "None",
        1 => "1 draft",
        var n => $"{n} drafts",
    };

    /// <summary>
    /// This is the support-summary form of the check time: an absolute date and clock time that
    /// reads sensibly once pasted elsewhere. CheckedLine gives the relative wording shown on the
    /// page instead.
    /// </summary>
    private string LastChecked
    {
        get
        {
            if (Updates.LastCheckedUtc is not { } when)
            {
                return "Not yet";
            }

            var nz = NzClock.ToNz(when);

            return $"{nz:d MMM yyyy}, {NzStamp.Clock(nz)}";
        }
    }

    /// <summary>
    ///     Look now, whatever the hourly check is about to do: the plugin throttles, so without this a second press of
    ///     the button would answer itself from the last asking.
    /// </summary>
    private async Task CheckAsync()
    {
        // Clearing the previous result and failure before awaiting means a stale sentence never
        // shows beside the "Checking…" label.
        _checking = true;
        _checkResult = null;
        _updateFailure = null;

        try
        {
            var result = await Watch.CheckNowAsync();
            // No sentence is kept when an update is available, because the Now area already shows
            // the version and its download button. Every other outcome is worded against the
            // running version.
            _checkResult = result.Outcome is UpdateCheckOutcome.Available ? null : result.Sentence(Updates.CurrentVersion);
        }
        finally
        {
            // This runs in finally so the button re-enables even when the check throws. The
            // exception itself still propagates to the caller.
            _checking = false;
        }
    }

    /// <summary>
    /// Download the update now, instead of waiting for the next close or sign-in. The download costs nothing to have
    /// started early — it applies on restart, and only where the gate allows — so the only thing that stops it is
    /// <i>not</i> being able to install it at any restart, which is the server's minimum version.
    /// </summary>
    private async Task DownloadAsync()
    {
        // Refuses while any stage other than Idle is active or a hold check is already running, so
        // a double click never starts two downloads.
        if (_stage != UpdateStage.Idle || _checkingDownload)
        {
            return;
        }

        _updateFailure = null;
        _checkingDownload = true;
        UpdateHold hold;
        try
        {
            // RequiredAsync is passed as a delegate rather than a value, so the minimum version is
            // read only if the hold logic asks for it, and fresh at that moment.
            hold = await Holds.DownloadHoldAsync(RequiredAsync);
        }
        finally
        {
            _checkingDownload = false;
        }

        // The hold sentence is stored even when nothing holds, so the wording replaces the default
        // text under the Available chip.
        _downloadHeldBecause = UpdateHoldWording.DownloadSentence(hold, Holds.NowUtc);
        // The stage is checked again after the await, because another handler may have moved it
        // while the hold check ran. Only an Idle page starts downloading.
        if (hold.Holds || _stage != UpdateStage.Idle)
        {
            return;
        }

        _stage = UpdateStage.Downloading;
        _percent = 0;
        _updateFailure = null;
        _heldBecause = null;

        // The progress callback may be raised off the render context, so the re-render is
        // marshalled through InvokeAsync. Calling StateHasChanged directly from there would throw.
        var progress = new Progress<int>(p => { _percent = p; InvokeAsync(StateHasChanged); });

        if (await Updates.DownloadAsync(progress))
        {
            _stage = UpdateStage.Ready;
        }
        else
        {
            // A failed download returns to Idle, not Ready, so the page offers the download again
            // instead of a restart with nothing staged.
            _stage = UpdateStage.Idle;
            _updateFailure = "The download did not finish, so nothing changed. It is tried again when you next sign in, and you can try now again.";
        }
    }

    /// <summary>
    /// Install it now, without waiting for the next time Raldalio happens to close. It still applies on the way
    /// <i>out</i>, not mid-shift: the app exits only once the update is staged, so nothing moves under someone who is
    /// filling in a record.
    /// </summary>
    private async Task RestartAsync()
    {
        if (_stage != UpdateStage.Ready)
        {
            return;
        }

        // This is checked before the hold check, so the user gets this reason immediately without
        // waiting on the server's minimum version.
        if (Updates.OtherCopiesOpen)
        {
            _updateFailure = "Another Raldalio window is open on this computer. Close it first: installing closes every "
                + "copy, and anything not yet saved in it would be lost.";

            return;
        }

        // The busy check comes after the other-copies check, so a second click during a hold check
        // is simply ignored and does not clear the failure message.
        if (_checkingRestart)
        {
            return;
        }

        _updateFailure = null;

        // A saved draft or an open queue names nobody, and the restart continues the same session, so the drawer and
        // its fetch survive it: the person asked for this, and the update installs where they are already standing.
        _checkingRestart = true;
        UpdateHold hold;
        try
        {
            // Items waiting in time are read first and then fed into the hold check, so both
            // decide from the same moment.
            var onTyping = await Holds.SignedInItemsWaitingInTimeAsync();
            hold = await Holds.CheckAsync(RequiredAsync, onTyping);
        }
        finally
        {
            _checkingRestart = false;
        }

        // Open forms are folded in after the awaits rather than inside them, so a form opened
        // while the server was being asked still holds the restart.
        hold = Holds.WithFormsOpenNow(hold);
        // Remembered, so later moments such as closing can reuse the same hold instead of deciding
        // again with no record.
        Holds.Remember(hold);
        _heldBecause = UpdateHoldWording.Sentence(hold, UpdateMoment.RestartNow, Holds.NowUtc);
        if (hold.Holds)
        {
            return;
        }

        // Setting Restarting and rendering it straight away replaces the Restart button with the
        // status line, so it cannot be pressed again during the pause.
        _stage = UpdateStage.Restarting;
        StateHasChanged();

        // A short beat so the install reads as a restart, not a freeze, before the window goes.
        await Task.Delay(120);

        // One last look on the way out: a form opened in the beat above still counts, because which page you are
        // standing on is not something a divider computed earlier is allowed to keep being right about.
        var lastLook = Holds.WithFormsOpenNow(UpdateHold.None);
        // If a form has appeared since, the page goes back to Ready with the reason shown, and the
        // user can press again later.
        if (lastLook is { Holds: true })
        {
            _stage = UpdateStage.Ready;
            Holds.Remember(lastLook);
            _heldBecause = UpdateHoldWording.Sentence(lastLook, UpdateMoment.RestartNow, Holds.NowUtc);
            return;
        }

        // ApplyAndRestart returns false when it could not apply. On success the process is
        // expected to exit, so nothing after this line runs.
        if (!Updates.ApplyAndRestart())
        {
            // The last resort failed, so the app is exactly as it was: say that, rather than leaving a frozen window.
            _stage = UpdateStage.Ready;
            _updateFailure = "The update could not be applied and the app is still on " + Version
                + ". Nothing was lost. It is tried again when you next sign in.";
        }
    }

    /// <summary>
    /// Whether the release feed names a newer <i>minimum</i>: the server's own word that some version must not be
    /// skipped. Read here because the setting computes it from its own record and re-reads the server, so clicking
    /// restart cannot be answered from an answer it gave itself a moment ago — a version released since then would
    /// otherwise never be required, and an old enough tenancy would be let through on it.
    /// </summary>
    private async Task<bool> RequiredAsync()
    {
        try
        {
            // The wait is bounded by the launch decision limit, so a slow feed cannot leave the
            // restart or download stuck on this await.
            var (required, _) = await Updates.CheckMinimumVersionAsync().WaitAsync(LaunchUpdateRules.DecisionLimit);

            return required;
        }
        catch (TimeoutException)
        {
            // A timeout counts as "not required", so an unreachable feed never blocks the user.
            // Any other exception still propagates to the caller.
            return false;
        }
    }

    /// <summary>
    /// Open what's new on this computer. Every top bar carries its own asker, so this works from here as well as from
    /// a page — the hub is what holds the sheet.
    /// </summary>
    private Task ShowWhatChangedAsync() => WhatsNew.RequestAsync();

    /// <summary>
    /// Drafts are read rather than pushed, so there is nothing to unsubscribe; the handler exists so the slot
    /// refreshes as soon as a drawer saves or is restored.
    /// </summary>
    private void DraftsChanged() => _drafts = Drafts.Current;

    protected override async Task OnInitializedAsync()
    {
        // A saved username belongs to this browser's storage for this origin and to nothing else: never a password.
        _remembered = (await ReadAsync(RememberedUserKey)) is { Length: > 0 } saved ? saved : null;
        // Read synchronously here. Later changes arrive through DraftsChanged when the drafts
        // child raises Changed.
        _drafts = Drafts.Current;

        // A download finished and never applied (the app closed first, or this is the next launch): find it, so the
        // page offers the restart it always offered. Only when nothing is already mid-flight or offered.
        if (await EarlierDownload.ReadyVersionAsync(Updates) is { } ready && _stage == UpdateStage.Idle)
        {
            // The restart offer names the version found on disk, because Available may no longer
            // report it.
            _earlierDownload = ready;
            _stage = UpdateStage.Ready;
        }
    }

    private async Task ToggleRememberAsync()
    {
        _rememberFailure = null;

        try
        {
            if (_remembered is not null)
            {
                // Turning the switch off removes the key rather than storing an empty string, so
                // ReadAsync returns null and the switch reads as off.
                await Js.InvokeVoidAsync("localStorage.removeItem", RememberedUserKey);
                _remembered = null;
            }
            else if (Auth.Username is { Length: > 0 } name)
            {
                await Js.InvokeVoidAsync("localStorage.setItem", RememberedUserKey, name);
                _remembered = name;
            }
        }
        catch
        {
            // Any failure from JS interop, such as storage being disabled or full, is reported as
            // a refused write, and _remembered keeps its previous value.
            _rememberFailure = "That could not be changed — this computer's storage refused the write.";
        }
    }

    private async Task<string?> ReadAsync(string key)
    {
        try
        {
            // A missing key comes back as null through interop. That, an empty value or any
            // interop failure leaves the remembered name off.
            return await Js.InvokeAsync<string?>("localStorage.getItem", key);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Everything a support call asks for, and nothing it must not ask for: the version and channel, the organisation,
    /// the theme, the offline state, whether a username is remembered, and the reference and time of any recent
    /// problem. That last one is exactly how the problems list says a problem out loud, so it names nothing either.
    /// Nothing in here is about any client or holds anyone's details.
    /// </summary>
    private List<string> SupportLines()
    {
        // Each line is built from version, settings, counts and references only. Adding a field
        // here puts it in what staff paste into email, so nothing naming a person or record
        // belongs here.
        var lines = new List<string>
        {
            "EvtaRel " + Version + " (Hybrid)",
            "Organisation: " + (Auth.TenantName ?? "none entered"),
            $"Theme: {Themes.CurrentTheme} · {Themes.CurrentAccent} · text {Themes.CurrentScale}",
            Updates.IsEnabled ? "Updates: " + Updates.Channel + ", last checked " + LastChecked : "Updates: not supported by this build",
            _offline?.SupportLine ?? ThisComputerOfflineWording.SupportLine(false, null, null, DateTimeOffset.UtcNow),
            $"Drafts held: {_drafts.Count}",
            "Remembered sign-in name: " + (_remembered is null ? "off" : "on"),
        };

        // Shows at most three references, and the count covers every problem in the seven days.
        // Ten problems read "(10 in 7 days): A, B, C".
        var recent = Problems.RecentProblems(7);
        lines.Add(recent.Count == 0
            ? "Recent problems: none in 7 days"
            : $"Recent problems ({recent.Count} in 7 days): "
                + string.Join(", ", recent.Take(3).Select(p => p.Reference)));

        return lines;
    }

    private async Task CopySupportDetailsAsync()
    {
        var lines = SupportLines();

        try
        {
            // Lines are joined with the platform newline so the pasted block keeps one fact per
            // line.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", string.Join(Environment.NewLine, lines));
            _copyState = "Copied";
        }
        catch
        {
            // Clipboard writes can be refused, for example without focus or permission. The result
            // is shown instead of failing silently.
            _copyState = "Could not copy — the clipboard refused";
        }
    }

    // This computer's record: the machine the page is running on — its version and sign-in — then what it has to hand
    // before it installs: this is where the restart is offered.

    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "set-pane");
        __builder.OpenComponent<global::EvtaRel.UI.Components.DsSectionPage>(2);
        __builder.AddComponentParameter(3, "AriaLabel", "This computer");
        __builder.AddComponentParameter(4, "IdPrefix", "set-tc-");
        __builder.AddComponentParameter(5, "Foot", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>("Kept on this computer only. Sign in on another and it has its own."));
        __builder.AddAttribute(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
            __builder2.OpenComponent<global::EvtaRel.UI.Components.DsSection>(7);
            __builder2.AddComponentParameter(8, "Key", "version");
            __builder2.AddComponentParameter(9, "Title", "Version");
            __builder2.AddComponentParameter(10, "Lead", "Raldalio checks for a new version by itself every hour.");
            __builder2.AddComponentParameter(11, "Label", "Running");
            __builder2.AddComponentParameter(12, "Figure", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Version));
            __builder2.AddComponentParameter(13, "Sub", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(VersionSub));
            __builder2.AddComponentParameter(14, "Flag", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(VersionFlag));
            __builder2.AddAttribute(15, "About", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.AddMarkupContent(16, "<p>Raldalio never restarts itself. A new version installs when you restart or close Raldalio, and nothing happens until you do.</p>\r\n            ");
                __builder3.AddMarkupContent(17, "<p>The only exception is a version the server requires, and that is stopped at sign-in rather than mid-shift.</p>");
            }
            ));
            __builder2.AddAttribute(18, "Now", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                // When updates are unsupported the Now area is left empty, and the note further
                // down explains why.
                if (Updates.IsEnabled)
                {
                    if (_stage == UpdateStage.Restarting)
                    {
                        __builder3.OpenElement(19, "span");
                        __builder3.AddAttribute(20, "class", "set-nowline");
                        __builder3.AddAttribute(21, "role", "status");
                        __builder3.OpenComponent<global::EvtaRel.UI.Components.DsChip>(22);
                        __builder3.AddComponentParameter(23, "Label", "Restarting");
                        __builder3.AddComponentParameter(24, "Tone", "info");
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(25, "\r\n                        ");
                        __builder3.AddMarkupContent(26, "<span>This window closes and opens again by itself in a few seconds. You need do nothing. If it does not come back, start EvtaRel from the Start menu.</span>");
                        __builder3.CloseElement();
                    }
                    else
                    {
                        string? __RZ_LocalValue_1 = null;
                        if (_stage == UpdateStage.Ready)
                        {
                            __builder3.OpenElement(27, "span");
                            __builder3.AddAttribute(28, "class", "set-nowline");
                            __builder3.AddAttribute(29, "role", "status");
                            __builder3.OpenComponent<global::EvtaRel.UI.Components.DsChip>(30);
                            __builder3.AddComponentParameter(31, "Label", "Ready to install");
                            __builder3.AddComponentParameter(32, "Tone", "info");
                            __builder3.CloseComponent();
                            // A recorded hold reason replaces the ready sentence, so the user sees
                            // why the restart did not happen instead of an offer that did nothing.
                            if ((__RZ_LocalValue_1 = _heldBecause) is { Length: > 0 })
                            {
                                __builder3.OpenElement(33, "span");
                                __builder3.AddContent(34, __RZ_LocalValue_1);
                                __builder3.CloseElement();
                            }
                            else
                            {
                                __builder3.OpenElement(35, "span");
                                __builder3.AddContent(36, ReadyVersion);
                                __builder3.AddContent(37, " has been downloaded. It installs when you restart or close Raldalio, and nothing happens until you do. Your drafts are kept on this computer; anything typed in an open drawer is not, so finish or cancel it first.");
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(38, "\r\n                    ");
                            __builder3.OpenComponent<global::EvtaRel.UI.Components.DsButtonControl>(39);
                            __builder3.AddComponentParameter(40, "Label", "Restart now");
                            // Disabled only during the hold check. The stage guards in
                            // RestartAsync cover the remaining cases.
                            __builder3.AddComponentParameter(41, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_checkingRestart));
                            __builder3.AddComponentParameter(42, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, RestartAsync)));
                            __builder3.CloseComponent();
                        }
                        else if (_stage == UpdateStage.Downloading)
                        {
                            __builder3.OpenElement(43, "span");
                            __builder3.AddAttribute(44, "class", "set-nowline");
                            __builder3.AddAttribute(45, "role", "status");
                            __builder3.OpenComponent<global::EvtaRel.UI.Components.DsChip>(46);
                            __builder3.AddComponentParameter(47, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)($"Downloading {_percent}%")));
                            __builder3.AddComponentParameter(48, "Tone", "info");
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(49, "\r\n                        ");
                            __builder3.OpenElement(50, "span");
                            __builder3.AddContent(51, Available);
                            __builder3.AddContent(52, " downloads while you keep working. Nothing changes until you restart.");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                        else if ((__RZ_LocalValue_1 = Available) is { Length: > 0 })
                        {
                            __builder3.OpenElement(53, "span");
                            __builder3.AddAttribute(54, "class", "set-nowline");
                            __builder3.AddAttribute(55, "role", "status");
                            __builder3.OpenComponent<global::EvtaRel.UI.Components.DsChip>(56);
                            __builder3.AddComponentParameter(57, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("Version " + __RZ_LocalValue_1 + " is available"));
                            __builder3.AddComponentParameter(58, "Tone", "info");
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(59, "\r\n                        ");
                            __builder3.OpenElement(60, "span");
                            // Shows the download hold reason from the last attempt if there is
                            // one; otherwise it shows the default explanation.
                            __builder3.AddContent(61, _downloadHeldBecause ?? "It installs when you next close Raldalio or sign in. Or download it now and restart when you are ready, never while you have a record open.");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(62, "\r\n                    ");
                            __builder3.OpenComponent<global::EvtaRel.UI.Components.DsButtonControl>(63);
                            __builder3.AddComponentParameter(64, "Label", "Download now");
                            __builder3.AddComponentParameter(65, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_checkingDownload));
                            __builder3.AddComponentParameter(66, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, DownloadAsync)));
                            __builder3.CloseComponent();
                        }
                    }
                }
            }
            ));
            __builder2.AddAttribute(67, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.AddMarkupContent(68, "<h3 class=\"set-grouplabel\">Updates</h3>\r\n            ");
                __builder3.OpenElement(69, "div");
                __builder3.AddAttribute(70, "class", "set-row");
                __builder3.AddMarkupContent(71, "<span class=\"set-row-t\"><span class=\"set-row-n\">What changed recently</span>\r\n                    <span class=\"set-row-k\">What changed on the screens you use in the last two months, whether you have seen it or not.</span></span>\r\n                ");
                __builder3.OpenComponent<global::EvtaRel.UI.Components.DsButtonControl>(72);
                __builder3.AddComponentParameter(73, "Label", "Show");
                __builder3.AddComponentParameter(74, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ShowWhatChangedAsync)));
                __builder3.CloseComponent();
                __builder3.CloseElement();
                if (Updates.IsEnabled)
                {
                    __builder3.OpenElement(75, "div");
                    __builder3.AddAttribute(76, "class", "set-row");
                    __builder3.OpenElement(77, "span");
                    __builder3.AddAttribute(78, "class", "set-row-t");
                    __builder3.OpenElement(79, "span");
                    __builder3.AddAttribute(80, "class", "set-row-n");
                    __builder3.AddContent(81, _checkResult ?? "Last checked");
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(82, "\r\n                        ");
                    __builder3.OpenElement(83, "span");
                    __builder3.AddAttribute(84, "class", "set-row-k");
                    __builder3.AddContent(85, CheckedLine);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    // Check now appears only when Idle with nothing available. Otherwise the Now
                    // area already carries the action to take.
                    if (_stage == UpdateStage.Idle)
                    {
                        string? __RZ_LocalValue_2 = null;
                        if ((__RZ_LocalValue_2 = Available) is not { Length: > 0 })
                        {
                            __builder3.OpenComponent<global::EvtaRel.UI.Components.DsButtonControl>(86);
                            __builder3.AddComponentParameter(87, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string)(_checking ? "Checking…" : "Check now")));
                            __builder3.AddComponentParameter(88, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_checking));
                            __builder3.AddComponentParameter(89, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, CheckAsync)));
                            __builder3.CloseComponent();
                        }
                    }
                    __builder3.CloseElement();
                }
                else
                {
                    __builder3.AddMarkupContent(90, "<p class=\"set-note\">\r\n                    This copy cannot update itself: either no release feed is configured, or it is running from a build folder\r\n                    rather than an install. There is no channel, no install date and no check to run, so none is shown.\r\n                </p>");
                }
                {
                    string? __RZ_LocalValue_3 = null;
                    if ((__RZ_LocalValue_3 = _updateFailure) is { Length: > 0 })
                    {
                        __builder3.OpenElement(91, "p");
                        __builder3.AddAttribute(92, "class", "set-failure");
                        __builder3.AddAttribute(93, "role", "alert");
                        __builder3.AddContent(94, __RZ_LocalValue_3);
                        __builder3.CloseElement();
                    }
                }
                // The heading appears whenever either row below will show, so an unsupported build
                // with an install date still has its heading.
                if (Updates.IsEnabled || Updates.InstalledOnUtc != null)
                {
                    __builder3.AddMarkupContent(95, "<h3 class=\"set-grouplabel\">This copy</h3>");
                }
                if (Updates.IsEnabled)
                {
                    __builder3.OpenElement(96, "div");
                    __builder3.AddAttribute(97, "class", "set-row");
                    __builder3.AddMarkupContent(98, "<span class=\"set-row-t\"><span class=\"set-row-n\">Channel</span></span>\r\n                        ");
                    __builder3.OpenElement(99, "span");
                    __builder3.AddAttribute(100, "class", "set-row-v");
                    __builder3.AddContent(101, Channel);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }
                if (Updates.InstalledOnUtc is { } installed)
                {
                    __builder3.OpenElement(102, "div");
                    __builder3.AddAttribute(103, "class", "set-row");
                    __builder3.AddMarkupContent(104, "<span class=\"set-row-t\"><span class=\"set-row-n\">Installed</span></span>\r\n                        ");
                    __builder3.OpenElement(105, "span");
                    __builder3.AddAttribute(106, "class", "set-row-v");
                    __builder3.AddContent(107, NzStamp.ToStamp(NzClock.ToNz(installed), "d MMMM yyyy"));
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(108, "\r\n\r\n    ");
            __builder2.OpenComponent<global::EvtaRel.UI.Components.DsSection>(109);
            __builder2.AddComponentParameter(110, "Key", "signin");
            __builder2.AddComponentParameter(111, "Title", "Sign-in");
            __builder2.AddComponentParameter(112, "Lead", "How you sign in to Raldalio on this computer.");
            __builder2.AddComponentParameter(113, "Label", "Signed in as");
            __builder2.AddComponentParameter(114, "Figure", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Auth.Username ?? "Nobody"));
            __builder2.AddComponentParameter(115, "Sub", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(Auth.TenantName));
            __builder2.AddComponentParameter(116, "Note", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(string.Empty));
            __builder2.AddAttribute(117, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.AddMarkupContent(118, "<h3 class=\"set-grouplabel\">The sign-in screen</h3>\r\n            ");
                __builder3.OpenElement(119, "div");
                __builder3.AddAttribute(120, "class", "set-row");
                __builder3.OpenElement(121, "span");
                __builder3.AddAttribute(122, "class", "set-row-t");
                __builder3.AddMarkupContent(123, "<span class=\"set-row-n\">Remember my sign-in name</span>\r\n                    ");
                __builder3.OpenElement(124, "span");
                __builder3.AddAttribute(125, "class", "set-row-k");
                __builder3.AddContent(126, _remembered is { Length: > 0 } ? "Fills in " + _remembered + " next time. Never the password." : "The sign-in screen starts blank on this computer.");
                __builder3.CloseElement();
                __builder3.CloseElement();
                __builder3.AddMarkupContent(127, "\r\n                ");
                __builder3.OpenComponent<global::EvtaRel.UI.Components.DsSwitch>(128);
                __builder3.AddComponentParameter(129, "On", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_remembered is not null));
                __builder3.AddComponentParameter(130, "OnChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, (bool _) => { return ToggleRememberAsync(); })));
                __builder3.AddComponentParameter(131, "AriaLabel", "Remember my sign-in name");
                __builder3.AddComponentParameter(132, "Small", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.AddMarkupContent(133, "\r\n            ");
                __builder3.AddMarkupContent(134, "<p class=\"set-note\">\r\n                On a computer other people also use, leave this off. The name on the sign-in screen tells the next person who was\r\n                last here.\r\n            </p>");
                {
                    string? __RZ_LocalValue_4 = null;
                    if ((__RZ_LocalValue_4 = _rememberFailure) is not null)
                    {
                        __builder3.OpenElement(135, "p");
                        __builder3.AddAttribute(136, "class", "set-failure");
                        __builder3.AddAttribute(137, "role", "alert");
                        __builder3.AddContent(138, __RZ_LocalValue_4);
                        __builder3.CloseElement();
                    }
                }
                // Quick sign-in, passkeys, presence and offline are all left out when IsValraNix is
                // set; the pane then keeps only version, sign-in name, drafts and support.
                if (!Auth.IsValraNix)
                {
                    __builder3.OpenComponent<global::EvtaRel.UI.Settings.ThisComputerQuickSignIn>(139);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(140, "\r\n                ");
                    __builder3.OpenComponent<global::EvtaRel.UI.Settings.PasskeyRows>(141);
                    __builder3.CloseComponent();
                }
            }
            ));
            __builder2.CloseComponent();
            if (!Auth.IsValraNix)
            {
                __builder2.OpenComponent<global::EvtaRel.UI.Settings.ThisComputerPresence>(142);
                __builder2.CloseComponent();
            }
            __builder2.OpenComponent<global::EvtaRel.UI.Components.DsSection>(143);
            __builder2.AddComponentParameter(144, "Key", "drafts");
            __builder2.AddComponentParameter(145, "Title", "Drafts");
            __builder2.AddComponentParameter(146, "Lead", "What you have typed and not saved yet.");
            __builder2.AddComponentParameter(147, "Label", "Part-written");
            __builder2.AddComponentParameter(148, "Figure", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(DraftsFigure));
            __builder2.AddComponentParameter(149, "Sub", "Kept on this computer only, and never sent anywhere.");
            __builder2.AddAttribute(150, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<global::EvtaRel.UI.Settings.ThisComputerDrafts>(151);
                // DraftsChanged rereads the inventory when the child reports a change, and the
                // callback re-renders this pane so the count in its corner updates.
                __builder3.AddComponentParameter(152, "Changed", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, DraftsChanged)));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            if (!Auth.IsValraNix)
            {
                __builder2.OpenComponent<global::EvtaRel.UI.Settings.ThisComputerOffline>(153);
                // This reference is what SupportLines reads _offline from. It is set only after
                // this child has rendered.
                __builder2.AddComponentReferenceCapture(154, (object __value) => {
                    _offline = (global::EvtaRel.UI.Settings.ThisComputerOffline)__value;
                }
                );
                __builder2.CloseComponent();
            }
            __builder2.OpenComponent<global::EvtaRel.UI.Components.DsSection>(155);
            __builder2.AddComponentParameter(156, "Key", "support");
            __builder2.AddComponentParameter(157, "Title", "Support");
            __builder2.AddComponentParameter(158, "Lead", "Everything a support call asks for, in one block you can paste into an email.");
            __builder2.AddAttribute(159, "Now", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.OpenComponent<global::EvtaRel.UI.Components.DsButtonControl>(160);
                __builder3.AddComponentParameter(161, "Label", "Copy support details");
                __builder3.AddComponentParameter(162, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, CopySupportDetailsAsync)));
                __builder3.CloseComponent();
                {
                    string? __RZ_LocalValue_5 = null;
                    if ((__RZ_LocalValue_5 = _copyState) is { Length: > 0 })
                    {
                        __builder3.OpenElement(163, "span");
                        __builder3.AddAttribute(164, "class", "set-nowline");
                        __builder3.AddAttribute(165, "role", "status");
                        __builder3.AddContent(166, __RZ_LocalValue_5);
                        __builder3.CloseElement();
                    }
                }
            }
            ));
            __builder2.AddAttribute(167, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
                __builder3.AddMarkupContent(168, "<h3 class=\"set-grouplabel\">What it holds</h3>\r\n            ");
                __builder3.AddMarkupContent(169, "<p class=\"set-note\"><b>Nothing about any client is in it</b>: no names, no records, nothing you have typed.</p>\r\n            ");
                __builder3.OpenElement(170, "div");
                __builder3.AddAttribute(171, "class", "set-support");
                __builder3.AddAttribute(172, "aria-label", "The support details");
                // The block shown on the page is rebuilt from SupportLines on every render, so it
                // always matches what Copy writes.
                foreach (var line in SupportLines())
                {
                    __builder3.OpenElement(173, "span");
                    __builder3.AddContent(174, line);
                    __builder3.CloseElement();
                }
                __builder3.CloseElement();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// Nested and private: the stage is page-only state and is never stored, so a new page instance
    /// starts Idle unless an earlier download is found.
    /// </summary>
    private enum UpdateStage { Idle, Downloading, Ready, Restarting }
}
