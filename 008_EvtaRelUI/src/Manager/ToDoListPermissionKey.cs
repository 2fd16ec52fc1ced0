/*
 * Holds an immutable pair of strings that compares by value.
 */
namespace EvtaRel.UI.Manager
{
    /// <summary>
    /// Two instances are equal only when both Key and Name match.
    /// </summary>
    public sealed record ToDoListPermissionKey(string Key, string Name);
}
