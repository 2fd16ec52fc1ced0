/*
 * Builds the people list for the roster's team sheet. In client mode it shows team clients, each
 * replaced by the loaded rota's copy with the same id; otherwise it shows the non-client people on
 * view. Switching modes fetches the team's people once and then reloads. TeamRead adds sheet-only
 * client ids so the load fetches them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments
{
	public partial class RosterPane
	{
		// The team's clients for the sheet, with the loaded rota's copy of
		// each person taking precedence where one exists.
		private IReadOnlyList<ApptPersonDto> SheetClients
		{
			get
			{
				// With duplicate ids the first entry wins; a null roster gives an empty lookup.
				var read = (_roster?.People ?? new List<ApptPersonDto>())
					.GroupBy(p => p.Id)
					.ToDictionary(g => g.Key, g => g.First());
				return RosterWeekSheet.TeamClients(_teamPeople, OnView)
					.Select(p => read.GetValueOrDefault(p.Id) ?? p)
					.ToList();
			}
		}

		private IReadOnlyList<ApptPersonDto> SheetPeople
		{
			get
			{
				if (!_sheetClients)
				{
					return OnView.Where(p => !p.IsClient).ToList();
				}
				return SheetClients;
			}
		}

		// Clients on the team sheet who are not among the loaded people.
		private IEnumerable<int> SheetExtras
		{
			get
			{
				if (!TeamWeek || !_sheetClients)
				{
					return Array.Empty<int>();
				}
				// Evaluated lazily, so _people is checked when the sequence is enumerated.
				return SheetClients
					.Select(p => p.Id)
					.Where(id => _people.All(p => p.Id != id));
			}
		}

		private IReadOnlyList<int> TeamRead(IEnumerable<int> people)
		{
			// Extras [2,5] added to [1,2] give [1,2,5].
			return people.Concat(SheetExtras).Distinct().ToList();
		}

		private async Task SetSheetClientsAsync(bool clients)
		{
			if (clients == _sheetClients)
			{
				return;
			}
			_sheetClients = clients;
			// A failed fetch leaves null, so the next switch to clients tries again.
			if (clients && _teamPeople == null)
			{
				try
				{
					_teamPeople = await Api.GetApptTeamPeopleAsync();
				}
				catch (Exception)
				{
					_teamPeople = null;
				}
			}
			await LoadAsync();
		}

		private Task TeamDayAsync(DateTime day)
		{
			_teamView = TeamView.Day;
			return GoToDayAsync(day);
		}

		private void OpenPicker()
		{
			_pop = Pop.None;
			_picking = true;
		}
	}
}
