namespace Evmeto.AutomationPortal.Api.Domain.Repository
{
    /// <summary>
    /// Container for authorization information related to the current user.
    /// </summary>
    public class AuthorizationInfo
    {
        /// <summary>
        /// Must be assigned before use; null! only silences the nullable warning.
        /// </summary>
        public string CurrentUser { get; set; } = null!;
        public bool CurrentUserIsAdmin { get; set; }
        public bool CurrentUserIsDeveloper { get; set; }
        public bool CurrentUserIsReporter { get; set; }
        /// <summary>
        /// Get-only and created with the instance, so it is never null, though its two lists start
        /// unset.
        /// </summary>
        public AuthorizedOfferings AuthorizedOfferings { get; } = new AuthorizedOfferings();
    }
}
