/*
 * Shows the person's Microsoft mailbox link in a settings pane, with buttons to link or unlink it,
 * a summary of what the link is used for, an Outlook calendar section and a phone setup card. If
 * the mailbox service reports itself unavailable, only the phone card renders, and the pane
 * neither subscribes to changes nor loads anything. Otherwise, on initialization the pane
 * subscribes to the mailbox's Changed event and, when a freshness tracker cascades in, registers a
 * reload callback with it. Each load refreshes the merge permission, the mailbox state and the
 * calendar. Linking and unlinking are handed to the mailbox service, while the pane keeps only a
 * busy flag and the last error text.
 */
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Settings;

/// <summary>The accounts the person has linked for themselves. Microsoft's sign-in happens on
/// Microsoft's own page, never in Raldalio.</summary>
public class LinkedAccountsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// True while a link attempt awaits Microsoft. It disables the account button, switches link
    /// labels to the waiting text, adds the status note and makes LinkAsync ignore repeat clicks.
    /// </summary>
    private bool _linking;
    /// <summary>
    /// Starts true, so the chip and note assume permission to merge until the permissions call
    /// answers; a failed call leaves whatever value was there before.
    /// </summary>
    private bool _mayMerge = true;
    /// <summary>
    /// Set by the reference capture during rendering, so it is still null when the first LoadAsync
    /// runs from OnInitializedAsync, and that first load skips the calendar.
    /// </summary>
    private OutlookCalendarSection? _calendar;
    /// <summary>
    /// Text returned by Mailbox.LinkAsync; null hides the alert. Both link and unlink clear it
    /// before calling the mailbox.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Registered at most once because of ??=, and disposed with the pane.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// When no tracker cascades in, nothing is registered, freshness reloads never happen and
    /// Loaded is never reported.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IMicrosoftMailbox Mailbox { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read once per render and captured by the nested fragments, so the figure, sub line,
        // account rows and chip all use the same value.
        var link = Mailbox.Link;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "set-pane");
        builder.OpenComponent<DsSectionPage>(2);
        builder.AddComponentParameter(3, "AriaLabel", "Linked accounts");
        builder.AddComponentParameter(4, "IdPrefix", "set-ln-");
        builder.AddComponentParameter(5, "Foot", "Linked to you alone. Nobody else can use them.");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
        {
            // Without an available mailbox, the Outlook section and calendar are skipped and only
            // the phone card renders.
            if (Mailbox.Available)
            {
                page.OpenComponent<DsSection>(7);
                page.AddComponentParameter(8, "Key", "outlook");
                page.AddComponentParameter(9, "Title", "Microsoft Outlook");
                page.AddComponentParameter(10, "Lead", "Your work Microsoft account, for the emails you send from Raldalio.");
                page.AddComponentParameter(11, "Label", "Your account");
                page.AddComponentParameter(12, "Figure", MailboxWords.Now(link.State));
                // Every state except None shows the linked address, including the expired state.
                page.AddComponentParameter(13, "Sub", link.State == MailboxState.None ? "Your work Microsoft 365 account" : link.Address);
                page.AddAttribute(14, "About", (RenderFragment)(about =>
                {
                    about.AddMarkupContent(15, "<p>You sign in on Microsoft's own page, in your browser, so Raldalio never sees your password.</p>\r\n            ");
                    about.AddMarkupContent(16, "<p>Linking another account replaces the one before. Unlinking stops anything going from your mailbox.</p>");
                }));
                page.AddAttribute(17, "ChildContent", (RenderFragment)(section =>
                {
                    RenderAccount(section, link);
                    RenderUse(section, link);
                }));
                page.CloseComponent();
                // The sequence numbers continue from 106 because 7–105 are taken by the section
                // and the RenderAccount and RenderUse helpers, and the diff relies on each one
                // being a fixed, distinct constant.
                page.OpenComponent<OutlookCalendarSection>(106);
                // The reference lets LoadAsync reload the calendar on later freshness refreshes.
                page.AddComponentReferenceCapture(107, value => _calendar = (OutlookCalendarSection)value);
                page.CloseComponent();
            }
            page.OpenComponent<PhoneSetupCard>(108);
            page.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Picks one of three views from link.State, then appends the waiting note and any error,
    /// whatever the state.
    /// </summary>
    private void RenderAccount(RenderTreeBuilder b, MailboxLink link)
    {
        b.AddMarkupContent(18, "<h3 class=\"set-grouplabel\">Account</h3>");
        // Any state other than None or Linked falls to the final branch, the expired view
        // with "Sign in again".
        if (link.State == MailboxState.None)
        {
            b.OpenElement(19, "div");
            b.AddAttribute(20, "class", "set-row");
            b.OpenElement(21, "span");
            b.AddAttribute(22, "class", "set-row-t");
            b.OpenElement(23, "span");
            b.AddAttribute(24, "class", "set-row-n");
            b.AddContent(25, "Not linked");
            b.CloseElement();
            b.AddMarkupContent(26, "\r\n                        ");
            b.OpenElement(27, "span");
            b.AddAttribute(28, "class", "set-row-k");
            b.AddContent(29, "Your work Microsoft 365 account");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(30, "\r\n                    ");
            b.OpenComponent<DsButtonControl>(31);
            // The label changes only for linking, because the same flag disables the button and
            // LinkAsync resets it in a finally block.
            b.AddComponentParameter(32, "Label", _linking ? "Waiting for Microsoft…" : "Link Outlook");
            b.AddComponentParameter(33, "Disabled", _linking);
            b.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, LinkAsync));
            b.CloseComponent();
            b.CloseElement();
            b.AddMarkupContent(35, "\r\n                ");
            b.OpenElement(36, "p");
            b.AddAttribute(37, "class", "set-note");
            b.AddContent(38, "You sign in on Microsoft's own page. Raldalio never sees your password.");
            b.CloseElement();
        }
        else if (link.State == MailboxState.Linked)
        {
            b.OpenElement(39, "div");
            b.AddAttribute(40, "class", "set-row");
            b.OpenElement(41, "span");
            b.AddAttribute(42, "class", "set-row-t");
            b.OpenElement(43, "span");
            b.AddAttribute(44, "class", "set-row-n set-wrap");
            b.AddContent(45, link.Address);
            b.CloseElement();
            b.AddMarkupContent(46, "\r\n                        ");
            b.OpenElement(47, "span");
            b.AddAttribute(48, "class", "set-row-k");
            b.AddContent(49, MailboxWords.LinkedOn(link.LinkedAt));
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(50, "\r\n                    ");
            b.OpenComponent<DsButtonControl>(51);
            b.AddComponentParameter(52, "Label", "Unlink");
            // Unlink has no guard of its own, so this disable is what keeps it from running during
            // a link attempt.
            b.AddComponentParameter(53, "Disabled", _linking);
            b.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create(this, UnlinkAsync));
            b.CloseComponent();
            b.CloseElement();
            b.AddMarkupContent(55, "\r\n                ");
            b.OpenElement(56, "p");
            b.AddAttribute(57, "class", "set-note");
            b.AddContent(58, "Unlinking stops anything going from your mailbox. Emails already sent stay in your Sent Items.");
            b.CloseElement();
        }
        else
        {
            b.OpenElement(59, "div");
            b.AddAttribute(60, "class", "set-row");
            b.AddAttribute(61, "data-t", "warn");
            b.OpenElement(62, "span");
            b.AddAttribute(63, "class", "set-row-t");
            b.OpenElement(64, "span");
            b.AddAttribute(65, "class", "set-row-n set-wrap");
            b.AddContent(66, link.Address);
            b.CloseElement();
            b.AddMarkupContent(67, "\r\n                        ");
            b.OpenElement(68, "span");
            b.AddAttribute(69, "class", "set-row-k");
            b.AddAttribute(70, "data-t", "warn");
            b.AddContent(71, MailboxWords.SignedOut(link.ExpiredAt));
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(72, "\r\n                    ");
            b.OpenComponent<DsButtonControl>(73);
            b.AddComponentParameter(74, "Label", _linking ? "Waiting for Microsoft…" : "Sign in again");
            b.AddComponentParameter(75, "Disabled", _linking);
            b.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create(this, LinkAsync));
            b.CloseComponent();
            b.CloseElement();
            b.AddMarkupContent(77, "\r\n                ");
            b.OpenElement(78, "p");
            b.AddAttribute(79, "class", "set-note");
            b.AddContent(80, "Until you sign in again, your emails go from your organisation's address.");
            b.CloseElement();
        }
        if (_linking)
            b.AddMarkupContent(81, "<p class=\"set-note\" role=\"status\">Microsoft's sign-in page is open in your browser. Finish there, then come back.</p>");
        // The pattern binds a non-null error, so a null _problem adds no alert element.
        if (_problem is { } problem)
        {
            b.OpenElement(82, "p");
            b.AddAttribute(83, "class", "set-failure");
            b.AddAttribute(84, "role", "alert");
            b.AddContent(85, problem);
            b.CloseElement();
        }
    }

    /// <summary>
    /// Shows the email use row; the chip reads "good" only when the person may merge and the link
    /// is Linked. For example, permission with an expired link gives "neutral".
    /// </summary>
    private void RenderUse(RenderTreeBuilder b, MailboxLink link)
    {
        b.AddMarkupContent(86, "<h3 class=\"set-grouplabel\">Used for</h3>\r\n            ");
        b.OpenElement(87, "div");
        b.AddAttribute(88, "class", "set-row");
        b.OpenElement(89, "span");
        b.AddAttribute(90, "class", "set-row-t");
        b.OpenElement(91, "span");
        b.AddAttribute(92, "class", "set-row-n");
        b.AddContent(93, "Email");
        b.CloseElement();
        b.AddMarkupContent(94, "\r\n                    ");
        b.OpenElement(95, "span");
        b.AddAttribute(96, "class", "set-row-k");
        b.AddContent(97, "Send mail merges from your own mailbox. Copies land in your Sent Items and replies come back to you.");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(98, "\r\n                ");
        b.OpenComponent<DsChip>(99);
        b.AddComponentParameter(100, "Label", MailboxWords.EmailWord(_mayMerge, link.State));
        b.AddComponentParameter(101, "Tone", _mayMerge && link.State == MailboxState.Linked ? "good" : "neutral");
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(102, "\r\n            ");
        b.OpenElement(103, "p");
        b.AddAttribute(104, "class", "set-note");
        b.AddContent(105, MailboxWords.UseNote(_mayMerge));
        b.CloseElement();
    }

    /// <summary>
    /// An unavailable mailbox returns before subscribing, so Dispose's unsubscribe is then a
    /// harmless removal of a handler that was never added.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Mailbox.Available) return;
        Mailbox.Changed += OnChanged;
        // The tracker runs this callback outside the render cycle, so it reloads and then
        // rerenders through InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Any exception from the permissions call is swallowed, so a failure keeps the previous
        // value and the mailbox refresh below still runs.
        try { _mayMerge = (await Api.GetCurrentUserPermissionsAsync()).HasPermission("COMMS_MERGE_SEND"); }
        catch (Exception) { }
        // This refresh is expected to raise Changed when the state moves, and OnChanged rerenders
        // the pane.
        await Mailbox.RefreshAsync();
        if (_calendar is not null) await _calendar.LoadAsync();
        // Reports completion to the tracker only after the permissions, mailbox and calendar loads
        // have finished.
        _freshnessSource?.Loaded();
    }

    /// <summary>
    /// Changed can fire off the renderer's context, so the rerender is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);
    public void Dispose()
    {
        Mailbox.Changed -= OnChanged;
        _freshnessSource?.Dispose();
    }

    private async Task LinkAsync()
    {
        // A second click while waiting does nothing, so only one browser sign-in is started at a
        // time.
        if (_linking) return;
        _linking = true;
        _problem = null;
        // Renders before awaiting, so the waiting label, disabled button and status note appear
        // while Microsoft's page is open.
        StateHasChanged();
        // No explicit rerender follows because the button's EventCallback rerenders this component
        // once the task ends, which also clears the waiting state.
        try { _problem = await Mailbox.LinkAsync(); }
        finally { _linking = false; }
    }

    private async Task UnlinkAsync()
    {
        // Clears any earlier link error; the new unlinked state reaches the pane through Changed,
        // not through a return value.
        _problem = null;
        await Mailbox.UnlinkAsync();
    }
}
