/*
 * Drives five screens through bUnit against NotingApi, a DispatchProxy implementing
 * IRaldalioApiClient that records every call and answers from a per-test switch on the method
 * name. Each test renders a screen, waits for its data to show, clicks the action, and reads the
 * arguments of the last matching call. Unanswered calls return a faulted task, so the screen sees
 * a failed request rather than null.
 */
using System.Reflection;
using Bunit;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Profile.Assessment;
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;
using WebHead;

namespace Raldalio.Tests.UI;

/// <summary>An IRaldalioApiClient that notes every call; a call the test does not answer fails as
/// an unreachable server would.</summary>
public class NotingApi : DispatchProxy
{
    /// <summary>
    /// Every call in order, with its method name and its arguments, or an empty array when there
    /// were none.
    /// </summary>
    public readonly List<(string Name, object?[] Args)> Calls = new();
    private Func<string, object?[], object?> _answer = (_, _) => null;

    public static NotingApi With(Func<string, object?[], object?> answer)
    {
        // DispatchProxy.Create builds a type that implements the interface and derives from
        // NotingApi, so the result can be cast back to NotingApi.
        var api = (NotingApi)(object)Create<IRaldalioApiClient, NotingApi>();
        api._answer = answer;
        return api;
    }

    /// <summary>
    /// Arguments of the most recent call to name; Last throws if the method was never called, which
    /// fails the test.
    /// </summary>
    public object?[] Args(string name) => Calls.Last(c => c.Name == name).Args;

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Each call is recorded before it is answered, so failing calls still show in Calls.
        Calls.Add((method!.Name, args ?? []));
        // A non-null answer is returned as is, so it must already match the method's return type,
        // here always a Task.FromResult.
        if (_answer(method.Name, args ?? []) is { } answer) return answer;
        var type = method.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        // A plain Task completes at once, and a return type that is not Task<T> gets null.
        if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Task<>)) return null;
        // For Task<T>, the generic Task.FromException<T> is invoked with an HttpRequestException,
        // giving a faulted task of the right type.
        return typeof(Task).GetMethods().Single(m => m.Name == nameof(Task.FromException) && m.IsGenericMethod)
            .MakeGenericMethod(type.GetGenericArguments()[0])
            .Invoke(null, [new HttpRequestException("Not answered in this test.")]);
    }
}

