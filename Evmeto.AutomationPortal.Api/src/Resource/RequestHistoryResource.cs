/*
 * One request history entry: its id and creation time, the user and action, a description, an
 * ActionType value, the request id and a RequestState string.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using System;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestHistoryResource
    {
        public int Id { get; set; }
        public DateTime Created { get; set; }
        public string Description { get; set; }
        public string User { get; set; }
        public string Action { get; set; }
        public ActionType ActionType { get; set; }
        public int RequestId { get; set; }
        public string RequestState { get; set; }
    }
}
