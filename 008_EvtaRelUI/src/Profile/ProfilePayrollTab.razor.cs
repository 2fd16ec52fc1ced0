/*
 * Renders a staff member's Payroll tab in three parts. First come three grouped cards of payroll
 * input fields. Next is the banking section, shown as a lock panel, as the banking fields, or not
 * at all. Last is a card listing the files the payroll form filed. The input and banking parts
 * come straight from the Payroll parameter. Only the files are fetched here, by user id through
 * the API, and then grouped by PayrollFormFiles. A fetch runs when UserId changes to a positive
 * value and whenever the cascaded FreshnessTracker calls back, and a response for a user id that
 * is no longer current is dropped. Clicking a file downloads its bytes and hands them to the
 * injected IFileOpener.
 */
using System.Globalization;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The Payroll tab: pay inputs, bank, and the files the payroll form filed.
/// </summary>
public class ProfilePayrollTab : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public ProfilePayroll Payroll { get; set; } = null!;
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;
    [Parameter] public int UserId { get; set; }
    [Inject] private IFileOpener FileOpener { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Starts empty, so the files card stays hidden until a load either finds files or fails.
    /// </summary>
    private IReadOnlyList<PayrollFormFiles.Group> _forms = Array.Empty<PayrollFormFiles.Group>();
    /// <summary>
    /// Set only by a parameter pass that starts a new user's load. A freshness refresh leaves it
    /// false, so the current files stay on screen while the refresh runs.
    /// </summary>
    private bool _formLoading;
    private string? _formFailure;
    /// <summary>
    /// Set by OpenAsync and shown under the file list; it is cleared at the start of each open and
    /// each load.
    /// </summary>
    private string? _openFailure;
    /// <summary>
    /// The user id whose files are current; it is zero until the first positive UserId arrives, and
    /// any response for another id is ignored.
    /// </summary>
    private int _formsOf;
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Cascaded from the surrounding profile; when it is absent, the card never registers for
    /// refreshes.
    /// </summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "pcard");
        __builder.OpenComponent<DsCardHead>(2);
        __builder.AddComponentParameter(3, "Title", "Payroll inputs");
        __builder.AddComponentParameter(4, "Count", (int?)Payroll.InputCount);
        __builder.AddComponentParameter(5, "Tight", true);
        __builder.AddAttribute(6, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<ProfilePencil>(7);
            actions.AddComponentParameter(8, "Scope", "payroll");
            actions.AddComponentParameter(9, "Title", "Edit payroll inputs");
            actions.AddComponentParameter(10, "Payroll", true);
            actions.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(11, "\r\n    ");
        __builder.AddMarkupContent(12, "<p class=\"pcard-lede\">Pay amounts live in the external payroll system.</p>\r\n    ");
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "fc3");
        __builder.AddContent(15, Group("Tax & identity", Payroll.TaxFields));
        __builder.AddMarkupContent(16, "\r\n        ");
        __builder.AddContent(17, Group("Pay basis", Payroll.PayBasisFields));
        __builder.AddMarkupContent(18, "\r\n        ");
        __builder.AddContent(19, Group("Allowances", Payroll.AllowanceFields));
        __builder.CloseElement();
        __builder.CloseElement();

        // The lock panel needs both a locked bank section and a non-null result from
        // Ctx.Requests(). If Requests() returns null, the check falls through to BankAccess, so a
        // user with access still sees the fields.
        if (Payroll.BankLocked && Ctx.Requests() is { } requests)
        {
            __builder.OpenComponent<SectionLock>(20);
            __builder.AddComponentParameter(21, "Card", true);
            __builder.AddComponentParameter(22, "SectionKey", "bank");
            __builder.AddComponentParameter(23, "Label", "Banking & KiwiSaver");
            __builder.AddComponentParameter(24, "Requests", requests);
            __builder.AddComponentParameter(25, "PersonFirst", Ctx.PersonFirst());
            __builder.AddComponentParameter(26, "ViewingAs", Ctx.ViewingAs());
            __builder.AddComponentParameter(27, "OnSend", Ctx.SendRequest);
            __builder.AddComponentParameter(28, "OnWithdraw", Ctx.WithdrawRequest);
            __builder.CloseComponent();
        }
        else if (Payroll.BankAccess)
        {
            __builder.OpenElement(29, "section");
            __builder.AddAttribute(30, "class", "pcard");
            __builder.OpenComponent<DsCardHead>(31);
            __builder.AddComponentParameter(32, "Title", "Banking & KiwiSaver");
            __builder.AddComponentParameter(33, "Count", (int?)Payroll.BankingFields.Count);
            __builder.AddAttribute(34, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<ProfilePencil>(35);
                actions.AddComponentParameter(36, "Scope", "bank");
                actions.AddComponentParameter(37, "Title", "Edit banking and KiwiSaver");
                actions.AddComponentParameter(38, "Bank", true);
                actions.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(39, "\r\n        ");
            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "bc2");
            foreach (var field in Payroll.BankingFields)
            {
                __builder.OpenComponent<ProfileFieldView>(42);
                __builder.AddComponentParameter(43, "Field", field);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // While a new user's files load, a loading card is drawn and rendering stops here, so
        // nothing below it, including an open failure, appears.
        if (_formLoading)
        {
            __builder.OpenElement(44, "section");
            __builder.AddAttribute(45, "class", "pcard");
            __builder.AddAttribute(46, "aria-busy", "true");
            __builder.OpenComponent<DsCardHead>(47);
            __builder.AddComponentParameter(48, "Title", "From the payroll form");
            __builder.CloseComponent();
            __builder.AddMarkupContent(49, "\r\n        ");
            __builder.OpenComponent<DsStateLoading>(50);
            __builder.AddComponentParameter(51, "Lines", 2);
            __builder.AddComponentParameter(52, "Label", "Loading the payroll form's files");
            __builder.CloseComponent();
            __builder.CloseElement();
            return;
        }

        // With no files and no failure, the whole files card is left out rather than shown empty.
        if (_formFailure is null && _forms.Count == 0) return;

        __builder.OpenElement(53, "section");
        __builder.AddAttribute(54, "class", "pcard");
        __builder.OpenComponent<DsCardHead>(55);
        __builder.AddComponentParameter(56, "Title", "From the payroll form");
        // Files are summed over all groups, so groups of 2 and 3 files show 5. Zero becomes null,
        // so the head shows no count, which is also the case after a failure.
        var fileCount = _forms.Sum(g => g.Files.Count);
        __builder.AddComponentParameter(57, "Count", fileCount > 0 ? fileCount : (int?)null);
        __builder.CloseComponent();

        // A load failure replaces the list, and because the open-failure message sits inside the
        // else branch, it is not shown alongside a load failure.
        if (_formFailure is not null)
        {
            __builder.OpenComponent<DsStateInlineError>(58);
            __builder.AddComponentParameter(59, "Title", "The payroll form's files did not load");
            __builder.AddComponentParameter(60, "Message", _formFailure);
            __builder.CloseComponent();
        }
        else
        {
            __builder.AddMarkupContent(61, "<p class=\"pcard-lede\">The files the payroll form filed on their record. They are kept under Paperwork and Credentials on the HR tab.</p>\r\n            ");
            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "pwg");
            foreach (var group in _forms)
            {
                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "pwc");
                __builder.OpenElement(66, "div");
                __builder.AddAttribute(67, "class", "pwh");
                __builder.OpenElement(68, "span");
                __builder.AddAttribute(69, "class", "pwn");
                __builder.AddContent(70, group.Reference);
                __builder.CloseElement();
                __builder.AddMarkupContent(71, "\r\n                            ");
                __builder.OpenElement(72, "span");
                __builder.AddAttribute(73, "class", "pcount");
                __builder.AddContent(74, group.Files.Count);
                __builder.CloseElement();
                __builder.CloseElement();

                foreach (var file in group.Files)
                {
                    __builder.OpenElement(75, "div");
                    __builder.AddAttribute(76, "class", "pwr");
                    __builder.OpenElement(77, "span");
                    __builder.AddAttribute(78, "class", "pwf");
                    __builder.OpenElement(79, "button");
                    __builder.AddAttribute(80, "type", "button");
                    __builder.AddAttribute(81, "class", "hrf-n");
                    __builder.AddAttribute(82, "title", "Open " + file.OriginalFileName);
                    __builder.AddAttribute<MouseEventArgs>(83, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(file)));
                    __builder.AddContent(84, file.OriginalFileName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(85, "\r\n                                    ");
                    __builder.OpenElement(86, "span");
                    __builder.AddAttribute(87, "class", "pwm");
                    __builder.AddContent(88, HrCredentialFiles.Label(file.Category));
                    __builder.AddMarkupContent(89, " · Filed ");
                    // The pattern gives the day without a leading zero, the abbreviated month name
                    // and a four-digit year.
                    __builder.AddContent(90, NzStamp.ToStamp(NzClock.ToNz(file.UploadedAt), "d MMM yyyy"));
                    __builder.AddMarkupContent(91, " · ");
                    __builder.AddContent(92, file.FileSizeFormatted);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
            __builder.CloseElement();

            if (_openFailure is not null)
            {
                __builder.OpenComponent<DsStateInlineError>(93);
                __builder.AddComponentParameter(94, "Title", "The file did not open");
                __builder.AddComponentParameter(95, "Message", _openFailure);
                __builder.CloseComponent();
            }
        }

        __builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Register once with the tracker so the profile can ask this card to
        // re-read its source. Registration needs no user id and is not tied to
        // any record being loaded, so it happens before the early return.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Ids of zero or below never load, and a repeat of the current id is skipped, so
        // re-renders for the same user do not refetch.
        if (UserId <= 0 || UserId == _formsOf) return;
        _formsOf = UserId;
        // Setting the flag before the await lets the render that happens during the load show the
        // loading card.
        _formLoading = true;
        await LoadFormFilesAsync();
    }

    /// <summary>
    /// The refetch that advances this card's stamp: the same read the first
    /// paint ran.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // Unlike the parameter path, this does not set _formLoading, so the existing list stays up
        // until the new result replaces it; InvokeAsync puts the repaint on the renderer's
        // dispatcher.
        await LoadFormFilesAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Releases the registration so the tracker does not keep calling a
    /// refresh delegate that captured this card after it has been torn
    /// down.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Reads the files filed on this person's user record and groups them by
    /// payroll form.
    /// </summary>
    private async Task LoadFormFilesAsync()
    {
        _formFailure = null;
        _openFailure = null;
        // Captures the id so the checks below can tell whether UserId moved on while the request
        // was out.
        var requested = UserId;

        try
        {
            // The id is formatted with the invariant culture, so the request gets plain digits
            // whatever the current culture is.
            var all = await Api.GetDocumentsForEntityAsync(
                "User", requested.ToString(CultureInfo.InvariantCulture));
            // Suppose the parameters switch from user 5 to user 7 while user 5's request is out.
            // _formsOf is then 7, so user 5's result is dropped here and the card keeps waiting
            // for user 7.
            if (requested != _formsOf) return;
            _forms = PayrollFormFiles.From(all);
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (requested != _formsOf) return;
            // Clearing the groups also drops the head's file count, which shows no number next to
            // the error.
            _forms = Array.Empty<PayrollFormFiles.Group>();
            _formFailure = ex.ToUserMessage();
        }
        finally
        {
            // Only the current id's load may clear the flag, so a stale request finishing late
            // cannot hide the loading card of the load that replaced it.
            if (requested == _formsOf) _formLoading = false;
        }
    }

    /// <summary>
    /// Downloads one filed file and opens it from its bytes.
    /// </summary>
    private async Task OpenAsync(DocumentListDto file)
    {
        // Clears the previous open's message so it does not linger after a later attempt.
        _openFailure = null;
        try
        {
            var (data, fileName, contentType) = await Api.DownloadDocumentAsync(file.Id);
            await FileOpener.OpenAsync(fileName, contentType, data);
        }
        catch (Exception ex)
        {
            // The file name leads the message so the user can tell which of several files failed
            // to open.
            _openFailure = $"{file.OriginalFileName} did not open. {ex.ToUserMessage()}";
        }
    }

    /// <summary>
    /// Static because it uses only its arguments. Each group gets a level-3, section-size head
    /// showing its field count, followed by one ProfileFieldView per field in the order given.
    /// </summary>
    private static RenderFragment Group(string title, IReadOnlyList<ProfileField> fields) => __builder =>
    {
        __builder.OpenElement(96, "div");
        __builder.AddAttribute(97, "class", "pgroup");
        __builder.AddAttribute(98, "data-loose", "1");
        __builder.OpenComponent<DsCardHead>(99);
        __builder.AddComponentParameter(100, "Title", title);
        __builder.AddComponentParameter(101, "Size", "section");
        __builder.AddComponentParameter(102, "Level", 3);
        __builder.AddComponentParameter(103, "Count", (int?)fields.Count);
        __builder.CloseComponent();
        foreach (var f in fields)
        {
            __builder.OpenComponent<ProfileFieldView>(104);
            __builder.AddComponentParameter(105, "Field", f);
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    };
}
