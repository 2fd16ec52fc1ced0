using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace EvtaRel.UI.Payroll;

/// <summary>What each part of Payroll's workspace is called, and where it sits.</summary>
/// <remarks>
/// <para>
/// <see cref="Tabs"/> and <see cref="Steps"/> are the two ways into the workspace:
/// <i>Steps</i> is the pay run done in order, and <i>Tabs</i> is what sits alongside it.
/// Which tabs a person sees depends on what they may read and on which modules are on.
/// </para>
/// </remarks>
public static class PayrollShape
{
    // The tabs, and what each one is for.
    public const string Readiness = "readiness";
    /// <summary>
    /// These are the tab keys. MetaLine and TabsFor compare against these values, so a tab whose
    /// key is renamed here but not in Tabs stops matching.
    /// </summary>
    public const string Run       = "run";
    public const string Expenses  = "expenses";
    public const string Changes   = "changes";
    /// <summary>
    /// This is the same string as StepNewStaff. Tab and step keys share one namespace of values, so
    /// a lookup that mixes the two cannot tell them apart.
    /// </summary>
    public const string NewStaff  = "newstaff";
    /// <summary>
    /// The key is "balances", not the constant's name. Anything matching on the key string has to
    /// use this value.
    /// </summary>
    public const string LeaveBalances = "balances";
    public const string Locking   = "locking";
    public const string Holidays  = "holidays";
    public const string Compare   = "compare";
    public const string Rates     = "rates";

    // The lists the Changes panel carries. A list is only there for someone allowed
    // to read what is in it.
    public const string ChangesDetails      = "details";
    public const string ChangesTerminations = "terminations";
    public const string ChangesCashOuts     = "cashouts";
    public const string ChangesInAdvance    = "inadvance";

    // The nine steps the pay run is done in.
    public const string StepPeriod      = "period";
    /// <summary>
    /// The same string as the NewStaff tab key, and Steps builds this entry from NewStaff. Changing
    /// either constant alone splits the step's key from this one.
    /// </summary>
    public const string StepNewStaff    = "newstaff";
    public const string StepLeave       = "leave";
    public const string StepTimesheets  = "timesheets";
    public const string StepAdjustments = "adjustments";
    /// <summary>
    /// The same string as the Expenses tab key. The Tabs, TabsFor and MetaLine code write
    /// "expenses" as a literal, so changing this value or Expenses leaves them behind.
    /// </summary>
    public const string StepExpenses    = "expenses";
    public const string StepGenerate    = "generate";
    public const string StepExport      = "export";
    public const string StepPaySauce    = "paysauce";

    /// <summary>
    /// Key is what TabsFor and MetaLine match on. Glyph names an icon by a short word.
    /// </summary>
    public sealed record Tab(string Key, string Label, string Note, string Glyph);
    public sealed record Step(string Key, string Label, string Note);

    /// <summary>
    /// The order here is the order TabsFor hands back. The expenses tab is keyed by a literal that
    /// must equal Expenses for the switch in TabsFor and in MetaLine to find it.
    /// </summary>
    public static readonly IReadOnlyList<Tab> Tabs = new[]
    {
        new Tab(Readiness, "Readiness", "What has to be clear before the fortnight's run can be made", "tick"),
        new Tab("expenses", "Expenses", "Every expense claim, from the manager's approval to the pay run", "receipt"),
        new Tab(Run,      "Pay run",   "The fortnight, step by step",                              "run"),
        new Tab(Changes,  "Pay changes", "What payroll has to key into PaySauce",                  "tray"),
        new Tab(NewStaff, "New staff", "The forms new staff members send back, before a record exists", "people"),
        new Tab(LeaveBalances, "Leave balances", "Every staff member's annual, sick and alternative leave, and adjusting it", "hours"),
        new Tab(Locking,  "Locking",   "What is not yet approved in the fortnights whose pay has not started", "lock"),
        new Tab(Holidays, "Public holidays", "Deciding whether each shift on a public holiday was worked or taken", "calendar"),
        new Tab(Compare,  "Comparison", "This fortnight against the last",                         "scales"),
        new Tab(Rates,    "Pay rates",  "Each staff member's pay rate, brought in from PaySauce",   "money"),
    };

