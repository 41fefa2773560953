/*
 * Imports query parameters, root integration triggers, services and service integration triggers
 * into the database, matching each imported entity to an existing row by UniqueId and acting on
 * the collision option. Keep leaves a live match alone, Overwrite updates the match in place, and
 * any other case adds a new row, which gets a fresh Guid when its UniqueId is already taken.
 * Imported foreign keys are turned into local ids through the int-to-int maps passed in, so the
 * caller must fill them before these calls; a missing key throws. Each entity is saved with its
 * own SaveChangesAsync call, and DoImport and DoImportService loop over child collections and call
 * the per-entity methods.
 */
using AutoMapper;
using EnsureThat;
using Flurl.Http;
using Evmeto.AutomationPortal.Api.Domain.ExtensionMethods;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Audit;
using Evmeto.AutomationPortal.Common.Domain.Encryption;
using Evmeto.AutomationPortal.Common.Domain.ExtensionMethods;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.EntityFrameworkCore.KeysetPagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Context;

public static partial class AppDbContextExtensions
{
    public static async Task ImportQueryParameter(this AppDbContext context,
                                             QueryParameter queryParameter,
                                             CollisionOptions collisionOptions,
                                             Dictionary<int, int> queryMap,
                                             Dictionary<int, int> queryOutputMap)
    {
        EnsureArg.IsNotNull(context, nameof(context));
        EnsureArg.IsNotNull(queryParameter, nameof(queryParameter));

        // The lookup filters on UniqueId alone, so it can return a row whose Deleted flag is set.
        var resourceServiceFromDb = context.QueryParameters.FirstOrDefault(p => p.UniqueId == queryParameter.UniqueId);

        // Keep skips only a live match; a match flagged Deleted falls through to the update branch
        // below.
        if (collisionOptions == CollisionOptions.Keep && resourceServiceFromDb is not null && resourceServiceFromDb.Deleted == false)
        {
            return;
        }

        // Taken for Overwrite with any match, or for Keep with a deleted match. For example, Keep
        // plus a match with Deleted true revives the row with the imported name, ids and Deleted
        // value.
        if ((collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && resourceServiceFromDb is not null &&
                resourceServiceFromDb.Deleted == true)) && resourceServiceFromDb is not null)
        {
            resourceServiceFromDb.ParameterName = queryParameter.ParameterName;
            resourceServiceFromDb.Deleted = queryParameter.Deleted;
            // Assigns the same UniqueId the row was just matched on.
            resourceServiceFromDb.UniqueId = queryParameter.UniqueId;

            // queryMap turns the exported query id into the id of the query in this database; a
            // missing entry throws before anything is saved for this parameter.
            if (!queryMap.TryGetValue(queryParameter.QueryId, out int qId))
            {
                throw new Exception();
            }

            resourceServiceFromDb.QueryId = qId;

            if (!queryOutputMap.TryGetValue(queryParameter.QueryOutputId, out int qORequestParametersId))
            {
                throw new Exception();
            }

            resourceServiceFromDb.QueryOutputId = qORequestParametersId;

            // Saving here commits the update before the caller moves on to the next parameter.
            await context.SaveChangesAsync();
            return;
        }

        // Reached when there is no match, or when a match exists under an option other than Keep
        // or Overwrite; in that case the copy gets a new Guid so two rows never share the imported
        // UniqueId.
        var newQueryParameter = new QueryParameter()
        {
            ParameterName = queryParameter.ParameterName,
            Deleted = queryParameter.Deleted,
            UniqueId = resourceServiceFromDb is null ? queryParameter.UniqueId : Guid.NewGuid()
        };

        // The id lookups run before Add, so a failing lookup leaves nothing new tracked by the
        // context.
        if (!queryMap.TryGetValue(queryParameter.QueryId, out int newQId))
        {
            throw new Exception();
        }

        newQueryParameter.QueryId = newQId;

        if (!queryOutputMap.TryGetValue(queryParameter.QueryOutputId, out int newQOId))
        {
            throw new Exception();
        }

