/*
 * Declares storage for lists and their values, each with its own get, add, reload, remove and
 * update, plus export of all, one or several lists and import.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IListRepository
{
    Task<QueryResult<List>> GetListsAsync(ListQuery query);
    Task<QueryResult<ListValue>> GetListValuesAsync(ListValueQuery query);
    Task<Result<List>> GetListAsync(int listId);
    /// <summary>
    /// A second lookup by list id beside GetListAsync, with the same parameter and return type.
    /// </summary>
    Task<Result<List>> GetListForDelete(int listId);
    Task<Result<ListValue>> GetListValueAsync(int listValueId);
    Task<Result<List>> AddAsync(List list);
    /// <summary>
    /// Add, Reload, Remove and Update are overloaded on List and ListValue; the argument type picks
    /// which entity is handled.
    /// </summary>
    Task<Result<ListValue>> AddAsync(ListValue listValue);
    Task ReloadAsync(List list);
    Task ReloadAsync(ListValue listValue);
    void Remove(List list);
    void Remove(ListValue listValue);
    List Update(List list);
    ListValue Update(ListValue listValue);
    Task<Result<Export>> ExportAsync();
    Task<Result<Export>> ExportAsync(int listId);
    Task<Result<Export>> ExportAsync(int[] listIds);
    /// <summary>
    /// Import takes an owner string with the import content and returns a bare Task with no Result.
    /// </summary>
    Task ImportAsync(ListImport importContent, string owner);
}
