using System;
using Raldalio.Client;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Routes shared-client API failures into the local crash reporter. Resolves
/// <see cref="ICrashReporter"/> lazily — the sink must be registerable before
/// the reporter is wired.
/// </summary>
public sealed class CrashReporterDiagnosticsSink : IApiDiagnosticsSink
{
	/// <summary>
	/// Passed as the area of every report, so all shared-client API failures are grouped under one
	/// tag.
	/// </summary>
	public const string Area = "api";

	private readonly IServiceProvider _services;

	public CrashReporterDiagnosticsSink(IServiceProvider services) => _services = services;

	/// <summary>
	/// Resolved on each call rather than in the constructor, so the sink works before the reporter
	/// is registered and does nothing while it is absent.
	/// </summary>
	public void ReportApiFailure(Exception exception, string context)
	{
		// NEVER let a reporting fault bubble into the API call that triggered it.
		try { _services.GetService<ICrashReporter>()?.Report(exception, context, ReportSeverity.Error, Area); }
		catch { /* swallow */ }
	}
}
