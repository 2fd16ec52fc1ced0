using System;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

#nullable disable

partial class ProfileEditor
{
	private async Task<(string Line, PageService Page)> ReductionOrMoveAsync(SupersedePlan plan, SupersedeEdit edit)
	{
		ServiceDocumentClaimsDto claims;
		try
		{
			claims = await _apiClient.GetClaimsForDocumentAsync(edit.Original.Id);
		}
		catch (Exception)
		{
			return (null, null);
		}
		
		if (claims is null)
		{
			return (null, null);
		}
		
		AllocationReductionResult check = OverspendList.Check(claims, edit.NewAllocation, edit.NewEnd);
		if (check.Outcome == ReductionOutcome.Accepted)
		{
			return (null, null);
		}
		
		if (check.Outcome == ReductionOutcome.Refused && plan.Edits.Count == 1 && !plan.CreatesNew)
		{
			PageQueue queue = _pageQueue;
			if (queue is not null)
			{
				PageService next = ReissueMove.FollowOn(queue.Services, edit.Original.ServiceLineId, edit.NewEnd, queue.Index);
				if (next is not null)
				{
					string preferredName = _user?.PreferredName;
					OverspendClaims question = ReissueMove.Question(claims, edit.NewAllocation, edit.NewEnd, next.Start.Value, next.End.Value, AuthorisationPageRules.AnnualAllocationOf(next.Line.Source).Value, (preferredName != null && preferredName.Length > 0) ? preferredName : _user?.FirstName, out bool movable);
					Overspend = question;
					if (!movable)
					{
						return (question.Title + ".", null);
					}
					
					if (_moveConfirmed)
					{
						return (null, next);
					}
					
					return (AskMove(question), null);
				}
			}
		}
		
		Overspend = OverspendList.Build(OverspendList.Counted(claims), edit.NewAllocation, IsAdministrator);
		return (Rule(check.Refusal), null);
	}
}
