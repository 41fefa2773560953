/*
 * Integration trigger tied to a folder, as returned by the API: the shared trigger fields plus the
 * owning folder id.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FolderIntegrationTriggerResource : IntegrationTriggerResourceBase
    {
        public int FolderId { get; set; }
    }
}
