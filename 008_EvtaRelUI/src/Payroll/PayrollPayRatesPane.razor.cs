using ValraNix.DocumentStorage;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Payroll;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace EvtaRel.UI.Payroll;

// What Raldalio pays each person an hour, on the Pay rates pane, set by hand or brought in from PaySauce's Employee
// Details export.
//
// Bringing the export in is a decision rather than a click, because it changes what Raldalio believes it owes people,
// so it opens a preview of what it would do and applies what the person agrees to.
//
// This does not change what PaySauce pays; only what Raldalio works out is owed.
public partial class PayrollPayRatesPane : ComponentBase, IDisposable
{
    private FreshnessSource? _freshnessSource;

    // A file bigger than this is not PaySauce's Employee Details export. It is refused before it is read.
    private const long MaxFileBytes = 2L * 1024 * 1024;

    [Parameter] public bool CanChange { get; set; }

    /// <summary>The staff paid by the hour who have no pay rate held, so the pane's tab can say so before it is opened.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    protected override Task OnInitializedAsync()
    {
        if (_freshnessSource is null)
        {
            // Registered once only. The tracker calls this outside the render cycle, so the
            // refresh goes through InvokeAsync.
            _freshnessSource = Freshness?.Register(async () =>
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            });
        }

        return LoadAsync();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _rows = await Api.GetPayRatesAsync();
            _freshnessSource?.Loaded();
            // The tab counts hourly staff with no rate; a salary is never counted, since it has no
            // hourly rate to hold.
            await CountChanged.InvokeAsync(_rows.Count(r => !r.IsSalary && r.Rate is null));
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
            // Null rather than zero, so the tab shows it does not know instead of claiming nobody
            // lacks a rate.
            await CountChanged.InvokeAsync(null);
        }
    }

    private static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;

    private static readonly GridTiles<PayRateRowDto> _tiles = new()
    {
        Column = "standing",
        Label = "Staff",
        AllLabel = "Everyone",
        Order = [NoRate, HasRate, Salary],
        Attention = [NoRate],
        Noun = "which staff"
    };

    private const string NoRate = "No pay rate";
    private const string HasRate = "Has a rate";
    private const string Salary = "Salary";

    private static string Standing(PayRateRowDto r) => r.IsSalary ? Salary : r.Rate is null ? NoRate : HasRate;

    private static string Money(decimal amount) => amount.ToString("$#,##0.00", System.Globalization.CultureInfo.InvariantCulture);

    private static string RateWords(PayRateRowDto r) => r.IsSalary ? Salary : r.Rate is { } rate ? Money(rate) : "—";

    private static string FromWords(PayRateRowDto r) =>
        r.Rate is null ? "—" : r.FromPaySauce ? "PaySauce's export" : "Set by hand";

    private string Note =>
        "The rate PaySauce pays each staff member by the hour, as Raldalio holds it. A salary is PaySauce's alone." +
        (CanChange
            ? " Open a person to set their rate by hand, and to read the rates they have had."
            : " Open a person to read the rates they have had. Changing a rate needs Run pay runs.");

    private IReadOnlyList<GridColumn<PayRateRowDto>> Columns =>
    [
        new() { Key = "standing", FilterSection = "Status", Label = "Which staff", FilterOnly = true, Export = false, Value = Standing, FilterKind = GridFilterKind.List, Noun = "which staff", AllLabel = "Everyone" },

        new() { Key = "name", Label = "Staff member", Width = "minmax(200px,2fr)", Rank = 0, Noun = "staff member", Value = r => r.Name },
        new() { Key = "code", Label = "Alpha ID", Width = "130px", Mono = true, Rank = 2, Noun = "alpha ID", Value = r => r.Code },

        new() { Key = "rate", Label = "Pay rate an hour", Width = "150px", Align = "end", Mono = true, Rank = 1, Noun = "pay rate",
            Value = RateWords,
            SortValue = r => (IComparable)(r.Rate ?? (r.IsSalary ? -1m : 0m)),
            SortLabels = ("lowest first", "highest first") },
        new() { Key = "since", Label = "Since", Width = "130px", Mono = true, Rank = 3, Noun = "day the rate started",
            Value = r => r.StartsOn?.ToString("d MMM yyyy", Nz) ?? "—",
            SortValue = r => (IComparable)(r.StartsOn ?? DateTime.MinValue),
            SortLabels = ("oldest first", "newest first") },
        new() { Key = "from", Label = "From", Width = "minmax(140px,1fr)", Rank = 4, Filter = true, Noun = "where the rate came from", Value = FromWords },
    ];

    // ---------------------------------------------------------------- the person

    private PayRateRowDto? _editing;
    private string _rateText = "";
    private DateTime _startsOn = NzClock.Today;

    private bool CanSet(PayRateRowDto r) => CanChange && !r.IsSalary;

    private void OpenRate(PayRateRowDto r)
    {
        // Nothing to set and no rates to read: the drawer stays shut.
        if (!CanSet(r) && r.History.Count == 0)
        {
            return;
        }

        _editing = r;
        _rateText = r.Rate?.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) ?? "";
        // The start day is reset to today each time a drawer opens, so a day picked for one person
        // is not carried over to the next.
        _startsOn = NzClock.Today;
        _saveProblem = null;
    }

    // The rate that would be set, or null while what is typed is not a rate: empty, not a number, not a sane rate, or
    // finer than the cent PaySauce pays in.
    private decimal? RateTyped
    {
        // A "$" is let through so a pasted "$23.50" reads as 23.50. Rounding to two places and
        // comparing refuses 23.505, which is finer than a cent, instead of quietly rounding it.
        get => decimal.TryParse(_rateText.Replace("$", ""), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var value)
            && PayRates.Sane(value) && decimal.Round(value, 2) == value
            ? value
            : null;
    }

    /// <summary>
    /// An empty box is never dirty, so clearing it and closing asks nothing. Retyping the held
    /// rate, as 23.5 for 23.50, is not dirty either, because the decimals compare equal.
    /// </summary>
    /// <summary>What is typed is a rate that can be set.</summary>
    private bool RateValid => RateTyped is not null;

    private bool RateDirty => _editing is { } r && CanSet(r) && _rateText.Length > 0 && RateTyped != r.Rate;

    private async Task SaveRateAsync()
    {
        if (_editing is not { } r || RateTyped is not { } rate)
        {
            return;
        }

        _saving = true;
        _saveProblem = null;
        try
        {
            // An answer the server refuses comes back in Problem rather than as an exception. The
            // drawer stays open to show it.
            var result = await Api.SetPayRateAsync(new PayRateSetRequest { StaffId = r.StaffId, Rate = rate, StartsOn = _startsOn });
            if (result.Problem is { } problem)
            {
                _saveProblem = problem;
                return;
            }

            // The drawer is closed before the reload, because _editing points at a row from the
            // list the reload replaces.
            _editing = null;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _saveProblem = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    private static string SpanWords(PayRateHistoryDto h, bool oldest)
    {
        if (h.Replaced)
        {
            return h.StartsOn.ToString("d MMM yyyy", Nz) + " · replaced the same day";
        }

        // Only the oldest rate says it covers work before its start, as the code treats it as the
        // rate for anything earlier.
        return h.StartsOn.ToString("d MMM yyyy", Nz) + " to " + (h.EndsOn?.ToString("d MMM yyyy", Nz) ?? "now") + (oldest ? ", and anything worked before it" : "");
    }

    private static string WrittenWords(PayRateHistoryDto h)
    {
        // The name is left out when it is null or empty, so the line does not start with a bare ",
        // ".
        var by = h.ByName is { Length: > 0 } ? h.ByName + ", " : "";
        return (h.FromPaySauce ? "PaySauce's export" : "Set by hand") + " · " + by + h.WrittenAt.ToString("d MMM yyyy h:mm tt", Nz);
    }

    // ---------------------------------------------------------------- the file

    private List<PayRateRowDto>? _rows;
    private string? _failure;
    private string? _fileProblem;
    private bool _reading;
    private int _fileRead;
    private bool _saving;
    private string? _saveProblem;
    private string? _csv;
    private PayRatesImportDto? _preview;

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private async Task ReadFileAsync(InputFileChangeEventArgs e)
    {
        _fileProblem = null;
        // The old preview goes before anything is read, so a failed read never leaves a preview of
        // another file open.
        _preview = null;
        if (e.File.Size > MaxFileBytes)
        {
            _fileProblem = "That file is too big to be PaySauce's Employee Details export.";
            // Changing the key makes Blazor build a new InputFile, so choosing the same file again
            // still raises OnChange. It is bumped on every way out, refused or read.
            _fileRead++;
            return;
        }

        _reading = true;
        try
        {
            using var buffer = new MemoryStream();
            // The limit is passed again here because OpenReadStream throws once more than the
            // limit is read; Size is what the browser reports.
            await using (var stream = e.File.OpenReadStream(MaxFileBytes))
            {
                await stream.CopyToAsync(buffer);
            }

            // The server is sent the file as UTF-8 text, not its bytes.
            _csv = System.Text.Encoding.UTF8.GetString(buffer.ToArray());
            var preview = await Api.ImportPayRatesAsync(new PayRatesImportRequest { Csv = _csv, Apply = false });
            if (preview.Problem is { } problem)
            {
                _fileProblem = problem;
                return;
            }

            _preview = preview;
            // Clears a save error from the last preview so it is not shown on this one.
            _saveProblem = null;
        }
        catch (Exception ex)
        {
            _fileProblem = ex.ToUserMessage();
        }
        finally
        {
            _reading = false;
            _fileRead++;
        }
    }

    private void ClosePreview()
    {
        _preview = null;
        _csv = null;
    }

    private async Task ApplyAsync()
    {
        if (_csv is not { } csv)
        {
            return;
        }

        _saving = true;
        _saveProblem = null;
        try
        {
            var result = await Api.ImportPayRatesAsync(new PayRatesImportRequest { Csv = csv, Apply = true });
            if (result.Problem is { } problem)
            {
                _saveProblem = problem;
                return;
            }

            ClosePreview();
            // The list is read again after applying, so the grid shows what the server now holds.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _saveProblem = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    // The groups the preview lists the file's people in, in this order, each with its heading and what it means.
    private static readonly (PaySauceEmployeeExport.Effect Effect, string Heading, string Hint)[] PreviewGroups =
    [
        (PaySauceEmployeeExport.Effect.Changed, "Rate changed", "the file's rate starts today"),
        (PaySauceEmployeeExport.Effect.New, "First rate", "no rate was held"),
        (PaySauceEmployeeExport.Effect.NotFound, "Not found in Raldalio", "nobody the pay run pays has this alpha ID"),
        (PaySauceEmployeeExport.Effect.NoRate, "No rate in the file", "a salary, left as it is"),
    ];

    /// <summary>
    /// Only new and changed rows are written. Same, NotFound and NoRate leave things as they are,
    /// so a count of 0 hides the save button.
    /// </summary>
    private static int ToSave(PayRatesImportDto p) =>
        p.Rows.Count(r => r.Effect is nameof(PaySauceEmployeeExport.Effect.New) or nameof(PaySauceEmployeeExport.Effect.Changed));

    private static string RatesWords(int n) => n == 1 ? "1 rate" : n.ToString("N0", Nz) + " rates";

    private static string PreviewLine(PayRatesImportDto p) => ToSave(p) == 0
        ? "Nothing to bring in: every rate in the file is already held"
        : p.Rows.Count.ToString("N0", Nz) + " people in the file · " + RatesWords(ToSave(p)) + " to bring in";

    /// <summary>
    /// Any effect not named here, such as Same or NoRate, falls to the last arm and reports what is
    /// kept.
    /// </summary>
    private static string EffectWords(PayRatesImportRowDto r) => r.Effect switch
    {
        nameof(PaySauceEmployeeExport.Effect.Changed) => $"{Money(r.Held ?? 0m)} becomes {Money(r.Exported ?? 0m)} an hour",
        nameof(PaySauceEmployeeExport.Effect.New) => $"{Money(r.Exported ?? 0m)} an hour",
        nameof(PaySauceEmployeeExport.Effect.NotFound) => r.Exported is { } e ? $"{Money(e)} an hour in the file, not brought in" : "Not brought in",
        _ => r.Held is { } held ? $"Raldalio holds {Money(held)} an hour, kept" : "No rate held",
    };
}
