using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Raldalio.Core;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace EvtaRel.UI.People;

public partial class AddPersonDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// Which kinds of record this drawer may be opened as. "client" and "staff" are the
    /// two. Defaults to both so any caller that does not say gets the full choice.
    /// </summary>
    [Parameter] public IReadOnlyList<string> Kinds { get; set; } = new[] { "client", "staff" };

    /// <summary>
    /// Starts as a client. OnParametersSetAsync moves it to the first allowed kind when Kinds does
    /// not hold it.
    /// </summary>
    private string _kind = "client";
    private bool IsClient => _kind == "client";

    /// <summary>Files above this are refused outright.</summary>
    private const long MaxFileBytes = 50L * 1024 * 1024;

    /// <summary>
    /// Where the file import has got to. Reading is while the file is read. Read is a page or form
    /// that filled the fields. Duplicate and Unreadable stop the import with a message. None means
    /// no file.
    /// </summary>
    private ImportPhase _import = ImportPhase.None;
    private string? _fileName;
    private byte[]? _fileBytes;
    private int? _fromInvitation;

    /// <summary>
    /// The preview of the authorisation page, kept while the phase is Read for a client. Its source
    /// carries the coordinator, issue date and purchase order that the service lines show and save.
    /// </summary>
    private ServiceAuthorisationImportPreview? _page;
    private AuthorisationClient? _duplicate;
    private string _fileSummary = "";
    private string _notInFile = "";
    private string? _notBroughtIn;
    private string _duplicateTitle = "";
    private string _duplicateBody = "";
    private string _unreadableBody = "";
    private string _lastTag = "From the file";
    /// <summary>
    /// Holds the values the file put in each field, by field key. FromFile tags a field only while
    /// its current text still equals this value, so an edit removes the tag.
    /// </summary>
    private readonly Dictionary<string, string> _prefill = new();

    /// <summary>
    /// True only after a file has been read and applied. A file that is still being read, refused
    /// or flagged as a duplicate does not count.
    /// </summary>
    private bool Reading => _import == ImportPhase.Read;

    // The drop panel is withdrawn once a file is taken, and for a client when services
    // cannot be added, because their page is read for its service lines.
    private bool ShowDropPanel =>
        (!IsClient || _canAddServices) && _import == ImportPhase.None;

    private bool _canAddServices;
    private bool _canFileHr;
    private List<NascOptionDto> _nascs = new();
    private List<ServiceTypeDto> _serviceTypes = new();
    private string _referral = "";

    private List<EthnicityDto> _ethnicities = new();
    private List<LanguageDto> _languages = new();
    private PayrollFormRead? _staff;
    private string? _payeeWarning;
    private List<PageService> _services = new();
    private int? _nascId;

    private enum ImportPhase
    {
        None = 0,
        Reading = 1,
        Read = 2,
        Duplicate = 3,
        Unreadable = 4,
    }
}
