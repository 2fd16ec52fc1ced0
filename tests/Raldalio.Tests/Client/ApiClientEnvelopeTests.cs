/*
 * Runs the real API client over a recording handler and a recording diagnostics sink. It checks
 * that a success envelope returns its data with the session header attached, that each kind of
 * failure gives the right message and refusal flag and is filed only for a server fault, and that
 * only keyed sends are marked as safe to repeat.
 */
using System.Net;
using System.Text;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Tests.Client;

/// <summary>The real RaldalioApiClient over a handler the test supplies: how it reads the envelope, files faults and marks sends.</summary>
public class ApiClientEnvelopeTests
{
    /// <summary>
    /// Records every request and links it to the response, so tests can inspect headers and request
    /// options after the call.
    /// </summary>
    private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Seen { get; } = new();
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Seen.Add(request);
            var response = answer(request);
            response.RequestMessage = request;
            return Task.FromResult(response);
        }
    }

    private sealed class Sink : IApiDiagnosticsSink
    {
        public List<string> Filed { get; } = new();
        /// <summary>
        /// Keeps only the context of each reported failure, so a test can count how many were
        /// filed.
        /// </summary>
        public void ReportApiFailure(Exception exception, string context) => Filed.Add(context);
    }

    private static HttpResponseMessage Answer(HttpStatusCode status, string body, string media = "application/json")
        => new(status) { Content = new StringContent(body, Encoding.UTF8, media) };

    private static (RaldalioApiClient Client, Handler Handler, Sink Sink) Make(Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        var handler = new Handler(answer);
        var sink = new Sink();
        var session = new SessionStorage();
        // A fixed session id lets the success test match the X-Session-Id header exactly.
        session.SetSession(Guid.Parse("11111111-2222-3333-4444-555555555555"));
        var http = new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1/") };
        return (new RaldalioApiClient(http, session, sink), handler, sink);
    }

    [Fact]
    public async Task A_success_envelope_gives_its_data_and_the_session_goes_with_the_request()
    {
        var (client, handler, _) = Make(_ => Answer(HttpStatusCode.OK, "{\"isSuccess\":true,\"data\":true}"));

        Assert.True(await client.CheckWebPushAsync("https://push.example/1"));
        Assert.Equal("11111111-2222-3333-4444-555555555555", handler.Seen[0].Headers.GetValues("X-Session-Id").Single());
    }

    /// <summary>
    /// A 400 with a message is a refusal in the server's words. A 400 with no message falls back to
    /// the caller's sentence and is not a refusal. A 500 with an HTML body also falls back and is
    /// the only case filed. A 200 with isSuccess false uses the server's words but is not a
    /// refusal.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, "{\"isSuccess\":false,\"message\":\"Not yours\"}", "Not yours", true, 0)]
    [InlineData(HttpStatusCode.BadRequest, "{\"isSuccess\":false}", "Raldalio could not say whether alerts are on for this phone", false, 0)]
    [InlineData(HttpStatusCode.InternalServerError, "<html>down</html>", "Raldalio could not say whether alerts are on for this phone", false, 1)]
    [InlineData(HttpStatusCode.OK, "{\"isSuccess\":false,\"message\":\"Refused\"}", "Refused", false, 0)]
    public async Task A_failure_says_the_server_words_or_the_caller_words_and_only_a_server_fault_is_filed(
        HttpStatusCode status, string body, string message, bool refusal, int filed)
    {
        var (client, _, sink) = Make(_ => Answer(status, body));

        var failure = await Assert.ThrowsAsync<ApiException>(() => client.CheckWebPushAsync("https://push.example/1"));

        Assert.Equal(message, failure.Message);
        Assert.Equal(refusal, failure.IsRefusal);
        Assert.Equal(filed, sink.Filed.Count);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Sends_under_a_key_are_marked_safe_to_repeat_and_other_mail_changes_are_not(bool send)
    {
        var (client, handler, _) = Make(_ => Answer(HttpStatusCode.OK, "{\"isSuccess\":true,\"data\":{}}"));

        if (send)
            await client.StartMailThreadAsync(new MailStartRequest());
        else
            await client.AddMailPeopleAsync(1, new MailAddPeopleRequest());

        // TryGetValue combined with the value means a missing option counts as false, so
        // AddMailPeople must not set the option to true.
        Assert.Equal(send, handler.Seen[0].Options.TryGetValue(HttpConfig.SafeToRepeatOption, out var safe) && safe);
    }
}
