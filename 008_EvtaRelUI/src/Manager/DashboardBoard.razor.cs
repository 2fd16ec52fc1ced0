/*
 * Holds the private state of a Razor component derived from ComponentBase; the class body declares
 * only fields and no methods, so every value starts at its language default: references and
 * nullable tuples null, ints zero, bools false.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Core.Dashboards;
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public partial class DashboardBoard : ComponentBase
{
    private RoleFigure _sheetArea;
    private string _picked;
    private string _showing;
    private string _marked;
    /// <summary>
    /// A null value means no pair is held; once set, it carries a name together with a RoleFigure.
    /// </summary>
    private (string Name, RoleFigure Side)? _beside;
    private RoleFigure _side;
    private (string Eyebrow, AreaLevel Level)? _level;
    private RosterSlide _shift;
    private ApptCentreDto _shiftCentre;
    private int _changed;
    private DashboardPress? _focusPress;
    private string _appliedTab;
    private bool _kept;
    private bool _editing;
    private bool _saving;
    private bool _confirmReset;
    private bool _confirmDelete;
    private bool _confirmCancel;
    private string _problem;
    private Sheets _sheet;
    private string _fillSlot;
    private string _pickArea;
    private bool _bare;
    private DashboardBoardHost _host;
    private int _fitSquare;
    private DsCardGrid _grid;
    private int _fitRows;
    private DsTour _tour;
    private bool _tourOnArrange;
    private string _tourCard;
    private string _drawn;
    /// <summary>
    /// Starting as null, this list keeps "no list yet" apart from an empty list of teams.
    /// </summary>
    private List<TeamListDto> _teams;
    private bool _teamsRead;
    private bool _teamsFailed;
    private string _scopeTeamsFor;
    private bool _scopeListOpen;
}
