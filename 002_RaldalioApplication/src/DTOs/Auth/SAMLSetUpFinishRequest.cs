using Raldalio.Core.Access;


namespace Raldalio.Application.DTOs.Auth
{
    /// <summary>
    /// Request for final account finishing setup. Result is login credentials.
    /// </summary>
    public sealed record SetUpFinishRequest(string Code, string Name, string Email, string EmailCode, string Mobile, string Password);

    /// <summary>
    /// Response for final account finishing setup. Result is login credentials.
    /// </summary>
    /// <param name="Done">If all went OK</param>
    /// <param name="Name">User login credentials: his name</param>
    /// <param name="Refusal">If not done, complete text message describing the true error</param>
    /// <param name="Field">If not done, destination field of the control where the error is going to be shown</param>
    public sealed record SetUpFinishResponse (bool Done, string? Name = null, string? Refusal = null, string? Field = null) 
    {
        /// <summary>Tells if an error during the work made in the called service layer occurred
        /// at the component doing it</summary>
        public bool IsConnectionError { get; init; }

        /// <summary>Ticks of the applications the user has access to.</summary>
        public AppTicks? Apps { get; init; }

        /// <summary>
        /// Phone factor data filled when the account is set up.
        /// </summary>
        public string? PhoneQrText { get; init; }
        /// <summary>
        /// Code for the phone second factor, sent alongside PhoneQrText. It is nullable with no
        /// default, so it stays null unless the service sets it, and callers must handle a response
        /// that carries no code.
        /// </summary>
        public string? PhoneCode { get; init; }
        /// <summary>
        /// The expiry moment of PhoneCode, stored in UTC. Compare it with DateTime.UtcNow, not
        /// local time. Null means no expiry was given.
        /// </summary>
        public DateTime? PhoneCodeExpiresUtc { get; init; }
    }

}
