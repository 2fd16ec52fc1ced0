namespace Raldalio.Core.Modules;

/// <summary>
/// A route no module has yet claimed. A method and a
/// path is how a route is named: the path carries {id} where a controller
/// carries {id:guid}, which a route compared as text would not match.
/// </summary>
public sealed record AppRouteStillOpen(string Method, string Template, string Why);
