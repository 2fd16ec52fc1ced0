namespace Raldalio.Application.DTOs.Offline.Copy;

public sealed class CopyJournals
{
}

public sealed class CopyMeetingPlace
{
}

public sealed class CopyNotes
{
}

public sealed class CopyReferenceDisability
{
}

public sealed class CopyReferenceEthnicity
{
}

public sealed class CopyReferenceLanguage
{
}

public sealed class CopyReferencePosition
{
}

public sealed class CopyReferenceRegion
{
}

public sealed class CopyReferenceTeam
{
}
