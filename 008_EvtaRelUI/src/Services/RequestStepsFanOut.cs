using Raldalio.Client;

namespace EvtaRel.UI.Services;

/// <summary>
/// Several things watching the same requests at once.
///
/// The app's client has one place to report what it asked, because most things want
/// to know. Registered in its place, this sends every report to each of them in
/// turn, so two agents can each keep their own account of a journey rather than
/// sharing one and getting a muddled record.
/// </summary>
public sealed class RequestStepsFanOut : IRequestSteps
{
    /// <summary>
    /// Kept in the order given; every report reaches each listener in that order.
    /// </summary>
    private readonly IRequestSteps[] _listeners;

    public RequestStepsFanOut(params IRequestSteps[] listeners) => _listeners = listeners;

    public void Called(string Method, string Route, int? Status, long Ms)
    {
        foreach (var listener in _listeners)
        {
            try
            {
                // Each listener is called on the same thread, one after another, so a slow one
                // delays the rest.
                listener.Called(Method, Route, Status, Ms);
            }
            catch (Exception)
            {
                // One listener failing must not keep the others from hearing it.
            }
        }
    }
}
