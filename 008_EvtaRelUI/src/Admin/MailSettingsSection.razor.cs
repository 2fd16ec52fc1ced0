/*
 * Code-behind for a Blazor component that edits a mail settings draft owned by its parent, through
 * three small flows: groups, branches and head offices. Each flow's Start method resets its own
 * fields. Its save method passes them to the draft and keeps any returned message as the problem,
 * leaving the form open. On a null result it closes the form and raises OnChanged so the parent
 * can react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Mail;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

public partial class MailSettingsSection
{
    [Parameter, EditorRequired] public MailSettingsDraft Draft { get; set; } = null!;
    [Parameter] public EventCallback OnChanged { get; set; }

    MailSettingsDraft.GroupDraft? _group;
    string? _groupProblem;

    /// <summary>
    /// Lists only teams, positions and offices not already in the group, keyed as "t:", "p:" or
    /// "o:" plus the id; AddPart reads these keys back.
    /// </summary>
    IReadOnlyList<DsPick.Group> PartChoices(MailSettingsDraft.GroupDraft g) =>
    [
        new("Teams", [.. Draft.Saved.Teams.Where(t => !g.Teams.Contains(t.Id))
            .Select(t => new DsPick.Option("t:" + t.Id, t.Name, MailSettingsDraft.TeamNote(t)))]),
        new("Positions", [.. Draft.Saved.Positions.Where(p => !g.Positions.Contains(p.RoleId))
            .Select(p => new DsPick.Option("p:" + p.RoleId, p.Name))]),
        new("Offices", [.. Draft.Saved.Offices.Where(o => !g.Offices.Contains(o.Id))
            .Select(o => new DsPick.Option("o:" + o.Id, o.Name, MailSettingsDraft.OfficeNote(o)))]),
    ];

    static void AddPart(MailSettingsDraft.GroupDraft g, string key)
    {
        string[] parts = key.Split(':');
        // Example: "p:12" adds 12 to Positions, while "x:3", "t:abc" or "t:1:2" are ignored.
        if (parts.Length != 2 || !int.TryParse(parts[1], out int id)) return;
        List<int>? chosen = parts[0] switch
        {
            "t" => g.Teams,
            "p" => g.Positions,
            "o" => g.Offices,
            _ => null,
        };
        // An id already present is not added twice.
        if (chosen is not null && !chosen.Contains(id)) chosen.Add(id);
    }

    void StartGroup(MailSettingsDraft.GroupDraft? g)
    {
        // Edits go to the object from Copy, or to a new group, until PutGroupAsync hands it to the
        // draft.
        _group = g?.Copy() ?? Draft.NewGroup();
        _groupProblem = null;
    }

    void CancelGroup()
    {
        _group = null;
        _groupProblem = null;
    }

    async Task PutGroupAsync()
    {
        if (_group is null) return;
        _groupProblem = Draft.PutGroup(_group);
        if (_groupProblem is not null) return;
        _group = null;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// One untitled group whose option keys are plain team ids, with no prefix.
    /// </summary>
    IReadOnlyList<DsPick.Group> TeamChoices =>
    [
        new(null, [.. Draft.Unmarked.Select(t => new DsPick.Option(t.Id.ToString(), t.Name,
            MailSettingsDraft.TeamNote(t)))]),
    ];

    async Task ChangeAsync(Action change)
    {
        change();
        await OnChanged.InvokeAsync();
    }

    bool _addingBranch;
    bool _addingHead;
    int? _branchTeam;
    int? _headTeam;
    string _branchName = string.Empty;
    string? _branchProblem;
    string? _headProblem;

    void StartBranch()
    {
        _addingBranch = true;
        _branchTeam = null;
        _branchName = string.Empty;
        _branchProblem = null;
    }

    /// <summary>
    /// Only hides the form; the fields are reset on the next StartBranch.
    /// </summary>
    void CancelBranch() => _addingBranch = false;

    async Task AddBranchAsync()
    {
        _branchProblem = Draft.AddBranch(_branchTeam, _branchName);
        if (_branchProblem is not null) return;
        _addingBranch = false;
        await OnChanged.InvokeAsync();
    }

    void StartHead()
    {
        _addingHead = true;
        _headTeam = null;
        _headProblem = null;
    }

    void CancelHead() => _addingHead = false;

    async Task AddHeadAsync()
    {
        _headProblem = Draft.AddHeadOffice(_headTeam);
        if (_headProblem is not null) return;
        _addingHead = false;
        await OnChanged.InvokeAsync();
    }
}
