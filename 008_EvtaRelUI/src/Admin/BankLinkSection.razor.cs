using Raldalio.Application.DTOs.Payments;
using Raldalio.Client;
using Raldalio.Core.Entities.Tenant.Services;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The bank keys panel on the Settings page.
///
/// From here an admin makes the SSH and PGP keys an organisation gives a bank so
/// the bank can take its payment files, and copies the two public keys to email
/// to the bank. The private keys stay on the Raldalio server and no screen is ever
/// sent one: <see cref="BankLinkDto"/> carries only public keys, fingerprints and
/// when and by whom they were made.
/// </summary>
public partial class BankLinkSection : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    private BankLinksDto? _links;
    private string? _failure;
    private string? _problem;
    private string? _status;
    private bool _busy;

    /// <summary>
    /// The organisation whose keys are being replaced, or <c>null</c> when the
    /// question is closed.
    /// </summary>
    private BankLinkDto? _asking;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    protected override Task OnInitializedAsync()
    {
        // ??= keeps a second initialisation from registering the refresh twice; with no tracker
        // cascaded there is no source and Loaded is never called.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        return LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The refresh can come from outside the component's own events, so the re-render goes
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _links = await Api.GetBankLinksAsync();
            // A null answer is read as the admin not being allowed to change the keys, not as a
            // failure to load.
            if (_links is null) _failure = "You cannot change your organisation's bank keys.";
            else _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // Clearing the links together with setting the failure makes the markup show the error
            // rather than stale keys.
            _links = null;
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>The line saying whether, when and by whom a bank's keys were made.</summary>
    public static string MadeLine(BankLinkDto bank) =>
        bank.Made && bank.MadeAt is { } madeAt
            ? $"Made {NzClock.ToNz(madeAt):d MMM yyyy HH:mm}" +
              (string.IsNullOrEmpty(bank.MadeByName) ? "" : $" by {bank.MadeByName}") +
              $". Making new keys stops these working until {bank.BankName} has the new ones."
            : $"Not made yet. Make them once {bank.BankName} asks for your SSH and PGP public keys.";

    /// <summary>The status shown once the <b>SSH</b> public key is copied.</summary>
    private static string CopiedSsh(BankLinkDto b) =>
        $"The SSH public key for {b.BankName} is copied.";

    private static string CopiedPgp(BankLinkDto b) =>
        $"The PGP public key for {b.BankName} is copied.";

    /// <summary>First time a bank's keys are made asks nothing; replacing keys a bank may already trust does.</summary>
    private Task AskAsync(BankLinkDto bank)
    {
        if (!bank.Made)
        {
            return MakeAsync(bank.Bank, replace: false);
        }

        _asking = bank;
        return Task.CompletedTask;
    }

    private async Task ReplaceAsync()
    {
        // _asking is read and cleared before the await so the dialog closes at once and a second
        // confirm finds null and makes nothing.
        var bank = _asking;
        _asking = null;
        if (bank is not null) await MakeAsync(bank.Bank, replace: true);
    }

    private async Task MakeAsync(BankLinkBank bank, bool replace)
    {
        // Guards against a second make while one is running; the buttons are disabled on _busy,
        // but a click can land before the re-render.
        if (_busy) return;
        _busy = true;
        _problem = null;
        _status = null;
        try
        {
            var result = await Api.MakeBankLinkKeysAsync(
                new MakeBankLinkKeysRequest { Bank = bank, Replace = replace });
            if (result.Problem is { } problem)
            {
                _problem = problem;
                return;
            }
            // A result with neither a problem nor links leaves the old keys on screen and shows no
            // status.
            if (result.Links is { } links)
            {
                _links = links;
                _status = "The keys are made. Copy the two public keys into your email to the bank.";
            }
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task CopyAsync(string text, string copied)
    {
        // An empty key is never written to the clipboard and no status is shown for it.
        if (string.IsNullOrEmpty(text)) return;
        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", text);
            _status = copied;
        }
        catch (Exception)
        {
            // A clipboard failure from the browser, such as a refused permission, is told to the
            // user as a status, not raised.
            _status = "It was not copied. Select the key and copy it with Ctrl+C.";
        }
    }
}
