using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

/// <summary>
/// SLA figure recorded for a request; the request totals average CompletionSLA over completed
/// requests as their lead time.
/// </summary>
public class RequestSlaReport
{
    [Column("ID")] public int Id { get; set; }
    [Column("RequestID")] public int RequestId { get; set; }
    public decimal CompletionSLA { get; set; }
}
