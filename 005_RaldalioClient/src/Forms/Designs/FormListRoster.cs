using Raldalio.Core.Forms;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Forms.Designs;

/// <summary>
/// The reference lists a choice field can draw its options from, in the order the designer offers
/// them; the first is the one a field switched to a list starts on.
/// </summary>
public static class FormListRoster
{
    public static readonly IReadOnlyList<string> Keys =
        ["funding-purposes", "languages", "ethnicities", LeaveRequestRules.LeaveTypesList, FormChanges.OwnContactsList];
}
