/*
 * Carries an agency roster check's state, a loading flag and a failure message, all settable only
 * within this assembly.
 */
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed class AgencyRosterItem : EditItem {
    public AgencyRosterCheckState State { get; internal set; }

    public bool Loading { get; internal set; }

    public string? Failure { get; internal set; }
}
