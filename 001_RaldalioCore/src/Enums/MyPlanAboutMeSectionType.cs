namespace Raldalio.Core.Enums;

/// <summary>
/// The closed set of About Me sections a person owns.
/// </summary>
public enum MyPlanAboutMeSectionType
{
    WhoAmI = 0,
    HopesAndAmbitions = 1,
    WhatWorksWell = 2,
    WhatNeedsToChange = 3,
    HowToKeepMeSafe = 4,
    HowToCommunicateWithMe = 5,
    /// <summary>
    /// The numbers jump from 5 to 10, so values are not contiguous; keep the gap when adding
    /// sections.
    /// </summary>
    WhatPeopleLikeAboutMe = 10,
    WhatMattersToMe = 11,
    HowBestToSupportMe = 12,
    Communication = 13,
    CultureFaithIdentity = 14,
    ImportantPeople = 15,
    HowToKnowWhenImStruggling = 16,
}
