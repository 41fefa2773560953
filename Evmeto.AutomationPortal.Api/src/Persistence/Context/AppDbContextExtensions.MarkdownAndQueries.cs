/*
 * Copies offering markdown, queries, query outputs and query parameters from an import payload
 * into the database, resolving clashes by UniqueId according to CollisionOptions. Queries are
 * imported first, and each payload Id is mapped to the stored row's Id. Outputs then use that
 * query map to rewrite their QueryId, and parameters use both the query and output maps for their
 * references. Every insert or overwrite is saved at once, so a new row's generated Id is available
 * for the maps. The connection map must therefore exist before queries are imported, queries must
 * come before outputs, and outputs before parameters.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using EnsureThat;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Evmeto.AutomationPortal.Api.Persistence.Context;

public static partial class AppDbContextExtensions
{
    /// <summary>
    /// Collision handling applies only when no parent is given or the parent service's UniqueId
    /// matches parentUniqueId. Otherwise the markdown is always inserted as a new row, even if one
    /// with the same UniqueId exists.
    /// </summary>
    public static async Task ImportOfferingMarkdown(this AppDbContext context, OfferingMarkdown offeringMarkdown, CollisionOptions collisionOptions, Service? parentService, Guid? parentUniqueId)
    {
        context.That().IsNotNull();
        offeringMarkdown.That().IsNotNull();

        var existingOfferingMarkdown = context.OfferingMarkdowns.FirstOrDefault(m => m.UniqueId == offeringMarkdown.UniqueId);

        // Example: parentUniqueId set but parentService null or different skips this block, so
        // Keep and Overwrite are both ignored and a copy is inserted.
        if (parentUniqueId == null || (parentService != null && parentService.UniqueId == parentUniqueId))
        {
            // Keep leaves the stored row untouched and saves nothing.
            if (collisionOptions == CollisionOptions.Keep && existingOfferingMarkdown != null)
            {
                return;
            }
            else if (collisionOptions == CollisionOptions.Overwrite && existingOfferingMarkdown != null)
            {
                existingOfferingMarkdown.UniqueId = offeringMarkdown.UniqueId;
                existingOfferingMarkdown.OfferingId = offeringMarkdown.OfferingId;
                existingOfferingMarkdown.Text = offeringMarkdown.Text;
                existingOfferingMarkdown.Title = offeringMarkdown.Title;

                // The existing row is tracked by the context, so saving persists the copied fields
                // without an explicit Update call.
                await context.SaveChangesAsync();

                return;
            }
        }

        // Reached when nothing matched, when the parent check failed, or when the option is
        // neither Keep nor Overwrite. A fresh Guid is given whenever a row with the same UniqueId
        // already exists, so the copy does not share an identifier with the stored row.
        var entity = new OfferingMarkdown
        {
            OfferingId = offeringMarkdown.OfferingId,
            Text = offeringMarkdown.Text,
            Title = offeringMarkdown.Title,
            UniqueId = existingOfferingMarkdown != null ? Guid.NewGuid() : offeringMarkdown.UniqueId
        };

        context.OfferingMarkdowns.Add(entity);

        await context.SaveChangesAsync();
    }
    /// <summary>
    /// Returns a map from each payload query Id to the Id of the stored or inserted row. A null
    /// Queries list yields an empty map.
    /// </summary>
    public static async Task<Dictionary<int, int>> ImportQueries(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner, Dictionary<int, int> connectionMap)
    {
        import.That().IsNotNull();

        var queryMap = new Dictionary<int, int>();

        if (import.Queries != null)
        {
            foreach (var query in import.Queries)
            {
                var oldQueryId = query.Id;
                var entity = await ImportQuery(context, query, collisionOptions, owner, connectionMap);
                // The stored Id is valid here because ImportQuery has already saved. A payload Id
                // that appears twice makes Dictionary.Add throw.
                queryMap.Add(oldQueryId, entity.Id);
            }
        }

        return queryMap;
    }
    /// <summary>
    /// Keep returns a live existing query unchanged. Overwrite, or Keep when the existing query is
    /// soft-deleted, copies the payload onto that row. Anything else inserts a new row.
    /// </summary>
    public static async Task<Query> ImportQuery(this AppDbContext context, Query query, CollisionOptions collisionOptions, string owner, Dictionary<int, int> connectionMap)
    {
        context.That().IsNotNull();
        query.That().IsNotNull();

        // Timestamps are stored in UTC, converted from the local clock.
        var now = DateTime.Now;

        var utcNow = now.ToUniversalTime();

        var existingQuery = context.Queries.FirstOrDefault(c => c.UniqueId == query.UniqueId);

        if (collisionOptions == CollisionOptions.Keep && existingQuery != null && !existingQuery.Deleted)
        {
            return existingQuery;
        }
        else if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingQuery != null && existingQuery.Deleted)) && existingQuery != null)
        {
            existingQuery.CommandType = query.CommandType;
            existingQuery.CommandText = query.CommandText;
            existingQuery.Name = query.Name;
            existingQuery.Description = query.Description;
            existingQuery.Deleted = query.Deleted;
            // On overwrite, Owner and Created come from the payload. A new row instead takes the
            // owner argument and the current time.
            existingQuery.Owner = query.Owner;
            existingQuery.Created = query.Created;
            existingQuery.Updated = utcNow;
            existingQuery.UniqueId = query.UniqueId;

            // The payload's ConnectionId refers to the source system and must be translated. A
            // missing entry throws after fields were already changed on the tracked entity, and
            // those changes are not saved here.
            if (!connectionMap.TryGetValue(query.ConnectionId, out int newConnectionId))
            {
                throw new Exception();
            }

            existingQuery.ConnectionId = newConnectionId;

            await context.SaveChangesAsync();

            return existingQuery;
        }

        // Example: with an option that is neither Keep nor Overwrite and a matching UniqueId, this
        // inserts a duplicate under a new Guid.
        var entity = new Query
        {
            CommandType = query.CommandType,
            CommandText = query.CommandText,
            Name = query.Name,
            Description = query.Description,
            Deleted = query.Deleted,
            Owner = owner,
            Created = utcNow,
            Updated = utcNow,
            UniqueId = existingQuery != null ? Guid.NewGuid() : query.UniqueId
        }; 

        // Unlike query parameters, an untranslatable connection is an error, not a null.
        if (!connectionMap.TryGetValue(query.ConnectionId, out int connectionId))
        {
            throw new Exception();
        }

        entity.ConnectionId = connectionId;

        context.Queries.Add(entity);

        await context.SaveChangesAsync();

        return entity;
    }
    /// <summary>
    /// Same pattern as ImportQueries, producing the output map that ImportQueryParameter needs. The
    /// queryMap must come from ImportQueries for the same payload.
    /// </summary>
    public static async Task<Dictionary<int, int>> ImportQueryOutputs(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
    {
        import.That().IsNotNull();

        var queryOutputMap = new Dictionary<int, int>();

        if (import.QueryOutputs != null)
        {
            foreach (var queryOutput in import.QueryOutputs)
            {
                var oldQueryOutputId = queryOutput.Id;
                var entity = await ImportQueryOutput(context, queryOutput, collisionOptions, queryMap);
                queryOutputMap.Add(oldQueryOutputId, entity.Id);
            }
        }

        return queryOutputMap;
    }
    /// <summary>
    /// Follows the same Keep, soft-deleted and Overwrite rules as ImportQuery.
    /// </summary>
    public static async Task<QueryOutput> ImportQueryOutput(this AppDbContext context, QueryOutput queryOutput, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
    {
        context.That().IsNotNull();
        queryOutput.That().IsNotNull();

        var existingQueryOutput = context.QueryOutputs.FirstOrDefault(o => o.UniqueId == queryOutput.UniqueId);

        if (collisionOptions == CollisionOptions.Keep && existingQueryOutput != null && !existingQueryOutput.Deleted)
        {
            return existingQueryOutput;
        }
        else if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingQueryOutput != null && existingQueryOutput.Deleted)) && existingQueryOutput != null)
        {
            existingQueryOutput.ColumnName = queryOutput.ColumnName;
            existingQueryOutput.Deleted = queryOutput.Deleted;
            existingQueryOutput.UniqueId = queryOutput.UniqueId;

            // An output whose QueryId was not imported throws, so every output must belong to a
            // query in the same payload.
            if (!queryMap.TryGetValue(queryOutput.QueryId, out int newQueryId))
            {
                throw new Exception();
            }

            existingQueryOutput.QueryId = newQueryId;

            await context.SaveChangesAsync();

            return existingQueryOutput;
        }

        // New outputs get their QueryId only after the translation below succeeds.
        var entity = new QueryOutput
        {
            ColumnName = queryOutput.ColumnName,
            Deleted = queryOutput.Deleted,
            UniqueId = existingQueryOutput != null ? Guid.NewGuid() : queryOutput.UniqueId
        };

        if (!queryMap.TryGetValue(queryOutput.QueryId, out int queryId))
        {
            throw new Exception();
        }

        entity.QueryId = queryId;

        context.QueryOutputs.Add(entity);

        await context.SaveChangesAsync();

        return entity;
    }
    /// <summary>
    /// Uses the same collision rules as ImportQuery but returns nothing, so parameters cannot be
    /// referenced by later imports.
    /// </summary>
    public static async Task ImportQueryParameter(this AppDbContext context, QueryParameter queryParameter, CollisionOptions collisionOptions, Dictionary<int, int> queryMap, Dictionary<int, int> queryOutputMap)
    {
        context.That().IsNotNull();
        queryParameter.That().IsNotNull();

        var existingQueryParameter = context.QueryParameters.FirstOrDefault(p => p.UniqueId == queryParameter.UniqueId);

        if (collisionOptions == CollisionOptions.Keep && existingQueryParameter != null && !existingQueryParameter.Deleted)
        {
            return;
        }
        else if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingQueryParameter != null && existingQueryParameter.Deleted)) && existingQueryParameter != null)
        {
            existingQueryParameter.Name = queryParameter.Name;
            existingQueryParameter.Description = queryParameter.Description;
            existingQueryParameter.DefaultValue = queryParameter.DefaultValue;
            existingQueryParameter.Type = queryParameter.Type;
            existingQueryParameter.Options = queryParameter.Options;
            existingQueryParameter.RegularExpression = queryParameter.RegularExpression;
            existingQueryParameter.Deleted = queryParameter.Deleted;
            existingQueryParameter.UniqueId = queryParameter.UniqueId;
            // CollectionId is translated through the query map and the three column ids through
            // the output map. An id missing from its map becomes null rather than throwing.
            // Example: CollectionId 7 with no key 7 in queryMap stores null.
            existingQueryParameter.CollectionId = queryParameter.CollectionId == null ? null : (queryMap.TryGetValue((int)queryParameter.CollectionId, out int newCollectionId) ? newCollectionId : null);
            existingQueryParameter.ValueColumnId = queryParameter.ValueColumnId == null ? null : (queryOutputMap.TryGetValue((int)queryParameter.ValueColumnId, out int newValueColumnId) ? newValueColumnId : null);
            existingQueryParameter.LabelColumnId = queryParameter.LabelColumnId == null ? null : (queryOutputMap.TryGetValue((int)queryParameter.LabelColumnId, out int newLabelColumnId) ? newLabelColumnId : null);
            existingQueryParameter.DescriptionColumnId = queryParameter.DescriptionColumnId == null ? null : (queryOutputMap.TryGetValue((int)queryParameter.DescriptionColumnId, out int newDescriptionColumnId) ? newDescriptionColumnId : null);

            await context.SaveChangesAsync();

            return;
        }
        
        var entity = new QueryParameter
        {
            Name = queryParameter.Name,
            Description = queryParameter.Description,
            DefaultValue = queryParameter.DefaultValue,
            Type = queryParameter.Type,
            Options = queryParameter.Options,
            RegularExpression = queryParameter.RegularExpression,
            Deleted = queryParameter.Deleted,
            UniqueId = existingQueryParameter != null ? Guid.NewGuid() : queryParameter.UniqueId,
        };

        // Same lenient translation as the overwrite branch, applied to the new entity before it is
        // added.
        entity.CollectionId = queryParameter.CollectionId == null ? null : (queryMap.TryGetValue((int)queryParameter.CollectionId, out int collectionId) ? collectionId : null);
        entity.ValueColumnId = queryParameter.ValueColumnId == null ? null : (queryOutputMap.TryGetValue((int)queryParameter.ValueColumnId, out int valueColumnId) ? valueColumnId : null);
        entity.LabelColumnId = queryParameter.LabelColumnId == null ? null : (queryOutputMap.TryGetValue((int)queryParameter.LabelColumnId, out int labelColumnId) ? labelColumnId : null);
        entity.DescriptionColumnId = queryParameter.DescriptionColumnId == null ? null : (queryOutputMap.TryGetValue((int)queryParameter.DescriptionColumnId, out int descriptionColumnId) ? descriptionColumnId : null);

        context.QueryParameters.Add(entity);

        await context.SaveChangesAsync();
    }
}
