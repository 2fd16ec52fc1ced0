using System.Text.Json;
using Raldalio.Application.DTOs.Connectivity;
using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Core;

namespace Raldalio.Client;
public sealed class ProbeClient : IProbeClient
{private HttpClient _http;
private ISessionStorage _session;
private ReturnGate? _gate;
private readonly TimeProvider _clock;
private const int ReasonBodyLimit = 4096;

public static readonly TimeSpan StepLimit = TimeSpan.FromSeconds(5);

public static readonly TimeSpan ConnectLimit = TimeSpan.FromSeconds(4);

public ProbeClient(HttpClient http, ISessionStorage session, TimeProvider? clock = null, ReturnGate? gate = null)
{_http = http;
_session = session;
_gate = gate;
    _clock = clock ?? TimeProvider.System;
}

/// <summary>
/// Probes run in order and stop at the first answer that settles the verdict. Health failing ends
/// the run; with no session id, a healthy server alone counts as passed.
/// </summary>
public async Task<ProbeLadderResult> RunLadderAsync(CancellationToken cancellationToken = default)
{List<ProbeStep> steps = new List<ProbeStep>();
ProbeStep step = await StepAsync(ProbeRung.Health, "api/health", false, cancellationToken);
steps.Add(step);
TellGate(step);
if (!step.Succeeded)
{return new ProbeLadderResult(ProbeVerdict.Failed, steps, FellBack: false);}
// A gate holding the screen turn reports failure even though health succeeded, flagged as held so
// callers can tell it apart.
if (_gate?.Holds(ReturnTurn.Screen) == true)
{return new ProbeLadderResult(ProbeVerdict.Failed, steps, FellBack: false)
{HeldForReturn = true
};}
if (!_session.SessionId.HasValue)
{return new ProbeLadderResult(ProbeVerdict.Passed, steps, FellBack: false);}
ProbeStep connectivityStep = await StepAsync(ProbeRung.Connectivity, "api/connectivity", withSession: true, cancellationToken);
steps.Add(connectivityStep);
if (connectivityStep.Maintenance)
{return new ProbeLadderResult(ProbeVerdict.Failed, steps, FellBack: false);}
if (connectivityStep.Succeeded)
{return new ProbeLadderResult(ProbeVerdict.Passed, steps, FellBack: false);}
// A 404 from connectivity is taken to mean the endpoint is absent, so the ladder falls back to
// validate plus feed.
if (connectivityStep.AnsweredWith(404))
{return await FallBackAsync(steps, cancellationToken);}
// A 401 from connectivity is not trusted alone; validate must also answer 401 before the verdict
// is signed out.
if (connectivityStep.AnsweredWith(401))
{return await ConfirmAsync(steps, FellBack: false, cancellationToken);}
return new ProbeLadderResult(ProbeVerdict.Failed, steps, FellBack: false);}

public Task<ProbeStep> HealthAsync(CancellationToken cancellationToken = default)
{return StepAsync(ProbeRung.Health, "api/health", withSession: false, cancellationToken);}

/// <summary>
/// Gate errors are swallowed so a failing gate cannot break the health probe.
/// </summary>
private void TellGate(ProbeStep health)
{if (_gate != null)
{try
{_gate.HealthSaid(health.Succeeded);
}
catch
{}
}
}

public async Task<SessionCheck> CheckSessionAsync(CancellationToken cancellationToken = default)
{SessionAnswer answer = await CheckSessionWhyAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
return answer.Check;
}

/// <summary>
/// Only a 401 from validate ends the session; timeouts and other failures give Unknown rather than
/// Ended.
/// </summary>
public async Task<SessionAnswer> CheckSessionWhyAsync(CancellationToken cancellationToken = default)
{if (!_session.SessionId.HasValue)
{return new SessionAnswer(SessionCheck.NoSession, SessionOverReason.Unknown);}
ProbeStep validate = await StepAsync(ProbeRung.Validate, "api/auth/validate", withSession: true, cancellationToken);
if (validate.AnsweredWith(401))
{return new SessionAnswer(SessionCheck.Ended, validate.Over);}
if (validate.Succeeded)
{return new SessionAnswer(SessionCheck.Open, SessionOverReason.Unknown);}
return new SessionAnswer(SessionCheck.Unknown, SessionOverReason.Unknown);}

private async Task<ProbeLadderResult> FallBackAsync(List<ProbeStep> steps, CancellationToken cancellationToken)
{ProbeStep validate = await StepAsync(ProbeRung.Validate, "api/auth/validate", withSession: true, cancellationToken);
steps.Add(validate);
if (validate.AnsweredWith(401))
{return new ProbeLadderResult(ProbeVerdict.SignedOut, steps, FellBack: true);}
if (!validate.Succeeded)
{return new ProbeLadderResult(ProbeVerdict.Failed, steps, FellBack: true);}
ProbeStep feedStep = await StepAsync(ProbeRung.Feed, "api/notifications/feed", withSession: true, cancellationToken);
steps.Add(feedStep);
// A 401 from the feed still passes, since validate has already confirmed the session.
if (!feedStep.Succeeded && !feedStep.AnsweredWith(401))
{return new ProbeLadderResult(ProbeVerdict.Failed, steps, FellBack: true);}
return new ProbeLadderResult(ProbeVerdict.Passed, steps, FellBack: true);}

private async Task<ProbeLadderResult> ConfirmAsync(List<ProbeStep> steps, bool fellBack, CancellationToken cancellationToken)
{ProbeStep validate = await StepAsync(ProbeRung.Validate, "api/auth/validate", withSession: true, cancellationToken);
steps.Add(validate);
return new ProbeLadderResult(validate.AnsweredWith(401) ? ProbeVerdict.SignedOut : ProbeVerdict.Failed, steps, fellBack);}

/// <summary>
/// Each step gets its own five second limit linked to the caller's token. A timeout becomes a
/// TimedOut step, while caller cancellation is rethrown.
/// </summary>
private async Task<ProbeStep> StepAsync(ProbeRung rung, string path, bool withSession, CancellationToken cancellationToken)
{using CancellationTokenSource limit = new CancellationTokenSource(StepLimit, _clock);
using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, limit.Token);
using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, path);
request.Options.Set(HttpConfig.ProbeOption, value: true);
if (withSession)
{Guid? sessionId = _session.SessionId;
if (sessionId.HasValue)
{request.Headers.Add("X-Session-Id", sessionId.GetValueOrDefault().ToString());
}
}
try
{using HttpResponseMessage response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linked.Token);
ProbeStep step = new ProbeStep(rung, ProbeStepEnding.Answered, (int)response.StatusCode, ConnectivityHandler.IsGatewayPage(response), CodeOf(response))
{MaintenanceEndsUtc = MaintenanceRefusal.UntilOf(response)
};
if (rung == ProbeRung.Validate && step.AnsweredWith(401))
{return step with
{Over = await OverAsync(response, linked.Token).ConfigureAwait(continueOnCapturedContext: false)
};
}
return step;
}
catch (OperationCanceledException) when (limit.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
{return new ProbeStep(rung, ProbeStepEnding.TimedOut, null, false, null);
}
catch (HttpRequestException ex)
{return new ProbeStep(rung, SendRules.NeverSent(ex) ? ProbeStepEnding.NeverSent : ProbeStepEnding.NotAnswered, null, false, null);
}
catch (Exception ex) when (!(ex is OperationCanceledException))
{return new ProbeStep(rung, ProbeStepEnding.TransportFailed, null, false, null);
}
}

