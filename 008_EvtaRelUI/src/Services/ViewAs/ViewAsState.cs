using System.Net.Http;
using Raldalio.Application.DTOs.Impersonation;
using Raldalio.Client;
using Raldalio.Core.Interfaces;

namespace EvtaRel.UI.Services.ViewAs;

/// <summary>
/// Whether this session is viewing as a position or a person, as the
/// server last said.
/// </summary>
/// <remarks>
/// The cached answers are cleared whenever the view changes, because they
/// were read as whoever was being viewed.
/// </remarks>
public sealed class ViewAsState
{
    /// <summary>
    /// Used only where the request is known not to have reached the server.
    /// </summary>
    private const string Unreachable = "The server could not be reached, so nothing changed.";

    private readonly IRaldalioApiClient _api;
    private readonly ICacheService _cache;

    public ViewAsState(IRaldalioApiClient api, ICacheService cache)
    {
        _api = api;
        _cache = cache;
    }

    /// <summary>Whether a view is active.</summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// Whether the view is of a position or of a person.
    /// </summary>
    public ViewAsMode Mode { get; private set; }

    public string? RoleName { get; private set; }

    public int? Rank { get; private set; }

    /// <summary>Who is being viewed through, by name. Only for a person.</summary>
    public string? PersonName { get; private set; }

    /// <summary>Who is being viewed through, by id. Only for a person.</summary>
    public int? PersonId { get; private set; }

    /// <summary>Whether a person view began with writes allowed. Default is read-only.</summary>
    public bool Writes { get; private set; }

    public event Action? Changed;

    /// <summary>Ends the view locally, without asking the server.</summary>
    public void Forget()
    {
        // With no view there is nothing to clear or announce, so Changed is not raised and the
        // cache is kept; only the stale return position is dropped.
        if (!IsActive)
        {
            ReturnRoleId = null;
            return;
        }
        // Unlike StopAsync, the return position is cleared here too.
        Apply(active: false, ViewAsMode.Position, roleName: null, rank: null, personName: null, personId: null, returnRoleId: default);
    }

    /// <summary>The name the session is seen as: the person's during a person view, otherwise the viewer's own.</summary>
    public string AccountName(string own) =>
        IsActive && Mode == ViewAsMode.Person ? PersonName ?? own : own;

    /// <summary>
    /// The position a view was started from, so leaving returns there.
    /// </summary>
    public int? ReturnRoleId { get; private set; }

    /// <summary>Raised when a page asks for the view-as picker to open, optionally at a position.</summary>
    public event Action<int?>? OpenRequested;

    /// <summary>Asks for the view-as picker to open.</summary>
    public void RequestOpen(int? roleId = null) => OpenRequested?.Invoke(roleId);

