/*
 * Manages offerings, which listings return together with folders as OfferingOrFolderResource. It
 * also covers a markdown document per offering, export, import and permission updates. Details,
 * plain offering and markdown each have their own resource type.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IOfferingSvc
{
    Task<QueryResultResource<OfferingOrFolderResource>> GetOfferingsAsync(OfferingOrFolderQueryResource queryResource);
    /// <summary>
    /// Takes the same query resource type as GetOfferingsAsync.
    /// </summary>
    Task<QueryResultResource<OfferingOrFolderResource>> GetFavoriteOfferingsAsync(OfferingOrFolderQueryResource queryResource);
    Task<ResultResource<OfferingDetailsResource>> GetOfferingAsync(int offeringId);
    Task<ResultResource<OfferingMarkdownResource>> GetOfferingMarkdownAsync(int offeringId);
    Task<ResultResource<OfferingResource>> CreateOfferingAsync(NewOfferingResource newOfferingResource);
    Task<ResultResource<OfferingResource>> UpdateOfferingAsync(int serviceId, UpdateOfferingResource updateOfferingResource);
    Task<DeleteResultResource> DeleteOfferingAsync(int offeringId, DeleteResource deleteResource);
    /// <summary>
    /// Markdown is keyed by offeringId: create, update and delete all take the offering id, and
    /// delete returns its own DeleteMarkdownResultResource.
    /// </summary>
    Task<ResultResource<OfferingMarkdownResource>> CreateMarkdownAsync(int offeringId, NewOfferingMarkdownResource newOfferingMarkdownResource);
    Task<ResultResource<OfferingMarkdownResource>> UpdateMarkdownAsync(int offeringId, UpdateOfferingMarkdownResource updateOfferingMarkdownResource);
    Task<DeleteMarkdownResultResource> DeleteMarkdownAsync(int offeringId);
    Task<ResultResource<ExportResource>> ExportAsync(ExportOfferingQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int offeringId);
    Task<ImportResultResource> ImportAsync(OfferingImportResource importResource);
    /// <summary>
    /// Permissions arrive as one resource with no separate id argument.
    /// </summary>
    Task<OfferingPermissionsResultResource> UpdatePermissionsAsync(OfferingPermissionsResource permissionsResource);
}