// Screens whose markup was missing: each draws what its job is for, and its action reaches the client.
public class AssessmentReviewScreensTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Loose JS interop, scope validation off, an in-memory ApiSettings:BaseUrl, the WebHead
    /// services, and the proxy registered under the interface type; the caller disposes the
    /// context.
    /// </summary>
    private static BunitContext Screen(NotingApi api)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton((IRaldalioApiClient)(object)api);
        return ctx;
    }

    /// <summary>
    /// A draft comprehensive assessment for client 7 with edit rights and one domain, Health, id 2,
    /// rated on stages 1 to 5.
    /// </summary>
    private static PlanAssessmentDto Draft() => new()
    {
        Id = 5, ClientId = 7, ClientName = "Ana Lee", Status = MyPlanAssessmentStatus.Draft,
        AssessmentType = MyPlanAssessmentType.Comprehensive, Acts = new() { MayEdit = true }, Extras = new(),
        Domains =
        {
            new()
            {
                LifeDomainId = 2, Name = "Health", SortOrder = 1,
                Stages = Enumerable.Range(1, 5).Select(r => new PlanAssessmentStageDto { Rating = r, Name = "Stage " + r }).ToList(),
            },
        },
    };

    [Fact]
    public void AnAssessmentOpensIsRatedAndSavesOnClose()
    {
        // Save echoes the assessment passed as its second argument, so the page gets back what it
        // sent.
        var api = NotingApi.With((name, args) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { UserId = 1, IsSuperAdmin = true }),
            "OpenPlanAssessmentAsync" => Task.FromResult(new PlanAssessmentOpenResult { Assessment = Draft() }),
            "SavePlanAssessmentAsync" => Task.FromResult(new PlanAssessmentOpenResult { Assessment = (PlanAssessmentDto)args[1]! }),
            _ => null,
        });
        using var ctx = Screen(api);
        var page = ctx.Render<AssessmentPage>(p => p.Add(x => x.ClientId, 7).Add(x => x.AssessmentId, 5));

        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".asmt-rail button"), b => b.TextContent.Contains("Health")), Wait);
        page.FindAll(".asmt-rail button").First(b => b.TextContent.Contains("Health")).Click();
        page.WaitForAssertion(() => page.FindComponent<DomainOverview>(), Wait);
        // The Rate 3 control must come through the save as NewRating 3.
        page.Find("[title='Rate 3']").Click();
        page.FindAll("button").First(b => b.TextContent.Contains("Save and close")).Click();

        page.WaitForAssertion(() => Assert.Equal(3, ((PlanAssessmentDto)api.Args("SavePlanAssessmentAsync")[1]!).Domains[0].NewRating), Wait);
    }

    [Fact]
    public void ADomainsOverviewTakesWhoSupportsThem()
    {
        var api = NotingApi.With((_, _) => null);
        // The session is built straight from the draft and moved to domain 2, and DomainOverview
        // is rendered on it alone.
        var session = new AssessmentSession((IRaldalioApiClient)(object)api, Draft());
        session.GoTo(new AssessmentPlace(AssessmentStep.Domain, DomainId: 2));
        using var ctx = Screen(api);
        var overview = ctx.Render<DomainOverview>(p => p.Add(x => x.Session, session));

        Assert.Contains("Where I am now", overview.Markup);
        overview.FindAll("button.fr").First(b => b.TextContent.Contains("Who supports me")).Click();
        overview.FindAll("button.src").First(b => b.TextContent.Contains("Family")).Click();

        Assert.Equal(MyPlanDomainSupportSource.Family, session.Assessment.Domains[0].SupportSource);
        // Choosing a source writes it into the session's assessment and marks the session dirty.
        Assert.True(session.IsDirty);
    }

    [Fact]
    public void AStaffReviewOpensAndIsSigned()
    {
        // One scheduled appraisal, review 8 on form 9, whose workflow is approved, seen as manager
        // and open to signing.
        var api = NotingApi.With((name, _) => name switch
        {
            "GetStaffReviewPersonAsync" => Task.FromResult(new StaffReviewPersonDto
            {
                UserId = 3, Name = "Tom Hill", FirstName = "Tom", ManagerName = "Ana Lee", CanWrite = true,
                Reviews = { new ScheduledReviewDto { Id = 8, TypeKey = "appraisal", Name = "Annual appraisal", ShortName = "appraisal", FormRecordId = 9, DueOn = DateTime.Today } },
            }),
            "GetStaffReviewWorkflowAsync" => Task.FromResult(new StaffReviewWorkflowDto
            {
                ReviewId = 8, FormRecordId = 9, FormOpens = true, Stage = "approved", Viewer = "manager",
                AuthorName = "Ana Lee", ReviewerName = "Sam Roe", CanSign = true, MeetingOn = DateTime.Today,
            }),
            "SignStaffReviewAsync" => Task.FromResult(new Raldalio.Application.DTOs.Forms.FormMoveResultDto { Ok = true }),
            _ => null,
        });
        using var ctx = Screen(api);
        var page = ctx.Render<StaffReviewPage>(p => p.Add(x => x.UserId, 3).Add(x => x.ReviewId, 8));

        page.WaitForAssertion(() => Assert.Contains("Approved by Sam Roe", page.Markup), Wait);
        page.FindAll("button").First(b => b.TextContent.Trim() == "Sign").Click();
        var sign = page.FindComponent<StaffReviewSign>();
        Assert.True(sign.Instance.Open);
        // OnFinish runs on the renderer's dispatcher with the two signature values, and the test
        // blocks until it completes.
        page.InvokeAsync(() => sign.Instance.OnFinish!("manager-ink", "staff-ink")).Wait();

        var sent = (SignStaffReviewRequest)api.Args("SignStaffReviewAsync")[1]!;
        // The request in the second argument carries both signatures and the meeting day from the
        // workflow.
        Assert.Equal(("manager-ink", "staff-ink", DateTime.Today), (sent.ManagerPng, sent.StaffPng, sent.MeetingOn));
    }

    [Fact]
    public void AServiceAgreementShowsAndPublishes()
    {
        var draft = new AgreementRecordDto { Id = 11, LineId = 4, LineLabel = "Home care", Step = AgreementStep.Draft, NowWord = "Draft", CanChange = true,
            Document = new AgreementDocument("Harbour Care", "Home care", "Service agreement", [], [], [], [], [], "") };
        var api = NotingApi.With((name, _) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { UserId = 1 }),
            "GetAgreementRecordAsync" => Task.FromResult(draft),
            "PublishAgreementAsync" => Task.FromResult(new AgreementWriteResultDto { Record = draft }),
            _ => null,
        });
        using var ctx = Screen(api);
        var record = ctx.Render<AgreementRecord>(p => p
            .Add(x => x.ClientId, 7).Add(x => x.Open, new AgreementOpen(4, 11, AgreementOpenKind.Record)));

        record.WaitForAssertion(() => Assert.Contains("Home care", record.Markup), Wait);
        record.FindAll("button").First(b => b.TextContent.Trim() == "Publish").Click();
        record.WaitForAssertion(() => Assert.Equal(11, api.Args("PublishAgreementAsync")[0]), Wait);

        // The Generate view is where the builder stands, and what it builds is shown.
        var builder = ctx.Render<AgreementRecord>(p => p
            .Add(x => x.ClientId, 7).Add(x => x.Open, new AgreementOpen(4, null, AgreementOpenKind.Generate)));
        // With no record id and the Generate kind, the record renders the generate step with an
        // OnGenerated handler attached.
        Assert.True(builder.FindComponent<AgreementGenerateStep>().Instance.OnGenerated.HasDelegate);
    }

    [Fact]
    public void TheCaseloadFeedShowsItsEntriesAndPinsOne()
    {
        var api = NotingApi.With((name, _) => name switch
        {
            "GetCaseloadFeedPageAsync" => Task.FromResult(new CaseloadFeedPageDto
            {
                Scope = CaseloadFeedScope.Caseload, ReadsJournals = true, ReviewsJournals = true, ReaderId = 1,
                Items = { new CaseloadFeedItemDto { Id = 21, Kind = "Journal", Author = "Tom Hill", About = "Ana Lee", Body = "Walked to the shop.", When = DateTime.Now } },
            }),
            _ => null,
        });
        using var ctx = Screen(api);
        // The clamp module's overflowing call is answered with an empty array so the entries
        // render.
        ctx.JSInterop.SetupModule("./_content/EvtaRel.UI/clamp.js").Setup<string[]>("overflowing", _ => true).SetResult([]);
        var feed = ctx.Render<CaseloadFeed>();

        feed.WaitForAssertion(() => Assert.Contains("Walked to the shop.", feed.Markup), Wait);
        feed.Find("button.jr-pin").Click();

        // PinJournalAsync is left unanswered and gets a faulted task; only the call with entry 21
        // and true is checked.
        feed.WaitForAssertion(() => Assert.Equal(new object?[] { 21, true }, api.Args("PinJournalAsync")), Wait);
    }
}
