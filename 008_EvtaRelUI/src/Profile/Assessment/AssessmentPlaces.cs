namespace EvtaRel.UI.Profile.Assessment;

/// <summary>The places a submit block names (<c>PlanAssessmentBlockDto.Place</c>), as the rules write them.</summary>
public static class AssessmentPlaces
{
    public const string Notes = "notes";
    public const string Setup = "setup";
    public const string Switch = "switch";
    public const string AboutMe = "about";
    public const string Domain = "domain";
}
