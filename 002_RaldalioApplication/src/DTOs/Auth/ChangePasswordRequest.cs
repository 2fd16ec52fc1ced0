using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Auth
{
    /// <summary>
    /// Request por el cambio de password de un usuario.
    /// </summary>
    public class ChangePasswordRequest
    {
        /// <summary>
        /// Optional new username to assign. 
        /// </summary>
        [StringLength(64)]
        public string? NewUsername { get; set; }

        /// <summary>
        /// Username actual.
        /// </summary>
        [Required]
        [StringLength(64, MinimumLength = 1)]
        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// Password actual.
        /// </summary>
        [Required]
        public string CurrentPassword { get; set; } = string.Empty;

        /// <summary>
        /// Nuevo password a configurar.
        /// </summary>
        [Required]
        public string NewPassword { get; set; } = string.Empty;
    }

    /// <summary>
    /// Response por el cambio de password de un usuario.
    /// </summary>
    public record ChangePasswordResponse(bool Success, string? Refusal = null, bool UsernameRefused = false, string? Username = null, bool IsConnectionError = false, string? ErrorCode = null)
    {
        /// <summary>
        /// Indicates that the result was not judged on this side. Not serialized to JSON.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool NotJudged { get; init; }
    }
}
