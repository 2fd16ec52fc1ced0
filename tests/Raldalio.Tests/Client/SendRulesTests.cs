/*
 * Checks three request rules the client relies on: whether a request may be sent again, whether a
 * failure means it never left, and whether a URL is a way back. A request may repeat when it is a
 * GET, or when it carries either of two request options set to true.
 */
using System.Net.Http;
using Raldalio.Client;

namespace Raldalio.Tests.Client;

/// <summary>The client's rules for which requests may be repeated and which are the way back.</summary>
public class SendRulesTests
{
    [Theory]
    [InlineData("GET", false, false, true)]
    [InlineData("POST", false, false, false)]
    [InlineData("POST", true, false, true)]   // stated safe to repeat
    [InlineData("POST", false, true, true)]   // stated to change nothing
    [InlineData("PUT", false, false, false)]
    public void OnlyReadsAndStatedSafeChangesRepeat(string method, bool safe, bool changesNothing, bool repeats)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), "api/servicelines");
        // Either option alone lets a POST repeat. A PUT without them does not repeat, so among
        // these methods only GET repeats on its method alone.
        if (safe) request.Options.Set(HttpConfig.SafeToRepeatOption, true);
        if (changesNothing) request.Options.Set(HttpConfig.ChangesNothingOption, true);

        Assert.Equal(repeats, SendRules.SafeToRepeat(request));
    }

    /// <summary>
    /// Only ConnectionError and NameResolutionError count as never sent. A response that ended
    /// early and an unknown error do not, so a send that failed either way is not taken as never
    /// having left.
    /// </summary>
    [Theory]
    [InlineData(HttpRequestError.ConnectionError, true)]
    [InlineData(HttpRequestError.NameResolutionError, true)]
    [InlineData(HttpRequestError.ResponseEnded, false)]
    [InlineData(HttpRequestError.Unknown, false)]
    public void OnlyAConnectionNeverOpenedCountsAsNeverSent(HttpRequestError error, bool neverSent)
        => Assert.Equal(neverSent, SendRules.NeverSent(new HttpRequestException(error, "failed")));

    /// <summary>
    /// Login and tenant selection under auth count as a way back, and so does the bare health path.
    /// The nested health/db path does not, so the rule is not a plain prefix match on health.
    /// </summary>
    [Theory]
    [InlineData("https://h/api/auth/login", true)]
    [InlineData("https://h/api/auth/phone/select-tenant", true)]
    [InlineData("https://h/api/health", true)]
    [InlineData("https://h/api/health/db", false)]
    [InlineData("https://h/api/users/3", false)]
    public void TheWayBackIsSignInAndTheHealthChecks(string url, bool wayBack)
        => Assert.Equal(wayBack, SendRules.IsWayBack(new Uri(url)));
}
