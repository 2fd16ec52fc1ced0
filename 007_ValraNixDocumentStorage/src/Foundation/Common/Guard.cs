namespace ValraNix.Foundation.Common;

/// <summary>
/// Argument checks that throw at the start of a member.
/// </summary>
public static class Guard
{
    public static void AgainstNull(object? value, string paramName)
    {
        if (value is null)
            throw new ArgumentNullException(paramName);
    }

    public static void AgainstNullOrWhiteSpace(string? value, string paramName)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("Value cannot be null or white space.", paramName);
    }
}
