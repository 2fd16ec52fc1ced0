/*
 * Turns failures into text for users. ForHttpError maps an HTTP status code to a message, and the
 * nested Auth, Connection, Data and Users classes hold fixed strings that callers pick directly.
 * ForHttpError reuses the Connection constants for timeouts (408, 504) and server faults (500,
 * 502). Any status without its own case, including success codes, falls back to
 * Connection.ServerError, so it always returns a message. The 401 text is a separate literal that
 * matches Auth.SessionExpired word for word, so editing one leaves the other unchanged.
 */
using System.Net;

namespace Raldalio.Client;

/// <summary>
/// Maps technical errors to user-friendly messages.
/// </summary>
public static class ErrorMessages
{
    /// <summary>
    /// HTTP status codes to user-friendly messages.
    /// </summary>
    public static string ForHttpError(HttpStatusCode statusCode) => statusCode switch
    {
        HttpStatusCode.Unauthorized => "Your session has expired. Please log in again.",
        HttpStatusCode.Forbidden => "You don't have permission to perform this action.",
        HttpStatusCode.NotFound => "The requested item was not found.",
        HttpStatusCode.RequestTimeout => Connection.Timeout,
        HttpStatusCode.InternalServerError => Connection.ServerError,
        HttpStatusCode.BadGateway => Connection.ServerError,
        HttpStatusCode.ServiceUnavailable => "The server is temporarily unavailable. Please try again later.",
        HttpStatusCode.GatewayTimeout => Connection.Timeout,
        _ => Connection.ServerError
    };

    /// <summary>
    /// Authentication-related messages.
    /// </summary>
    public static class Auth
    {
        public const string LoginFailed = "Login failed. Please check your credentials and try again.";
        /// <summary>
        /// Same wording as the Unauthorized case in ForHttpError, which holds its own literal
        /// rather than this constant, so keep the two in step when changing either.
        /// </summary>
        public const string SessionExpired = "Your session has expired. Please log in again.";
        public const string TenantSelectionFailed = "Failed to connect to the selected organisation. Please try again.";
    }

    /// <summary>
    /// Connection-related messages.
    /// </summary>
    public static class Connection
    {
        /// <summary>
        /// ForHttpError returns this for both RequestTimeout and GatewayTimeout, so a change here
        /// alters the message for both statuses.
        /// </summary>
        public const string Timeout = "The server took too long to respond. Please check your internet connection and try again.";
        public const string NetworkError = "Unable to connect to the server. Please check your internet connection.";
        /// <summary>
        /// ForHttpError returns this for InternalServerError, BadGateway and every status without
        /// its own case, so a change here reaches the most statuses.
        /// </summary>
        public const string ServerError = "The server encountered an error. Please try again later.";
        /// <summary>
        /// ForHttpError never returns this: its fallback is ServerError.
        /// </summary>
        public const string UnexpectedError = "An unexpected error occurred. Please try again.";
    }

    /// <summary>
    /// Data loading messages.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Each Data message warns that some filters may be missing, rather than asking the user to
        /// try again as the Users messages do.
        /// </summary>
        public const string LoadRolesFailed = "Unable to load roles. Some filters may not be available.";
        public const string LoadRegionsFailed = "Unable to load regions. Some filters may not be available.";
        public const string LoadLanguagesFailed = "Unable to load languages. Some filters may not be available.";
    }

    /// <summary>
    /// User management messages.
    /// </summary>
    public static class Users
    {
        public const string LoadFailed = "Unable to load users. Please try again.";
        public const string LoadDetailsFailed = "Unable to load user details. Please try again.";
        public const string CreateFailed = "Unable to create user. Please try again.";
        public const string UpdateFailed = "Unable to update user. Please try again.";
        public const string DeactivateFailed = "Unable to deactivate user. Please try again.";
        public const string ReactivateFailed = "Unable to reactivate user. Please try again.";
        public const string TerminateFailed = "Unable to terminate user. Please try again.";
        public const string RequestTerminationFailed = "Unable to request termination. Please try again.";
        public const string ConfirmTerminationFailed = "Unable to confirm termination. Please try again.";
        public const string CancelTerminationFailed = "Unable to cancel the termination request. Please try again.";
        public const string LoadPendingTerminationsFailed = "Unable to load pending terminations. Please try again.";
        public const string ExitServiceFailed = "Unable to end this client's service. Please try again.";
        public const string RehireFailed = "Unable to rehire. Please try again.";
        public const string LoadLifecycleFailed = "Unable to load the termination record. Please try again.";
    }
}
