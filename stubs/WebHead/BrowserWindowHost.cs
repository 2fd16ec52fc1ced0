// The web head's window host (stand-in for 004's ShellWindow as IWindowHost): a browser tab has no
// window to minimise, maximise, close or bring forward, so it says it cannot control one.
using EvtaRel.UI.Services;

namespace WebHead;

public sealed class BrowserWindowHost : IWindowHost
{
    public bool CanControlWindow => false;

    public void Minimise() { }

    public void ToggleMaximise() { }

    public void Close() { }

    public void BringForward() { }
}
