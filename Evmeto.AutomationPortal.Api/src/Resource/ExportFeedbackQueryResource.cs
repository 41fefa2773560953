/*
 * Holds one optional FeedbackIds string, which is null when no value is given.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportFeedbackQueryResource
    {
        public string? FeedbackIds { get; set; }
    }
}
