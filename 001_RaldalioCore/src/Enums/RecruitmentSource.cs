namespace Raldalio.Core.Enums
{
    public enum RecruitmentSource
    {
        /// <summary>
        /// Zero is also what an int column or field holds when nothing was set, so unset rows read
        /// as Unknown.
        /// </summary>
        Unknown = 0,            // Backfill value for older records
        NewspaperAd = 1,        // Sent because of a newspaper advertisement
        OnlineAd = 2,           // Sent because of an online advertisement
        WordOfMouth = 3,        // Recruited through word of mouth
        FamilyReferral = 4,     // Family referred them
        StaffReferral = 5,      // Referred by a current staff member
        RecruitmentAgency = 6,  // Recruitment agency
        SocialMedia = 7,        // Social media
        Website = 8,            // Company website
        JobBoard = 9            // Job board (Seek, Trade Me, etc.)
    }
}
