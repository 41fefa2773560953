/*
 * Holds a single FolderId integer, which defaults to zero when not set.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportFolderTriggerQueryResource
    {
        public int FolderId { get; set; }
    }
}
