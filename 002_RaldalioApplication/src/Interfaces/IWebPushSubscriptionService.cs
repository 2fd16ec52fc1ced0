using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// Owns a browser's address for the few messages it does not collect for itself.
    /// The subscription is per browser, not per profile — a PIN is one way in among
    /// several, so it never keyed the address.
    /// </summary>
    public interface IWebPushSubscriptionService
    {
        /// <summary>The key a browser asks its push service to accept — one value, so no tenant.</summary>
        WebPushKeyDto Key();

        /// <summary>
        /// Stores the address for the signed in person, and only them — one browser only ever holds
        /// its own record, so another person's delivery can never come down it.
        /// <see cref="DTOs.Auth.WebPushSubscriptionState.Unchanged"/> leaves what is stored as it is
        /// — a lock left already on is asked of the server again, and the answer used to be the same
        /// "saved" as if it had landed.
        /// </summary>
        Task<WebPushAnswer> SaveAsync(WebPushSubscriptionRequest request, CancellationToken ct = default);

        /// <summary>
        /// Checking and forgetting both act on the single endpoint the browser holds, not on the
        /// person.
        /// </summary>
        Task<bool> CheckAsync(string endpoint, CancellationToken ct = default);
        /// <summary>
        /// Returns a bool to say how it went. ForgetSessionAsync removes every address for a whole
        /// sign-in at once.
        /// </summary>
        Task<bool> ForgetAsync(string endpoint, CancellationToken ct = default);

        /// <summary>
        /// Removes every address held for one sign-in — so signing out of one browser does not
        /// leave a notification waiting in another browser holding the same sign-in.
        /// </summary>
        Task ForgetSessionAsync(Guid sessionId, CancellationToken ct = default);
    }
}
