using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Contains file names and their content.
/// </summary>
public class FileContentQueryResult : NonPaginatedQueryResult<FileContent>
{
}
