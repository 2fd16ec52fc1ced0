namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The field names the set-up pages send back by.
/// </summary>
public static class SetUpFields
{
    /// <summary>
    /// Each value has to match the field name the page sends, including its case, as in emailCode.
    /// </summary>
    public const string Code = "code";
    public const string Name = "name";
    public const string Email = "email";
    public const string EmailCode = "emailCode";
    public const string Mobile = "mobile";
    public const string Password = "password";
}
