using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.People;

/// <summary>The unmet lines, one at a time: the shortfall the people pages solve, run
/// through one card instead of filling up a page.
/// <para>
/// Each line names the client who needs the hours and the staff who could take them.
/// </para></summary>
public partial class HoursMatchCarousel : IDisposable
{
    [Parameter, EditorRequired]
    public IReadOnlyList<ApptPeopleHoursLineDto> Rows { get; set; } = Array.Empty<ApptPeopleHoursLineDto>();

    [Parameter] public EventCallback<ApptPeopleHoursLineDto> OnOpenLine { get; set; }

    /// <summary>Client, and the staff to book with them.</summary>
    [Parameter] public EventCallback<(int ClientId, int WorkerId)> OnBook { get; set; }

    [Parameter] public EventCallback OnCover { get; set; }

    [Parameter] public EventCallback OnAll { get; set; }

    /// <summary>How long a line holds before the next takes over, while nothing is being interacted with.</summary>
    private static readonly TimeSpan Dwell = TimeSpan.FromSeconds(8);

    /// <summary>
    /// What a line has yet to find, in hours: the negative of
    /// <see cref="ApptPeopleHoursLineDto.DifferenceHours"/>, held at nought.
    /// </summary>
    public static double ToFind(ApptPeopleHoursLineDto r) => Math.Max(0, -r.DifferenceHours ?? 0);

    /// <summary>A percentage a bar paints from, written in the invariant culture.</summary>
    private static string Pct(double value) => $"{value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)}%";

    private int _at;
    private int _dir = 1;
    private bool _hover , _focus, _stepped;
    private System.Threading.Timer? _timer;

    protected override void OnInitialized()
    {
        // The timer fires on a thread-pool thread, so the tick is marshalled back through
        // InvokeAsync before it touches state or renders.
        _timer = new System.Threading.Timer(_ => _ = InvokeAsync(Tick), null, Dwell, Dwell);
    }

    /// <summary>Advance a line on its own, unless a person is looking at or using the card.</summary>
    private void Tick()
    {
        // With fewer than two rows there is nothing to advance to.
        if (_hover || _focus || Rows.Count < 2)
            return;
        // Rows can shrink between renders; the markup clamps _at, and this wraps it. With 3 rows
        // at index 2, the tick goes to 0.
        _at = (_at + 1) % Rows.Count;
        _dir = 1;
        _stepped = false;          // the next render is the timer's, so the reader is not told of it
        StateHasChanged();
    }

    private void Step(int by)
    {
        if (Rows.Count == 0)
            return;
        // C# remainder keeps the sign of the left side, so a step back from 0 gives -1; the next
        // line wraps it to the last row. With 4 rows: (0 - 1) % 4 = -1, then 3.
        _at = (_at + by) % Rows.Count;
        if (_at < 0)
            _at += Rows.Count;
        _dir = by;
        // Only a step the person took makes the slide announce itself politely.
        _stepped = true;
        _timer?.Change(Dwell, Dwell);      // a step the person took resets the clock
    }

    /// <summary>
    /// Disposing the timer stops ticks from reaching a component that is gone.
    /// </summary>
    public void Dispose() => _timer?.Dispose();
}
