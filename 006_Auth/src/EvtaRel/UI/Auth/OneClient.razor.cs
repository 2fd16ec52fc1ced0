/*
 * A Blazor page at /one-client that lets a signed-in person pick one client from the choices held
 * in the shared OneClientState. On initialization it checks where the person belongs: with no
 * session it sends them to the root, with a client already chosen it goes to that client's
 * profile, and when no choice is awaited it goes to the staff list. Picking a card records a shift
 * start through OneClientShiftStart and then navigates to that client's profile. A failure becomes
 * an inline error, and the busy flag stops overlapping picks while a request is in flight.
 */
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.OneClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Auth;

/// <summary>
/// One-client sign-in — which client does this person work with?
///
/// The clients the person is bound to sit on this screen as options to
/// choose from. Choosing one records a shift start for that client and
/// then opens the client's profile. Two other gestures leave the choice:
/// "Use the whole app" clears the awaiting state and goes to the staff
/// surface, and "Sign out" ends the sign-in.
/// </summary>
[Route("/one-client")]
public class OneClientSelect : ComponentBase
{
    /// <summary>
    /// Title and body of the inline error; they are shown only while _hasError is true, and
    /// ShowError sets all three together.
    /// </summary>
    private string _errorTitle = string.Empty;
    private string _errorBody = string.Empty;
    /// <summary>
    /// True while a pick is in flight, and left true once navigation has begun so later clicks are
    /// ignored.
    /// </summary>
    private bool _busy;
    private bool _hasError;

    [Inject] private OneClientShiftStart ShiftStart { get; set; } = default!;
    [Inject] private OneClientState OneClient { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private ISessionStorage Session { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed constants so Blazor can diff renders; the loop reuses 21 to 26
    /// for every card.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "auth-root");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "auth-body");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "auth-col");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "auth-brand");
        builder.OpenComponent<DsBrandLockup>(8);
        builder.AddComponentParameter(9, "Stacked", true);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n\r\n            ");
        builder.AddMarkupContent(11, "<div class=\"auth-head\"><h1>Which client?</h1></div>");

        // The error sits above the options and is cleared at the start of the next pick.
        if (_hasError)
        {
            builder.OpenComponent<DsStateInlineError>(12);
            builder.AddComponentParameter(13, "Title", _errorTitle);
            builder.AddComponentParameter(14, "Message", _errorBody);
            builder.CloseComponent();
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "auth-card");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "role", "radiogroup");
        builder.AddAttribute(19, "aria-label", "Client");
        builder.AddAttribute(20, "class", "auth-options");
        // An empty Choices list renders an empty option group, leaving only the two buttons.
        foreach (var choice in OneClient.Choices)
        {
            builder.OpenComponent<DsSelectOptionCard>(21);
            builder.AddComponentParameter(22, "Mark", choice.Initials);
            builder.AddComponentParameter(23, "Title", choice.Name);
            builder.AddComponentParameter(24, "Subtitle", Subtitle(choice));
            // No card is ever marked as selected; a click acts at once through OnClick.
            builder.AddComponentParameter(25, "Selected", false);
            // Each foreach iteration has its own choice variable, so each card's callback passes
            // its own match.
            builder.AddComponentParameter(26, "OnClick",
                EventCallback.Factory.Create(this, () => ChooseAsync(choice)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(27, "\r\n\r\n            ");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "auth-row");
        builder.OpenComponent<DsButtonTextPrimary>(30);
        builder.AddComponentParameter(31, "Label", "Use the whole app");
        builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, WholeApp));
        builder.CloseComponent();
        builder.AddMarkupContent(33, "\r\n                ");
        builder.OpenComponent<DsButtonTextPrimary>(34);
        builder.AddComponentParameter(35, "Label", "Sign out");
        builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create(this, SignOut));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // With no session there is nothing to choose for, so the page sends the person to the root
        // and skips the state checks.
        if (Session.SessionId is null)
        {
            Nav.NavigateTo("/", forceLoad: false);
            return;
        }

        // A second visit finds the state holding the client just chosen
        // and goes straight on to that client's profile.
        if (OneClient.ClientId is { } clientId)
        {
            Nav.NavigateTo($"/people/{clientId}", forceLoad: false);
        }
        else if (!OneClient.Choosing)
        {
            // Signed in and not awaiting a choice here — staff surface.
            Nav.NavigateTo("/people", forceLoad: false);
        }
    }

    private async Task ChooseAsync(OneClientMatchDto choice)
    {
        if (_busy) return;
        _busy = true;
        _hasError = false;

        // Set only after the shift start succeeds, so the finally block can tell success from
        // failure.
        var leaving = false;
        try
        {
            await ShiftStart.ChooseAsync(choice.UserId);
            leaving = true;
            Nav.NavigateTo($"/people/{choice.UserId}", forceLoad: false);
        }
        catch (Exception ex)
        {
            ShowRefusal(ex);
        }
        finally
        {
            // Example: a 403 from ChooseAsync leaves leaving false, shows the refusal and resets
            // _busy so another client can be picked; on success _busy stays true.
            if (!leaving) _busy = false;
        }
    }

    private void WholeApp()
    {
        // Marks the awaited choice as answered before leaving, so a return visit here redirects to
        // /people.
        OneClient.Answered();
        Nav.NavigateTo("/people", forceLoad: false);
    }

    private void SignOut()
    {
        // With a session id the logout call is started; without one only the local session is
        // cleared; both paths then clear the auth flow and go to the root.
        if (Session.SessionId is { } sessionId)
        {
            // Unawaited — fire-and-forget.
            _ = Api.LogoutAsync(sessionId);
        }
        else
        {
            Session.ClearSession();
        }

        Auth.Clear();
        Nav.NavigateTo("/", forceLoad: false);
    }

    private void ShowRefusal(Exception ex)
    {
        // A 403 gets a message about the person's position; any other failure uses the exception's
        // user message.
        if (ex is ApiException { StatusCode: System.Net.HttpStatusCode.Forbidden })
        {
            ShowError("Not for your position",
                "Your position cannot sign in for one client. Use the whole app, or ask an administrator.");
            return;
        }

        ShowError("Could not open the client", ex.ToUserMessage());
    }

    /// <summary>
    /// Example: DateOfBirth 5 March 1990 and UserId 42 give "Born 5 Mar 1990 · ID 42" under an
    /// English culture; with no date, "ID 42".
    /// </summary>
    private static string Subtitle(OneClientMatchDto match) => match.DateOfBirth is { } dob
        ? $"Born {dob:d MMM yyyy} · ID {match.UserId}"
        : $"ID {match.UserId}";

    private void ShowError(string title, string body)
    {
        _errorTitle = title;
        _errorBody = body;
        _hasError = true;
    }
}
