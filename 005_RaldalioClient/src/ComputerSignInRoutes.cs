using System.Globalization;

namespace Raldalio.Client;

/// <summary>
/// The paths of the computer sign-in calls, signed as they are sent (<see cref="ComputerSignedRequest"/>);
/// the same paths <see cref="RaldalioApiClient"/> sends them on.
/// </summary>
public static class ComputerSignInRoutes
{
    public static string SetUp(Guid id) => Path(id, "set-up");

    public static string SignIn(Guid id) => Path(id, "sign-in");

    public static string Renew(Guid id) => Path(id, "renew");

    public static string Remove(Guid id) => Path(id, "remove");

    private static string Path(Guid id, string action)
        => string.Format(CultureInfo.InvariantCulture, "api/auth/computer/{0}/{1}", id, action);
}
