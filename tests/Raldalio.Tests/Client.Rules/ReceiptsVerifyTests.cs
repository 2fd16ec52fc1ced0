/*
 * Drives the real API client's VerifyReceiptsAsync through a stub message handler and checks the
 * status it reports. The cases are a normal answer, an answer flagged by a drift header, a Gone
 * answer for a retired window, and a connection that never opens. Each response carries a fixed
 * server Date, so the test can check when an answer is stamped with that time and when it is not.
 */
using System.Net;
using System.Text;
using Raldalio.Client;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Tests.Client.Rules;

/// <summary>What the real RaldalioApiClient makes of the answer to "what became of these keys".</summary>
public class ReceiptsVerifyTests
{
    /// <summary>
    /// Answers each request straight from the supplied function, so no network is used and the test
    /// controls every response.
    /// </summary>
    private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(answer(request));
    }

    /// <summary>
    /// Set as each response's Date header. A plain answer is expected to report this as ReadUtc.
    /// </summary>
    private static readonly DateTimeOffset ServerDate = new(2026, 10, 4, 2, 0, 0, TimeSpan.Zero);
    private static readonly Guid Session = Guid.Parse("11111111-2222-3333-4444-555555555555");

    /// <summary>
    /// Builds the real client over the stub handler with a loopback base address and a new, empty
    /// session store.
    /// </summary>
    private static RaldalioApiClient Client(Func<HttpRequestMessage, HttpResponseMessage> answer)
        => new(new HttpClient(new Handler(answer)) { BaseAddress = new Uri("http://127.0.0.1/") }, new SessionStorage());

    /// <summary>
    /// The drift header is added only when a value is given, so a null drift means a plain answer.
    /// </summary>
    private static HttpResponseMessage Answer(HttpStatusCode status, string body, string? drift = null)
    {
        var response = new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        response.Headers.Date = ServerDate;
        if (drift is not null) response.Headers.Add("X-Raldalio-Drift", drift);
        return response;
    }

    [Theory]
    [InlineData(false, VerifyReceiptsStatus.Answered)]
    [InlineData(true, VerifyReceiptsStatus.DriftMissed)]
    public async Task An_answer_stands_at_the_server_time_unless_the_server_lost_the_session(bool drift, VerifyReceiptsStatus status)
    {
        // A successful envelope reports key k1 as Found. With drift on, the same body also carries
        // the drift header "lost".
        var client = Client(_ => Answer(HttpStatusCode.OK, "{\"isSuccess\":true,\"data\":{\"k1\":{\"key\":\"k1\",\"state\":\"Found\"}}}",
            drift ? "lost" : null));

        var read = await client.VerifyReceiptsAsync(["k1"], Session);

        Assert.Equal(status, read.Status);
        Assert.Equal("Found", read.Statuses["k1"].State);
        // A drift-flagged answer still yields the key statuses but gets no read time, and its
        // message repeats the header's word.
        Assert.Equal(drift ? null : ServerDate, read.ReadUtc);
        if (drift) Assert.Contains("lost", read.Message);
    }

    [Theory]
    [InlineData("\"retryOutcome\":\"Retired\",", VerifyReceiptsStatus.Retired)]
    [InlineData("", VerifyReceiptsStatus.Unknown)]
    public async Task Only_a_gone_answer_naming_the_retired_window_and_outcome_reads_retired(string outcome, VerifyReceiptsStatus status)
    {
        // A 410 whose problem type ends in replay-window-retired. The outcome field is inserted
        // only in the Retired row, so the other row has only the type and retiredAt.
        var client = Client(_ => Answer(HttpStatusCode.Gone,
            "{\"isSuccess\":false,\"problem\":{\"type\":\"https://raldalio.example/problem/replay-window-retired\"," + outcome
            + "\"retiredAt\":\"2026-10-03T22:00:00Z\"}}"));

        var read = await client.VerifyReceiptsAsync(["k1"], Session);

        Assert.Equal(status, read.Status);
        // With retiredAt set to 22:00 UTC on 3 Oct, the message is expected to name 4 Oct 2026.
        // Neither Gone answer gets a read time.
        Assert.Contains("4 Oct 2026", read.Message);
        Assert.Null(read.ReadUtc);
    }

    [Fact]
    public async Task Keys_that_never_left_read_not_reached_and_the_epoch_watch_does_not_take_it_as_an_answer()
    {
        // The handler throws a connection error, so no response ever comes back.
        var client = Client(_ => throw new HttpRequestException(HttpRequestError.ConnectionError, "no route"));

        var read = await client.VerifyReceiptsAsync(["k1"], Session);

        Assert.Equal(VerifyReceiptsStatus.NotReached, read.Status);
        // The empty ReceiptsVerifyRead.None reports Unknown, which is a different status from the
        // NotReached of a failed connection.
        Assert.Equal(VerifyReceiptsStatus.Unknown, ReceiptsVerifyRead.None.Status);
    }
}
