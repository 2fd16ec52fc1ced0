using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Net;

namespace EvtaRel.UI.Admin;

/// Holds are retired: a supervision repeats as its own shift and you cannot
/// add a hold. This panel converts the holds that are still running.
public partial class SupervisionHoldsPanel : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private ApptHoldConversionDto? _data;
    private List<object> _ticked = [];
    private readonly Dictionary<string, int> _picked = [];
    private string? _failure;
    private string? _result;
    private FreshnessSource? _freshnessSource;
    private bool _hidden;
    private bool _busy;

    private List<GridColumn<ApptHoldConversionRowDto>> _columns = [];

    protected override async Task OnInitializedAsync()
    {
        // The supervisor column shows the one attached or picked, and Sub
        // tells where it came from, or what still has to be done before you
        // can tick the row.
        _columns =
        [
            new GridColumn<ApptHoldConversionRowDto>
            {
                Key = "staff",
                Label = "Staff member",
                Width = "minmax(150px,1fr)",
                Value = r => r.StaffName
            },
            new GridColumn<ApptHoldConversionRowDto>
            {
                Key = "hold",
                Label = "Hold today",
                Width = "minmax(170px,1.2fr)",
                Value = r => r.Hold,
                Sub = r => r.Weekly ? null : "One day"
            },
            new GridColumn<ApptHoldConversionRowDto>
            {
                Key = "how",
                Label = "Becomes",
                Width = "minmax(150px,1fr)",
                Filter = true,
                Groupable = true,
                Noun = "way",
                AllLabel = "Any",
                Value = r => r.ByPhone
                    ? "Supervision · by phone"
                    : "Supervision · in person",
                Sub = r => r.TakenOff > 0
                    ? $"{r.TakenOff} {(r.TakenOff == 1 ? "week stays" : "weeks stay")} off"
                    : null
            },
            new GridColumn<ApptHoldConversionRowDto>
            {
                Key = "sup",
                Label = "Supervisor",
                Width = "minmax(150px,1fr)",
                Filter = true,
                Groupable = true,
                Noun = "supervisor",
                AllLabel = "Anyone",
                Value = r => SupervisorName(r) ?? "Pick a supervisor",
                Tone = null,
                Sub = r => r.SupervisorId != null || _picked.ContainsKey(r.Key)
                    ? (r.SupervisorId != null ? "Team leader" : "Picked")
                    : r.Problem
            }
        ];
        // Register only once. ??= keeps a second run of OnInitializedAsync from adding another
        // refresh callback to the tracker.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            // The tracker calls back outside the render cycle, so the redraw has to go through
            // InvokeAsync.
            await InvokeAsync(StateHasChanged);
        });
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _data = await Api.GetHoldConversionAsync();

            // A reload can drop rows. Drop the ticks whose row is gone, keep
            // the rest.
            _ticked = _ticked.OfType<string>()
                .Where(k => _data.Rows.Any(r => r.Key == k))
                .Cast<object>()
                .ToList();
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            // A Forbidden answer hides the whole panel, and the tracker registration is dropped so
            // later refreshes stop calling an endpoint the user cannot reach.
            _hidden = true;
            _freshnessSource?.Dispose();
            _freshnessSource = null;
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    /// The supervisor a hold goes with: the one picked in the table wins over
    /// the one already attached.
    private int? SupervisorOf(ApptHoldConversionRowDto r)
        => _picked.TryGetValue(r.Key, out var picked) ? picked : r.SupervisorId;

    private string? SupervisorName(ApptHoldConversionRowDto r)
    {
        if (_picked.TryGetValue(r.Key, out var picked))
        {
            // Null when the picked id is not in the loaded supervisor list, and the column then
            // reads "Pick a supervisor".
            return _data?.Supervisors.FirstOrDefault(s => s.Id == picked)?.Name;
        }
        return r.SupervisorName;
    }

    private void Pick(ApptHoldConversionRowDto row, ChangeEventArgs e)
    {
        // Untick first, so choosing the empty option leaves the row both unpicked and unticked.
        _ticked.Remove(row.Key);
        if (int.TryParse(e.Value?.ToString(), out var id))
        {
            _picked[row.Key] = id;
            // Picking a supervisor ticks the row.
            _ticked.Add(row.Key);
        }
        else
        {
            _picked.Remove(row.Key);
        }
    }

    /// The common case: every hold with a supervisor, attached or picked,
    /// gets ticked, so the button is one click away.
    private void TickReady() => _ticked = _data?.Rows.Where(r => SupervisorOf(r) != null).Select(object (r) => r.Key).ToList() ?? [];

    private async Task ConvertAsync()
    {
        // Guards against a double click while a conversion is still running, and against sending
        // an empty request.
        if (_busy || _ticked.Count == 0)
        {
            return;
        }

        _busy = true;
        _result = null;
        try
        {
            var request = new ApptHoldConvertRequest
            {
                Rows = [.. _ticked.OfType<string>().Select(k => new ApptHoldConvertRow
                {
                    Key = k,
                    SupervisorId = _picked.TryGetValue(k, out var id) ? id : null
                })]
            };
            var result = await Api.ConvertHoldsAsync(request);

            // A problem from the server replaces the count. Otherwise the result reads, for
            // example, "3 holds converted." followed by each skipped note.
            _result = result.Problem
                ?? $"{result.Converted} {(result.Converted == 1 ? "hold" : "holds")} converted."
                   + (result.Skipped.Count > 0 ? " " + string.Join(" ", result.Skipped) : "");

            // Report the holds still left to convert, so a second one can be
            // done without reloading the page.
            if (result.Left is { } left)
            {
                // When the server sends no list of what is left, the old rows stay on screen until
                // the next load.
                _data = left;
            }
            // Every tick and pick is cleared, even for holds that were skipped, because the row
            // keys may no longer match the new data.
            _ticked = [];
            _picked.Clear();
        }
        catch (Exception ex)
        {
            _result = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Unregisters from the tracker so it stops reloading a panel that is gone.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
