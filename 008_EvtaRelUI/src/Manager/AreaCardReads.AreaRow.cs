using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Inductions;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Forms;
using Raldalio.Core.Payroll;
using Raldalio.Core.People;
using Raldalio.Core.Time;
using Raldalio.Client.Teams;
using EvtaRel.UI;
using EvtaRel.UI.Components;
using EvtaRel.UI.Training;

namespace EvtaRel.UI.Manager;

/// <summary>One team manager's whole working day in a single line of cards.</summary>
public sealed partial class AreaCardReads
{
    /// <summary>One row of a list card: a name, a line under it, and red when it's the one to look at.</summary>
    public sealed record AreaRow(string Name, string Meta, bool Overdue);
}
