using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Help;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

public partial class RecordWindowRoot : ComponentBase, IAsyncDisposable
{
    private SendFeedbackForm? _feedback;
    private DotNetObjectReference<RecordWindowRoot>? _self;
    private IJSObjectReference? _feedbackKey;
    private (string Name, string Route) _screen;
    private string? _resolving;
    private bool _opensContractors;
    private bool _opensPayments;
    private List<Raldalio.Application.DTOs.Funding.FundingContractorDto>? _contractors;
    private List<Raldalio.Application.DTOs.Funding.FundingPaymentRowDto>? _payments;
    private bool _canReview;
    private bool _canFinance;
    private bool _canPay;
    private string? _rereadFailure;
    private (string Kind, int Id)? _rereadFor;
    // Whether the change being sent is this window's own telling of itself, which must not be counted as a
    // change made by somebody else and so not be put to the record standing open.
    private bool _telling;
    private CancellationTokenRegistration _closing;
    private CancellationTokenRegistration _reopenClosing;
    // What the organisation has switched off, so a record already open tells a person that it is off.
    private ModuleSet? _modules = null;
    private bool _modulesUnread;
    private ModuleStampWatch? _moduleWatch;
    private CancellationTokenRegistration _moduleWatchClosing;
    // Whether a read of the switched off lists is standing.
    private int _modulesReads;
    // The link to the host closing this window, held so the connection watch may stop once the host is gone.
    private CancellationTokenRegistration _connectionClosing;

    // The records this window has been taken through, the one in front last; Back returns to the one
    // behind it.
    private readonly List<RecordHandle> _stack = [];
    private RecordHandle Current => _stack[^1];

    [Parameter, EditorRequired] public RecordHandle Handle { get; set; } = null!;
    [Parameter, EditorRequired] public IWindowHost Window { get; set; } = null!;
    [Parameter] public WindowLifetime? Lifetime { get; set; }
    [Parameter] public Action<string>? TitleChanged { get; set; }

