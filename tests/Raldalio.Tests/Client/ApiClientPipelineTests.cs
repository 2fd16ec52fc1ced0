/*
 * Builds the client through AddRaldalioApiClient, with a scripted handler as the primary handler,
 * and counts how many times the server is called. Reads are expected to retry after a server fault
 * or a 429 but not after a 400. Changes are expected to retry only after a 429.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Client;

namespace Raldalio.Tests.Client;

/// <summary>The client as AddRaldalioApiClient registers it: which answers are tried again, for reads and for changes.</summary>
public class ApiClientPipelineTests
{
    /// <summary>
    /// Serves the queued statuses in order and counts each call.
    /// </summary>
    private sealed class Answers(Queue<HttpStatusCode> statuses) : HttpMessageHandler
    {
        public int Calls { get; private set; }
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            // Once one status is left it is only peeked, so the last status repeats for any
            // further call.
            var status = statuses.Count > 1 ? statuses.Dequeue() : statuses.Peek();
            return Task.FromResult(new HttpResponseMessage(status)
            {
                RequestMessage = request,
                Content = new StringContent("{\"isSuccess\":true,\"data\":true}", Encoding.UTF8, "application/json"),
            });
        }
    }

    private static (RaldalioApiClient Client, Answers Server) Make(params HttpStatusCode[] statuses)
    {
        // A static setting that removes the wait between retries. It stays changed for every later
        // test in the process.
        HttpConfig.Retry.Unit = TimeSpan.Zero;
        var server = new Answers(new Queue<HttpStatusCode>(statuses));
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:5999" })
            .Build();
        var services = new ServiceCollection().AddLogging();
        // Uses the real registration, so the retry policies under test are the ones the app
        // installs, with only the network handler swapped out.
        services.AddRaldalioApiClient(configuration, http => http.ConfigurePrimaryHttpMessageHandler(() => server));
        return (services.BuildServiceProvider().GetRequiredService<RaldalioApiClient>(), server);
    }

    [Theory]
    [InlineData(HttpStatusCode.InternalServerError, 2)]   // a read is tried again after a fault
    [InlineData(HttpStatusCode.TooManyRequests, 2)]
    [InlineData(HttpStatusCode.BadRequest, 1)]            // a refusal is the answer
    public async Task A_read_is_tried_again_after_a_fault_but_not_after_a_refusal(HttpStatusCode first, int calls)
    {
        // The second answer is OK, so a retried read succeeds on call 2 and the count shows
        // exactly one retry.
        var (client, server) = Make(first, HttpStatusCode.OK);

        // A call that ends in failure throws ApiException. Only the call count is checked, so the
        // exception is swallowed.
        try { await client.GetInvoiceAgenciesAsync(); } catch (ApiException) { }

        Assert.Equal(calls, server.Calls);
    }

    [Theory]
    [InlineData(HttpStatusCode.InternalServerError, 1)]   // the change may have been made: not sent again
    [InlineData(HttpStatusCode.TooManyRequests, 2)]       // turned away before it was looked at
    public async Task A_change_is_sent_again_only_when_it_was_turned_away(HttpStatusCode first, int calls)
    {
        var (client, server) = Make(first, HttpStatusCode.OK);

        // A 500 may mean the change was applied, so it is not sent again. A 429 means it was
        // turned away, so a second call is made.
        try { await client.SwitchAgencyLoginOffAsync(7); } catch (ApiException) { }

        Assert.Equal(calls, server.Calls);
    }
}
