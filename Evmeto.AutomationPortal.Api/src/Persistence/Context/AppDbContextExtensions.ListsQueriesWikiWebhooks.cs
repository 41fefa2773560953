/*
 * Writes imported portal records into the database through AppDbContext one row at a time,
 * matching each against stored rows by UniqueId rather than by Id. In most methods, Keep returns
 * any match unchanged, Overwrite updates the match in place with Updated set to the current UTC
 * time, and with no match a new row is built field by field, added and saved. The batch methods
 * return maps from each imported Id to the stored Id, and dependent imports read those maps, so
 * the order is: connections before queries, queries before outputs and parameters, lists before
 * list values, and webhooks before headers and triggers. Almost every record is saved by its own
 * SaveChangesAsync, so a failure partway leaves the earlier rows committed.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using EnsureThat;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Context
{
    public static partial class AppDbContextExtensions
    {
        #region List Imports

        /// <summary>
        /// Returns a map from each imported list Id to the Id of the stored list it ends up as,
        /// whether that list was kept, overwritten or inserted. A null Lists collection gives an
        /// empty map, and a null import fails the Ensure check. Two imported lists that share an Id
        /// make Dictionary.Add throw ArgumentException, after the first of them has already been
        /// saved.
        /// </summary>
        public static async Task<Dictionary<int, int>> ImportLists(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner)
        {
            Ensure.That(import, nameof(import)).IsNotNull();

            var listMap = new Dictionary<int, int>();

            foreach(var l in import.Lists ?? [])
            {
                // The Id is read before the import call because the returned entity is the stored
                // row and carries the database's Id. For example, imported list 5 that matches
                // existing row 12 under Keep adds the entry 5→12.
                var oldId = l.Id;
                var list = await context.ImportList(l, collisionOptions, owner);
                listMap.Add(oldId, list.Id);
            }

            return listMap;
        }

        /// <summary>
        /// Needs the listMap built by ImportLists to translate each value's ListId, so lists must
        /// be imported first. The import is not Ensure-checked here, so a null import throws
        /// NullReferenceException when ListValues is read. Each value is saved separately.
        /// </summary>
        public static async Task ImportListValues(this AppDbContext context, ListImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
        {
            foreach(var v in import.ListValues ?? [])
            {
                await context.ImportListValue(v, collisionOptions, listMap);
            }
        }
             
        /// <summary>
        /// Finds a collision by UniqueId and returns the stored list for the caller to map. On both
        /// the update path and the insert path, Owner is copied from the imported list.
        /// </summary>
        public static async Task<List> ImportList(this AppDbContext context, List list, CollisionOptions collisionOptions, string owner)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(list, nameof(list)).IsNotNull();

            // The time is read once, so a newly inserted list gets identical Created and Updated
            // values.
            var ctx = DateTime.Now.ToUniversalTime();

            // Only UniqueId decides whether a list collides. The imported Id is never compared
            // with stored Ids.
            var existingList = await context.Lists.FirstOrDefaultAsync(l => l.UniqueId == list.UniqueId);

            // Under Keep, a match is returned as it stands whether it is soft-deleted or not, and
            // nothing is saved.
            if (collisionOptions == CollisionOptions.Keep && existingList != null)
            {
                return existingList;
            }

            // With a match, this branch is reached only under Overwrite, because Keep with a match
            // has already returned. Created comes from the import and Updated is the current time.
            // FolderId is copied as imported and is not translated through any map.
            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingList != null)) && existingList != null)
            {
                existingList.Name = list.Name;
                existingList.Description = list.Description;
                existingList.FolderId = list.FolderId;
                existingList.Deleted = list.Deleted;
                existingList.Owner = list.Owner;

                existingList.UniqueId = list.UniqueId;
                existingList.Created = list.Created;
                existingList.Updated = ctx;

                await context.SaveChangesAsync();
                return existingList;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newList = new List
            {
                Name = list.Name,
                Description = list.Description,
                FolderId = list.FolderId,
                Deleted = list.Deleted,
                Owner = list.Owner,
                Created = ctx,
                Updated = ctx,
                // if we are here, then we need to generate a new unique ID
                UniqueId = existingList == null ? list.UniqueId : Guid.NewGuid(),
            };

            // The new list gets the imported UniqueId when no match exists. It gets a fresh GUID
            // only when a match exists and the option is neither Keep nor Overwrite.
            context.Lists.Add(newList);

            await context.SaveChangesAsync();
            // The returned object is the tracked entity, which holds its store Id after the save,
            // and ImportLists maps the imported Id to that value.
            return newList;
        }

        /// <summary>
        /// Applies the same collision rules as ImportList and returns the kept, updated or inserted
        /// value. The parent link is rewritten through listMap only when ListId is set and is found
        /// in the map.
        /// </summary>
        public static async Task<ListValue> ImportListValue(this AppDbContext context, ListValue listValue, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(listValue, nameof(listValue)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingListValue = await context.ListValues.FirstOrDefaultAsync(l => l.UniqueId == listValue.UniqueId);

            // Under Keep, any match is returned unchanged, including one that is soft-deleted.
            if (collisionOptions == CollisionOptions.Keep && existingListValue != null)
            {
                return existingListValue;
            }

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingListValue != null)) && existingListValue != null)
            {
                existingListValue.Name = listValue.Name;
                existingListValue.Description = listValue.Description;
                existingListValue.Value = listValue.Value;
                existingListValue.IsDefault = listValue.IsDefault;
                existingListValue.Deleted = listValue.Deleted;

                // A null ListId, or one missing from listMap, leaves the existing value on its
                // current list without an error. For example, imported ListId 7 with listMap
                // {7→42} moves the value to list 42. The cast runs only after the null check.
                if (listValue.ListId != null && listMap.TryGetValue((int)listValue.ListId, out var listValueListId))
                    existingListValue.ListId = listValueListId;

                existingListValue.UniqueId = listValue.UniqueId;
                // Overwriting takes Created from the import and sets Updated to the current time.
                existingListValue.Created = listValue.Created;
                existingListValue.Updated = ctx;

                await context.SaveChangesAsync();
                return existingListValue;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newListValue = new ListValue
            {
                Name = listValue.Name,
                Description = listValue.Description,
                Value = listValue.Value,
                IsDefault = listValue.IsDefault,
                Deleted = listValue.Deleted,
                Created = ctx,
                Updated = ctx,
                // if we are here, then we need to generate a new unique ID
                UniqueId = existingListValue == null ? listValue.UniqueId : Guid.NewGuid(),
            };

            // When ListId is null or unmapped, this method does not assign the new value's ListId
            // and raises no error.
            if (listValue.ListId != null && listMap.TryGetValue((int)listValue.ListId, out var listId))
                newListValue.ListId = listId;

            // A new value's UniqueId is the imported one unless a match exists under an option
            // other than Keep or Overwrite, in which case a fresh GUID is used.
            context.ListValues.Add(newListValue);

            await context.SaveChangesAsync();
            return newListValue;
        }
        #endregion

        #region Query Imports
        /// <summary>
        /// Builds the connection map that ImportQueries needs, from each imported connection Id to
        /// its stored Id. A null DatabaseConnections collection gives an empty map. A repeated
        /// imported Id throws from Dictionary.Add after the earlier connections have been saved.
        /// </summary>
        public static async Task<Dictionary<int, int>> ImportDatabaseConnections(this AppDbContext context, QueryImportExport import, CollisionOptions collisionOptions)
        {
            Ensure.That(import, nameof(import)).IsNotNull();

            var connectionMap = new Dictionary<int, int>();

            foreach(var dbConn in import.DatabaseConnections ?? [])
            {
                var oldId = dbConn.Id;
                // The returned connection is either the kept match, the overwritten match or the
                // new row. In each case its Id is the stored one.
                var databaseConnection = await context.ImportDatabaseConnection(dbConn, collisionOptions);
                connectionMap.Add(oldId, databaseConnection.Id);
            }        

            return connectionMap;
        }

        /// <summary>
        /// Takes connectionMap from ImportDatabaseConnections and returns the query map that
        /// ImportQueryOutputs, ImportQueryParameters and the field importer read. The import is not
        /// Ensure-checked, so a null import throws NullReferenceException on import.Queries.
        /// </summary>
        public static async Task<Dictionary<int, int>> ImportQueries(this AppDbContext context, QueryImportExport import, CollisionOptions collisionOptions, string owner, Dictionary<int, int> connectionMap)
        {
            var queryMap = new Dictionary<int, int>();

            foreach(var q in import.Queries ?? [])
            {
                var oldId = q.Id;
                var query = await context.ImportQuery(q, collisionOptions, owner, connectionMap);
                // Duplicate imported query Ids throw here, after the earlier queries have been
                // saved.
                queryMap.Add(oldId, query.Id);
            } 

            return queryMap;
        }
        /// <summary>
        /// Translates each output's QueryId through queryMap, so queries must be imported first. An
        /// output whose query is missing from the map is still imported, without that link being
        /// set.
        /// </summary>
        public static async Task ImportQueryOutputs(this AppDbContext context, QueryImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
        {
            foreach(var qo in import.QueryOutputs ?? [])
            {
                await context.ImportQueryOutput(qo, collisionOptions, queryMap);
            }
        }

        /// <summary>
        /// Applies the same queryMap rule as ImportQueryOutputs, for query parameters. Each
        /// parameter is saved on its own.
        /// </summary>
        public static async Task ImportQueryParameters(this AppDbContext context, QueryImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
        {
            foreach(var qp in import.QueryParameters ?? [])
            {
                await context.ImportQueryParameter(qp, collisionOptions, queryMap);
            }
        }
        /// <summary>
        /// Unlike the list importers, this takes no owner. A new row always keeps the imported
        /// UniqueId and the imported Created time; only Updated is set to the current time.
        /// </summary>
        public static async Task<DatabaseConnection> ImportDatabaseConnection(this AppDbContext context, DatabaseConnection databaseConnection, CollisionOptions collisionOptions)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(databaseConnection, nameof(databaseConnection)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingDatabaseConnection = await context.DatabaseConnections.FirstOrDefaultAsync(d => d.UniqueId == databaseConnection.UniqueId);

            // Under Keep, any match is returned unchanged, soft-deleted or not.
            if (collisionOptions == CollisionOptions.Keep && existingDatabaseConnection != null)
            {
                return existingDatabaseConnection;
            }

            // Overwriting copies the host, port, database type, name, authentication type,
            // UserName and Password exactly as imported, along with DisableEncryption.
            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingDatabaseConnection != null)) && existingDatabaseConnection != null)
            {
                existingDatabaseConnection.Name = databaseConnection.Name;
                existingDatabaseConnection.HostName = databaseConnection.HostName;
                existingDatabaseConnection.Port = databaseConnection.Port;
                existingDatabaseConnection.DatabaseType = databaseConnection.DatabaseType;
                existingDatabaseConnection.DatabaseName = databaseConnection.DatabaseName;
                existingDatabaseConnection.AuthenticationType = databaseConnection.AuthenticationType;
                existingDatabaseConnection.UserName = databaseConnection.UserName;
                existingDatabaseConnection.Password = databaseConnection.Password;
                existingDatabaseConnection.Deleted = databaseConnection.Deleted;
                existingDatabaseConnection.UniqueId = databaseConnection.UniqueId;
                // Created is taken from the import and Updated is the current time.
                existingDatabaseConnection.Created = databaseConnection.Created;
                existingDatabaseConnection.Updated = ctx;
                existingDatabaseConnection.DisableEncryption = databaseConnection.DisableEncryption;

                await context.SaveChangesAsync();
                return existingDatabaseConnection;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newDatabaseConnection = new DatabaseConnection
            {
                Name = databaseConnection.Name,
                HostName = databaseConnection.HostName,
                Port = databaseConnection.Port,
                DatabaseType = databaseConnection.DatabaseType,
                DatabaseName = databaseConnection.DatabaseName,
                AuthenticationType = databaseConnection.AuthenticationType,
                UserName = databaseConnection.UserName,
                Password = databaseConnection.Password,
                Deleted = databaseConnection.Deleted,
                UniqueId = databaseConnection.UniqueId,
                Created = databaseConnection.Created,
                Updated = ctx,
                DisableEncryption = databaseConnection.DisableEncryption,
            };

            // After the save, the new row's store Id is what ImportDatabaseConnections maps the
            // imported Id to.
            context.DatabaseConnections.Add(newDatabaseConnection);

            await context.SaveChangesAsync();
            return newDatabaseConnection;
        }
        /// <summary>
        /// Links the query to its connection through connectionMap. A null or unmapped
        /// DatabaseConnectionId keeps the current connection when a query is overwritten, and
        /// leaves it unassigned here when a query is inserted. New rows keep the imported UniqueId
        /// and Created time.
        /// </summary>
        public static async Task<Query> ImportQuery(this AppDbContext context, Query query, CollisionOptions collisionOptions, string owner, Dictionary<int, int> connectionMap)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(query, nameof(query)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingQuery = await context.Queries.FirstOrDefaultAsync(q => q.UniqueId == query.UniqueId);

            // Under Keep, any match is returned unchanged, and its connection is not remapped.
            if (collisionOptions == CollisionOptions.Keep && existingQuery != null)
            {
                return existingQuery;
            }

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingQuery != null)) && existingQuery != null)
            {
                existingQuery.Name = query.Name;
                existingQuery.Description = query.Description;
                existingQuery.BackingDatabase = query.BackingDatabase;
                existingQuery.Deleted = query.Deleted;
                existingQuery.EntityType = query.EntityType;

                // For example, imported DatabaseConnectionId 3 with connectionMap {3→17} stores
                // 17. The cast is reached only after the null check.
                if (query.DatabaseConnectionId != null && connectionMap.TryGetValue((int)query.DatabaseConnectionId, out var existingQueryConnectionId))
                    existingQuery.DatabaseConnectionId = existingQueryConnectionId;

                existingQuery.UniqueId = query.UniqueId;
                existingQuery.Created = query.Created;
                existingQuery.Updated = ctx;
                // DateCreated and LastModified are copied from the import, separately from Created
                // and Updated.
                existingQuery.DateCreated = query.DateCreated;
                existingQuery.LastModified = query.LastModified;
                existingQuery.StoredProcedure = query.StoredProcedure;
                existingQuery.Query = query.Query;

                await context.SaveChangesAsync();
                return existingQuery;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newQuery = new Query
            {
                Name = query.Name,
                Description = query.Description,
                BackingDatabase = query.BackingDatabase,
                Deleted = query.Deleted,
                EntityType = query.EntityType,
                UniqueId = query.UniqueId,
                Created = query.Created,
                Updated = ctx,
                DateCreated = query.DateCreated,
                LastModified = query.LastModified,
                StoredProcedure = query.StoredProcedure,
                Query = query.Query,
            };

            // Uses the same translation as the overwrite path. An unmapped connection gives no
            // error.
            if (query.DatabaseConnectionId != null && connectionMap.TryGetValue((int)query.DatabaseConnectionId, out var connectionId))
                newQuery.DatabaseConnectionId = connectionId;

            // The new query is saved immediately, so its Id is available to ImportQueries for the
            // query map.
            context.Queries.Add(newQuery);

            await context.SaveChangesAsync();
            return newQuery;
        }

        /// <summary>
        /// QueryId is a plain int here, so the queryMap lookup is not preceded by a null check.
        /// ListId is copied exactly as imported and is not passed through any list map.
        /// </summary>
        public static async Task<QueryOutput> ImportQueryOutput(this AppDbContext context, QueryOutput queryOutput, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(queryOutput, nameof(queryOutput)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingQueryOutput = await context.QueryOutputs.FirstOrDefaultAsync(q => q.UniqueId == queryOutput.UniqueId);

            // Under Keep, any match is returned, and its QueryId is left as stored.
            if (collisionOptions == CollisionOptions.Keep && existingQueryOutput != null)
            {
                return existingQueryOutput;
            }

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingQueryOutput != null)) && existingQueryOutput != null)
            {
                existingQueryOutput.Name = queryOutput.Name;
                existingQueryOutput.Deleted = queryOutput.Deleted;
                existingQueryOutput.DataType = queryOutput.DataType;

                // If the imported QueryId is missing from queryMap, the existing output stays on
                // its current query.
                if (queryMap.TryGetValue(queryOutput.QueryId, out var existingQueryOutputQueryId))
                    existingQueryOutput.QueryId = existingQueryOutputQueryId;

                existingQueryOutput.UniqueId = queryOutput.UniqueId;
                existingQueryOutput.Created = queryOutput.Created;
                existingQueryOutput.Updated = ctx;
                existingQueryOutput.FriendlyName = queryOutput.FriendlyName;
                existingQueryOutput.DefaultValue = queryOutput.DefaultValue;
                existingQueryOutput.DisplayAsRow = queryOutput.DisplayAsRow;
                // The list reference is carried over raw, so it points at whatever list has that
                // Id in this database.
                existingQueryOutput.ListId = queryOutput.ListId;

                await context.SaveChangesAsync();
                return existingQueryOutput;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newQueryOutput = new QueryOutput
            {
                Name = queryOutput.Name,
                Deleted = queryOutput.Deleted,
                DataType = queryOutput.DataType,
                UniqueId = queryOutput.UniqueId,
                Created = queryOutput.Created,
                Updated = ctx,
                FriendlyName = queryOutput.FriendlyName,
                DefaultValue = queryOutput.DefaultValue,
                DisplayAsRow = queryOutput.DisplayAsRow,
                ListId = queryOutput.ListId,
            };

            // If the lookup fails, this method does not set the new output's QueryId.
            if (queryMap.TryGetValue(queryOutput.QueryId, out var queryOutputQueryId))
                newQueryOutput.QueryId = queryOutputQueryId;

            context.QueryOutputs.Add(newQueryOutput);

            await context.SaveChangesAsync();
            return newQueryOutput;
        }

        /// <summary>
        /// Follows the same rules as ImportQueryOutput. QueryId goes through queryMap, while
        /// ListId, OrderIndex and LimitListToValues are copied as imported. New rows keep the
        /// imported UniqueId and Created time.
        /// </summary>
        public static async Task<QueryParameter> ImportQueryParameter(this AppDbContext context, QueryParameter queryParameter, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(queryParameter, nameof(queryParameter)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingQueryParameter = await context.QueryParameters.FirstOrDefaultAsync(q => q.UniqueId == queryParameter.UniqueId);

            // Under Keep, any match is returned unchanged.
            if (collisionOptions == CollisionOptions.Keep && existingQueryParameter != null)
            {
                return existingQueryParameter;
            }

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingQueryParameter != null)) && existingQueryParameter != null)
            {
                existingQueryParameter.Name = queryParameter.Name;
                existingQueryParameter.Masked = queryParameter.Masked;
                existingQueryParameter.DataType = queryParameter.DataType;
                existingQueryParameter.Required = queryParameter.Required;

                // An unmapped QueryId leaves the existing parameter on its current query. For
                // example, imported QueryId 8 with queryMap {8→25} becomes 25.
                if (queryMap.TryGetValue(queryParameter.QueryId, out var existingQueryParameterQueryId))
                    existingQueryParameter.QueryId = existingQueryParameterQueryId;

                existingQueryParameter.RegEx = queryParameter.RegEx;
                existingQueryParameter.ReadOnly = queryParameter.ReadOnly;
                existingQueryParameter.UniqueId = queryParameter.UniqueId;
                existingQueryParameter.Created = queryParameter.Created;
                existingQueryParameter.Updated = ctx;
                existingQueryParameter.FriendlyName = queryParameter.FriendlyName;
                existingQueryParameter.HelpText = queryParameter.HelpText;
                existingQueryParameter.DefaultValue = queryParameter.DefaultValue;
                existingQueryParameter.ListId = queryParameter.ListId;
                existingQueryParameter.OrderIndex = queryParameter.OrderIndex;
                existingQueryParameter.LimitListToValues = queryParameter.LimitListToValues;

                await context.SaveChangesAsync();
                return existingQueryParameter;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newQueryParameter = new QueryParameter
            {
                Name = queryParameter.Name,
                Masked = queryParameter.Masked,
                DataType = queryParameter.DataType,
                Required = queryParameter.Required,
                RegEx = queryParameter.RegEx,
                ReadOnly = queryParameter.ReadOnly,
                UniqueId = queryParameter.UniqueId,
                Created = queryParameter.Created,
                Updated = ctx,
                FriendlyName = queryParameter.FriendlyName,
                HelpText = queryParameter.HelpText,
                DefaultValue = queryParameter.DefaultValue,
                ListId = queryParameter.ListId,
                OrderIndex = queryParameter.OrderIndex,
                LimitListToValues = queryParameter.LimitListToValues,
            };

            // If the lookup fails, this method leaves the new parameter's QueryId unassigned.
            if (queryMap.TryGetValue(queryParameter.QueryId, out var queryParameterQueryId))
                newQueryParameter.QueryId = queryParameterQueryId;

            context.QueryParameters.Add(newQueryParameter);

            await context.SaveChangesAsync();
            return newQueryParameter;
        }

        #endregion

        #region Services

        /// <summary>
        /// Imports one offering's fields in list order, saving each separately. A null fields list
        /// throws NullReferenceException from the foreach. parentUniqueId and both maps are passed
        /// through unchanged.
        /// </summary>
        public static async Task ImportFields(this AppDbContext context, Offering offering, List<Field> fields, Guid? parentUniqueId, CollisionOptions collisionOptions, Dictionary<int, int> listMap, Dictionary<int, int> queryMap)
        {
            foreach (var field in fields)
            {
                await context.ImportField(field, offering, parentUniqueId, collisionOptions, listMap, queryMap);
            }
        }

        /// <summary>
        /// Unlike the other importers, Keep returns only for a match that is not soft-deleted, and
        /// a match is reused only when parentUniqueId is null or equals the target offering's
        /// UniqueId. Otherwise the field is inserted as a new row. ListId and QueryId go through
        /// listMap and queryMap.
        /// </summary>
        private static async Task ImportField(this AppDbContext context, Field field, Offering offering, Guid? parentUniqueId, CollisionOptions collisionOptions, Dictionary<int, int> listMap, Dictionary<int, int> queryMap)
        {
            Ensure.That(context).IsNotNull();
            Ensure.That(field).IsNotNull();

            // This writes the target offering's Id onto the caller's field object. Both the
            // overwrite path and the insert path then copy OfferingId from it.
            field.OfferingId = offering.Id;

            var ctx = DateTime.Now.ToUniversalTime();

            // This lookup is synchronous, while most lookups in this class use
            // FirstOrDefaultAsync.
            var existingField = context.Fields.FirstOrDefault(f => f.UniqueId == field.UniqueId);

            // only reuse an existing field when importing into the offering it came from
            if (parentUniqueId == null || offering.UniqueId == parentUniqueId)
            {
                // A soft-deleted match under Keep does not return here. It falls into the next
                // branch and is revived with the imported values.
                if (collisionOptions == CollisionOptions.Keep && existingField != null && !existingField.Deleted)
                {
                    return;
                }

                // Runs for Overwrite with any match, or Keep with a deleted match. Created comes
                // from the import and Updated is the current time.
                if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingField != null && existingField.Deleted)) && existingField != null)
                {
                    existingField.Name = field.Name;
                    existingField.ConfirmPassword = field.ConfirmPassword;
                    existingField.DefaultValue = field.DefaultValue;
                    existingField.Deleted = field.Deleted;
                    existingField.HelpText = field.HelpText;
                    existingField.IsQueryInput = field.IsQueryInput;
                    existingField.Masked = field.Masked;
                    existingField.OfferingId = field.OfferingId;
                    existingField.Order = field.Order;
                    existingField.RegEx = field.RegEx;
                    existingField.RegExFlags = field.RegExFlags;
                    existingField.ReadOnly = field.ReadOnly;
                    existingField.Required = field.Required;
                    existingField.Type = field.Type;
                    existingField.Value = field.Value;

                    existingField.UniqueId = field.UniqueId;
                    existingField.Created = field.Created;
                    existingField.Updated = ctx;

                    // An unmapped or null ListId or QueryId keeps the field's current link. For
                    // example, QueryId 8 with queryMap {8→25} becomes 25.
                    if (field.ListId != null && listMap.TryGetValue(field.ListId.Value, out var existingListId))
                        existingField.ListId = existingListId;

                    if (field.QueryId != null && queryMap.TryGetValue(field.QueryId.Value, out var existingQueryId))
                        existingField.QueryId = existingQueryId;

                    await context.SaveChangesAsync();
                    return;
                }
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newField = new Field
            {
                Name = field.Name,
                ConfirmPassword = field.ConfirmPassword,
                DefaultValue = field.DefaultValue,
                Deleted = field.Deleted,
                HelpText = field.HelpText,
                IsQueryInput = field.IsQueryInput,
                Masked = field.Masked,
                OfferingId = field.OfferingId,
                Order = field.Order,
                RegEx = field.RegEx,
                RegExFlags = field.RegExFlags,
                ReadOnly = field.ReadOnly,
                Required = field.Required,
                Type = field.Type,
                Value = field.Value,
                Created = ctx,
                Updated = ctx,
                // if we are here, then we need to generate a new unique ID
                UniqueId = existingField == null ? field.UniqueId : Guid.NewGuid(),
            };

            // Reached when no match exists, or when parentUniqueId names a different offering. In
            // the second case a match exists, so the new field gets a fresh GUID. For example,
            // parentUniqueId A, target offering B and a stored field with the same UniqueId
            // produce a second field under B with a new UniqueId.
            if (field.ListId != null && listMap.TryGetValue(field.ListId.Value, out var listId))
                newField.ListId = listId;

            if (field.QueryId != null && queryMap.TryGetValue(field.QueryId.Value, out var queryId))
                newField.QueryId = queryId;

            // Each field is saved as soon as it is added.
            context.Fields.Add(newField);

            await context.SaveChangesAsync();
        }
        #endregion

        #region Wiki
        /// <summary>
        /// Imports wiki items in four passes by type: folders, lists, list items, then articles, so
        /// containers are handled before the items placed in them. Items of any other type, such as
        /// UserFolder, are not picked up by any pass. A null WikiItems collection makes Where throw
        /// ArgumentNullException.
        /// </summary>
        public static async Task ImportWikiItems(this AppDbContext context, AppConfiguration appConfiguration, ImportExport importExport, CollisionOptions collisionOptions, string owner, Guid? parentUniqueId = default)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(appConfiguration, nameof(appConfiguration)).IsNotNull();
            Ensure.That(importExport, nameof(importExport)).IsNotNull();

            // do a first pass for the folders to make sure that parent folders are action first
            foreach(var importItem in importExport.WikiItems.Where(w => w.WikiItemType == WikiItemType.Folder))
            {
                // lookup the user folder. We need the parent folder unique ID if we are restoring the user
                // backup to the same environment
                var userFolderUniqueId = context.WikiItems.FirstOrDefault(us => us.Owner == owner && us.WikiItemType == WikiItemType.UserFolder)?.UniqueId;

                // Picks the parent to pass on. This is parentUniqueId when given. Otherwise, an
                // item whose imported parent is the root wiki (RootWikiUniqueId) gets the owner's
                // UserFolder UniqueId, which is null if the owner has none; any other item gets
                // its imported parent's UniqueId. ParentFolder is read only when parentUniqueId is
                // null, and a null ParentFolder then throws.
                await context.ImportWikiItemIfNotExists(importItem, collisionOptions, owner, parentUniqueId != null ? parentUniqueId : importItem.ParentFolder.UniqueId == appConfiguration.Wiki.RootWikiUniqueId ? userFolderUniqueId : importItem.ParentFolder.UniqueId);
            }

            // then do a pass for the lists
            foreach(var importItem in importExport.WikiItems.Where(w => w.WikiItemType == WikiItemType.WikiList))
            {
                // lookup the user folder. We need the parent folder unique ID if we are restoring the user
                // backup to the same environment
                var userFolderUniqueId = context.WikiItems.FirstOrDefault(us => us.Owner == owner && us.WikiItemType == WikiItemType.UserFolder)?.UniqueId;

                // Lists use the same parent choice as folders. The owner's user folder is queried
                // again for every item in each of these passes.
                await context.ImportWikiItemIfNotExists(importItem, collisionOptions, owner, parentUniqueId != null ? parentUniqueId : importItem.ParentFolder.UniqueId == appConfiguration.Wiki.RootWikiUniqueId ? userFolderUniqueId : importItem.ParentFolder.UniqueId);
            }

            // do a second pass for the list items
            foreach(var importItem in importExport.WikiItems.Where(w => w.WikiItemType == WikiItemType.WikiListItem))
            {
                // The parent is looked up among stored wiki items by the imported parent's
                // UniqueId. parentUniqueId and the root-to-user-folder remapping are not applied
                // to list items.
                var parentList = await context.WikiItems.FirstOrDefaultAsync(w => w.UniqueId == importItem.ParentFolder.UniqueId);
                
                // A stored parent that is not a WikiList causes the item to be skipped. A parent
                // that is not found does not cause a skip.
                if (parentList != null && parentList.WikiItemType != WikiItemType.WikiList)
                    continue;  //parent is not a list - not a valid file so skip it!

                // When parentList was found, its UniqueId equals importItem.ParentFolder.UniqueId,
                // because that is the value it was looked up by. Both sides of the ?? therefore
                // pass the same parent.
                await context.ImportWikiItemIfNotExists(importItem, collisionOptions, owner, parentList?.UniqueId ?? importItem.ParentFolder.UniqueId);
            }



            // now do a final pass for the articles
            foreach(var importItem in importExport.WikiItems.Where(w => w.WikiItemType == WikiItemType.Article))
            {
                // lookup the user folder. We need the parent folder unique ID if we are restoring the user
                // backup to the same environment
                var userFolderUniqueId = context.WikiItems.FirstOrDefault(us => us.Owner == owner && us.WikiItemType == WikiItemType.UserFolder)?.UniqueId;

                // Articles come last, after every folder, list and list item, and use the same
                // parent choice as folders.
                await context.ImportWikiItemIfNotExists(importItem, collisionOptions, owner, parentUniqueId != null ? parentUniqueId : importItem.ParentFolder.UniqueId == appConfiguration.Wiki.RootWikiUniqueId ? userFolderUniqueId : importItem.ParentFolder.UniqueId);
            }       

            // save off extra properties that are queued from before. We will be more efficient with our query calls by doing this all
            // at once here.
            await context.SaveChangesAsync(); 
        }

        /// <summary>
        /// Writes one wiki item under parentFolder, whose Id becomes ParentFolderId on both write
        /// paths, so a null parentFolder throws NullReferenceException once either path is reached.
        /// Owner is copied from the imported item. Under Keep, any match is returned unchanged.
        /// </summary>
        private static async Task<WikiItem> DoImportWikiItem(AppDbContext context, WikiItem parentFolder, WikiItem wikiItem, CollisionOptions collisionOptions, string owner, Guid? parentUniqueId = default)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(wikiItem, nameof(wikiItem)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingWikiItem = await context.WikiItems.FirstOrDefaultAsync(w => w.UniqueId == wikiItem.UniqueId);

            if (collisionOptions == CollisionOptions.Keep && existingWikiItem != null)
            {
                return existingWikiItem;
            }

            // Overwrite moves the match under parentFolder and copies content, archive and publish
            // flags, icons and banner. Created comes from the import and Updated is the current
            // time.
            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingWikiItem != null)) && existingWikiItem != null)
            {
                existingWikiItem.WikiItemType = wikiItem.WikiItemType;
                existingWikiItem.Owner = wikiItem.Owner;
                existingWikiItem.Name = wikiItem.Name;
                existingWikiItem.Description = wikiItem.Description;
                existingWikiItem.IsArchived = wikiItem.IsArchived;
                existingWikiItem.ArchiveDate = wikiItem.ArchiveDate;
                existingWikiItem.Content = wikiItem.Content;
                existingWikiItem.ParentFolderId = parentFolder.Id;
                existingWikiItem.IsPublished = wikiItem.IsPublished;
                existingWikiItem.ArticleType = wikiItem.ArticleType;
                existingWikiItem.SortOrder = wikiItem.SortOrder;
                existingWikiItem.IsStatic = wikiItem.IsStatic;
                existingWikiItem.LargeIcon = wikiItem.LargeIcon;
                existingWikiItem.SmallIcon = wikiItem.SmallIcon;
                existingWikiItem.Banner = wikiItem.Banner;
                existingWikiItem.Deleted = wikiItem.Deleted;

                existingWikiItem.UniqueId = wikiItem.UniqueId;
                existingWikiItem.Created = wikiItem.Created;
                existingWikiItem.Updated = ctx;

                await context.SaveChangesAsync();
                return existingWikiItem;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newWikiItem = new WikiItem
            {
                WikiItemType = wikiItem.WikiItemType,
                Owner = wikiItem.Owner,
                Name = wikiItem.Name,
                Description = wikiItem.Description,
                IsArchived = wikiItem.IsArchived,
                ArchiveDate = wikiItem.ArchiveDate,
                Content = wikiItem.Content,
                ParentFolderId = parentFolder.Id,
                IsPublished = wikiItem.IsPublished,
                ArticleType = wikiItem.ArticleType,
                SortOrder = wikiItem.SortOrder,
                IsStatic = wikiItem.IsStatic,
                LargeIcon = wikiItem.LargeIcon,
                SmallIcon = wikiItem.SmallIcon,
                Banner = wikiItem.Banner,
                Deleted = wikiItem.Deleted,
                Created = ctx,
                Updated = ctx,
                // if we are here, then we need to generate a new unique ID
                UniqueId = existingWikiItem == null ? wikiItem.UniqueId : Guid.NewGuid(),
            };

            // A new item gets the current time for both Created and Updated. It keeps the imported
            // UniqueId unless a match exists under an option other than Keep or Overwrite.
            context.WikiItems.Add(newWikiItem);

            // save this change so we give the database a chance to give us an ID for the folder. We will use it for our children
            // Note, wrap in a try in case we did an existing item select incorrectly. If we try to save a duplicate
            // unique ID then we know our existing wiki lookup was wrong.
            try
            {
                await context.SaveChangesAsync();
                return newWikiItem;
            }
            catch
            {
                // Detaching removes the failed Added entry from the change tracker, so later
                // SaveChangesAsync calls on the same context do not retry the insert. The
                // exception is then rethrown to the caller unchanged.
                context.Entry(newWikiItem).State = EntityState.Detached;
                throw;
            }
        }
        #endregion

        #region Webhooks
        /// <summary>
        /// Imports the webhooks first, building the map from imported webhook Id to stored Id, then
        /// imports the headers with that map so each header can be linked to its webhook.
        /// </summary>
        public static async Task ImportWebhooks(this AppDbContext context, WebhookIntegrationImportExport import, CollisionOptions collisionOptions, string owner)
        {
            var webhookMap = await context.DoImportWebhooks(import, collisionOptions, owner);; 

            await context.ImportWebhookHeaders(import, collisionOptions, webhookMap); 
        }


        /// <summary>
        /// A null WebhookIntegrations collection gives an empty map. A repeated imported Id throws
        /// from Dictionary.Add after the earlier webhooks have been saved.
        /// </summary>
        private static async Task<Dictionary<int, int>> DoImportWebhooks(this AppDbContext context, WebhookIntegrationImportExport import, CollisionOptions collisionOptions, string owner)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(import, nameof(import)).IsNotNull();

            var webhookMap = new Dictionary<int, int>();

            foreach(var webhook in import.WebhookIntegrations ?? [])
            {
                // Read before importing, because the returned webhook carries the stored Id.
                var webhookId = webhook.Id;
                var importWebhook = await context.ImportWebhook(webhook, collisionOptions, owner);
                webhookMap.Add(webhookId, importWebhook.Id);
            }

            return webhookMap;
        }

        /// <summary>
        /// Keep returns any match unchanged. Overwrite copies every setting from the import,
        /// including PasswordEncryptionKey, retry limits and output parameter names. A new webhook
        /// keeps the imported UniqueId and Created time, and Updated is set to the current time.
        /// </summary>
        private static async Task<WebhookIntegration> ImportWebhook(this AppDbContext context, WebhookIntegration webhook, CollisionOptions collisionOptions, string owner)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(webhook, nameof(webhook)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingWebhook = await context.WebhookIntegrations.FirstOrDefaultAsync(w => w.UniqueId == webhook.UniqueId);

            if (collisionOptions == CollisionOptions.Keep && existingWebhook != null)
            {
                return existingWebhook;
            }

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingWebhook != null)) && existingWebhook != null)
            {
                // DateCreated and LastModified are taken from the import, separately from Created
                // and Updated.
                existingWebhook.DateCreated = webhook.DateCreated;
                existingWebhook.Name = webhook.Name;
                existingWebhook.Url = webhook.Url;
                existingWebhook.noSSLCheck = webhook.noSSLCheck;
                existingWebhook.UseDefaultJsonBody = webhook.UseDefaultJsonBody;
                existingWebhook.UseJsonWrapper = webhook.UseJsonWrapper;
                existingWebhook.JsonBody = webhook.JsonBody;
                existingWebhook.AllowedTriggerStartAttempts = webhook.AllowedTriggerStartAttempts;
                existingWebhook.TimeoutSec = webhook.TimeoutSec;
                existingWebhook.OutputUri = webhook.OutputUri;
                existingWebhook.OutputJsonParameter = webhook.OutputJsonParameter;
                existingWebhook.OutputSummaryParameter = webhook.OutputSummaryParameter;
                existingWebhook.OutputDetailsParameter = webhook.OutputDetailsParameter;
                existingWebhook.OutputDetailsIsJson = webhook.OutputDetailsIsJson;
                existingWebhook.OutputDescriptionParameter = webhook.OutputDescriptionParameter;
                existingWebhook.OutputUrlParameter = webhook.OutputUrlParameter;
                existingWebhook.OutputUrlText = webhook.OutputUrlText;
                existingWebhook.OutputStatusCodeParameter = webhook.OutputStatusCodeParameter;
                existingWebhook.DisableAutomaticExecution = webhook.DisableAutomaticExecution;
                existingWebhook.LastModified = webhook.LastModified;
                existingWebhook.PasswordEncryptionKey = webhook.PasswordEncryptionKey;
                existingWebhook.MaxRetries = webhook.MaxRetries;
                // RootIntegrationTriggerId is copied as imported and is not translated through any
                // map.
                existingWebhook.RootIntegrationTriggerId = webhook.RootIntegrationTriggerId;
                existingWebhook.Deleted = webhook.Deleted;

                existingWebhook.UniqueId = webhook.UniqueId;
                existingWebhook.Created = webhook.Created;
                existingWebhook.Updated = ctx;

                await context.SaveChangesAsync();
                return existingWebhook;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newWebhook = new WebhookIntegration
            {
                DateCreated = webhook.DateCreated,
                Name = webhook.Name,
                Url = webhook.Url,
                noSSLCheck = webhook.noSSLCheck,
                UseDefaultJsonBody = webhook.UseDefaultJsonBody,
                UseJsonWrapper = webhook.UseJsonWrapper,
                JsonBody = webhook.JsonBody,
                AllowedTriggerStartAttempts = webhook.AllowedTriggerStartAttempts,
                TimeoutSec = webhook.TimeoutSec,
                OutputUri = webhook.OutputUri,
                OutputJsonParameter = webhook.OutputJsonParameter,
                OutputSummaryParameter = webhook.OutputSummaryParameter,
                OutputDetailsParameter = webhook.OutputDetailsParameter,
                OutputDetailsIsJson = webhook.OutputDetailsIsJson,
                OutputDescriptionParameter = webhook.OutputDescriptionParameter,
                OutputUrlParameter = webhook.OutputUrlParameter,
                OutputUrlText = webhook.OutputUrlText,
                OutputStatusCodeParameter = webhook.OutputStatusCodeParameter,
                DisableAutomaticExecution = webhook.DisableAutomaticExecution,
                LastModified = webhook.LastModified,
                PasswordEncryptionKey = webhook.PasswordEncryptionKey,
                MaxRetries = webhook.MaxRetries,
                RootIntegrationTriggerId = webhook.RootIntegrationTriggerId,
                Deleted = webhook.Deleted,
                UniqueId = webhook.UniqueId,
                Created = webhook.Created,
                Updated = ctx,
            };

            // The new webhook is saved at once, so its store Id is available for the webhook map.
            context.WebhookIntegrations.Add(newWebhook);

            await context.SaveChangesAsync();
            return newWebhook;
        }

        /// <summary>
        /// Does the same work as DoImportWebhooks, but is public and takes the list directly. It
        /// returns the map callers pass to ImportWebhookHeaders and the trigger importers. A null
        /// list returns an empty map, and duplicate imported Ids make Add throw.
        /// </summary>
        public static async Task<Dictionary<int, int>> ImportWebhooks(this AppDbContext context, List<WebhookIntegration> webhookIntegrations, CollisionOptions collisionOptions, string owner)
        {
            var webhookMap = new Dictionary<int, int>();

            if (webhookIntegrations != null)
            { 
                foreach (var webhookIntegration in webhookIntegrations)
                {
                    var webhookId = webhookIntegration.Id;
                    var importedWebhook = await context.ImportWebhook(webhookIntegration, collisionOptions, owner);
                    webhookMap.Add(webhookId, importedWebhook.Id);
                }
            }

            return webhookMap;
        }

        #endregion

        #region Webhook Headers

        /// <summary>
        /// Reads headers from the same import and links each through webhookMap. A null
        /// WebhookIntegrationHeaders collection imports nothing.
        /// </summary>
        private static async Task ImportWebhookHeaders(this AppDbContext context, WebhookIntegrationImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> webhookMap)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(import, nameof(import)).IsNotNull();

            foreach(var webhookHeader in import.WebhookIntegrationHeaders ?? [])
            {
                await context.ImportWebhookHeader(webhookHeader, collisionOptions, webhookMap);
            }
        }

        /// <summary>
        /// Keep returns for any match. The header is linked through webhookMap, and new headers
        /// keep the imported UniqueId and Created time.
        /// </summary>
        private static async Task ImportWebhookHeader(this AppDbContext context, WebhookIntegrationHeader webhookHeader, CollisionOptions collisionOptions, Dictionary<int, int> webhookMap)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(webhookHeader, nameof(webhookHeader)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingWebhookHeader = await context.WebhookIntegrationHeaders.FirstOrDefaultAsync(w => w.UniqueId == webhookHeader.UniqueId);

            if (collisionOptions == CollisionOptions.Keep && existingWebhookHeader != null)
            {
                return;
            }

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingWebhookHeader != null)) && existingWebhookHeader != null)
            {
                existingWebhookHeader.Name = webhookHeader.Name;
                existingWebhookHeader.Value = webhookHeader.Value;
                existingWebhookHeader.Deleted = webhookHeader.Deleted;

                // For example, an imported header on webhook 4 with webhookMap {4→31} is moved to
                // webhook 31. An unmapped Id leaves the header on its current webhook.
                if (webhookMap.TryGetValue(webhookHeader.WebhookIntegrationId, out var newId))
                    existingWebhookHeader.WebhookIntegrationId = newId;

                existingWebhookHeader.UniqueId = webhookHeader.UniqueId;
                existingWebhookHeader.Created = webhookHeader.Created;
                existingWebhookHeader.Updated = ctx;

                await context.SaveChangesAsync();
                return;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newWebhookHeader = new WebhookIntegrationHeader
            {
                Name = webhookHeader.Name,
                Value = webhookHeader.Value,
                Deleted = webhookHeader.Deleted,
                UniqueId = webhookHeader.UniqueId,
                Created = webhookHeader.Created,
                Updated = ctx,
            };

            // If the lookup fails, this method does not assign the new header's
            // WebhookIntegrationId.
            if (webhookMap.TryGetValue(webhookHeader.WebhookIntegrationId, out var webhookId))
                newWebhookHeader.WebhookIntegrationId = webhookId;

            context.WebhookIntegrationHeaders.Add(newWebhookHeader);

            await context.SaveChangesAsync();
        }

        /// <summary>
        /// A public list-based overload for callers that hold a header list and a webhook map. A
        /// null list imports nothing.
        /// </summary>
        public static async Task ImportWebhookHeaders(this AppDbContext context, List<WebhookIntegrationHeader> webhookIntegrations, CollisionOptions collisionOptions, Dictionary<int, int> webhookMap)
        {
            if (webhookIntegrations != null)
            { 
                foreach (var webhookIntegration in webhookIntegrations)
                {
                    await context.ImportWebhookHeader(webhookIntegration, collisionOptions, webhookMap);
                }
            }
        }
        #endregion

        #region Integration Triggers
        /// <summary>
        /// Dispatches on the trigger's runtime type, and for an offering trigger passes
        /// Offering.ParentFolder as the parent service. A type that matches neither case throws
        /// InvalidOperationException naming it. A null trigger also reaches default, where GetType
        /// throws NullReferenceException.
        /// </summary>
        private static async Task ImportRootIntegrationTrigger(AppDbContext context, IntegrationTriggerBase integrationTrigger, CollisionOptions collisionOptions, string owner, Dictionary<int, int> webhookMap)
        {
            switch (integrationTrigger)
            {
                case ServiceIntegrationTrigger serviceIntegrationTrigger:
                    await ImportServiceIntegrationTrigger(context, serviceIntegrationTrigger.Service, integrationTrigger, collisionOptions, owner, webhookMap);
                    break;
                case OfferingIntegrationTrigger offeringIntegrationTrigger:
                    await ImportOfferingIntegrationTrigger(context, offeringIntegrationTrigger.Offering.ParentFolder, offeringIntegrationTrigger.Offering, integrationTrigger, collisionOptions, owner, webhookMap);
                    break;

                default:
                    throw new InvalidOperationException("Unknown integration trigger type: " + integrationTrigger.GetType().Name);
            }
        }

        /// <summary>
        /// Uses the same dispatch as ImportRootIntegrationTrigger, but also forwards parentUniqueId
        /// to the typed importer.
        /// </summary>
        public static async Task ImportIntegrationTrigger(this AppDbContext context, IntegrationTriggerBase integrationTrigger, CollisionOptions collisionOptions, string owner, Dictionary<int, int> webhookMap, Guid? parentUniqueId = default)
        {
            switch (integrationTrigger)
            {
                case ServiceIntegrationTrigger serviceIntegrationTrigger:
                    await ImportServiceIntegrationTrigger(context, serviceIntegrationTrigger.Service, integrationTrigger, collisionOptions, owner, webhookMap, parentUniqueId);
                    break;
                case OfferingIntegrationTrigger offeringIntegrationTrigger:
                    await ImportOfferingIntegrationTrigger(context, offeringIntegrationTrigger.Offering.ParentFolder, offeringIntegrationTrigger.Offering, integrationTrigger, collisionOptions, owner, webhookMap, parentUniqueId);
                    break;

                default:
                    throw new InvalidOperationException("Unknown integration trigger type: " + integrationTrigger.GetType().Name);
            }
        }

        /// <summary>
        /// Routes the mappings to the service or offering importer by the trigger's runtime type.
        /// parameterMappings may be null and is passed on as given. Unknown types throw
        /// InvalidOperationException.
        /// </summary>
        public static async Task ImportParameterMappings(this AppDbContext context, IntegrationTriggerBase integrationTrigger, CollisionOptions collisionOptions, string owner, Dictionary<int, int> webhookMap, List<ParameterMapping>? parameterMappings)
        {
            switch (integrationTrigger)
            {
                case ServiceIntegrationTrigger serviceIntegrationTrigger:
                    await context.ImportServiceIntegrationParameterMappings(serviceIntegrationTrigger.Service, integrationTrigger, collisionOptions, owner, webhookMap, parameterMappings);
                    break;
                case OfferingIntegrationTrigger offeringIntegrationTrigger:
                    await context.ImportOfferingIntegrationParameterMappings(offeringIntegrationTrigger.Offering.ParentFolder, offeringIntegrationTrigger.Offering, integrationTrigger, collisionOptions, owner, webhookMap, parameterMappings);
                    break;

                default:
                    throw new InvalidOperationException("Unknown integration trigger type: " + integrationTrigger.GetType().Name);
            }
        }        
        /// <summary>
        /// Returns without doing anything when importExport or its trigger list is null. Otherwise
        /// each trigger is imported with webhookMap, which must come from the webhook import, and a
        /// single save runs at the end.
        /// </summary>
        public static async Task ImportIntegrationTriggers(this AppDbContext context, ImportExport importExport, CollisionOptions collisionOptions, string owner, Dictionary<int, int> webhookMap)
        {
            if (importExport == null || importExport.IntegrationTriggers == null)
            {
                return;
            }

            foreach(var integrationTrigger in importExport.IntegrationTriggers ?? [])
            {
                await ImportRootIntegrationTrigger(context, integrationTrigger, collisionOptions, owner, webhookMap);
            }

            await context.SaveChangesAsync();
        }



        /// <summary>
        /// Keep returns for any match. The parent service is found by the imported service's
        /// UniqueId; if none is found, a new trigger is still saved but is not added to any
        /// service's IntegrationTriggers.
        /// </summary>
        private static async Task ImportServiceIntegrationTrigger(AppDbContext context, Service service, IntegrationTriggerBase integrationTrigger, CollisionOptions collisionOptions, string owner, Dictionary<int, int> webhookMap, Guid? parentUniqueId = default)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(service, nameof(service)).IsNotNull();
            Ensure.That(integrationTrigger, nameof(integrationTrigger)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingIntegrationTrigger = await context.ServiceIntegrationTriggers.FirstOrDefaultAsync(i => i.UniqueId == integrationTrigger.UniqueId);

            if (collisionOptions == CollisionOptions.Keep && existingIntegrationTrigger != null)
            {
                return;
            }

            // This synchronous lookup runs only after the Keep check, so a kept trigger costs a
            // single query.
            var parentService = context.Services.FirstOrDefault(s => s.UniqueId == service.UniqueId);

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingIntegrationTrigger != null)) && existingIntegrationTrigger != null)
            {
                // Both navigations are cleared on the stored trigger before the update, and this
                // path does not add it to parentService.
                existingIntegrationTrigger.Service = null;
                existingIntegrationTrigger.Offering = null;
                existingIntegrationTrigger.Name = integrationTrigger.Name;
                existingIntegrationTrigger.Deleted = integrationTrigger.Deleted;

                // WebhookIntegrationId is cast to int for the lookup. An unmapped Id leaves the
                // existing webhook link in place.
                if (webhookMap.TryGetValue((int)integrationTrigger.WebhookIntegrationId, out var webhookId))
                    existingIntegrationTrigger.WebhookIntegrationId = webhookId;

                existingIntegrationTrigger.UniqueId = integrationTrigger.UniqueId;
                existingIntegrationTrigger.Created = integrationTrigger.Created;
                existingIntegrationTrigger.Updated = ctx;

                // Mappings are imported before this path's SaveChangesAsync, which then writes the
                // trigger changes.
                await context.ImportParameterMappings(integrationTrigger, collisionOptions, owner, webhookMap, integrationTrigger.ParameterMappings);

                await context.SaveChangesAsync();
                return;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newIntegrationTrigger = new ServiceIntegrationTrigger
            {
                Service = null!,
                Offering = null!,
                Name = integrationTrigger.Name,
                Deleted = integrationTrigger.Deleted,
                Created = ctx,
                Updated = ctx,
                // if we are here, then we need to generate a new unique ID
                UniqueId = existingIntegrationTrigger == null ? integrationTrigger.UniqueId : Guid.NewGuid(),
            };

            // If the webhook lookup fails, this method leaves the new trigger's
            // WebhookIntegrationId unassigned.
            if (webhookMap.TryGetValue((int)integrationTrigger.WebhookIntegrationId, out var webhookId1))
                newIntegrationTrigger.WebhookIntegrationId = webhookId1;

            context.ServiceIntegrationTriggers.Add(newIntegrationTrigger);

            // This first save gives the new trigger its store Id before its mappings are imported.
            await context.SaveChangesAsync();

            await context.ImportParameterMappings(integrationTrigger, collisionOptions, owner, webhookMap, integrationTrigger.ParameterMappings);

            await context.SaveChangesAsync();

            // Attaching to the service is the last step, after the trigger and its mappings are
            // saved. When no service matched, this step is skipped.
            parentService?.IntegrationTriggers.Add(newIntegrationTrigger);

            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Mirrors ImportServiceIntegrationTrigger for offerings. The parent offering is found by
        /// UniqueId, and a new trigger is added to its IntegrationTriggers at the end. Unlike the
        /// service version, the overwrite path saves both before and after importing the mappings.
        /// </summary>
        private static async Task ImportOfferingIntegrationTrigger(AppDbContext context, Service parentService, Offering offering, IntegrationTriggerBase integrationTrigger, CollisionOptions collisionOptions, string owner, Dictionary<int, int> webhookMap, Guid? parentUniqueId = default)
        {
            Ensure.That(context, nameof(context)).IsNotNull();
            Ensure.That(offering, nameof(offering)).IsNotNull();
            Ensure.That(integrationTrigger, nameof(integrationTrigger)).IsNotNull();

            var ctx = DateTime.Now.ToUniversalTime();

            var existingIntegrationTrigger = await context.OfferingIntegrationTriggers.FirstOrDefaultAsync(i => i.UniqueId == integrationTrigger.UniqueId);

            if (collisionOptions == CollisionOptions.Keep && existingIntegrationTrigger != null)
            {
                return;
            }

            // When no stored offering has this UniqueId, the new trigger is saved without being
            // added to any offering.
            var newParentOffering = context.Offerings.FirstOrDefault(o => o.UniqueId == offering.UniqueId);

            if( (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && existingIntegrationTrigger != null)) && existingIntegrationTrigger != null)
            {
                existingIntegrationTrigger.Service = null;
                existingIntegrationTrigger.Offering = null;
                existingIntegrationTrigger.Name = integrationTrigger.Name;
                existingIntegrationTrigger.Deleted = integrationTrigger.Deleted;

                if (webhookMap.TryGetValue((int)integrationTrigger.WebhookIntegrationId, out var webhookId))
                    existingIntegrationTrigger.WebhookIntegrationId = webhookId;

                existingIntegrationTrigger.UniqueId = integrationTrigger.UniqueId;
                existingIntegrationTrigger.Created = integrationTrigger.Created;
                existingIntegrationTrigger.Updated = ctx;

                // Saving before the mappings writes the updated trigger fields first.
                await context.SaveChangesAsync();

                await context.ImportParameterMappings(integrationTrigger, collisionOptions, owner, webhookMap, integrationTrigger.ParameterMappings);

                await context.SaveChangesAsync();
                return;
            }

            // clear the id so we don't insert an instance of another object with the same id
            var newIntegrationTrigger = new OfferingIntegrationTrigger
            {
                Service = null!,
                Offering = null!,
                Name = integrationTrigger.Name,
                Deleted = integrationTrigger.Deleted,
                Created = ctx,
                Updated = ctx,
                // if we are here, then we need to generate a new unique ID
                UniqueId = existingIntegrationTrigger == null ? integrationTrigger.UniqueId : Guid.NewGuid(),
            };

            if (webhookMap.TryGetValue((int)integrationTrigger.WebhookIntegrationId, out var webhookId1))
                newIntegrationTrigger.WebhookIntegrationId = webhookId1;

            context.OfferingIntegrationTriggers.Add(newIntegrationTrigger);

            await context.SaveChangesAsync();

            await context.ImportParameterMappings(integrationTrigger, collisionOptions, owner, webhookMap, integrationTrigger.ParameterMappings);

            await context.SaveChangesAsync();

            // Runs after the trigger and its mappings are saved. The last save persists the link
            // to the offering.
            newParentOffering?.IntegrationTriggers.Add(newIntegrationTrigger);

            await context.SaveChangesAsync();
        }
        #endregion

        #region Service Collections
        /// <summary>
        /// Imports every service collection except the one whose UniqueId equals the given
        /// service's, because that entry is the service itself. A null ServiceCollections imports
        /// nothing. A null service throws NullReferenceException once the loop reads its UniqueId.
        /// </summary>
        public static async Task ImportServiceCollections(this AppDbContext context, ServiceCollectionImportExport import, Service service, CollisionOptions collisionOptions)
        {
            foreach(var v in import.ServiceCollections ?? [])
            {
                // don't import the parent folder
                if (service.UniqueId == v.UniqueId)
                    continue;
                    
                await context.ImportServiceCollection(v, collisionOptions);
            }
        }
        #endregion

    }
}
