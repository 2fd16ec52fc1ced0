/*
 * One async call that forgets web alerts on this device.
 */
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

public interface IWebAlertsSignOut
{
    Task ForgetHereAsync();
}
