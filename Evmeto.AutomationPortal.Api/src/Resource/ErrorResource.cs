/*
 * Builds the JSON error body, whose success flag is always false. Messages come from a list, a
 * single string or a BaseResponse. A stack trace is kept on the object but left out of the JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ErrorResource
    {
        [JsonPropertyName("success")]
        public bool Success => false;

        [JsonIgnore]
        public string StackTrace { get; set; }

        [JsonPropertyName("errorMessages")]
        public List<string> ErrorMessages { get; set; } = new List<string>();

        public ErrorResource(List<string> messages)
        {
            // The caller's list object replaces the default list rather than being copied.
            ErrorMessages = messages;
        }

        public ErrorResource(string message)
        {
            // A null, empty or whitespace message leaves the list empty.
            if(!string.IsNullOrWhiteSpace(message)) ErrorMessages.Add(message);
        }

        public ErrorResource(BaseResponse response)
        {
            ErrorMessages.AddRange(response.ErrorMessages);
            if (!string.IsNullOrWhiteSpace(response.StackTrace)) StackTrace = response.StackTrace;
        }
    }
}
