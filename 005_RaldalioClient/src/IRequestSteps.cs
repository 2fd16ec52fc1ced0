namespace Raldalio.Client;

/// <summary>Told of each call to Raldalio once it has ended: its method, route, status and time taken.</summary>
public interface IRequestSteps
{
    void Called(string Method, string Route, int? Status, long Ms);
}
