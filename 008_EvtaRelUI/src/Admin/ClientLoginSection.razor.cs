/*
 * Shows a client's main login and the logins under it, and lets the user make, share, invite,
 * reset, switch on or off and end them through the API client. OnParametersSetAsync loads the
 * logins once per PersonId into _logins, and BuildRenderTree draws only from that state, so
 * nothing is shown until a load succeeds. Each action goes through Run, which lets one call run at
 * a time and keeps any error as _failure. Each action also stores the updated logins the server
 * sends back, so no second load is needed. Switching the main login off and ending a login under
 * it take two steps: the row button only opens a DsConfirm, and that dialog's confirm handler
 * makes the call. When a FreshnessTracker is cascaded, it can call RefreshAsync to reload the
 * list.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The main login of a client and the logins under it, with what can be done to each.
/// Switching the main login off stops every login under it as well, until it is switched on again.
/// </summary>
public class ClientLoginSection : ComponentBase, System.IDisposable
{
    /// <summary>
    /// Changing this to a different id drops all shown state and loads again. Setting the same id
    /// again keeps the current state.
    /// </summary>
    [Parameter, EditorRequired] public int PersonId { get; set; }

    // Their being open is what asks whether they changed anywhere else.
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Raised after making, sharing, resetting or inviting succeeds. It is not raised after
    /// switching the main login or ending a login under it.
    /// </summary>
    [Parameter] public EventCallback OnLoginGiven { get; set; }

    /// <summary>
    /// Every read and change goes through this client. Each change call returns the updated logins,
    /// and that result replaces _logins.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The PersonId whose logins were last asked for. It starts at 0, so a PersonId of 0 counts as
    /// already loaded and is never fetched.
    /// </summary>
    private int _loadedFor;
    /// <summary>
    /// Null before the first load and after a failed load. In both cases BuildRenderTree renders
    /// nothing at all.
    /// </summary>
    private ClientLoginsDto? _logins;
    /// <summary>
    /// The last make, share, reset or invite result. While it is set, the result panel stays on
    /// screen until Done clears it or PersonId changes.
    /// </summary>
    private ClientLoginMadeDto? _made;
    /// <summary>
    /// The user message from the last failed action. Run clears it when the next action starts.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// True while an action runs. It disables every action button and changes the confirm labels to
    /// "Switching off…".
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Opens the main login's switch-off confirm. It is cleared only by cancelling or by a
    /// successful switch, so after a failure the dialog stays open.
    /// </summary>
    private bool _askingOff;
    /// <summary>
    /// The row under the main login waiting for the end confirm. Non-null opens that dialog, and
    /// EndAsync reads its Id.
    /// </summary>
    private ClientLoginRowDto? _ending;
    /// <summary>
    /// Set on the first parameter pass if a tracker is cascaded. It is told when a load succeeds
    /// and is disposed with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match frames between renders.
    /// Rows in the loop reuse the same numbers, and any added call needs a number of its own.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendering stops here while _logins is null, so no heading, error or dialog appears
        // before a load succeeds.
        if (_logins is not { } l) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-sec");
        builder.AddAttribute(2, "data-client-logins", "1");

        builder.OpenComponent<DsCardHead>(3);
        builder.AddComponentParameter(4, "Title", "Client login");
        builder.AddComponentParameter(5, "Level", 3);
        builder.AddComponentParameter(6, "CountWords", MainChip(l));
        // The header's Actions fragment captures l. It renders the make button only when changes
        // are allowed, there is no main login and nothing blocks making one.
        RenderFragment actions = inner =>
        {
            if (!l.CanChange || l.Main is not null || l.CannotMake is not null) return;
            inner.OpenElement(8, "button");
            inner.AddAttribute(9, "type", "button");
            inner.AddAttribute(10, "class", "tm-btn");
            inner.AddAttribute(11, "data-t", "accent");
            inner.AddAttribute(12, "disabled", _busy);
            inner.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MakeAsync));
            inner.AddContent(14, MakeLabel(l));
            inner.CloseElement();
        };
        builder.AddAttribute(7, "Actions", actions);
        builder.CloseComponent();

        // The result panel after make, share, reset or invite. When the person already signs in,
        // only that note is shown. Otherwise the code message is shown first, and the text that
        // follows depends on whether a sign-in name came back.
        if (_made is { } made)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "adm-cl-made");
            builder.AddAttribute(17, "role", "status");
            if (made.AlreadySignsIn)
            {
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "tm-k");
                builder.AddContent(20, made.Username + " already signs in, so their password was left as it was.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "tm-k");
                // CodeSays comes from the server. When it is null, the fallback text is shown
                // instead.
                builder.AddContent(23, made.CodeSays ?? "No code was sent.");
                builder.CloseElement();

                var username = made.Username;
                // With a sign-in name, the person picks only a password, and the name is shown
                // with a copy button. Without one, they set up the whole account from the code.
                if (!string.IsNullOrEmpty(username))
                {
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "tm-k");
                    builder.AddContent(26, "They choose their own password with it. It lasts as long as any reset code; when it runs out, they can use Forgot password on the sign-in screen for another.");
                    builder.CloseElement();
                    builder.AddMarkupContent(27, " ");
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "class", "adm-cl-cred ds-copy-host");
                    builder.AddMarkupContent(30, "<span class=\"tm-k\">Sign-in name</span> ");
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "adm-mono");
                    builder.AddContent(33, username);
                    builder.CloseElement();
                    builder.AddMarkupContent(34, " ");
                    builder.OpenComponent<DsCopyGlyph>(35);
                    builder.AddComponentParameter(36, "Value", username);
                    builder.AddComponentParameter(37, "Title", "Copy the sign-in name");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "tm-k");
                    builder.AddContent(40, "They set up their own account with the code, choosing their own sign-in name and password. It works for 7 days; their Logins show whether they have done it, and can send it again.");
                    builder.CloseElement();
                }
            }
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "tm-rowbtn");
            // Done only hides the panel. _logins already holds the updated state from the action.
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _made = null; }));
            builder.AddContent(45, "Done");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The error sits under the heading. It is shown whichever action failed, including actions
        // started from a confirm dialog.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(46);
            builder.AddComponentParameter(47, "Title", "That did not go through");
            builder.AddComponentParameter(48, "Message", failure);
            builder.CloseComponent();
        }

        // With a main login, its row comes first, then one row per login under it. Without one, a
        // line explains why.
        if (l.Main is { } main)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "adm-rows");

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "adm-row");
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "tm-stack");
            builder.OpenElement(55, "span");
            builder.AddAttribute(56, "class", "adm-row-line");
            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "tm-v");
            builder.AddContent(59, main.Name);
            builder.CloseElement();
            builder.AddMarkupContent(60, " ");
            builder.OpenComponent<DsChip>(61);
            builder.AddComponentParameter(62, "Label", "Main login");
            builder.CloseComponent();
            builder.AddMarkupContent(63, " ");
            builder.OpenComponent<DsChip>(64);
            builder.AddComponentParameter(65, "Label", main.On ? "On" : "Off");
            builder.AddComponentParameter(66, "Tone", main.On ? "neutral" : "warn");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(67, " ");
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "tm-k");
            builder.AddContent(70, MainLine(l, main));
            builder.CloseElement();
            // LastSent and InvitationLine are optional server-made texts. A span is added only
            // when the value is non-null.
            if (main.LastSent is { } mainSent)
            {
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "tm-k");
                builder.AddAttribute(73, "data-last-sent", "1");
                builder.AddContent(74, mainSent);
                builder.CloseElement();
            }
            if (main.InvitationLine is { } mainInvitation)
            {
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "tm-k");
                builder.AddAttribute(77, "data-invitation", main.AccountState);
                builder.AddContent(78, mainInvitation);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Sharing is offered only when the server says it can be shared. It is independent of
            // CanChange.
            if (l.CanShare)
            {
                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "type", "button");
                builder.AddAttribute(81, "class", "tm-rowbtn");
                builder.AddAttribute(82, "disabled", _busy);
                builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShareAsync));
                builder.AddContent(84, "Share with " + l.ClientFirst);
                builder.CloseElement();
            }

            // Three button sets for the main login. If it is on and has an AccountState, it gets
            // invite plus switch off. If it is on without one, it gets reset plus switch off. If
            // it is off, it gets only switch on, which runs at once without a confirm.
            if (l.CanChange)
            {
                if (main.On && main.AccountState is { } mainState)
                {
                    builder.OpenElement(85, "button");
                    builder.AddAttribute(86, "type", "button");
                    builder.AddAttribute(87, "class", "tm-rowbtn");
                    builder.AddAttribute(88, "disabled", _busy);
                    builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InviteAsync(main.Id)));
                    builder.AddContent(90, InviteLabel(mainState));
                    builder.CloseElement();
                    builder.AddMarkupContent(91, " ");
                    builder.OpenElement(92, "button");
                    builder.AddAttribute(93, "type", "button");
                    builder.AddAttribute(94, "class", "tm-rowbtn");
                    builder.AddAttribute(95, "data-t", "danger");
                    builder.AddAttribute(96, "disabled", _busy);
                    // This only opens the confirm. The switch itself runs from the dialog's
                    // OnConfirm.
                    builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _askingOff = true; }));
                    builder.AddContent(98, "Switch off");
                    builder.CloseElement();
                }
                else if (main.On)
                {
                    builder.OpenElement(99, "button");
                    builder.AddAttribute(100, "type", "button");
                    builder.AddAttribute(101, "class", "tm-rowbtn");
                    builder.AddAttribute(102, "disabled", _busy);
                    builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PasswordAsync(main.Id)));
                    builder.AddContent(104, "Send a reset");
                    builder.CloseElement();
                    builder.AddMarkupContent(105, " ");
                    builder.OpenElement(106, "button");
                    builder.AddAttribute(107, "type", "button");
                    builder.AddAttribute(108, "class", "tm-rowbtn");
                    builder.AddAttribute(109, "data-t", "danger");
                    builder.AddAttribute(110, "disabled", _busy);
                    builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _askingOff = true; }));
                    builder.AddContent(112, "Switch off");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(113, "button");
                    builder.AddAttribute(114, "type", "button");
                    builder.AddAttribute(115, "class", "tm-rowbtn");
                    builder.AddAttribute(116, "disabled", _busy);
                    builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchAsync(true)));
                    builder.AddContent(118, "Switch on");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            // Rows under the main login. A suspended row, stopped along with the main login, gets
            // no buttons at all.
            foreach (var row in l.Under)
            {
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "adm-row");
                builder.OpenElement(121, "span");
                builder.AddAttribute(122, "class", "tm-stack");
                builder.OpenElement(123, "span");
                builder.AddAttribute(124, "class", "adm-row-line");
                builder.OpenElement(125, "span");
                builder.AddAttribute(126, "class", "tm-v");
                builder.AddContent(127, row.Name);
                builder.CloseElement();
                builder.AddMarkupContent(128, " ");
                builder.OpenComponent<DsChip>(129);
                builder.AddComponentParameter(130, "Label", row.KindLabel);
                builder.CloseComponent();
                builder.AddMarkupContent(131, " ");
                builder.OpenComponent<DsChip>(132);
                builder.AddComponentParameter(133, "Label", RowState(row));
                builder.AddComponentParameter(134, "Tone", row.On ? "neutral" : "warn");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(135, " ");
                builder.OpenElement(136, "span");
                builder.AddAttribute(137, "class", "tm-k");
                builder.AddContent(138, RowLine(row));
                builder.CloseElement();
                if (row.LastSent is { } rowSent)
                {
                    builder.OpenElement(139, "span");
                    builder.AddAttribute(140, "class", "tm-k");
                    builder.AddAttribute(141, "data-last-sent", "1");
                    builder.AddContent(142, rowSent);
                    builder.CloseElement();
                }
                if (row.InvitationLine is { } rowInvitation)
                {
                    builder.OpenElement(143, "span");
                    builder.AddAttribute(144, "class", "tm-k");
                    builder.AddAttribute(145, "data-invitation", row.AccountState);
                    builder.AddContent(146, rowInvitation);
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (l.CanChange && !row.Suspended)
                {
                    // A row that has an AccountState is handled by invitation. A row without one
                    // gets a password reset instead.
                    if (row.AccountState is { } rowState)
                    {
                        builder.OpenElement(147, "button");
                        builder.AddAttribute(148, "type", "button");
                        builder.AddAttribute(149, "class", "tm-rowbtn");
                        builder.AddAttribute(150, "disabled", _busy);
                        builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InviteAsync(row.Id)));
                        builder.AddContent(152, InviteLabel(rowState));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(153, "button");
                        builder.AddAttribute(154, "type", "button");
                        builder.AddAttribute(155, "class", "tm-rowbtn");
                        builder.AddAttribute(156, "disabled", _busy);
                        builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PasswordAsync(row.Id)));
                        builder.AddContent(158, "Send a reset");
                        builder.CloseElement();
                    }
                    builder.OpenElement(159, "button");
                    builder.AddAttribute(160, "type", "button");
                    builder.AddAttribute(161, "class", "tm-rowbtn");
                    builder.AddAttribute(162, "data-t", "danger");
                    builder.AddAttribute(163, "disabled", _busy);
                    // Keeps the whole row so the confirm can show its name and EndAsync can use
                    // its Id.
                    builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _ending = row; }));
                    builder.AddContent(165, "Switch off");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "tm-empty");
            builder.AddContent(168, NoMainLine(l));
            builder.CloseElement();
        }

        builder.OpenElement(169, "span");
        builder.AddAttribute(170, "class", "adm-cap");
        builder.AddContent(171, Caption(l));
        builder.CloseElement();
        builder.CloseElement();

        // Both dialogs share this label because only one action can run at a time.
        var confirmLabel = _busy ? "Switching off…" : "Switch off";

        // Both DsConfirm components are always rendered, and their Open parameter decides whether
        // they show. The body lists the affected logins through UnderWords.
        builder.OpenComponent<DsConfirm>(172);
        builder.AddComponentParameter(173, "Open", _askingOff);
        builder.AddComponentParameter(174, "Title", "Switch the main login off?");
        builder.AddComponentParameter(175, "Body", "This stops every login under it as well: " + UnderWords(l)
            + ". Each comes back as it was when the main login is switched on again.");
        builder.AddComponentParameter(176, "ConfirmLabel", confirmLabel);
        builder.AddComponentParameter(177, "Danger", true);
        builder.AddComponentParameter(178, "OnCancel", EventCallback.Factory.Create(this, () => { _askingOff = false; }));
        builder.AddComponentParameter(179, "OnConfirm", EventCallback.Factory.Create(this, () => SwitchAsync(false)));
        builder.CloseComponent();

        builder.OpenComponent<DsConfirm>(180);
        builder.AddComponentParameter(181, "Open", _ending is not null);
        // When _ending is null, the title still builds with an empty name, but the dialog is
        // closed.
        builder.AddComponentParameter(182, "Title", "Switch off " + _ending?.Name + "'s login?");
        builder.AddComponentParameter(183, "Body", "It is taken away for good. A new one can be made if they need it again.");
        builder.AddComponentParameter(184, "ConfirmLabel", confirmLabel);
        builder.AddComponentParameter(185, "Danger", true);
        builder.AddComponentParameter(186, "OnCancel", EventCallback.Factory.Create(this, () => { _ending = null; }));
        builder.AddComponentParameter(187, "OnConfirm", EventCallback.Factory.Create(this, EndAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Disposing the freshness source stops the tracker from calling RefreshAsync after the
    /// component is gone.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    protected override async Task OnParametersSetAsync()
    {
        // ??= registers with the tracker only once, even though this runs on every parameter
        // change.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        // Any other parameter change, such as a new Freshness or OnLoginGiven, keeps the loaded
        // state and does not reload.
        if (_loadedFor == PersonId) return;

        _loadedFor = PersonId;
        // Clearing these first means the old person's logins, result panel and error are not shown
        // while the new person's load is pending.
        _logins = null;
        _made = null;
        _failure = null;
        await LoadAsync();
    }

    /// <summary>
    /// Any exception leaves _logins null, so the section disappears rather than showing stale data.
    /// Loaded is reported only after a successful fetch.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            _logins = await Api.GetClientLoginsAsync(PersonId);
            _freshnessSource?.Loaded();
        }
        catch (Exception)
        {
            _logins = null;
        }
    }

    /// <summary>
    /// Called by the tracker, possibly outside a render. It reloads without clearing _made or
    /// _failure, and InvokeAsync moves StateHasChanged onto the renderer's context.
    /// </summary>
    private async Task RefreshAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// For example, no main login gives "None yet", and a main login that is switched off gives
    /// "Off".
    /// </summary>
    private static string MainChip(ClientLoginsDto l)
        => l.Main is null ? "None yet" : l.Main.On ? "On" : "Off";

    /// <summary>
    /// When a primary contact exists, the login is made in that contact's name. Otherwise it is
    /// made in the client's own name.
    /// </summary>
    private static string MakeLabel(ClientLoginsDto l)
        => l.PrimaryContactName is { } name
            ? "Make the main login for " + name
            : "Make " + l.ClientFirst + "'s main login";

    /// <summary>
    /// For example, a client-owned main login with sign-in name "jo" reads as the client's first
    /// name + "'s own · sign-in name jo". Without a Username, the " · sign-in name" part is left
    /// off.
    /// </summary>
    private static string MainLine(ClientLoginsDto l, ClientLoginRowDto main)
    {
        string basis = main.IsClient
            ? l.ClientFirst + "'s own"
            : "In the name of " + main.Name + ", the primary contact";
        return main.Username is { } name ? basis + " · sign-in name " + name : basis;
    }

    /// <summary>
    /// A server reason in CannotMake takes precedence over both default explanations. It is the
    /// same condition that hides the make button.
    /// </summary>
    private static string NoMainLine(ClientLoginsDto l)
        => l.CannotMake ?? (l.PrimaryContactName is { } contact
            ? "No main login yet. It is made in the name of " + contact
                + ", the primary contact, who can share it with " + l.ClientFirst + "."
            : "No main login yet. " + l.ClientFirst + " has no primary contact, so it is made in their own name.");

    /// <summary>
    /// Suspended is checked before On, so a suspended row always reads "Off with the main login",
    /// whatever its own On flag says.
    /// </summary>
    private static string RowState(ClientLoginRowDto r)
        => r.Suspended ? "Off with the main login" : (r.On ? "On" : "Off");

    /// <summary>
    /// Joins the parts with " · ". For example, sign-in name "jo" with ticks Bookings and Invoices
    /// gives "sign-in name jo · Bookings, Invoices". A Family or Client row with no ticks says
    /// "nothing ticked yet". Another kind with no username and no ticks gives an empty string.
    /// </summary>
    private static string RowLine(ClientLoginRowDto r)
    {
        var parts = new System.Collections.Generic.List<string>();
        if (r.Username is { } username) parts.Add("sign-in name " + username);
        if (r.TickLabels.Count > 0) parts.Add(string.Join(", ", r.TickLabels));
        else if (r.Kind is Raldalio.Core.People.ClientLoginKind.Family or Raldalio.Core.People.ClientLoginKind.Client)
            parts.Add("nothing ticked yet");
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Completes the confirm sentence. 0 rows gives "there are none yet", 1 row gives that login's
    /// name with "'s", and 3 rows gives "3 logins".
    /// </summary>
    private static string UnderWords(ClientLoginsDto l)
        => l.Under.Count switch
        {
            0 => "there are none yet",
            1 => l.Under[0].Name + "'s",
            _ => string.Concat(l.Under.Count, " logins"),
        };

    private static string Caption(ClientLoginsDto l)
        => "The main login is made by your organisation and stays with the person it was made for. "
            + l.ClientFirst + " decides who else gets a login and what each may do; your organisation "
            + "changes them when " + l.ClientFirst + " asks it to step in.";

    /// <summary>
    /// The single entry point for actions. A second call while _busy is ignored rather than queued.
    /// Any exception becomes a user message in _failure, and _busy is reset in finally so buttons
    /// come back even after a failure.
    /// </summary>
    private async Task Run(System.Func<Task> act)
    {
        if (_busy) return;
        _busy = true;
        _failure = null;
        try { await act(); }
        catch (System.Exception ex)
        {
            _failure = Raldalio.Client.ExceptionUserMessageExtensions.ToUserMessage(ex);
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Makes the main login, shows the result panel and updates the list from the same response. If
    /// OnLoginGiven throws, Run reports a failure even though _logins and _made are already
    /// updated.
    /// </summary>
    private Task MakeAsync() => Run(async () =>
    {
        var done = await Api.MakeClientMainLoginAsync(PersonId);
        _logins = done.Logins;
        _made = done;
        await OnLoginGiven.InvokeAsync();
    });

    private Task ShareAsync() => Run(async () =>
    {
        // PersonId and uint.MaxValue are passed to the API as they stand. The returned logins and
        // result panel are handled the same way as for making.
        var done = await Api.ShareClientLoginAsync(PersonId, uint.MaxValue);
        _logins = done.Logins;
        _made = done;
        await OnLoginGiven.InvokeAsync();
    });

    /// <summary>
    /// Used both to switch on directly and, with false, from the confirm. The switch-off dialog
    /// closes only once the server call succeeds.
    /// </summary>
    private Task SwitchAsync(bool on) => Run(async () =>
    {
        _logins = await Api.SwitchClientMainLoginAsync(PersonId, on);
        _askingOff = false;
    });

    /// <summary>
    /// Sends a password reset for one login, and the new code is shown through the result panel.
    /// </summary>
    private Task PasswordAsync(int loginId) => Run(async () =>
    {
        var done = await Api.NewClientLoginPasswordAsync(PersonId, loginId);
        _logins = done.Logins;
        _made = done;
        await OnLoginGiven.InvokeAsync();
    });

    /// <summary>
    /// Only the exact state "NotInvited" gives the first-time label. Any other state string reads
    /// as a resend.
    /// </summary>
    private static string InviteLabel(string state) => state == "NotInvited"
        ? "Send an invitation"
        : "Send again";

    private Task InviteAsync(int loginId) => Run(async () =>
    {
        var done = await Api.InviteClientLoginAgainAsync(PersonId, loginId);
        _logins = done.Logins;
        _made = done;
        await OnLoginGiven.InvokeAsync();
    });

    /// <summary>
    /// Ends the login picked in the end confirm. If the dialog was cleared in the meantime, nothing
    /// is sent. _ending is cleared only on success, so a failed end leaves the dialog open for
    /// another try.
    /// </summary>
    private Task EndAsync() => Run(async () =>
    {
        if (_ending is not { } ending) return;
        _logins = await Api.EndClientLoginAsync(PersonId, ending.Id);
        _ending = null;
    });
}
