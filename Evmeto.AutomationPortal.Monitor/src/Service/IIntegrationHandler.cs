/*
 * Contract that runs an integration task for its request event and reports a name for a task's
 * integration.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Service;

namespace Evmeto.AutomationPortal.Monitor.Service
{
    internal interface IIntegrationHandler
    {
        Task HandleIntegrationTask(IntegrationTask integrationTask, RequestEvent requestEvent);
        string GetIntegrationName(IntegrationTask integrationTask);
    }
}
