using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Services;

/// <summary>
/// Asks the server to write one line on what was just exported.
///
/// <para>A log entry must never hold up the thing that was asked for, so this sends
/// and forgets, and a failed send is ignored.</para>
/// </summary>
public sealed class ExportLog
{
    private readonly IRaldalioApiClient _api;
    private readonly NavigationManager _nav;
    private readonly AuthFlow? _auth;

    public ExportLog(IRaldalioApiClient api, NavigationManager nav, AuthFlow? auth = null)
    {
        _api = api;
        _nav = nav;
        _auth = auth;
    }

    /// <param name="rows">How many rows were in what was exported; null when there is no row count.</param>
    public void Record(string what, string format, int? rows = null, int? subjectUserId = null)
    {
        // When _auth is missing the check is false and the line is still sent.
        if (_auth?.IsValraNix ?? false)
            return;

        string? where = null;
        try
        {
            // Path only, without query or fragment.
            where = "/" + _nav.ToBaseRelativePath(_nav.Uri)
                .Split('?', '#')[0];
        }
        catch (InvalidOperationException)
        {
            // No location available. A line that cannot say where it happened is
            // still worth keeping for what and when.
        }

        // Not awaited, so the caller returns before the server answers.
        _ = SendAsync(new ExportLogRequest
        {
            What = what,
            Format = format,
            Rows = rows,
            SubjectUserId = subjectUserId,
            Where = where,
        });
    }

    private async Task SendAsync(ExportLogRequest log)
    {
        // Every exception is swallowed, so a failed send never reaches the caller or stays
        // unobserved.
        try { await _api.LogExportAsync(log); }
        catch (Exception) { }
    }
}
