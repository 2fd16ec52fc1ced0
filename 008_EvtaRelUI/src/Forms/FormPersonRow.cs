using Raldalio.Client;
using Raldalio.Client.People;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Forms;

/// <summary>A name offered by a person field's search: the id it saves, the name, and the line under it.</summary>
public sealed record FormPersonRow(int Id, string Name, string? Line)
{
    /// <summary>
    /// The people a field offers for a term. A question put to a named person (<paramref name="askOn"/>,
    /// the record asked on) searches the people who may be asked; a field on a record searches its own
    /// people, the server holding the field's clients, levels and positions. With no record (0) the
    /// people are searched, or the clients, narrowed to the levels and positions given. At most
    /// <paramref name="take"/> come back.
    /// </summary>
    public static async Task<List<FormPersonRow>> SearchAsync(IRaldalioApiClient api, bool clients,
        IReadOnlyList<AuthorityLevel> levels, int recordId, string fieldKey, string term, int take,
        IReadOnlyList<int>? positions, int askOn)
    {
        if (askOn == 0 && recordId == 0)
        {
            var page = await api.GetUsersAsync(clients ? PeopleQuickFilterRules.ClientKinds : PeopleQuickFilterRules.StaffKinds,
                positions, isActive: true, search: term, pageSize: take, authorityLevels: levels);
            return page.Items.Select(u => new FormPersonRow(u.Id, u.FullName, clients ? u.PrimaryTeamName : u.RoleName)).ToList();
        }
        var found = askOn != 0
            ? await api.GetFormPeopleToAskAsync(askOn, term)
            : await api.GetFormPeopleAsync(recordId, fieldKey, term);
        return found.Take(take).Select(p => new FormPersonRow(p.Id, p.Name, p.Line)).ToList();
    }
}
