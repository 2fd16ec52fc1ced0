/*
 * Runs the probe client's ladder against a fake handler that answers each path with a set status
 * and records the paths asked, in order. Health is asked first, and a failure there ends the
 * ladder. With no session, a healthy server passes. Signed in, a 200 from connectivity passes, and
 * a 401 is confirmed by asking validate. A 404 sets FellBack and moves on to validate and then the
 * notification feed.
 */
using System.Net;
using Raldalio.Client;

namespace Raldalio.Tests.Client.Offline;

/// <summary>The probe ladder: health, then connectivity, falling back to validate and the feed.</summary>
public class ProbeLadderTests
{
    private sealed class Paths(Dictionary<string, int> answers) : HttpMessageHandler
    {
        public List<string> Asked { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Paths are compared without the leading slash, so the answer keys read as api/health
            // and so on.
            var path = request.RequestUri!.AbsolutePath.TrimStart('/');
            Asked.Add(path);
            // Any path not in the table answers 500, and every body is the same empty JSON object,
            // so the cases differ only in status codes.
            return Task.FromResult(new HttpResponseMessage((HttpStatusCode)answers.GetValueOrDefault(path, 500)) { Content = new StringContent("{}") });
        }
    }

    private static async Task<(ProbeLadderResult Result, List<string> Asked)> RunAsync(bool signedIn, params (string Path, int Status)[] answers)
    {
        var handler = new Paths(answers.ToDictionary(a => a.Path, a => a.Status));
        var session = new SessionStorage();
        // Without this call the session stays empty, and the ladder treats a healthy server as
        // passing.
        if (signedIn) session.SetSession(Guid.NewGuid(), Guid.NewGuid(), "ann", Guid.NewGuid());
        var probe = new ProbeClient(new HttpClient(handler) { BaseAddress = new Uri("http://raldalio.test/") }, session);
        return (await probe.RunLadderAsync(), handler.Asked);
    }

    [Fact]
    public async Task Health_failing_ends_the_ladder()
    {
        var (result, asked) = await RunAsync(true, ("api/health", 502));
        Assert.Equal(ProbeVerdict.Failed, result.Verdict);
        Assert.Equal(["api/health"], asked);
    }

    [Fact]
    public async Task With_no_session_a_healthy_server_passes()
        => Assert.Equal(ProbeVerdict.Passed, (await RunAsync(false, ("api/health", 200))).Result.Verdict);

    [Theory]
    [InlineData(200, 0, 0, ProbeVerdict.Passed, false)]
    [InlineData(401, 401, 0, ProbeVerdict.SignedOut, false)]
    [InlineData(401, 200, 0, ProbeVerdict.Failed, false)]   // one 401 alone is not trusted
    [InlineData(404, 200, 200, ProbeVerdict.Passed, true)]
    [InlineData(404, 200, 401, ProbeVerdict.Passed, true)]  // validate already vouched for the session
    [InlineData(404, 401, 0, ProbeVerdict.SignedOut, true)]
    [InlineData(404, 200, 500, ProbeVerdict.Failed, true)]
    public async Task The_signed_in_ladder_reads_connectivity_then_falls_back(int connectivity, int validate, int feed, ProbeVerdict verdict, bool fellBack)
    {
        var (result, _) = await RunAsync(true, ("api/health", 200), ("api/connectivity", connectivity),
            ("api/auth/validate", validate), ("api/notifications/feed", feed));
        Assert.Equal(verdict, result.Verdict);
        Assert.Equal(fellBack, result.FellBack);
    }
}
