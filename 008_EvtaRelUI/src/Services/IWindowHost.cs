namespace EvtaRel.UI.Services;

/// <summary>
/// The window a piece of the UI is shown in: the shell, a page window or a record window. The
/// desktop head's windows implement it; a head without windows of its own says so through
/// <see cref="CanControlWindow"/>.
/// </summary>
public interface IWindowHost
{
    /// <summary>Whether the page may minimise, maximise and close its own window.</summary>
    bool CanControlWindow { get; }

    void Minimise();

    /// <summary>Maximises, or restores when already maximised.</summary>
    void ToggleMaximise();

    void Close();

    /// <summary>Brings the window forward, as a second launch asks of it.</summary>
    void BringForward();

    /// <summary>Flashes the window's taskbar button; nothing where the window cannot.</summary>
    void RequestAttention() { }

    /// <summary>Whether the window can be kept above the others.</summary>
    bool CanStayOnTop => false;

    void StayOnTop(bool on) { }
}
