namespace Raldalio.Client.Forms;

/// <summary>The readings of the forms register: waiting on the viewer, everything waiting, or every filed form.</summary>
public enum FormsReading
{
    OnYou,
    Waiting,
    Everything,

    /// <summary>The name the list pane reads for <see cref="Everything"/>.</summary>
    All = Everything,
}
