using System;
using System.Collections.Generic;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// A right-click on the roster, at pointer X and Y. When At, PersonId or AsClientId is null, the
/// click carried no such slot, person or client.
/// </summary>
public sealed record RosterMenuRequest(string Key, DateTime? At, int? PersonId, double X, double Y,
    string Head = null, string Sub = null, bool SharedShift = false, bool OpenSeat = false, int? AsClientId = null);

/// <summary>
/// A drag's result: the shift with this Key is asked to take the new Start and End.
/// </summary>
public sealed record RosterMoveRequest(string Key, DateTime Start, DateTime End);

/// <summary>Which of the shown rows may be picked up and moved.</summary>
public sealed record RosterMoveScope(IReadOnlySet<string> Keys)
{
    /// <summary>May it move from the sheet: shown and movable.</summary>
    public bool Can(RosterCardModel.Content c, RosterContext ctx) => Keys.Contains(c.Key) && RosterMoves.Movable(c, ctx);
    /// <summary>
    /// Keys passes the whole shown set through, so the hint can take the other shown rows into
    /// account.
    /// </summary>
    public string Hint(RosterCardModel.Content c, RosterContext ctx, bool along = false) => RosterMoves.Hint(c, ctx, Keys, along);
}
