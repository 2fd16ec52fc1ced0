namespace EvtaRel.UI.Services.ViewAs;

/// <summary>Whether the view is as a position (role) or as one person.</summary>
public enum ViewAsMode
{
    Position,
    Person,
}
