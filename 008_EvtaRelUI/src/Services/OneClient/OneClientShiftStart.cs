namespace EvtaRel.UI.Services.OneClient;

using Raldalio.Application.DTOs.Users;
using EvtaRel.UI.Components;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Core.Interfaces;

/// <summary>
/// Starts One Client from the started shift — its gate, the server call, the quiet cache clear and
/// the <see cref="OneClientState"/> hold. The gate reads no UI state, so it can be invoked from
/// anywhere that has the service.
/// </summary>
public sealed class OneClientShiftStart(IRaldalioApiClient api, OneClientState state, ICacheService cache)
{
    /// <summary>
    /// The started-shift path: the caller's own permissions and One Client's own switch carry
    /// the decision, and any failure yields <c>false</c> (never blocks opening).
    /// </summary>
    public async Task<bool> TryAsync()
    {
        try
        {
            // The gate reads only the server's answer, so any throw here falls into the catch and
            // yields false.
            UserPermissionsDto permissions = await api.GetCurrentUserPermissionsAsync();
            if (permissions.IsClient || !permissions.HasPermission("CLIENTS_SIGN_IN_FOR_ONE"))
            {
                return false;
            }

            var from = await api.OneClientFromShiftAsync();
            // One person started: the cache is cleared before the hold, so nothing cached from
            // before One Client is read under it.
            if (from.Started is { } started)
            {
                cache.Clear();
                state.HoldFromShift(started.UserId, started.Name);
                return true;
            }

            // Only two or more choices are offered; a single unstarted choice or none starts
            // nothing.
            if (from.Choices.Count > 1)
            {
                state.Offer(from.Choices);
                return true;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The kiosk's answer to the offer of several people: start One Client on the named person,
    /// then leave the offer.
    /// </summary>
    public async Task ChooseAsync(int clientId)
    {
        // If the server call throws, the cache and offer are left untouched, and the offer stays
        // up for another answer.
        var started = await api.StartOneClientAsync(clientId);
        cache.Clear();
        state.HoldFromShift(started.UserId, started.Name);
        state.Answered();
    }

    /// <summary>Leaves One Client from the kiosk and holds nothing.</summary>
    public async Task LeaveAsync()
    {
        // The server stop comes first, so a failed stop still leaves the hold in place.
        await api.StopOneClientAsync();
        cache.Clear();
        state.Clear();
    }
}
