/*
 * Request to create an integration trigger on a folder: the shared creation fields plus the folder
 * id.
 */
using System.ComponentModel.DataAnnotations;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewFolderIntegrationTriggerResource : NewIntegrationTriggerResourceBase
    {
        public int FolderId { get; set; }
    }
}