    /// <summary>Asks the server whether the demo asks who to view as.</summary>
    /// <remarks>
    /// When the question cannot be answered, the answer is no.
    /// </remarks>
    public async Task<bool> DemoAsksWhoAsync()
    {
        try
        {
            // Any failure, including a refused or malformed answer, is taken as no.
            return (await _api.GetCurrentUserPermissionsAsync()).DemoAsksWho;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Begins a view of the position just named, as the server applies it.</summary>
    /// <returns>Null on success, the reason otherwise.</returns>
    public async Task<string?> StartAsync(int roleId)
    {
        StartRoleImpersonationResponse response;
        try
        {
            response = await _api.StartRoleImpersonationAsync(new StartRoleImpersonationRequest(roleId));
        }
        catch (ConnectivityException ex)
        {
            return await UnreachedAsync(ex);
        }
        catch (ApiException ex)
        {
            // A refusal's own message is shown as is; other API failures get a prefix so they read
            // as the server failing.
            return ex.IsRefusal
                ? ex.Message
                : $"The server could not start the view. {ex.UserMessage}";
        }
        catch (HttpRequestException)
        {
            return await UnsureAsync();
        }

        if (!response.Success)
        {
            return response.ErrorMessage ?? "The server would not start the view.";
        }

        // The position's name and rank are taken from the server's reply, not from the list the
        // viewer picked from.
        Apply(active: true, ViewAsMode.Position, response.RoleName, response.Rank, personName: null, personId: null, returnRoleId: roleId);
        return null;
    }

    /// <summary>
    /// Begins a view of one person: their teams, their reach, and their
    /// position.
    /// </summary>
    /// <returns>Null on success, the reason otherwise.</returns>
    public async Task<string?> StartAsPersonAsync(int userId, int roleId, bool allowWrites = false)
    {
        StartImpersonationResponse response;
        try
        {
            response = await _api.StartImpersonationAsync(new StartImpersonationRequest(userId, allowWrites));
        }
        catch (ConnectivityException ex)
        {
            return await UnreachedAsync(ex);
        }
        catch (ApiException ex)
        {
            return ex.IsRefusal
                ? ex.Message
                : $"The server could not start the view. {ex.UserMessage}";
        }
        catch (HttpRequestException)
        {
            return await UnsureAsync();
        }

        if (!response.Success)
        {
            return response.ErrorMessage ?? "The server would not start the view.";
        }

        // Rank is not known for a person view, and writes hold only when the server says so,
        // whatever was asked.
        Apply(
            active: true,
            ViewAsMode.Person,
            roleName: response.ImpersonatedUserRole,
            rank: null,
            personName: response.ImpersonatedUserName,
            personId: response.ImpersonatedUserId,
            returnRoleId: roleId,
            writes: response.Writes);
        return null;
    }

    /// <summary>
    /// Stops any view the server still holds, of either kind, and clears the
    /// local one.
    /// </summary>
    public async Task RevertOnLaunchAsync()
    {
        var reverted = false;
        try
        {
            // Each kind is checked and stopped independently, so failing to reach one does not
            // keep the other active.
            if ((await _api.GetRoleImpersonationStatusAsync()).IsRoleImpersonating)
            {
                await _api.StopRoleImpersonationAsync();
                reverted = true;
            }
        }
        catch (Exception)
        {
            // No answer means no action; the check below does not depend on this one.
        }
        try
        {
            if ((await _api.GetImpersonationStatusAsync()).IsImpersonating)
            {
                await _api.StopImpersonationAsync();
                reverted = true;
            }
        }
        catch (Exception)
        {
        }

        // Local state is cleared when the server held a view or this session thought it did, so
        // Changed fires only when something actually ended.
        if (reverted || IsActive)
        {
            Apply(active: false, ViewAsMode.Position, roleName: null, rank: null, personName: null, personId: null, returnRoleId: null);
        }
        else
        {
            ReturnRoleId = null;
        }
    }

    /// <returns>Null when the viewer is back to their own, the reason otherwise.</returns>
    /// <remarks>
    /// Both kinds are stopped: a page that began a view asks to end any
    /// view, and need not know which kind it began.
    /// </remarks>
    public async Task<string?> StopAsync()
    {
        try
        {
            // Both stops are attempted and their failures ignored; only the status check below
            // decides the outcome.
            await _api.StopImpersonationAsync();
        }
        catch (Exception)
        {
        }
        try
        {
            await _api.StopRoleImpersonationAsync();
        }
        catch (Exception)
        {
        }

        bool stillViewing;
        try
        {
            // A failure here is not taken as success: the viewer is told it is unconfirmed and the
            // local view is kept.
            stillViewing = (await _api.GetImpersonationStatusAsync()).IsImpersonating
                      || (await _api.GetRoleImpersonationStatusAsync()).IsRoleImpersonating;
        }
        catch (Exception)
        {
            return ViewAsRules.StopUnconfirmed;
        }

        if (stillViewing)
        {
            return ViewAsRules.StopRefused;
        }

        // The return position is kept so the caller can route back to where the view began.
        Apply(active: false, ViewAsMode.Position, roleName: null, rank: null, personName: null, personId: null, returnRoleId: ReturnRoleId);
        return null;
    }

    private void Apply(bool active, ViewAsMode mode, string? roleName, int? rank, string? personName, int? personId, int? returnRoleId, bool writes = false)
    {
        IsActive = active;
        // Writes can never be true without an active view.
        Writes = active && writes;
        Mode = mode;
        RoleName = roleName;
        Rank = rank;
        PersonName = personName;
        PersonId = personId;
        ReturnRoleId = returnRoleId;

        // The cached answers were read as whoever was viewing, so without
        // clearing them a page reading later could show somebody their own
        // teams while they are viewing a position's.
        _cache.Clear();
        // Raised after the cache is cleared, so listeners that reload read fresh answers.
        Changed?.Invoke();
    }

    /// <summary>The positions that may be viewed as, read fresh.</summary>
    public async Task<IReadOnlyList<ImpersonatableRoleDto>> PositionsAsync() =>
        await _api.GetImpersonatableRolesAsync();

    /// <summary>
    /// Who holds a position, for viewing as one of them.
    /// </summary>
    public async Task<IReadOnlyList<ImpersonatableUserDto>> HoldersAsync(int roleId, string roleName) =>
        ViewAsRules.Holders(await _api.GetImpersonatableUsersAsync(roleId), roleId, roleName);

    private async Task<string> UnreachedAsync(ConnectivityException ex)
    {
        // Nothing was sent, so nothing can have started.
        if (ex.Kind == ConnectivityKind.NotSent)
        {
            return Unreachable;
        }

        if (ex.Kind == ConnectivityKind.OutcomeUnknown)
        {
            return ex.Message;
        }

        if (ex.TimedOut)
        {
            // Fire-and-forget so the message returns at once; the stops may still run afterwards.
            _ = StopBothQuietlyAsync();
            return "The server did not answer in time, so the view may still start. Sign out and back in to be sure you are yourself.";
        }

        return await UnsureAsync();
    }

    /// <summary>A request that may have reached the server: both kinds are stopped, and status says what stands.</summary>
    private async Task<string> UnsureAsync()
    {
        // The request may have started a view, so both kinds are stopped before status is asked.
        await StopBothQuietlyAsync();

        try
        {
            // Only when both statuses say no view is it safe to say nothing changed.
            if (!(await _api.GetImpersonationStatusAsync()).IsImpersonating
                && !(await _api.GetRoleImpersonationStatusAsync()).IsRoleImpersonating)
            {
                return "The server stopped answering part way through, so nothing changed. Start the view again.";
            }
        }
        catch (Exception)
        {
            // Status cannot say either, and the only safe thing to say then is
            // that the view may have started.
        }

        return "The server stopped answering part way through, so the view may have started. Sign out and back in to be sure you are yourself.";
    }

    private async Task StopBothQuietlyAsync()
    {
        try { await _api.StopImpersonationAsync(); } catch (Exception) { }
        try { await _api.StopRoleImpersonationAsync(); } catch (Exception) { }
    }
}
