/*
 * Renders UI components under bUnit with the web head's registrations to check that screens draw,
 * send the values typed into them, and do not loop. Ui builds each context with loose JS interop,
 * scope validation off and the API configuration, then registers a WaitingApi after AddWebHead, so
 * resolving IRaldalioApiClient returns it. Tests pass an answer function for the API methods they
 * need; every other call gets a task that never finishes, so loading states are what gets drawn.
 */
using System.Reflection;
using Bunit;
using EvtaRel.UI.Admin;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Governance;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Shell;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core;
using Raldalio.Core.Governance;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using WebHead;

namespace Raldalio.Tests.UI;

// A service that answers what a test gives it; every other call stays waiting, as a slow service would.
public class WaitingApi : DispatchProxy
{
    /// <summary>
    /// The default answers nothing, so every call falls through to a waiting task or a default
    /// value.
    /// </summary>
    private Func<string, object?> _answer = _ => null;

    public static IRaldalioApiClient With(Func<string, object?> answer)
    {
        // DispatchProxy.Create builds the instance itself, so the answer can only be set on it
        // afterwards, through the cast.
        var api = Create<IRaldalioApiClient, WaitingApi>();
        ((WaitingApi)(object)api)._answer = answer;
        return api;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Only the method name is matched and the arguments are ignored. A non-null answer is
        // returned as it is, so its type must fit the method's return type.
        if (_answer(method!.Name) is { } given) return given;
        var type = method.ReturnType;
        // A TaskCompletionSource that nothing completes, so anything awaiting the call stays
        // suspended.
        if (type == typeof(Task)) return new TaskCompletionSource().Task;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            // For Task<T>, a TaskCompletionSource<T> is built by reflection and its Task property
            // returned, again never completed.
            var source = Activator.CreateInstance(typeof(TaskCompletionSource<>).MakeGenericType(type.GetGenericArguments()))!;
            return source.GetType().GetProperty("Task")!.GetValue(source);
        }
        // Calls that do not return a task get the default of their return type: zero-filled for
        // value types, null otherwise.
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}

