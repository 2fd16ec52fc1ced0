/*
 * Covers the background refresh task. RefreshTaskKeeper first decides Keep, Remove or Nothing from
 * the offline setting, the enrolment check and a stored mark. It then calls the scheduler, and it
 * sets or clears the mark only as far as the scheduler reports success. The file also checks the
 * task definition's XML and RefreshAgent.Matches, which tells whether a marker text names one
 * running process. The scheduler and the mark are in-memory fakes, so each test can read back
 * exactly which calls were made.
 */
using System.Xml.Linq;
using EvtaRel.Hybrid.Offline;

namespace Raldalio.Tests.Hybrid;

public class RefreshTaskTests
{
    /// <summary>
    /// Fake scheduler: every call is appended to Calls. Each answer comes from a public field, and
    /// IsRegistered throws when Throws is set.
    /// </summary>
    private sealed class Scheduler : IRefreshTaskScheduler
    {
        public bool? Registered;
        public bool RegisterAnswer = true, RemoveAnswer = true, Throws;
        public List<string> Calls = [];

        public bool? IsRegistered() { Calls.Add("is"); if (Throws) throw new InvalidOperationException(); return Registered; }
        public bool Register(string command) { Calls.Add("register " + command); return RegisterAnswer; }
        public bool Remove(TimeSpan? limit = null) { Calls.Add("remove"); return RemoveAnswer; }
    }

    /// <summary>
    /// Fake mark that keeps its flag in memory, so a test can start it set and check it afterwards.
    /// </summary>
    private sealed class Mark : IRefreshTaskMark
    {
        public bool IsSet { get; set; }
        public void Set() => IsSet = true;
        public void Clear() => IsSet = false;
    }

    /// <summary>
    /// The rows read as follows. With the setting on, an enrolment gives Keep and no enrolment
    /// gives Remove. With the setting off, an unmarked machine gives Nothing, but a set mark still
    /// gives Remove, so a task registered earlier is still taken away.
    /// </summary>
    [Theory]
    [InlineData(true, true, false, "Keep")]
    [InlineData(true, false, false, "Remove")]
    [InlineData(false, false, false, "Nothing")]
    [InlineData(false, false, true, "Remove")]
    public void Decides_from_the_setting_the_enrolments_and_the_mark(bool on, bool enrolled, bool marked, string step)
        => Assert.Equal(step, RefreshTaskKeeper.Decide(on, enrolled, marked).ToString());

    [Fact]
    public async Task Keeping_registers_the_task_and_marks_it()
    {
        var scheduler = new Scheduler();
        var mark = new Mark();

        // The lambda answers the enrolment question. With the setting on and the answer true, the
        // keeper registers the given command and then sets the mark.
        var step = await new RefreshTaskKeeper(scheduler, mark).KeepAsync(true, () => Task.FromResult(true), "app.exe");

        Assert.Equal(RefreshTaskStep.Keep, step);
        Assert.Contains("register app.exe", scheduler.Calls);
        Assert.True(mark.IsSet);
    }

    [Fact]
    public async Task A_removal_that_fails_keeps_the_mark_so_it_is_tried_again()
    {
        var scheduler = new Scheduler { RemoveAnswer = false };
        var mark = new Mark { IsSet = true };

        // With the setting off, the enrolment lambda is never called; if it were, its exception
        // would fail the test.
        await new RefreshTaskKeeper(scheduler, mark).KeepAsync(false, () => throw new InvalidOperationException("not asked"), "app.exe");

        // Remove reported false, so the mark is not cleared and a later run will still decide
        // Remove.
        Assert.True(mark.IsSet);
    }

    [Fact]
    public async Task A_scheduler_that_throws_answers_nothing()
    {
        var scheduler = new Scheduler { Throws = true };

        // IsRegistered throws, and KeepAsync returns Nothing instead of letting the exception
        // escape.
        var step = await new RefreshTaskKeeper(scheduler, new Mark()).KeepAsync(true, () => Task.FromResult(true), "app.exe");

        Assert.Equal(RefreshTaskStep.Nothing, step);
    }

    [Theory]
    [InlineData(false, 0)]
    [InlineData(true, 3)]
    public void The_task_runs_the_given_command_for_the_one_user(bool eventTriggers, int events)
    {
        // The command path contains '&' so that XML escaping is checked. The text is cut from its
        // second '<' onward, which drops anything before the task element, such as a declaration,
        // before XDocument parses it.
        var xml = RefreshTaskDefinition.Xml(@"C:\App\a&b.exe", "S-1-5-21-1", @"C:\App", new DateTime(2026, 1, 1), eventTriggers);
        var task = XDocument.Parse(xml[xml.IndexOf('<', 1)..]).Root!;
        XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        Assert.Equal(@"C:\App\a&b.exe", task.Descendants(ns + "Command").Single().Value);
        Assert.Equal("--offline-refresh", task.Descendants(ns + "Arguments").Single().Value);
        Assert.All(task.Descendants(ns + "UserId"), id => Assert.Equal("S-1-5-21-1", id.Value));
        // Event triggers are an option of the definition: none when it is off, three when it is
        // on.
        Assert.Equal(events, task.Descendants(ns + "EventTrigger").Count());
    }

    /// <summary>
    /// The marker text is "id ticks". Against a start of 1000 ticks, 10000999 still matches because
    /// the gap of 9999999 ticks is just under one second. 10001000 fails because the gap is exactly
    /// 10000000 ticks, one second. A different id, a negative id or a null text never matches.
    /// </summary>
    [Theory]
    [InlineData("42 1000", 42, 1000L, true)]
    [InlineData("42 10000999", 42, 1000L, true)]
    [InlineData("42 10001000", 42, 1000L, false)]
    [InlineData("43 1000", 42, 1000L, false)]
    [InlineData("-42 1000", 42, 1000L, false)]
    [InlineData(null, 42, 1000L, false)]
    public void The_agent_marker_names_one_process_by_id_and_start(string? text, int id, long ticks, bool matches)
        => Assert.Equal(matches, RefreshAgent.Matches(text, id, new DateTime(ticks, DateTimeKind.Utc)));
}
