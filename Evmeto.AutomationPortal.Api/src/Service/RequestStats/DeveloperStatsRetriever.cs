/*
 * Declares another CommonStatsRetriever subclass that adds nothing and matches AdminStatsRetriever
 * apart from its type name.
 */
namespace Evmeto.AutomationPortal.Api.Service.RequestStats;

using Evmeto.AutomationPortal.Api.Domain.Repository;

internal class DeveloperStatsRetriever : CommonStatsRetriever
{
    /// <summary>
    /// Forwards the repository and authorization info to the base constructor unchanged.
    /// </summary>
    public DeveloperStatsRetriever(IRequestStatsRepository requestStatsRepository, AuthorizationInfo authorizationInfo)
        : base(requestStatsRepository, authorizationInfo)
    {
    }
}
