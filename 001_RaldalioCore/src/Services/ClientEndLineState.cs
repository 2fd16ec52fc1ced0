/*
 * Lists the states of a client end line as integer values.
 */
namespace Raldalio.Core.Services
{
  public enum ClientEndLineState
  {
    Running = 0,
    AwaitingApproval = 1,
    Ended = 2,
    /// <summary>
    /// Pending equals AwaitingApproval (1), so the two never differ.
    /// </summary>
    Pending = AwaitingApproval,
  }
}