        newQueryParameter.QueryOutputId = newQOId;

        context.QueryParameters.Add(newQueryParameter);
        await context.SaveChangesAsync();
    }

    public static async Task DoImport(this AppDbContext context,
                                 ImportExport import,
                                 CollisionOptions collisionOptions,
                                 string? owner,
                                 Dictionary<int, int> listMap,
                                 Dictionary<int, int> queryMap,
                                 Dictionary<int, int> webhookMap,
                                 Dictionary<int, int> queryOutputMap,
                                 Dictionary<int, int> parameterMap)
    {
        EnsureArg.IsNotNull(import, nameof(import));

        if (import.QueryParameters is not null)
        {
            // Parameters are imported one at a time in payload order, each saved before the next
            // is looked up.
            foreach (var queryParameter in import.QueryParameters)
            {
                await context.ImportQueryParameter(queryParameter, collisionOptions, queryMap, queryOutputMap);
            }
        }
    }

    public static async Task RootIntegrationTrigger(this AppDbContext context,
                                               IntegrationTriggerBase integrationTrigger,
                                               CollisionOptions collisionOptions,
                                               Dictionary<int, int> webhookMap)
    {
        EnsureArg.IsNotNull(context, nameof(context));
        EnsureArg.IsNotNull(integrationTrigger, nameof(integrationTrigger));
        var now = DateTime.Now;
        var utc = now.ToUniversalTime();

        // Unlike query parameters, no Deleted flag is checked, so under Keep any match is skipped.
        var integrationTriggerFromDb = context.RootIntegrationTriggers.FirstOrDefault(i => i.UniqueId == integrationTrigger.UniqueId);
        if (collisionOptions == CollisionOptions.Keep && integrationTriggerFromDb != null)
        {
            return;
        }

        if (collisionOptions == CollisionOptions.Overwrite && integrationTriggerFromDb != null)
        {
            integrationTriggerFromDb.UniqueId = integrationTrigger.UniqueId;
            integrationTriggerFromDb.IntegrationType = integrationTrigger.IntegrationType;
            integrationTriggerFromDb.Active = integrationTrigger.Active;
            integrationTriggerFromDb.RequestState = integrationTrigger.RequestState;

            // Only webhook triggers have their IntegrationId remapped through webhookMap; on
            // overwrite other types keep the IntegrationId already stored in the row.
            if (integrationTriggerFromDb.IntegrationType == IntegrationType.Webhook)
            {
                if (!webhookMap.TryGetValue(integrationTrigger.IntegrationId, out int wId))
                {
                    throw new Exception();
                }

                integrationTriggerFromDb.IntegrationId = wId;
            }

            await context.SaveChangesAsync();
            return;
        }

        // Id 0 leaves key generation to the database on save.
        var newIntegrationTrigger = new RootIntegrationTrigger
        {
            Id = 0,
            IntegrationType = integrationTrigger.IntegrationType,
            RequestState = integrationTrigger.RequestState,
            Active = integrationTrigger.Active,
            UniqueId = integrationTriggerFromDb is null ? integrationTrigger.UniqueId : Guid.NewGuid()
        };

        // Non-webhook triggers are added without setting IntegrationId.
        if (newIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
        {
            if (!webhookMap.TryGetValue(integrationTrigger.IntegrationId, out int wId))
            {
                throw new Exception();
            }

            newIntegrationTrigger.IntegrationId = wId;
        }

        context.RootIntegrationTriggers.Add(newIntegrationTrigger);
        await context.SaveChangesAsync();
    }

    public static async Task DoImportService(this AppDbContext context,
                                        Service service,
                                        CollisionOptions collisionOptions,
                                        string? owner,
                                        Dictionary<int, int> listMap,
                                        Dictionary<int, int> queryMap,
                                        Dictionary<int, int> webhookMap)
    {
        EnsureArg.IsNotNull(context, nameof(context));
        EnsureArg.IsNotNull(service, nameof(service));

        // This overload returns the service row to attach children to, or null; on null the
        // offerings and triggers of this service are not imported.
        var serviceFromDb = await context.DoImportService(service, collisionOptions, owner);
        if (serviceFromDb == null)
        {
            return;
        }

        if (service.Offerings is not null)
        {
            foreach (var offering in service.Offerings)
            {
                // Children are attached to serviceFromDb rather than the imported object, so they
                // get its database id; null is passed for the second argument and
                // ParentType.Service marks the parent kind.
                await context.ImportOffering(serviceFromDb, null, offering, collisionOptions, owner, listMap, queryMap, webhookMap, ParentType.Service);
            }
        }

        if (service.IntegrationTriggers is not null)
        {
            foreach (var integrationTrigger in service.IntegrationTriggers)
            {
                // Runs after all offerings, each trigger saved in turn.
                await context.ImportServiceIntegrationTrigger(serviceFromDb, integrationTrigger, collisionOptions, owner, webhookMap);
            }
        }
    }

    public static async Task ImportServiceIntegrationTrigger(this AppDbContext context,
                                                        Service service,
                                                        IntegrationTriggerBase integrationTrigger,
                                                        CollisionOptions collisionOptions,
                                                        string? owner,
                                                        Dictionary<int, int> webhookMap,
                                                        Guid? parentUniqueId = null)
    {
        EnsureArg.IsNotNull(context, nameof(context));
        EnsureArg.IsNotNull(integrationTrigger, nameof(integrationTrigger));

        // The search covers triggers of every service, not only this one.
        var integrationTriggerFromDb = context.ServiceIntegrationTriggers!.FirstOrDefault(i => i.UniqueId == integrationTrigger.UniqueId);

        // Keep and Overwrite apply only when no parent id is given or it equals this service's
        // UniqueId. For example, with parentUniqueId A and a service whose UniqueId is B, an
        // existing match is neither kept nor updated, and a new trigger with a fresh Guid is added
        // under the service.
        if (parentUniqueId is null || service.UniqueId == parentUniqueId)
        {
            if (collisionOptions == CollisionOptions.Keep && integrationTriggerFromDb != null)
            {
                return;
            }

            if (collisionOptions == CollisionOptions.Overwrite && integrationTriggerFromDb is not null)
            {
                integrationTriggerFromDb.UniqueId = integrationTrigger.UniqueId;
                integrationTriggerFromDb.IntegrationType = integrationTrigger.IntegrationType;
                integrationTriggerFromDb.Active = integrationTrigger.Active;
                integrationTriggerFromDb.RequestState = integrationTrigger.RequestState;

                if (integrationTriggerFromDb.IntegrationType == IntegrationType.Webhook)
                {
                    if (!webhookMap.TryGetValue(integrationTrigger.IntegrationId, out int wId))
                    {
                        throw new Exception();
                    }

                    integrationTriggerFromDb.IntegrationId = wId;
                }

                await context.SaveChangesAsync();
                return;
            }
        }

        // ServiceId is read from service.Id, so the service must already be saved and carry its
        // database key.
        var newIntegrationTrigger = new ServiceIntegrationTrigger
        {
            Id = 0,
            ServiceId = service.Id,
            IntegrationType = integrationTrigger.IntegrationType,
            RequestState = integrationTrigger.RequestState,
            Active = integrationTrigger.Active,
            UniqueId = integrationTriggerFromDb is null ? integrationTrigger.UniqueId : Guid.NewGuid()
        };

        // As with root triggers, only webhook triggers get an IntegrationId, taken from
        // webhookMap.
        if (newIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
        {
            if (!webhookMap.TryGetValue(integrationTrigger.IntegrationId, out int wId))
            {
                throw new Exception();
            }

            newIntegrationTrigger.IntegrationId = wId;
        }

        context.ServiceIntegrationTriggers.Add(newIntegrationTrigger);
        await context.SaveChangesAsync();
    }
}
