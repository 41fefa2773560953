/*
 * Declares an empty CommonStatsRetriever subclass that differs from the admin and developer
 * retrievers only by type name.
 */
namespace Evmeto.AutomationPortal.Api.Service.RequestStats;

using Evmeto.AutomationPortal.Api.Domain.Repository;

internal class ReportingStatsRetriever : CommonStatsRetriever
{
    /// <summary>
    /// Only passes its two dependencies to the base constructor and does no setup of its own.
    /// </summary>
    public ReportingStatsRetriever(IRequestStatsRepository requestStatsRepository, AuthorizationInfo authorizationInfo)
        : base(requestStatsRepository, authorizationInfo)
    {
    }
}
