/*
 * Declares storage for offerings and their markdown: add, fetch, update, remove and reload for
 * each, listings of all, favorite, folder or service offerings, export by service, folder or
 * single offering, import with an owner, and a permission update. Folders are fetched and returned
 * as Offering too.
 */
using AutoFilterer.Abstractions;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IOfferingRepository
{
    Task<Result<Offering>> AddAsync(Offering offering);
    Task<Result<OfferingMarkdown>> AddMarkdownAsync(OfferingMarkdown offeringMarkdown);
    Task<QueryResult<Offering>> GetOfferingsAsync(OfferingQuery query);
    Task<QueryResult<Offering>> GetFavoriteOfferingsAsync(OfferingQuery query);
    Task<QueryResult<Offering>> GetFolderOfferingsAsync(int folderId, OfferingQuery query);
    Task<Result<Offering>> GetOfferingAsync(int offeringId);
    /// <summary>
    /// A second lookup by offering id beside GetOfferingAsync; both return Result&lt;Offering&gt;.
    /// </summary>
    Task<Result<Offering>> GetOfferingWithChildrenAsync(int offeringId);
    Task<Result<Offering>> GetFolderAsync(int folderId);
    Task<QueryResult<Offering>> GetServiceOfferingsAsync(int serviceId, OfferingQuery query);
    Task<QueryResult<Offering>> GetServiceFoldersAsync(int serviceId, OfferingQuery query);
    Task<Result<OfferingMarkdown>> GetOfferingMarkdownAsync(int offeringId);
    /// <summary>
    /// Unlike the other reads, this takes an AutoFilterer IFilter and returns a plain
    /// List&lt;Offering&gt; with no Result or QueryResult wrapper.
    /// </summary>
    Task<List<Offering>> GetOfferingsForAuthorizationCheck(IFilter filter);
    Task ReloadAsync(Offering offering);
    Task ReloadMarkdownAsync(OfferingMarkdown offeringMarkdown);
    void Remove(Offering offering);
    void Remove(OfferingMarkdown offeringMarkdown);
    Offering Update(Offering offering);
    OfferingMarkdown UpdateMarkdown(OfferingMarkdown offeringMarkdown);
    Task<Result<Export>> ExportByServiceIdAsync(int serviceId);
    Task<Result<Export>> ExportByFolderIdAsync(int folderId);
    Task<Result<Export>> ExportAsync(int offeringId);
    /// <summary>
    /// The array overloads of the service and folder exports pair the parent id with an array of
    /// offering ids.
    /// </summary>
    Task<Result<Export>> ExportByServiceIdAsync(int serviceId, int[] offeringIds);
    Task<Result<Export>> ExportByFolderIdAsync(int folderId, int[] offeringIds);
    Task ImportAsync(OfferingImport import, string owner);
    /// <summary>
    /// Permission changes come back as an OfferingPermissionsResult rather than a Result.
    /// </summary>
    Task<OfferingPermissionsResult> UpdatePermissionsAsync(OfferingPermissions permissions);
}
