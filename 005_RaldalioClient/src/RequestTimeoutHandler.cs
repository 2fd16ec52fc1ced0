/*
 * Gives each request a deadline, taken from its TimeoutOption or else 30 seconds, and reports an
 * expired deadline as a TaskCanceledException wrapping a TimeoutException. The caller's own token
 * is stored on the request.
 */
namespace Raldalio.Client;
public sealed class RequestTimeoutHandler : DelegatingHandler
{public static TimeSpan For(HttpRequestMessage request)
{if (request.Options.TryGetValue(HttpConfig.TimeoutOption, out var timeout))
{return timeout;
}
return TimeSpan.FromSeconds(30);
}

protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
{TimeSpan timeout = For(request);
using CancellationTokenSource limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
limit.CancelAfter(timeout);
request.Options.Set(HttpConfig.CallerCancellationOption, cancellationToken);
try
{HttpResponseMessage response = await base.SendAsync(request, limit.Token);
// Buffering the body under the same token makes a slow body download count toward the deadline.
await response.Content.LoadIntoBufferAsync(limit.Token);
return response;
}
catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
{throw new TaskCanceledException($"The request was cancelled due to the timeout of {timeout.TotalSeconds:0} seconds elapsing.", new TimeoutException(ex.Message, ex));
}
}
}
