namespace Raldalio.Core.Documents
{
    // The kinds a person's file is kept under.
    public static class DocumentCategories
    {
        public const string PoliceCheck = "PoliceCheck";
        public const string DriverLicence = "DriverLicence";
        public const string WorkVisa = "WorkVisa";
        public const string Passport = "Passport";
        public const string BirthCertificate = "BirthCertificate";
        public const string Employment = "Employment";
        public const string PayrollForm = "PayrollForm";
        public const string General = "General";
        public const string ProfilePhoto = "ProfilePhoto";

        // A training certificate. The older spelling is still recognised.
        public const string TrainingCertificate = "TrainingCertificate";
        /// <summary>
        /// Kept private so new files are only ever written under the current spelling.
        /// </summary>
        private const string TrainingCertificateBefore = "Training certificate";

        // A confirmation from a taxi company that a person is allowed to drive for it.
        public const string TaxiConfirmation = "TaxiConfirmation";

        // The IDs and visa documents.
        public static readonly IReadOnlyList<string> Sensitive = new[]
        {
            PoliceCheck, DriverLicence, WorkVisa, Passport, BirthCertificate,
        };

        /// <summary>
        /// Case is ignored, so "passport" counts as sensitive. A null category is never sensitive.
        /// </summary>
        public static bool IsSensitive(string category)
            => category != null
                && Sensitive.Contains(category, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Either spelling matches, in any case, so rows written under the older spelling get the
        /// same permissions as new ones.
        /// </summary>
        public static bool IsTrainingCertificate(string category)
            => string.Equals(category, TrainingCertificate, StringComparison.OrdinalIgnoreCase)
                || string.Equals(category, TrainingCertificateBefore, StringComparison.OrdinalIgnoreCase);

        public static bool IsTaxiConfirmation(string category)
            => string.Equals(category, TaxiConfirmation, StringComparison.OrdinalIgnoreCase);

        public static bool IsPayrollForm(string category)
            => string.Equals(category, PayrollForm, StringComparison.OrdinalIgnoreCase);

        // Which permissions reading a file from a person's page depends on. A staff member's
        // payroll form also needs the permission for viewing bank details.
        public static IReadOnlyList<string> PersonFileReadKeys(string category, bool staff)
            => IsTrainingCertificate(category) ? [ "USERS_VIEW_HR_INFO" ]
             : IsTaxiConfirmation(category) ? [ "TAXIS_VIEW" ]
             : staff
                 ? IsPayrollForm(category)
                     ? [ "USERS_VIEW_HR_INFO", "USERS_VIEW_BANK_DETAILS" ]
                     : [ "USERS_VIEW_HR_INFO" ]
                 : [ "DOCUMENTS_VIEW_ALL" ];

        // Who may put a file of each kind against a person's page.
        public static IReadOnlyList<string> PersonFileWriteKeys(string category, bool staff)
            => IsTrainingCertificate(category) ? [ "USERS_CHANGE_TRAINING" ]
             : IsTaxiConfirmation(category) ? [ "TAXI_BOOKINGS_CHANGE" ]
             : staff
                 ? [ "USERS_EDIT_HR_INFO" ]
                 : [ "USERS_EDIT", "DOCUMENTS_UPLOAD" ];

        // Taking a file off: the permissions for writing the file, without the one for uploading.
        public static IReadOnlyList<string> PersonFileRemoveKeys(string category, bool staff)
        {
            // A staff file or a training certificate loses nothing here; only the non-staff list
            // drops the upload key, leaving "USERS_EDIT".
            var keys = new List<string>();
            keys.AddRange(PersonFileWriteKeys(category, staff)
                .Where(key => key != "DOCUMENTS_UPLOAD"));
            // Returned as a copy, so callers cannot change the list that was filtered.
            return [.. keys];
        }
    }
}
