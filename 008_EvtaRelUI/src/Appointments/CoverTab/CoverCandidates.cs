using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.CoverTab;

/// <summary>The ids the seat's buttons go by, so focus can be sent back to them.</summary>
public static class CoverIds
{
    public static string Record(int workerId) => "acv-rec-" + workerId;
    public static string TurnDown(int workerId) => "acv-no-" + workerId;
    public static string Act(int workerId) => "acv-act-" + workerId;
}

/// <summary>Who may change cover on a seat, and when the offers are off for a reason the page shows.</summary>
public static class CoverGate
{
    /// <summary>The viewer's own right, held back where the candidates say this seat is not theirs to manage.</summary>
    public static bool MayChange(bool canChange, ApptShiftCardDto seat, ApptCoverCandidatesDto? candidates)
        => canChange && candidates?.CanManage != false;

    /// <summary>Nobody is left to offer it to and the not-free list says why, so no waiting line is added.</summary>
    public static bool OffersOffWithWhy(ApptCoverCandidatesDto candidates, DateTime at)
        => candidates.Candidates.Count == 0 && candidates.NotFree.Count > 0;
}

/// <summary>
/// The people who could take an open seat, best first, each with the one button their state
/// gives (offer, offered, give) and the two ways to record what they said.
/// </summary>
public class CoverCandidates : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftCardDto Seat { get; set; } = default!;
    [Parameter, EditorRequired] public ApptCoverCandidatesDto Candidates { get; set; } = default!;
    [Parameter] public ApptCentreDto? Centre { get; set; }
    [Parameter] public DateTime Now { get; set; }
    [Parameter] public bool CanChange { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback<int> OnRecord { get; set; }
    [Parameter] public EventCallback<int> OnTurnDown { get; set; }
    [Parameter] public EventCallback<string> OnRefused { get; set; }

    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    bool _busy;
    string? _problem;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "acv-cands");
        b.OpenElement(2, "h4");
        b.AddAttribute(3, "id", "acv-cands-head");
        b.AddAttribute(4, "tabindex", "-1");
        b.AddContent(5, Candidates.Candidates.Count == 1 ? "1 could take it" : Candidates.Candidates.Count + " could take it");
        b.CloseElement();
        if (Candidates.Candidates.Count == 0)
            b.AddMarkupContent(6, "<span class=\"abl-k\">Nobody free is left to ask.</span>");
        b.OpenElement(7, "ul");
        b.AddAttribute(8, "class", "acv-list");
        foreach (var c in Candidates.Candidates)
        {
            var offer = Candidates.Offers.FirstOrDefault(o => o.WorkerId == c.WorkerId && CoverBoard.OfferLive(o, Now));
            var (act, words) = CoverBoard.CandidateAct(c, offer is null ? null : CoverBoard.OfferLeft(offer, Now) ?? "");
            b.OpenElement(9, "li");
            b.SetKey(c.WorkerId);
            b.OpenElement(10, "b");
            b.AddContent(11, c.Name);
            b.CloseElement();
            b.OpenElement(12, "span");
            b.AddAttribute(13, "class", "abl-k");
            b.AddContent(14, string.Join(" · ", new[] { c.Position, c.Tier, c.Hours }.Where(s => !string.IsNullOrEmpty(s))));
            b.CloseElement();
            if (CanChange)
            {
                Button(b, 15, CoverIds.Act(c.WorkerId), words, act == CoverBoard.Act.Offered, () => ActAsync(act, c.WorkerId));
                Button(b, 16, CoverIds.Record(c.WorkerId), "Record what they said", false, () => OnRecord.InvokeAsync(c.WorkerId));
                Button(b, 17, CoverIds.TurnDown(c.WorkerId), "They said no", false, () => OnTurnDown.InvokeAsync(c.WorkerId));
            }
            b.CloseElement();
        }
        b.CloseElement();
        if (_problem is { } problem)
        {
            b.OpenElement(18, "div");
            b.AddAttribute(19, "class", "avd-problem");
            b.AddAttribute(20, "role", "alert");
            b.AddContent(21, problem);
            b.CloseElement();
        }
        b.CloseElement();
    }

    void Button(RenderTreeBuilder b, int seq, string id, string label, bool off, Func<Task> act)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "acv-btn");
        b.AddAttribute(3, "id", id);
        b.AddAttribute(4, "aria-disabled", off || _busy ? "true" : null);
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => off || _busy ? Task.CompletedTask : act()));
        b.AddContent(6, label);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>Gives the seat to someone who asked for it, or offers it to one person.</summary>
    async Task ActAsync(CoverBoard.Act act, int workerId)
    {
        _busy = true;
        _problem = null;
        try
        {
            var problem = act == CoverBoard.Act.Give
                ? (await Api.GiveSeatAsync(new ApptGiveRequest { Key = Seat.Key, Version = Seat.Version, WorkerId = workerId })).Problem
                : (await Api.OfferSeatAsync(new ApptOfferRequest { Key = Seat.Key, Version = Seat.Version, WorkerIds = [workerId] })).Problem;
            if (problem is null) { await OnChanged.InvokeAsync(); return; }
            _problem = problem;
            await OnRefused.InvokeAsync(problem);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
