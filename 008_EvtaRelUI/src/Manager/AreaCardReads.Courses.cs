using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Property;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Training;
using TrainingWords = EvtaRel.UI.Training.TrainingWords;

namespace EvtaRel.UI.Manager;

/// <summary>The data behind the manager area cards.</summary>
public sealed partial class AreaCardReads
{
    /// <summary>Who the manager's manager is.</summary>
    public async Task<AreaFigure> ManagerReadAsync ( IRaldalioApiClient api )
    {
        var me = await PeopleMeDetailAsync (api);
        
        var manager = await YourManager.ReadAsync (api, me);
        // This is null when the person's details are missing or no team is marked primary, and
        // then the Primary team row is left out.
        var team    = me?.Teams.FirstOrDefault (t => t.IsPrimaryTeam)?.TeamName;
        
        // When a manager is found but has no role, the line reads "Your manager".
        var figure = new AreaFigure (
            manager?.Name ?? "None",
            manager is null ? "No manager is recorded for you." : manager.Role ?? "Your manager") {
            Empty = "No manager is recorded for you."
        };
        
        // The other half of the line under them: the manager is one person of two, the
        // team is the part this manager owns, so the card carries both rather than only
        // the one it names.
        figure.Rows = [
            .. manager?.Phone is { Length: > 0 } phone ? new[] { new AreaRow ( "Work phone", phone ) } : Array.Empty<AreaRow>(),
            .. manager?.Email is { Length: > 0 } mail  ? new[] { new AreaRow ( "Work email", mail ) } : Array.Empty<AreaRow>(),
            .. team is { Length: > 0 }                 ? new[] { new AreaRow ( "Primary team", team ) } : Array.Empty<AreaRow>()
        ];
        
        return figure;
    }
    
    /// <summary>One reading the manager's staff from their training</summary>
    public async Task<AreaFigure> TrainingLevelsAsync ( IRaldalioApiClient api )
    {
        // Staff the manager is not over are no business of this card's
        // figure, the same split the People Training figure draws and for the same reason.
        var centre = await PeopleTrainingAsync (api);
        
        // A lookup returns an empty sequence for a missing key, so someone with no records gets a
        // summary built from nothing rather than an error.
        var records = centre.Records.ToLookup(r => r.UserId);
        var levels = centre.People
            .Where ( p => InTeams (p.TeamIds) )
            .Select ( p => TrainingWords.Summarise (
                records [p.UserId].Where ( w => w.Stage == TrainingStage.Complete ) ) )
            .Select ( s => s.HasLevel ? s.Level : (int?)null )
            .ToList();
        
        var total = levels.Count;
        
        // Without any staff in the manager's teams there is nothing to break down, so the card
        // stops here with a zero figure.
        if ( total == 0 ) return new AreaFigure ( "0", "You cannot see any staff here." ) {
            Empty = "You cannot see any staff here."
        };
        
        // A lifted comparison with null is false, so people with no level are never counted here.
        var assured = levels.Count ( l => l >= 2 );
        // The `is < 2` pattern fails for null, so this counts only people at Level 0 or 1. The
        // no-level people are counted on the next line, and the three counts together always add
        // up to total.
        var working = levels.Count ( l => l is < 2 );
        var none    = levels.Count ( l => l is null );
        
        var figure = new AreaFigure (
            $"{N(assured)} of {N(total)}",
            $"{N(assured)} of {Plural (total, "staff member holds", "staff hold")} Level 2 or above.") {
            Counts = [
                new AreaCount ( "Level 2 or above", N(assured) ),
                new AreaCount ( "no level", N(none) )
            ]
        };
        
        // The breakdown is the counts of the figure drawn out, Level 2 and up by level,
        // then Level 0 and 1, then no level.
        var rows = new List<AreaRow>();
        
        // The filter leaves only people who have a level, so every value here is present. Only
        // levels someone actually holds get a row, highest first: with levels 3, 2 and 2 this
        // gives "Level 3" with 1 staff, then "Level 2" with 2 staff.
        rows.AddRange (levels
            .Where(l => l is >= 2)
            .GroupBy(l => l!.Value)
            .OrderByDescending(g => g.Key)
            .Select(g => new AreaRow ( $"Level {g.Key}", $"{N(g.Count())} staff" )));
        
        // The Level 0 or 1 row is left out when nobody is at those levels.
        rows.AddRange (working > 0 ? [new AreaRow ( "Level 0 or 1", $"{N(working)} staff" )] : []);
        
        // The No level row is always shown, even at 0 staff.
        rows.Add (new AreaRow ( "No level", $"{N(none)} staff" ));
        
        figure.Rows = rows;
        figure.Empty = "You cannot see any staff here.";
        
        return figure;
    }
    
    /// <summary>One reading the training going on across the manager's people</summary>
    public async Task<AreaFigure> PeopleCoursesAsync ( IRaldalioApiClient api )
    {
        var centre  = await PeopleTrainingAsync (api);
        
        // Staff the manager is not over are no business of this card's figures, the same
        // split the People Training figure draws.
        var working  = centre.Records.Where(r => r.Stage == TrainingStage.InProgress && InTeams (r.TeamIds)).OrderBy(r => r.StartedOn ?? DateTime.MaxValue).ToList();
        // Courses with no finish date sort last for the same reason.
        var waiting  = centre.Records.Where(r => r.Stage == TrainingStage.CertificateToCome && InTeams (r.TeamIds)).OrderBy(r => r.FinishedOn ?? DateTime.MaxValue).ToList();
        var total    = working.Count + waiting.Count;
        
        var figure = new AreaFigure ( N(total), total == 0 ? "No training is under way." : $"{N(working.Count)} under way, {N(waiting.Count)} waiting for a certificate." ) {
            // Two kinds of work the same count, so the split is drawn under it:
            // the number alone said nothing about which is which.
            Counts = [
                new AreaCount ( "under way", N(working.Count) ),
                new AreaCount ( "certificate to come", N(waiting.Count) )
            ]
        };
        
        // Courses under way come first, then those waiting for a certificate, each in the order it
        // was sorted above.
        figure.Rows = working
            .Select(r => new AreaRow ( $"{r.PersonName} · {r.CourseName}", r.StartedOn is { } started ? $"Started {Day (started)}" : "Started" ))
            .Concat (waiting.Select(r => new AreaRow ( $"{r.PersonName} · {r.CourseName}", r.FinishedOn is { } finished ? $"Finished {Day (finished)}, certificate to come" : "Finished, certificate to come" )))
            .ToList();
        
        figure.Empty = "No training is under way.";
        
        return figure;
    }
}
