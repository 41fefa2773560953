/*
 * Imports database connections, field parameters, lists and list values from an import payload
 * into the context, matching each incoming record to a stored one by UniqueId. The
 * CollisionOptions value decides what happens on a match. Keep returns a live match untouched but
 * overwrites a soft-deleted one. Overwrite always updates the match. Otherwise a new row is
 * inserted. The connection importer returns a map from each record's old Id to its stored Id. The
 * field-parameter and list-value importers need such maps (queryMap, listMap) to rewrite their
 * QueryId and ListId, so the parent records must be imported first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;

namespace Evmeto.AutomationPortal.Api.Persistence.Context;

/// <summary>
/// Extension methods for the database context
/// </summary>
public static partial class AppDbContextExtensions
{
    /// <summary>
    /// Resolves one imported connection to a stored row and returns it. The returned entity's Id is
    /// what callers record as the connection's new Id, whether the row was kept, updated or
    /// inserted.
    /// </summary>
    public static async Task<Common.Domain.Model.DatabaseConnection> ImportDbConnection(AppDbContext context, Common.Domain.Model.DatabaseConnection databaseConnection, CollisionOptions collisionOptions, string owner)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(databaseConnection).IsNotNull();

        // A single UTC timestamp is taken once, so Created and Updated match on a new row and
        // Updated marks the import time on an overwritten one.
        var now = DateTime.Now.ToUniversalTime();

        var existingDatabaseConnection = context.DatabaseConnections
            .FirstOrDefault(c => c.UniqueId == databaseConnection.UniqueId);

        // A live match under Keep is returned as-is, with no save, and the incoming values are
        // ignored.
        if (collisionOptions == CollisionOptions.Keep && existingDatabaseConnection is { Deleted: false })
            return existingDatabaseConnection;

        // Overwrite updates any match in place. Keep also lands here for a soft-deleted match, for
        // example existing Deleted true with an import Deleted false revives the row. With no
        // match, both options fall through to an insert.
        if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingDatabaseConnection is { Deleted: true })) && existingDatabaseConnection != null)
        {
            existingDatabaseConnection.Name = databaseConnection.Name;
            existingDatabaseConnection.Description = databaseConnection.Description;
            existingDatabaseConnection.AuthenticationType = databaseConnection.AuthenticationType;
            existingDatabaseConnection.Deleted = databaseConnection.Deleted;
            existingDatabaseConnection.DataSource = databaseConnection.DataSource;
            existingDatabaseConnection.InitialCatalog = databaseConnection.InitialCatalog;
            // On this update path Owner comes from the imported record, while an inserted row
            // takes the owner argument instead.
            existingDatabaseConnection.Owner = databaseConnection.Owner;
            existingDatabaseConnection.UserId = databaseConnection.UserId;
            existingDatabaseConnection.Created = databaseConnection.Created;
            existingDatabaseConnection.Updated = now;
            existingDatabaseConnection.UniqueId = databaseConnection.UniqueId;
            existingDatabaseConnection.ColumnEncryption = databaseConnection.ColumnEncryption;
            existingDatabaseConnection.TrustServerCert = databaseConnection.TrustServerCert;

            await context.SaveChangesAsync();

            return existingDatabaseConnection;
        }

        // Reached when nothing matched, or when a match exists under an option other than Keep or
        // Overwrite. In the second case the copy gets a fresh Guid so it does not share UniqueId
        // with the stored row.
        var databaseConnectionForSave = new Common.Domain.Model.DatabaseConnection
        {
            Name = databaseConnection.Name,
            Description = databaseConnection.Description,
            AuthenticationType = databaseConnection.AuthenticationType,
            Deleted = databaseConnection.Deleted,
            DataSource = databaseConnection.DataSource,
            InitialCatalog = databaseConnection.InitialCatalog,
            Owner = owner,
            UserId = databaseConnection.UserId,
            Created = now,
            Updated = now,
            UniqueId = existingDatabaseConnection is null ? databaseConnection.UniqueId : Guid.NewGuid(),
            TrustServerCert = databaseConnection.TrustServerCert,
            ColumnEncryption = databaseConnection.ColumnEncryption
        };

        var insertedDatabaseConnection = context.DatabaseConnections.Add(databaseConnectionForSave);

        // Saving per record gives the inserted entity its Id before the caller reads it for the Id
        // map.
        await context.SaveChangesAsync();

        return insertedDatabaseConnection.Entity;
    }

    /// <summary>
    /// Builds the old-to-new Id map for every imported connection. A null connection collection
    /// yields an empty map. Two imported connections with the same Id make Dictionary.Add throw.
    /// </summary>
    public static async Task<Dictionary<int, int>> ImportDbConnections(Domain.ImportExport.ImportExport import, AppDbContext context, CollisionOptions collisionOptions, string owner)
    {
        Ensure.That(import).IsNotNull();

        var databaseConnectionMap = new Dictionary<int, int>();

        if (import.DatabaseConnections != null)
        {
            foreach (var databaseConnection in import.DatabaseConnections)
            {
                var previousId = databaseConnection.Id;
                var newDatabaseConnection = await ImportDbConnection(context, databaseConnection, collisionOptions, owner);
                databaseConnectionMap.Add(previousId, newDatabaseConnection.Id);
            }
        }

        return databaseConnectionMap;
    }

    /// <summary>
    /// Works like ImportDbConnection but returns nothing. It must map the imported QueryId through
    /// queryMap, so queries have to be imported and mapped before this runs.
    /// </summary>
    public static async Task ImportFieldParameter(AppDbContext context, FieldParameter fieldParameter, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(fieldParameter).IsNotNull();

        var existingFieldParameter = context.FieldParameters
            .FirstOrDefault(f => f.UniqueId == fieldParameter.UniqueId);

        if (collisionOptions == CollisionOptions.Keep && existingFieldParameter is { Deleted: false })
            return;

        if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingFieldParameter is { Deleted: true })) && existingFieldParameter != null)
        {
            existingFieldParameter.ParameterName = fieldParameter.ParameterName;
            existingFieldParameter.Deleted = fieldParameter.Deleted;
            existingFieldParameter.FieldName = fieldParameter.FieldName;
            existingFieldParameter.UniqueId = fieldParameter.UniqueId;
            // An imported QueryId with no entry in queryMap aborts the import with an exception
            // before this record is saved.
            if(!queryMap.TryGetValue(fieldParameter.QueryId, out var queryId))
                throw new Exception();

            existingFieldParameter.QueryId = queryId;

            await context.SaveChangesAsync();

            return;
        }

        // The new row starts without a QueryId; it is set below from the map once the lookup
        // succeeds.
        var fieldParameterForSave = new FieldParameter
        {
            ParameterName = fieldParameter.ParameterName,
            Deleted = fieldParameter.Deleted,
            FieldName = fieldParameter.FieldName,
            UniqueId = existingFieldParameter is null ? fieldParameter.UniqueId : Guid.NewGuid()
        };

        // The same lookup as on the update path; a missing query mapping throws, so no orphaned
        // parameter is added.
        if (!queryMap.TryGetValue(fieldParameter.QueryId, out var queryId1))
            throw new Exception();

        fieldParameterForSave.QueryId = queryId1;

        context.FieldParameters.Add(fieldParameterForSave);

        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Imports each field parameter in sequence, saving after each one; a null collection does
    /// nothing. The first unmapped QueryId stops the loop, and parameters saved before it stay
    /// saved.
    /// </summary>
    public static async Task ImportFieldParameters(Domain.ImportExport.ImportExport import, AppDbContext context, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
    {
        Ensure.That(import).IsNotNull();

        if (import.FieldParameters != null) 
            foreach (var fieldParameter in import.FieldParameters) 
                await ImportFieldParameter(context, fieldParameter, collisionOptions, queryMap);
    }

    /// <summary>
    /// Same Keep, Overwrite and insert rules as for connections, applied to lists. The returned
    /// entity's Id is what a caller can use to build the listMap that ImportListValue needs.
    /// </summary>
    public static async Task<Common.Domain.Model.List> ImportList(AppDbContext context, List list, CollisionOptions collisionOptions, string owner)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(list).IsNotNull();

        var now = DateTime.Now.ToUniversalTime();

        var existingList = context.Lists
            .FirstOrDefault(l => l.UniqueId == list.UniqueId);

        if (collisionOptions == CollisionOptions.Keep && existingList is { Deleted: false })
            return existingList;

        if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingList is { Deleted: true })) && existingList != null)
        {
            existingList.Name = list.Name;
            existingList.Description = list.Description;
            existingList.Deleted = list.Deleted;
            existingList.Created = list.Created;
            existingList.Updated = now;
            // As with connections, the update path copies Owner and Created from the import, while
            // an insert uses the owner argument.
            existingList.Owner = list.Owner;
            existingList.UniqueId = list.UniqueId;

            await context.SaveChangesAsync();

            return existingList;
        }

        // Deleted is copied from the import, and Updated takes the imported Created time rather
        // than now.
        var exportListForSave = new List
        {
            Name = list.Name,
            Description = list.Description,
            Deleted = list.Deleted,
            Id = 0,
            Created = DateTime.Now.ToUniversalTime(),
            Updated = list.Created,
            Owner = owner,
            UniqueId = existingList is null ? list.UniqueId : Guid.NewGuid()
        };

        var insertedAction = context.Lists.Add(exportListForSave);

        await context.SaveChangesAsync();

        return insertedAction.Entity;
    }

    /// <summary>
    /// Imports one list value under the same collision rules. Its ListId is rewritten through
    /// listMap, so the owning lists must already be imported and mapped.
    /// </summary>
    public static async Task ImportListValue(AppDbContext context, ListValue listValue, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(listValue).IsNotNull();

        var existingListValue = context.ListValues
            .FirstOrDefault(l => l.UniqueId == listValue.UniqueId);

        if (collisionOptions == CollisionOptions.Keep && existingListValue is { Deleted: false })
            return;

        if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingListValue is { Deleted: true })) && existingListValue != null)
        {
            existingListValue.Name = listValue.Name;
            existingListValue.Deleted = listValue.Deleted;
            existingListValue.UniqueId = listValue.UniqueId;
            existingListValue.Value = listValue.Value;
            // An imported ListId with no entry in listMap throws before the update is saved.
            if (!listMap.TryGetValue(listValue.ListId, out var listId))
                throw new Exception();
            existingListValue.ListId = listId;

            await context.SaveChangesAsync();

            return;
        }

        // A new value receives a fresh Guid when a match exists but was neither kept nor
        // overwritten. Its ListId is filled in from the map below.
        var exportListValueForSave = new ListValue
        {
            Name = listValue.Name,
            Deleted = listValue.Deleted,
            UniqueId = existingListValue is null ? listValue.UniqueId : Guid.NewGuid(),
            Value = listValue.Value
        };

        // A missing list mapping throws here, so the value is never added without a valid parent
        // list.
        if (!listMap.TryGetValue(listValue.ListId, out var listId1))
            throw new Exception();
        exportListValueForSave.ListId = listId1;

        context.ListValues.Add(exportListValueForSave);

        await context.SaveChangesAsync();
    }
}
