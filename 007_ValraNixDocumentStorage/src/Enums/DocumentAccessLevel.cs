namespace ValraNix.DocumentStorage.Enums;

/// <summary>
/// Sharing level for a document. Documents default to Normal.
/// </summary>
public enum DocumentAccessLevel
{
    /// <summary>
    /// Members are stored by position (Private 0 to Public 3); add new ones at the end only.
    /// </summary>
    Private,
    Restricted,
    Normal,
    Public
}