/// <summary>
/// Only the first header value is used, and only when it is a known code; anything else gives null.
/// </summary>
private static string? CodeOf(HttpResponseMessage response)
{if (response.Headers.TryGetValues("X-Raldalio-Code", out var values))
{string? value = global::System.Linq.Enumerable.FirstOrDefault(values)?.Trim();
if (value != null && ConnectivityCodes.IsCode(value))
{return value;
}
}
return null;
}

/// <summary>
/// Reads at most 4096 bytes, so a longer body is cut off, fails to parse, and yields Unknown, as
/// does any other error.
/// </summary>
private static async Task<SessionOverReason> OverAsync(HttpResponseMessage response, CancellationToken cancellationToken)
{try
{await using Stream body = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
byte[] buffer = new byte[ReasonBodyLimit];
int read = 0;
while (read < buffer.Length)
{int count = await body.ReadAsync(buffer.AsMemory(read), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
if (count == 0)
{break;
}
read += count;
}
using JsonDocument document = JsonDocument.Parse((ReadOnlyMemory<byte>)buffer.AsMemory(0, read), default(JsonDocumentOptions));
if (document.RootElement.ValueKind != JsonValueKind.Object)
{return SessionOverReason.Unknown;
}
// Only the first property named reason, in any letter case, decides; an unmatched string gives
// Unknown.
foreach (JsonProperty property in document.RootElement.EnumerateObject())
{if (property.Name.Equals("reason", global::System.StringComparison.OrdinalIgnoreCase) && property.Value.ValueKind == JsonValueKind.String)
{string? reason = property.Value.GetString();
if (reason == SessionStandingRules.Name(SessionStanding.Blocked))
{return SessionOverReason.Blocked;
}
if (reason == SessionStandingRules.Name(SessionStanding.Removed))
{return SessionOverReason.Removed;
}
return SessionOverReason.Unknown;
}
}
return SessionOverReason.Unknown;
}
catch (Exception)
{return SessionOverReason.Unknown;
}
}}
