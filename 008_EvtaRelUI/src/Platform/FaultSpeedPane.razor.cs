/*
 * Holds the state of a Blazor component that implements IDisposable: eleven nullable reading
 * objects, eight of them next to their own nullable error string, plus selection and status fields
 * and nine read-only grid column lists.
 */
using Raldalio.Application.DTOs.Management;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

public partial class FaultSpeedPane : ComponentBase, IDisposable
{
    private const int Window = 7;

    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Every reading field starts as null until assigned, so any code that reads one must handle
    /// null.
    /// </summary>
    private SpeedReading? _reading;
    private RequestSpeedReading? _requests;
    private SlowQueryReading? _queries;
    private string? _serverError;

    private ScreenLoadReading? _loads;
    private string? _loadsError;

    private ScreenLagReading? _lags;
    private string? _lagsError;

    private UiSignalReading? _friction;
    private string? _frictionError;

    private EditorTrailReading? _editors;
    private string? _editorsError;

    private FeedbackOpenReading? _feedbackOpens;
    private string? _feedbackError;

    private SittingHealthReading? _sittings;
    private string? _sittingsError;

    private ConnectionReading? _connections;
    private string? _connectionsError;

    private SpeedMonthReading? _months;
    private string? _monthsError;

    private string? _span;
    private string? _openFlow;
    /// <summary>
    /// Unlike the nullable fields around it, this enum field is never null and holds the enum's
    /// default value until assigned.
    /// </summary>
    private SpeedReadingKind _kind;
    private string? _app;
    private string? _error;
    private GridLoading? _loading;
    private string? _countLine;
    private string? _note;

    /// <summary>
    /// Being readonly, these column-list references can be set only in an initializer or
    /// constructor, so each grid keeps the same list object for the component's lifetime.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<ScreenLoadRow>> _loadColumns;
    private readonly IReadOnlyList<GridColumn<ScreenLagRow>> _lagColumns;
    private readonly IReadOnlyList<GridColumn<EditorFlowRow>> _flowColumns;
    private readonly IReadOnlyList<GridColumn<EditorFieldRow>> _fieldColumns;
    private readonly IReadOnlyList<GridColumn<FeedbackOpenRow>> _feedbackColumns;
    private readonly IReadOnlyList<GridColumn<RequestSpeedRow>> _requestColumns;
    private readonly IReadOnlyList<GridColumn<SlowQueryRow>> _queryColumns;
    private readonly IReadOnlyList<GridColumn<ActionSpeedRow>> _actionColumns;
    private readonly IReadOnlyList<GridColumn<ScreenStayRow>> _screenColumns;
}
