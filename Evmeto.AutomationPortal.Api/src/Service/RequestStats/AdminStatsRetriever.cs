/*
 * Declares a stats retriever with no members of its own, so all of its behaviour is inherited from
 * CommonStatsRetriever.
 */
namespace Evmeto.AutomationPortal.Api.Service.RequestStats;

using Evmeto.AutomationPortal.Api.Domain.Repository;

internal class AdminStatsRetriever : CommonStatsRetriever
{
    public AdminStatsRetriever(IRequestStatsRepository requestStatsRepository, AuthorizationInfo authorizationInfo)
        : base(requestStatsRepository, authorizationInfo)
    {
    }
}
