/*
 * Maps a request state table whose only column, Value, is its key.
 */
using System.ComponentModel.DataAnnotations;

namespace Evmeto.AutomationPortal.Api.Domain.Model;

public class RequestState
{
    [Key]
    public string Value { get; set; }
}
