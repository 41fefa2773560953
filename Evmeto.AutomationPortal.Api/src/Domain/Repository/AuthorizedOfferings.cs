namespace Evmeto.AutomationPortal.Api.Domain.Repository
{
    /// <summary>
    /// Container for the id's of offerings the user is authorized for.
    /// </summary>
    public class AuthorizedOfferings
    {
        /// <summary>
        /// The id's of offerings authorized via approval, team, request console or shared console.
        /// </summary>
        public IList<int> ForApprovalAndTeamGroups { get; set; } = null!;

        /// <summary>
        /// The id's of offerings authorized via security groups.
        /// </summary>
        public IList<int> ForSecurityGroups { get; set; } = null!;
    }
}
