using System;
namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// Holds licence data; access depends on IsActive and AccessToFeatures, not on the record
    /// existing.
    /// </summary>
    public class License
    {
        public int Id { get; set; }
        public string UserLicense { get; set; } = string.Empty;
        public string UserEmail{ get; set; } = string.Empty;
        public string LicenseFullName { get; set; } = string.Empty;

        /// <summary>
        /// This is the date of whencc the user has joined the patreon tier 1.
        /// </summary>
        public DateTime SubscriptionDate { get; set; }

        /// <summary>
        /// <para>We must compare the user license to see if he has access to features</para>
        /// </summary>
        public bool AccessToFeatures { get; set; }

        /// <summary>
        /// This is used when checking the patreon subscription and diplaying information.
        /// Even if the user is not active we save all his info because maybe he will
        /// activate his subscription to us again and we will have his information ready!
        /// </summary>
        public bool IsActive
        {
            // Uses local time and calendar months, so Jan 31 + 1 month = Feb 28/29. The end date
            // itself still counts as active.
            get
            {
                // The subscription is active for one month after SubscriptionDate
                return DateTime.Now <= SubscriptionDate.AddMonths(1);
            }
        }
    }
}
