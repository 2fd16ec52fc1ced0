/*
 * After each response, tells an ICallAnswers observer about refused requests and successful
 * non-read calls, skipping probes and background routes. A successful POST also gets an id pulled
 * from a small JSON body. Reporting errors are swallowed, so the response always reaches the
 * caller unchanged.
 */
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Raldalio.Client;

public sealed partial class CallAnswerHandler : DelegatingHandler
{
    private readonly ICallAnswers answers;

    public const int IdReadLimit = 16 * 1024;

    public CallAnswerHandler(ICallAnswers answers)
    {
        this.answers = answers;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
        try
        {
            await TellAsync(request, response);
        }
        catch
        {
        }
        return response;
    }

    private async Task TellAsync(HttpRequestMessage request, HttpResponseMessage response)
    {
        if (SendRules.IsProbe(request) || request.RequestUri is null) return;

        string verb = request.Method.Method;
        string route = RouteTemplate.For(request.RequestUri);
        if (CallFlightHandler.IsBackground(verb, route)) return;

        int status = (int)response.StatusCode;
        // For example 403 and 409 count as denied, while 401, 404, 2xx and 5xx codes do not.
        bool denied = status >= 400 && status < 500 && status != 401 && status != 404;
        bool created = response.IsSuccessStatusCode && !SendRules.IsRead(request);
        if (!denied && !created) return;

        string? id = created && request.Method == HttpMethod.Post ? await CreatedIdAsync(response) : null;
        answers.Answered(verb, route, PathOf(request.RequestUri), status, id);
    }

    public static string PathOf(Uri uri) => string.Join('/', RouteTemplate.ApiSegments(uri));

    private static async Task<string?> CreatedIdAsync(HttpResponseMessage response)
    {
        HttpContent? content = response.Content;
        long length = content.Headers.ContentLength ?? 0;
        // A missing Content-Length counts as 0, so bodies of undeclared length give no id, like
        // those over 16 KiB.
        if (length is > IdReadLimit or 0) return null;
        if (content.Headers.ContentType?.MediaType?.Contains("json",
                StringComparison.OrdinalIgnoreCase) != true) return null;
        await content.LoadIntoBufferAsync();
        return IdIn(await content.ReadAsStringAsync());
    }

    public static string? IdIn(string? json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        Match match = Id().Match(json);
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// Takes the first key named id or ending in Id after letters, such as userId, and captures up
    /// to 36 hex digits or hyphens, quoted or not; {"userId": 42} gives 42.
    /// </summary>
    [GeneratedRegex("\"(?:id|[A-Za-z]+Id)\"\\s*:\\s*\"?([0-9A-Fa-f-]{1,36})\"?")]
    private static partial Regex Id();
}
