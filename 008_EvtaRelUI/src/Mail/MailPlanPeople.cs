using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The people a plan on the page suggests for a new thread: the client's team leader, who
/// assessed them, who wrote in their journal lately. One press chooses or takes off a person.
/// Nothing shows where no plan is open.
/// </summary>
public class MailPlanPeople : ComponentBase
{
    /// <summary>What was read for one opening of the drawer, so a re-render does not read again.</summary>
    public sealed class Kept
    {
        public int Opening { get; set; } = -1;
        public string? ClientKey { get; set; }
        public MailPlanPeopleDto? People { get; set; }
    }

    [Parameter] public IReadOnlyList<OpenRecord>? OnPage { get; set; }
    [Parameter] public int Opening { get; set; }
    [Parameter, EditorRequired] public Kept Keep { get; set; } = new();
    [Parameter, EditorRequired] public List<MailPersonPickDto> Chosen { get; set; } = new();
    [Parameter] public EventCallback<List<MailPersonPickDto>> ChosenChanged { get; set; }
    [Parameter] public bool Each { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        // The plan's key is its person's id; the first plan on the page is the one asked about.
        var key = MailLinkRules.OnPage((OnPage ?? []).Select(r => ((string?)r.Kind, (string?)r.Id)))
            .Where(r => r.Kind == MailLinkRules.Plan).Select(r => r.Key).FirstOrDefault();
        if (Keep.Opening == Opening && Keep.ClientKey == key) return;
        Keep.Opening = Opening;
        Keep.ClientKey = key;
        Keep.People = null;
        if (key is null || !int.TryParse(key, out var clientId)) return;
        try { Keep.People = await Api.GetMailPlanPeopleAsync(clientId); }
        catch (Exception ex) when (ex is not OperationCanceledException) { Keep.People = null; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Keep.People is not { People.Count: > 0 } plan) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ml-plan");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", MailWords.SuggestedFrom(plan.ClientName, plan.Yours));
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "dhint");
        builder.AddContent(6, MailWords.SuggestedFrom(plan.ClientName, plan.Yours));
        builder.CloseElement();
        foreach (var person in plan.People)
        {
            var chosen = Chosen.Any(c => c.UserId == person.Person.UserId);
            builder.OpenElement(7, "button");
            builder.SetKey(person.Person.UserId);
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "ml-chip");
            builder.AddAttribute(10, "aria-pressed", chosen ? "true" : "false");
            builder.AddAttribute(11, "aria-label", MailWords.ChooseSuggested(person, chosen));
            builder.AddAttribute(12, "title", MailWords.SuggestedWhy(person));
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(person.Person, chosen)));
            builder.AddContent(14, person.Person.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private Task ToggleAsync(MailPersonPickDto person, bool chosen) => ChosenChanged.InvokeAsync(chosen
        ? Chosen.Where(c => c.UserId != person.UserId).ToList()
        : [.. Chosen, person]);
}
