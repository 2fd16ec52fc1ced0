using System;

namespace EvtaRel.UI.Services;

public interface IDesktopAlerts
{
    void Show(DesktopAlert alert);
    void Withdraw(string key);
    void Clear();
    event Action<string> Opened;
}
