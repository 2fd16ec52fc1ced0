namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Ask for a new code, when the last one ran out or never came, without typing the
/// person's details again.
/// </summary>
public class SendResetCodeRequest
{
    /// <summary>
    /// Left unset, this takes the enum's default value, the same as Channel on
    /// StartPasswordResetRequest.
    /// </summary>
    public PasswordResetChannel Channel { get; set; }
}

/// <summary>
/// Says is the text to show the person whether or not a code was sent.
/// </summary>
public record SendResetCodeResultDto(
    bool   Sent,
    string Says
);
