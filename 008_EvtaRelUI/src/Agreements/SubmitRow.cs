/*
 * Wraps one submission row from the API in display-ready values. It copies the text fields and
 * turns the signed and sent dates into day labels. Beside each label it keeps an integer sort key,
 * so the inbox can order rows by date rather than by label text.
 */
using System.Text.Json;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using Raldalio.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Agreements;

/// <summary>
/// A row of the inbox, reshaped for the client.
/// </summary>
public sealed class SubmitRow
{
    /// <summary>The wire DTO this row wraps.</summary>
    public SaSubmissionRowDto Source { get; }
    public int Id => Source.Id;
    public int ClientId => Source.ClientId;
    public string Client { get; }
    public string Reference { get; }
    public string ServiceLine { get; }
    public string ServiceManager { get; }
    public string Nasc { get; }
    public string Status { get; }
    public string StatusLine { get; }
    public bool IsSuperseded { get; }
    public string SupersededBy { get; }
    public string Signed { get; }
    public int SignedSort { get; }
    public string Sent { get; }
    public string SentSub { get; }
    public bool IsSent { get; }
    public int SentSort { get; }

    /// <summary>The row as the inbox shows it: the dates as words, with their sort keys beside them.</summary>
    public SubmitRow(SaSubmissionRowDto source)
    {
        Source = source;
        Client = source.ClientName;
        Reference = source.Reference;
        ServiceLine = source.ServiceLine;
        ServiceManager = source.ServiceManager;
        Nasc = source.Nasc;
        Status = source.Status;
        StatusLine = $"Version {source.Version}";
        // Null and empty both count as not superseded; SupersededBy is then an empty string, never
        // null.
        IsSuperseded = !string.IsNullOrEmpty(source.SupersededBy);
        SupersededBy = source.SupersededBy ?? string.Empty;
        Signed = Day(source.SignedOn) ?? NotSigned;
        SignedSort = Ordinal(source.SignedOn);
        IsSent = source.SentOn is not null;
        Sent = source.SentLabel;
        SentSub = Day(source.SentOn) ?? string.Empty;
        SentSort = Ordinal(source.SentOn);
    }

    /// <summary>
    /// Null in, null out, so each caller picks its own fallback: "Not signed" for signing and an
    /// empty sub-line for sending.
    /// </summary>
    private static string? Day(DateTime? value) => value?.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// Builds year, month and day as one number; month 12, day 31 adds 1231, always under 10000, so
    /// the year part decides first. A missing date gives 0, which sorts before every real date.
    /// </summary>
    private static int Ordinal(DateTime? value) => value is { } d ? d.Year * 10000 + d.Month * 100 + d.Day : 0;

    private const string NotSigned = "Not signed";
}
