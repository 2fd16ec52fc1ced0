/*
 * Shows one projected week for the profile view. Two static column sets set how cost rows and
 * shift rows are displayed, sorted and totalled. The Week parameter supplies the cost list, the
 * billing range and a footnote built from the week's mileage flags. GridHeight sizes each grid by
 * its row count.
 */
using System.Collections.Generic;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// One projected claim week, laid out the way a claim is: its costs, then its shifts.
/// </summary>
public partial class ProjectedWeekDetail : ComponentBase
{
    [Parameter, EditorRequired]
    public ProjectedWeekDto Week { get; set; } = default!;

    /// <summary>
    /// The amount column sorts and sums on the raw Amount, so ordering and the total stay numeric,
    /// and only the displayed text goes through FundingText.Cents.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<ProjectedCost>> _costColumns =
    [
        new() { Key = "cost", Label = "Cost", Width = "minmax(160px,1fr)", Value = r => r.Label, Noun = "cost" },
        new() { Key = "quantity", Label = "Quantity", Width = "minmax(120px,1fr)", Value = r => r.Quantity, Noun = "quantity" },
        new()
        {
            Key = "amount", Label = "Amount", Width = "110px", Align = "end", Mono = true,
            Value = r => FundingText.Cents(r.Amount), SortValue = r => r.Amount, Noun = "amount", Sum = true,
            SumLabel = "total", SumValue = r => r.Amount, SumFormat = n => FundingText.Cents(n)
        },
    ];

    /// <summary>
    /// Each sort value uses the raw Start, Hours or Km rather than the formatted text. Hours of 7.5
    /// display as "7.5" and 8 as "8". Km of zero or less shows a dash, and estimated km get an
    /// "About" prefix.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<ProjectedShiftDto>> _shiftColumns =
    [
        new() { Key = "when", Label = "When", Width = "minmax(190px,1fr)", Mono = true, Value = r => $"{r.Start:ddd d MMM, HH:mm} to {r.End:HH:mm}", SortValue = r => r.Start, Noun = "when" },
        new() { Key = "stage", Label = "Stage", Width = "minmax(120px,1fr)", Value = r => r.Approved ? "Approved" : "On the roster", Noun = "stage" },
        new() { Key = "hours", Label = "Hours", Width = "80px", Align = "end", Mono = true, Value = r => r.Hours.ToString("0.##"), SortValue = r => r.Hours, Noun = "hours" },
        new() { Key = "km", Label = "Km", Width = "96px", Align = "end", Mono = true, Value = r => r.Km <= 0 ? "—" : r.KmEstimated ? $"About {r.Km:0.0}" : r.Km.ToString("0.0"), SortValue = r => r.Km, Noun = "km" },
    ];

    /// <summary>
    /// This reads Week on every access, so it follows a newly supplied Week parameter.
    /// </summary>
    private IReadOnlyList<ProjectedCost> _costs => Week.Costs;

    /// <summary>
    /// The billing week's range.
    /// </summary>
    private string Range => FundingText.Range(Week.WeekStart, Week.WeekStart.AddDays(6));

    /// <summary>
    /// The figures above are not a claim's, and the footnote says what kind of figure
    /// they are and why they look the way they do.
    /// </summary>
    private string PriceNote
    {
        // Each flag adds one sentence, in a fixed order. An EstimatedKm of 12.34 reads "12.3 km of
        // the mileage is an estimate…".
        get
        {
            var note = "Priced at this client's rates as the claim will be, so it changes if the roster does.";
            if (Week.KmRoutedAhead)
            {
                note += " " + "Km for shifts still to come are the roster's route, as the map gives it.";
            }
            if (Week.EstimatedKm > System.Decimal.Zero)
            {
                note += " " + $"{Week.EstimatedKm:0.#} km of the mileage is an estimate, at this client's average a shift, for shifts with no route yet.";
            }
            if (Week.KmStillToCome)
            {
                note += " " + "Km for shifts still to come are added once they are driven.";
            }
            return note;
        }
    }

    /// <summary>
    /// Allows 150px plus 36px per row, capped at max. With max 600, 5 rows give 330px and 20 rows
    /// give 600px.
    /// </summary>
    private static string GridHeight(int rows, int max) => $"{System.Math.Min(max, 150 + rows * 36)}px";

    [Parameter] public EventCallback OnClose { get; set; }
}