    protected override void OnInitialized()
    {
        _stack.Add(Handle);
        _screen = RecordWindowScreens.For(Handle);
        TitleChanged?.Invoke(Handle.Title);
        Hub.RecordChanged += OnRecordChanged;
        if (Lifetime is { } closed)
        {
            // Each handler is also released when the host closes the window, which may happen
            // before DisposeAsync runs. DisposeAsync releases them again and disposes these
            // registrations.
            _closing = closed.Closed.Register(() => Hub.RecordChanged -= OnRecordChanged);
        }
        Hub.Reopened += OnReopened;
        if (Lifetime is { } close)
        {
            _reopenClosing = close.Closed.Register(() => Hub.Reopened -= OnReopened);
        }
        // The switched-off lists may change while this window stands, so it reads them again whenever the
        // module watch says so, and stops listening when the window closes.
        if (Provider.GetService<ModuleStampWatch>() is { } watch)
        {
            _moduleWatch = watch;
            watch.Changed += OnModulesChanged;
            if (Lifetime is { } module)
            {
                _moduleWatchClosing = module.Closed.Register(() => watch.Changed -= OnModulesChanged);
            }
        }
        Connection.Changed += OnConnectionChangedForModules;
        if (Lifetime is { } alive)
        {
            _connectionClosing = alive.Closed.Register(() => Connection.Changed -= OnConnectionChangedForModules);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await ReadKeysAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // Runs once, on the first render, because the page's JS is only reachable after that; the
        // theme stops following when the window closes.
        await Themes.AttachAsync(Js, Lifetime?.Closed ?? default);

        if (!RecordWindowScreens.OffersFeedback(Handle))
        {
            return;
        }

        try
        {
            _self = DotNetObjectReference.Create(this);
            // The key watch is only set up where feedback is offered. Any failure leaves
            // _feedbackKey null, which DisposeAsync checks for.
            var keys = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/feedback.js");
            _feedbackKey = await keys.InvokeAsync<IJSObjectReference>("watchFeedbackKey", _self);
        }
        catch (Exception)
        {
            // No key for it, not a form without one — the buttons reach it either way.
        }
    }

    /// <summary>
    /// The form is rendered when the screen offers feedback, but the button and the shortcut are
    /// held back while one-client mode or an offline sitting is on.
    /// </summary>
    private bool OffersFeedback => RecordWindowScreens.OffersFeedback(Handle) && !OneClient.IsOn && !Offline.InSitting;

    private Task OpenFeedbackAsync() => _feedback?.OpenAsync(FeedbackOpening.Problem) ?? Task.CompletedTask;

    [JSInvokable]
    public Task OnFeedbackKey() =>
        InvokeAsync(() => OffersFeedback && _feedback is not null ? _feedback.ToggleAsync() : Task.CompletedTask);

    public async ValueTask DisposeAsync()
    {
        Hub.RecordChanged -= OnRecordChanged;
        Hub.Reopened -= OnReopened;
        _closing.Dispose();
        _reopenClosing.Dispose();
        if (_moduleWatch is not null)
        {
            _moduleWatch.Changed -= OnModulesChanged;
        }
        _moduleWatchClosing.Dispose();
        Connection.Changed -= OnConnectionChangedForModules;
        _connectionClosing.Dispose();
        try
        {
            if (_feedbackKey is not null)
            {
                // The JS side is told to drop its listener before the reference is released; JS
                // errors are swallowed because the page may already be gone.
                await _feedbackKey.InvokeVoidAsync("dispose");
                await _feedbackKey.DisposeAsync();
            }
        }
        catch (Exception e) when (e is JSDisconnectedException or JSException or ObjectDisposedException)
        {
            // The window is gone and its page with it — there is nothing left to hear its key.
        }
        _self?.Dispose();
    }

    // A window that stood open when the same record was opened again takes the new handle — of this record
    // only, and only while it shows that record alone: a path followed through several records cannot be
    // re-drawn from where it is.
    private void OnReopened(RecordHandle handle)
    {
        // Only file windows take a new handle, and only one whose key matches the handle this
        // window opened with; a closed window ignores it.
        if (Lifetime is { HasClosed: true }
            || handle.Record is not FileWindowRecord
            || handle.Key != Handle.Key)
        {
            return;
        }

        InvokeAsync(() =>
        {
            // Checked on the render thread, since Push or Back may have changed the stack after
            // the event fired.
            if (_stack.Count != 1)
            {
                return;
            }

            _stack[0] = handle;
            TitleChanged?.Invoke(handle.Title);
            StateHasChanged();
        });
    }

    private void Retitle(string name)
    {
        if (Current.Title == name)
        {
            return;
        }

        // Records are replaced with a copy, not changed in place, so only the front entry takes
        // the new title.
        _stack[^1] = Current with {Title = name};
        TitleChanged?.Invoke(name);
        // The host tells its own window to draw again when the title changes; a caption showing a
        // standing host has nothing standing to tell, so a draw is asked of here instead.
        InvokeAsync(StateHasChanged);
    }

    private void Dock()
    {
        Popout.DockBack(Handle);
    }

    private void OnRecordChanged(string kind, int id)
    {
        if (_telling || Lifetime is { HasClosed: true })
        {
            return;
        }

        InvokeAsync(async () =>
        {
            if (_stack.Any(h => h.Kind == kind && h.Id == id))
            {
                await RereadAsync(kind, id);
            }
        });
    }

    // Marked while it is sent, so the hub's own tell does not come straight back as a change made by
    // somebody else.
    private void Tell(string kind, int id)
    {
        // Raised synchronously while the flag is set: OnRecordChanged runs inside this call and
        // returns early, and the flag is reset in finally so a throwing handler cannot leave this
        // window deaf to later changes.
        _telling = true;
        try
        {
            Hub.RaiseRecordChanged(kind, id);
        }
        finally
        {
            _telling = false;
        }
    }

    private async Task PaymentCorrectedAsync(int id)
    {
        // Rereads here before telling, because the tell is suppressed for this window and would
        // not refresh its own view.
        await RereadAsync("payee", id);
        Tell("payee", id);
    }

    // The same read, asked again; asked only when that is what a failed read was for.
    private Task RetryRereadAsync() =>
        _rereadFor is { } miss ? RereadAsync(miss.Kind, miss.Id) : Task.CompletedTask;

    private async Task RereadAsync(string kind, int id)
    {
        // Cleared before the read, so a retry that succeeds leaves no warning behind and a retry
        // that fails shows only the new message.
        _rereadFailure = null;
        _rereadFor = null;

        try
        {
            if (kind is not ("claim" or "payee"))
            {
                // A kind this does not deal in has no read to make again — deliberately nothing,
                // rather than guessed.
                return;
            }

            // Only "claim" and "payee" get here. A claim is reread by its own id; a payee rereads
            // the whole payment register and keeps it in _payments, so a later OpenPaymentAsync
            // finds the fresh list rather than the one cached at first open.
            object? fresh = kind switch
            {
                "claim" => ClaimSplitFold.One(await Api.GetFundingClaimRowsAsync(id), id) is { } row
                    ? new ClaimPanel(row)
                    : null,
                "payee" => (_payments = await Api.GetFundingPaymentInformationAsync())
                    .FirstOrDefault(p => p.Id == id) is { } payment
                        ? new PaymentPanel(payment)
                        : null,
                _ => null,
            };

            if (fresh is null)
            {
                _rereadFailure = "It is no longer among the records you can see, so what is shown is how it was when the window opened.";
                return;
            }

            // Every entry on the stack with this kind and id takes the fresh record, not just the
            // one in front, so going Back never shows an older copy of a record that was reread
            // while it sat behind.
            for (var i = 0; i < _stack.Count; i++)
            {
                if (_stack[i].Kind == kind && _stack[i].Id == id)
                {
                    _stack[i] = _stack[i] with {Record = fresh};
                }
            }
        }
        catch (Exception e)
        {
            // Kept only when the read threw, so "Try again" is offered for a failed call but not
            // for a record that has dropped out of view; a second read of that would find it gone
            // again.
            _rereadFor = (kind, id);
            _rereadFailure = e.ToUserMessage();
        }
        finally
        {
            // Drawn in every outcome, including the early return for an unknown kind, so a warning
            // cleared above does not linger on screen.
            StateHasChanged();
        }
    }

    private void Push(RecordHandle handle)
    {
        _stack.Add(handle);
        // A successful walk clears any earlier "could not be opened" message.
        _resolving = null;
        TitleChanged?.Invoke(handle.Title);
    }

    private void Back()
    {
        // The first record is never removed, so Current always has an entry.
        if (_stack.Count <= 1)
        {
            return;
        }

        _stack.RemoveAt(_stack.Count - 1);
        TitleChanged?.Invoke(Current.Title);
    }

    private void OpenClient(int serviceClientId)
    {
        Hub.RequestNavigate($"/people/{serviceClientId}?tab=funding");
    }

    private async Task OpenContractorAsync(int contractorId)
    {
        try
        {
            // Read once and then cached for the life of the window; a contractor added elsewhere
            // afterwards is reported as not in the register.
            _contractors ??= await Api.GetFundingContractorsAsync();
            if (_contractors.FirstOrDefault(c => c.Id == contractorId) is not { } contractor)
            {
                _resolving = "The contractor is not in the register the scope is showing.";
                return;
            }

            Push(new RecordHandle("contractor", contractor.Id, $"Contractor · {contractor.Name}", new ContractorPanel(contractor)));
        }
        catch (Exception e)
        {
            _resolving = e.ToUserMessage();
        }
    }

    private async Task OpenPaymentAsync(int paymentInformationId)
    {
        try
        {
            _payments ??= await Api.GetFundingPaymentInformationAsync();
            if (_payments.FirstOrDefault(p => p.Id == paymentInformationId) is not { } payment)
            {
                _resolving = "That payment record is not in the register the scope is showing.";
                return;
            }

            Push(new RecordHandle(
                "payee",
                payment.Id,
                $"Payment information · {payment.ClientName} · {payment.PayeeName}",
                new PaymentPanel(payment)));
        }
        catch (Exception e)
        {
            _resolving = e.ToUserMessage();
        }
    }

    private RouteAnswer RecordHere => ModuleRouteGuard.ForRecord(
        Current.Kind, _modules, ModulesUnreadNow(),
        from: Current.Record is WorkflowWindowRecord w ? w.PoppedFrom :
            Current.Record is ProfileEditWindowRecord e ? e.PoppedFrom :
            Current.Record is FileWindowRecord p ? p.PoppedFrom :
            null);

    // Draws again when the organisation changes what it has switched off, so the window stops offering
    // a workflow once it is off.
    private void OnModulesChanged()
    {
        if (Lifetime is { HasClosed: true })
        {
            return;
        }

        InvokeAsync(async () =>
        {
            await ReadKeysAsync();
            StateHasChanged();
        });
    }

    private async Task ReadKeysAsync()
    {
        // Counted rather than flagged, so overlapping reads from start-up and from the module
        // watch leave the count above zero until the last one ends.
        _modulesReads++;
        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            _modules = ModuleSurfaces.SetOf(permissions);
            _modulesUnread = false;

            // Decided by the handle the window opened with, not the record in front; a funding
            // window keeps these rights while walking to a contractor or payment.
            if (Handle.Record is not (ClaimPanel or ContractorPanel or PaymentPanel))
            {
                return;
            }

            var isAdministrator = permissions.IsAdministrator;
            var tabs = FundingCentreTabs.For(
                isAdministrator,
                permissions.HasPermission,
                ModuleSurfaces.SetOf(permissions));
            _opensContractors = tabs.Any(t => t.RouteKey == "contractors");
            _opensPayments = tabs.Any(t => t.RouteKey == "payments");
            _canReview = isAdministrator || permissions.HasPermission("SERVICES_FUNDING_REVIEW");
            _canFinance = isAdministrator || permissions.HasPermission("SERVICES_FUNDING_FINANCE");
            _canPay = isAdministrator || permissions.HasPermission("PAYMENTS_DECIDE");
        }
        catch (Exception)
        {
            // A failed read keeps the modules already known; it is marked unread only when none
            // were ever read.
            if (_modules is null)
            {
                _modulesUnread = true;
            }
        }
        finally
        {
            _modulesReads--;
        }
    }

    private bool ModulesUnreadNow()
    {
        // Stored as well as returned, so the answer given at this draw carries into the next.
        return _modulesUnread = GuardedWindow.KeepsUnread(
            _modulesUnread, _modules is not null, _modulesReads > 0,
            Connection.Status != Services.Connectivity.ConnectionStatus.Online);
    }

    private void OnConnectionChangedForModules()
    {
        // Redraws only while the first read is still out and nothing has arrived, so a change in
        // connection can alter what the window shows as pending; otherwise a reconnect changes
        // nothing here.
        if (_modulesReads > 0 && _modules is null && Lifetime is not { HasClosed: true })
        {
            InvokeAsync(StateHasChanged);
        }
    }

    [Inject] private Services.Connectivity.IConnectionState Connection { get; set; } = null!;

    // The module watch is the deployment's — resolved where a registration turns one on rather than
    // injected, which would fail outright wherever it is off.
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    [Inject] private EvtaRel.UI.Services.OneClient.OneClientState OneClient { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.OfflineSignIn.OfflineSignInFlow Offline { get; set; } = null!;
    [Inject] private ThemeState Themes { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private RecordPopoutHub Hub { get; set; } = null!;
    [Inject] private IRecordPopout Popout { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = null!;
}
