using Raldalio.Client;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Forms;

/// <summary>A name offered by a person field's search: the id it saves, the name, and the line under it.</summary>
public sealed record FormPersonRow(int Id, string Name, string? Line)
{
    /// <summary>
    /// The people a field offers for a term. A question put to a named person (<paramref name="askOn"/>)
    /// searches the people who may be asked; any other field searches its own people, the server
    /// holding the field's clients, levels and positions. At most <paramref name="take"/> come back.
    /// </summary>
    public static async Task<List<FormPersonRow>> SearchAsync(IRaldalioApiClient api, bool clients,
        IReadOnlyList<AuthorityLevel> levels, int recordId, string fieldKey, string term, int take,
        IReadOnlyList<int>? positions, int askOn)
    {
        var found = askOn != 0
            ? await api.GetFormPeopleToAskAsync(recordId, term)
            : await api.GetFormPeopleAsync(recordId, fieldKey, term);
        return found.Take(take).Select(p => new FormPersonRow(p.Id, p.Name, p.Line)).ToList();
    }
}
