namespace Raldalio.Application.DTOs.Auth
{
    /// <summary>
    /// Response for sending the set-up email.
    /// </summary>
    /// <param name="Sent">If the email was sent</param>
    /// <param name="Says">Message describing the result</param>
    public sealed record SetUpEmailResponse (bool Sent, string Says)
    {
        /// <summary>Tells if an error during the work made in the called service layer occurred
        /// at the component doing it</summary>
        public bool IsConnectionError { get; init; }
    }

}