    /// <summary>
    /// The entries run in pay-run order. The period step is keyed by the literal "period" rather
    /// than StepPeriod, so the two only match while their values agree.
    /// </summary>
    public static readonly IReadOnlyList<Step> Steps = new[]
    {
        new Step("period",      "Period",      "The fortnight this run pays, and who is in it"),
        new Step(NewStaff,  "New staff",   "Who starts this fortnight, to add to PaySauce first"),
        new Step(StepLeave,       "Leave",       "Fix, apply, then process the leave"),
        new Step(StepTimesheets,  "Timesheets",  "Both timesheets, taken and kept on the run"),
        new Step(StepAdjustments, "Adjustments", "Back pay, backfills and cash-outs, before the lines are made"),
        new Step(StepExpenses,    "Expenses",    "The expense claims this run pays"),
        new Step(StepGenerate,    "Generate",    "The pay lines, from the run's own shifts"),
        new Step(StepExport,      "Export",      "The CSV for PaySauce, made from the run and imported there"),
        new Step(StepPaySauce,    "In PaySauce", "What to do in PaySauce once the file is imported"),
    };

    /// <summary>The tab set as each person sees it — the whole workspace only to people who hold all of it.</summary>
    public static IReadOnlyList<Tab> TabsFor(bool viewsPayroll, bool viewsExpenses, bool sendsOutside,
        bool confirmsTerminations, ModuleSet? modules = null)
    {
        // Each tab also has to be switched on for the payroll module; with no module
        // set given, everything is on.
        var on = modules ?? ModuleSet.Everything;
        // A tab's switch case must hold and its payroll module must be on, else it is dropped. Any
        // key without its own case needs viewsPayroll. The result keeps the order of Tabs.
        return Tabs.Where(t => (t.Key switch
        {
            Changes => confirmsTerminations || viewsPayroll,
            "expenses" => viewsPayroll || viewsExpenses,
            NewStaff     => sendsOutside,
            _                  => viewsPayroll,
        }) && ModuleSurfaces.TabOn("payroll", t.Key, on)).ToList();
    }

    /// <summary>
    /// Which of the pay-changes lists a person is to see: the details, cash-outs and
    /// leave in advance to those who read pay data, the terminations to those who
    /// confirm them.
    /// </summary>
    public static IReadOnlyList<string> ChangesListsFor(bool viewsPayroll, bool confirmsTerminations)
    {
        // The lists always come in the order details, terminations, cash-outs, leave in advance.
        // With neither flag set the result is empty. Someone with both flags gets all four.
        return
        [
            .. viewsPayroll ? new[] { ChangesDetails } : [],
            .. confirmsTerminations ? new[] { ChangesTerminations } : [],
            .. viewsPayroll ? new[] { ChangesCashOuts, ChangesInAdvance } : [],
        ];
    }

    // The two leave-adjustment exports, told apart by their names.
    public static string LeaveExportName(bool fixedAlready) =>
        Pc3Name("Leave Adjustments - " + (fixedAlready ? "POST FIX" : "PRE FIX"));

    /// <summary>
    /// A name for an export: the words a thing is called, then the day it was made,
    /// as day, month and year in numbers.
    /// </summary>
    public static string Pc3Name(string what) =>
        what + " " + DateTime.Now.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>What payroll is asking from a tab, for the index's own description — empty when it is not.</summary>
    /// <remarks>
    /// <paramref name="blocking"/> is nullable because null means not counted yet,
    /// while zero means counted and clear.
    /// </remarks>
    public static string MetaLine(string tab, int? blocking, string? period)
    {
        // Readiness has three states: null blocking means not counted and the run can be made,
        // above zero means held back, and zero means clear. A negative count also reads as clear.
        // A null period falls back to "the next fortnight", and an unknown tab gives an empty
        // string.
        return tab switch
        {
            Readiness    => blocking is null
                ? "Nothing here is counted yet, so nothing is held back — the run for " + (period ?? "the next fortnight") + " can be made"
                : blocking > 0
                    ? "The file for " + (period ?? "the next fortnight") + " can be made once these are clear"
                    : (period ?? "The next fortnight") + " is clear to run",
            Run          => "One pay run a fortnight · nine steps, ending with what to do in PaySauce once the file is in",
            "expenses"   => "Managers approve claims from their To do list · an approved claim is paid by the next pay run when it ends",
            Changes      => "Changes to key into PaySauce, from profiles, forms, terminations, cash-outs and leave in advance · Raldalio does not send them for you",
            NewStaff     => "New staff members fill in their own details from a link on their phone · check them, then key them into PaySauce",
            LeaveBalances => "Annual, sick and alternative leave for everyone the next pay run works",
            Locking      => "A shift is paid once it is approved, or approved automatically · making the file locks the fortnight's decisions",
            Holidays     => "Mark each shift on a public holiday worked or taken before its pay run · one with no decision is paid as ordinary time",
            Compare      => "Each person's hours in the file this fortnight against the last · pay is not estimated: PaySauce holds the rates",
            Rates        => "Raldalio's copy of the rate PaySauce pays each staff member · it works out what a shift approved late is owed",
            _            => string.Empty,
        };
    }
}
