namespace Raldalio.Application.DTOs.Auth
{
    /// <summary>
    /// Request por la verificación de email.
    /// </summary>
    public sealed record SetUpEmailCheckRequest(string Code, string Email, string EmailCode);

    /// <summary>
    /// Response por la verificación de email.
    /// </summary>
    public sealed record SetUpEmailCheckResponse(bool Right, string? Says = null)
    {
        /// <summary>Tells if an error during the work made in the called service layer occurred
        /// at the component doing it</summary>
        public bool IsConnectionError { get; init; }
    }
}