// Screens that stopped, or sent the wrong thing, when used: the components with the web head's registrations.
public class ScreensThatStopTests
{
    /// <summary>
    /// The caller owns the returned context and disposes it with using.
    /// </summary>
    private static BunitContext Ui(Func<string, object?>? answer = null)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(WaitingApi.With(answer ?? (_ => null)));
        return ctx;
    }

    [Fact]
    public void A_grid_given_no_state_key_draws_its_rows()
    {
        using var ctx = Ui();
        // No state key is passed; the grid must still draw its rows.
        var grid = ctx.Render<DsDataGrid<string>>(p => p
            .Add(g => g.Columns, [new GridColumn<string> { Key = "name", Label = "Name", Value = r => r }])
            .Add(g => g.Rows, ["Ana Tui"]));
        Assert.Contains("Ana Tui", grid.Markup);
    }

    // A termination's effective date, typed in the drawer, is the one the form sends.
    [Fact]
    public void A_date_typed_in_the_profile_drawer_reaches_its_field()
    {
        using var ctx = Ui();
        // The editor uses the API resolved from the container, which is the WaitingApi.
        var editor = new ProfileEditor(ctx.Services.GetRequiredService<IRaldalioApiClient>());
        // Opening the termination section for a staff member must succeed before the drawer is
        // rendered around it.
        Assert.True(editor.Open(new UserDetailDto { Id = 3, UserType = UserType.Staff, FirstName = "Ana" }, "termination"));
        var drawer = ctx.Render<ProfileEditDrawer>(p => p.Add(d => d.Editor, editor));

        // The date is typed as day/month/year.
        drawer.Find(".dsdf input").Change("16/11/2026");

        // The field must hold the same date in year-month-day form.
        Assert.Equal("2026-11-16", editor.Items.OfType<FieldRow>().Select(r => r.Left).OfType<DateField>().Single().Value);
    }

    /// <summary>
    /// Holds answers true for every check, so the admin board draws as if all permissions are held.
    /// </summary>
    private static IRenderedComponent<DashboardBoard> AdminBoard(BunitContext ctx, string? defaultFor = null) =>
        ctx.Render<DashboardBoard>(p => p.Add(b => b.Role, PersonalDashboard.Administrator)
            .Add(b => b.Holds, _ => true).Add(b => b.DefaultFor, defaultFor));

    // The default admin dashboard's figure cells draw one figure each (their label while the figures load).
    [Fact]
    public void The_admin_dashboard_figure_cells_are_figures()
    {
        using var ctx = Ui();
        // The figures never arrive, so each figure cell shows its label, read from the figure
        // label elements.
        var labels = AdminBoard(ctx).FindAll(".dsb-fig-l").Select(l => l.TextContent.Trim()).ToList();
        Assert.Contains("Clients overspending", labels);
        Assert.Contains("Credentials expiring", labels);
    }

    [Fact]
    public void Add_a_card_opens_its_drawer()
    {
        using var ctx = Ui();
        var board = AdminBoard(ctx, defaultFor: "Support worker");
        // Clicking the add button must open the drawer that lists cards to add.
        board.Find(".dsb-add-btn button").Click();
        Assert.Contains("Add a card", board.Find(".drw").TextContent);
    }

    [Fact]
    public void An_appointment_type_opens_with_its_choices()
    {
        var settings = new ApptTypeSettingsDto { Types = [new ApptTypeSetupDto { Id = 1, Name = "Support", IsActive = true }] };
        // Only the appointment types are answered; every other call stays waiting.
        using var ctx = Ui(name => name == "GetAppointmentTypesAsync" ? Task.FromResult(settings) : null);
        var panel = ctx.Render<AppointmentTypesPanel>(p => p.Add(a => a.Holds, _ => true));

        // The button appears only after the settings load, so finding and clicking it is retried.
        panel.WaitForAssertion(() => panel.FindAll("button").First(b => b.TextContent.Contains("Support")).Click());

        Assert.Contains("Needs a client", panel.Markup);
        Assert.Contains("Opens for cover", panel.Markup);
    }

    [Fact]
    public void The_supervision_holds_panel_draws()
    {
        var holds = new ApptHoldConversionDto { Rows = [new ApptHoldConversionRowDto { Key = "h1", StaffName = "Ana Tui" }] };
        // Only the hold conversion rows are answered, and the panel must draw a staff name from
        // them.
        using var ctx = Ui(name => name == "GetHoldConversionAsync" ? Task.FromResult<ApptHoldConversionDto?>(holds) : null);
        var panel = ctx.Render<SupervisionHoldsPanel>();
        panel.WaitForAssertion(() => Assert.Contains("Ana Tui", panel.Markup));
    }

    // A date answered in a form is the answer the form keeps and sends.
    [Fact]
    public void A_date_answered_in_a_form_is_kept()
    {
        using var ctx = Ui();
        FormValue? kept = null;
        var field = ctx.Render<FormField>(p => p
            .Add(f => f.Field, new FormFieldDef { Key = "on", Label = "When", Kind = FormFieldKind.Date }).Add(f => f.Writing, true)
            .Add(f => f.Changed, v => kept = v));

        // The same day/month/year entry as in the profile drawer test, here on a date field in
        // writing mode.
        field.Find(".dsdf input").Change("16/11/2026");

        // The Changed callback must receive a value whose Date is the typed day.
        Assert.Equal(new DateTime(2026, 11, 16), kept?.Date);
    }

    // The writer's drop zones take pasted files: the zone's watch is told so.
    [Fact]
    public void A_drop_zone_asked_to_take_pastes_tells_its_watch()
    {
        using var ctx = Ui();
        // The file drop script module is set up as loose, so calls into it succeed and are
        // recorded.
        var module = ctx.JSInterop.SetupModule("./_content/EvtaRel.UI/filedrop.js");
        module.Mode = JSRuntimeMode.Loose;
        ctx.Render<DsFileDrop>(p => p.AddUnmatched("Paste", true));
        // The second argument passed to the module's watch must be true when Paste is given as an
        // unmatched parameter.
        Assert.Equal(true, module.VerifyInvoke("watch").Arguments[1]);
    }

    // The km reason box starts empty, so what is typed is the reason sent.
    [Fact]
    public void The_km_reason_box_starts_empty()
    {
        using var ctx = Ui();
        // Km options and a decide-km action are supplied, so the mileage decision, with its reason
        // box, is drawn.
        var detail = new ApptShiftDetailDto
        {
            KmOptions = new ApptKmOptionsDto(),
            Actions = new ApptActsDto { DecideKm = new ApptActDto() },
        };
        var mileage = ctx.Render<EvtaRel.UI.Appointments.Detail.VisitMileage>(p => p.Add(m => m.Detail, detail));
        // No "_reason" text is in the markup, so the box starts with nothing in it.
        Assert.DoesNotContain("_reason", mileage.Markup);
    }

    // What is typed into a policy draft while its save is out is saved after it, not taken as saved.
    [Fact]
    public async Task Typing_during_a_policy_draft_save_is_saved_after_it()
    {
        var first = new TaskCompletionSource<GovPolicyDraftSavedDto?>();
        var saves = 0;
        // The first save call gets the pending task and later saves resolve at once; every other
        // call is null, so it stays waiting.
        using var ctx = Ui(name => name != "SaveGovPolicyDraftAsync" ? null
            : ++saves == 1 ? first.Task : Task.FromResult<GovPolicyDraftSavedDto?>(new GovPolicyDraftSavedDto()));
        var editor = ctx.Render<GovPolicyEditor>(p => p
            .Add(e => e.Index, new GovIndex(new GovCentreDto { Today = new DateTime(2026, 3, 2) }))
            .Add(e => e.Document, new GovDocumentDto { Id = 7, Title = "Privacy" })
            .Add(e => e.Draft, new GovPolicyDraftDto { DocumentId = 7, Blocks = [new PolicyBlock("a", PolicyBlockKind.Heading, "Purpose")] }));

        // Trace: this edit starts the first save, which stays out. A second edit is typed while it
        // is out. The first save is then released and a second save is asked for. If the later
        // edit were taken as saved by the first save, the second save would send nothing and only
        // one save would count.
        editor.Find(".gvp-et").Input("Purpose of it");
        var saving = editor.InvokeAsync(() => editor.Instance.SaveNowAsync());
        editor.Find(".gvp-et").Input("Purpose of it all");
        first.SetResult(new GovPolicyDraftSavedDto());
        await saving;
        await editor.InvokeAsync(() => editor.Instance.SaveNowAsync());

        Assert.Equal(2, saves);
    }

    // A pin gone from the to do list whose drop the service refuses is not asked to drop again and again.
    [Fact]
    public async Task A_refused_drop_of_a_stale_pin_is_not_retried_in_a_loop()
    {
        // Counts SetUpNextPinsAsync calls, the calls that try to drop pins.
        var drops = 0;
        using var ctx = Ui(name => name switch
        {
            "GetUpNextPinsAsync" => Task.FromResult<IReadOnlyList<string>>(["gone"]),
            "GetManagerToDoListAsync" => Task.FromResult(new List<ManagerToDoListRowDto>()),
            // After ten the refusal stays waiting, so a loop ends the test and not the run.
            "SetUpNextPinsAsync" when ++drops < 10 => Task.FromException<IReadOnlyList<string>>(new HttpRequestException("refused")),
            _ => null,
        });
        // The pins are loaded before rendering, so the "gone" pin is on hand but absent from the
        // empty to-do list.
        await ctx.Services.GetRequiredService<UpNextPins>().LoadAsync(ctx.Services.GetRequiredService<IRaldalioApiClient>());

        // Rendering the strip is what leads to the drop attempt.
        ctx.Render<UpNextStrip>();

        // Exactly one drop attempt is allowed after the refusal.
        Assert.Equal(1, drops);
    }
}
