/*
 * Imports exported service-catalogue data (services, offerings with their fields and markdown,
 * lists and list values, database connections, queries with outputs and parameters, and wiki
 * items) into the application database. Each public entry point imports records in dependency
 * order. Each step returns a dictionary that maps the Id carried in the export to the Id the
 * record has locally, and later steps use these to rewrite foreign keys. Every record is matched
 * to a stored row by UniqueId and saved on its own, so its generated Id exists before dependants
 * are written. A CollisionOptions value and, for tree items, a parent check decide whether a match
 * is reused, overwritten or duplicated.
 */
using EnsureThat;

using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Api.Resource;

using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;
using ImportExport = Evmeto.AutomationPortal.Api.Domain.ImportExport.ImportExport;
/// <summary>
/// Every importer follows the same rule. Under Keep, a matching row that is not soft-deleted is
/// reused untouched. Under Overwrite, or Keep with a soft-deleted match, the matching row is
/// updated in place. Otherwise a new row is added. The new row keeps the exported UniqueId only
/// when no row matched; if a row matched, it gets a fresh Guid so the two never share an id.
/// </summary>
public static class AppDbContextExtensions
{
	/// <summary>
	/// The order of calls is required. List values need listMap, queries need connectionMap,
	/// outputs need queryMap, and parameters need both queryMap and queryOutputMap. Services come
	/// last because their fields resolve ListId and QueryId through the maps built here.
	/// </summary>
	public static async Task ImportServices(this AppDbContext context, ServiceImportExport serviceImport, CollisionOptions collisionOptions, string owner)
	{
		var listMap = await context.DoImportLists(serviceImport, collisionOptions, owner);
		await context.ImportListValues(serviceImport, collisionOptions, listMap);
		var connectionMap = await context.ImportDbConnections(serviceImport, collisionOptions, owner);
		var queryMap = await context.ImportQueries(serviceImport, collisionOptions, owner, connectionMap);
		var queryOutputMap = await context.ImportQueryOutputs(serviceImport, collisionOptions, queryMap);
		await context.ImportQueryParameters(serviceImport, collisionOptions, queryMap, queryOutputMap);
		await context.ImportFieldParameters(serviceImport, collisionOptions, queryMap);

		// A null Services collection still leaves every list, connection and query from the export
		// imported.
		if (serviceImport.Services is not null)
		{
			foreach (var service in serviceImport.Services)
			{
				await context.ImportService(service, collisionOptions, owner, listMap, queryMap);
			}
		}
	}

	/// <summary>
	/// Imports one service and then its offering tree. Top-level offerings get ParentType.Service
	/// and no parent UniqueId, so their parent check always passes.
	/// </summary>
	private static async Task ImportService(this AppDbContext context, Service service, CollisionOptions collisionOptions, string owner, Dictionary<int, int> listMap, Dictionary<int, int> queryMap)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(service).IsNotNull();

		var parentService = await context.DoImportService(service, collisionOptions, owner);

		if (parentService is not null && service.Offerings is not null)
		{
			foreach (var offering in service.Offerings)
			{
				await context.ImportOffering(parentService, null, offering, collisionOptions, owner, listMap, queryMap, ParentType.Service);
			}
		}
	}

	private static async Task<Service?> DoImportService(this AppDbContext context, Service service, CollisionOptions collisionOptions, string owner)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(service).IsNotNull();

		// Converting the local clock to UTC makes every Created and Updated stamp written by this
		// class a UTC value.
		var timestamp = DateTime.Now.ToUniversalTime();
		// The lookup ignores Deleted, so a soft-deleted row with the same UniqueId is still found,
		// and the branches below handle it.
		var existingService = await context.Services.FirstOrDefaultAsync(s => s.UniqueId == service.UniqueId);

		// Returning the live row here means nothing is saved, and the imported values for this
		// service are discarded.
		if (collisionOptions == CollisionOptions.Keep && existingService is not null && !existingService.Deleted)
		{
			return existingService;
		}
		else if (((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingService is not null && existingService.Deleted)) && existingService is not null)
		{
			existingService.Name = service.Name;
			existingService.Description = service.Description;
			existingService.Color = service.Color;
			existingService.Active = service.Active;
			existingService.Deleted = service.Deleted;
			existingService.Icon = service.Icon;
			// Overwrite keeps the Owner and Created carried in the export. The new-row branch
			// below instead stamps the caller's owner and the current time.
			existingService.Owner = service.Owner;
			existingService.Created = service.Created;
			existingService.Updated = timestamp;
			existingService.UniqueId = service.UniqueId;
			await context.SaveChangesAsync();
			return existingService;
		}
		else
		{
			// This is reached when no row matched, or when collisionOptions is neither Keep nor
			// Overwrite. In the second case the copy gets a fresh Guid beside the existing
			// service.
			var newService = new Service
			{
				Name = service.Name,
				Description = service.Description,
				Color = service.Color,
				Active = service.Active,
				Deleted = service.Deleted,
				Icon = service.Icon,
				Owner = owner,
				Created = timestamp,
				Updated = timestamp,
				UniqueId = existingService == null ? service.UniqueId : Guid.NewGuid()
			};

			//Add entity to primary DbContext
			var addedService = context.Services.Add(newService);
			// Saving now makes EF Core fill the generated Id, which DoImportOffering copies into
			// each offering's ServiceId.
			await context.SaveChangesAsync();

			return addedService.Entity;
		}
	}

	/// <summary>
	/// Imports offerings under an existing service and optional folder. It first imports any lists,
	/// connections and queries carried alongside, in the same order as ImportServices.
	/// </summary>
	public static async Task ImportOfferings(this AppDbContext context, Service parentService, Offering? parentFolder, OfferingImportExport offeringImport, CollisionOptions collisionOptions, string owner)
	{
		var listMap = await context.DoImportLists(offeringImport, collisionOptions, owner);
		await context.ImportListValues(offeringImport, collisionOptions, listMap);
		var connectionMap = await context.ImportDbConnections(offeringImport, collisionOptions, owner);
		var queryMap = await context.ImportQueries(offeringImport, collisionOptions, owner, connectionMap);
		var queryOutputMap = await context.ImportQueryOutputs(offeringImport, collisionOptions, queryMap);
		await context.ImportQueryParameters(offeringImport, collisionOptions, queryMap, queryOutputMap);
		await context.ImportFieldParameters(offeringImport, collisionOptions, queryMap);
		// The UniqueId of the parent that the export was taken from. DoImportOffering compares it
		// with the target parent to decide whether matches may be reused.
		Guid? parentUniqueId = offeringImport.ParentUniqueId;

		if (offeringImport.Offerings is not null)
		{
			foreach (var offering in offeringImport.Offerings)
			{
				await context.ImportOffering(parentService, parentFolder, offering, collisionOptions, owner, listMap, queryMap, offeringImport.ParentType, parentUniqueId);
			}
		}
	}


	/// <summary>
	/// Imports one offering and then, in this order, its fields, its child offerings and its
	/// markdown. Each step needs newOffering.Id, which exists only after DoImportOffering has
	/// saved.
	/// </summary>
	private static async Task ImportOffering(this AppDbContext context, Service parentService, Offering? parentFolder, Offering offering, CollisionOptions collisionOptions, string owner, Dictionary<int, int> listMap, Dictionary<int, int> queryMap, ParentType parentType, Guid? parentUniqueId = null)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(offering).IsNotNull();

		var newOffering = await context.DoImportOffering(parentService, parentFolder, offering, collisionOptions, owner, parentType, parentUniqueId);

		// DoImportOffering always returns an entity, so this guard only protects the recursion
		// against a null.
		if (newOffering is not null)
		{
			if (offering.Fields is not null)
			{
				foreach (var field in offering.Fields)
				{
					// Passing the exported offering's UniqueId makes DoImportField reuse stored
					// fields only when newOffering kept that UniqueId. If the offering was copied
					// with a fresh Guid, the comparison fails and every field is copied as well.
					await context.ImportField(newOffering, field, collisionOptions, listMap, queryMap, offering.UniqueId);
				}
			}

			if (offering.Children is not null)
			{
				foreach (var childOffering in offering.Children)
				{
					// Children are placed under newOffering as their folder. The exported UniqueId
					// is passed as the expected parent, so the same reuse-or-copy rule cascades
					// down the tree.
					await context.ImportOffering(parentService, newOffering, childOffering, collisionOptions, owner, listMap, queryMap, ParentType.Folder, offering.UniqueId);
				}
			}

			if(offering.OfferingMarkdown is not null)
			{
				// This overwrites the imported object's OfferingId with the local Id, because
				// ImportOfferingMarkdown copies OfferingId straight from its argument.
				offering.OfferingMarkdown.OfferingId = newOffering.Id;

				await context.ImportOfferingMarkdown(offering.OfferingMarkdown, collisionOptions);
			}
		}
	}

	/// <summary>
	/// Creates or updates one offering row and returns the tracked entity, whose Id is set after
	/// saving.
	/// </summary>
	private static async Task<Offering> DoImportOffering(this AppDbContext context, Service parentService, Offering? parentFolder, Offering offering, CollisionOptions collisionOptions, string owner, ParentType parentType, Guid? parentUniqueId = null)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(offering).IsNotNull();

		// The incoming object is changed on purpose. Both the update branch and the new-row branch
		// then copy ServiceId and ItemParentId from it, pointing the row at the local service and
		// folder.
		offering.ServiceId = parentService.Id;
		offering.ItemParentId = parentFolder?.Id;

		var timestamp = DateTime.Now.ToUniversalTime();

		var existingItem = await context.Offerings.FirstOrDefaultAsync(s => s.UniqueId == offering.UniqueId);

		// A null parentUniqueId always matches. For example, a folder import with
		// ParentType.Folder expects folder A, but the target is folder B. The check fails, so a
		// stored match is never touched, and a copy with a new Guid is added under B.
		var parentMatches = parentUniqueId is null ||
			(parentType == ParentType.Service && parentService.UniqueId == parentUniqueId && parentFolder is null) ||
			(parentType == ParentType.Folder && parentFolder?.UniqueId == parentUniqueId);

		// Like the other keep branches, this returns the stored row as is, without moving it to
		// the new service or folder.
		if (parentMatches && collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return existingItem;
		}

		if(parentMatches &&
			((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.Name = offering.Name;
			existingItem.Description = offering.Description;
			existingItem.Active = offering.Active;
			existingItem.AdSecurityGroup = offering.AdSecurityGroup;
			existingItem.AdApprovalGroup = offering.AdApprovalGroup;
			existingItem.AdTeamGroup = offering.AdTeamGroup;
			existingItem.Color = offering.Color;
			existingItem.CostSaved = offering.CostSaved;
			existingItem.Deleted = offering.Deleted;
			existingItem.Icon = offering.Icon;
			// These two values were set from parentService and parentFolder above, so overwriting
			// moves the row under the import target.
			existingItem.ItemParentId = offering.ItemParentId;
			existingItem.MobileActive = offering.MobileActive;
			existingItem.OfferingType = offering.OfferingType;
			existingItem.Owner = offering.Owner;
			existingItem.RequiresExternalId = offering.RequiresExternalId;
			existingItem.ServiceId = offering.ServiceId;
			existingItem.Tag = offering.Tag;
			existingItem.TimeSaved = offering.TimeSaved;
			existingItem.UniqueId = offering.UniqueId;
			existingItem.Created = offering.Created;
			existingItem.Updated = timestamp;

			await context.SaveChangesAsync();

			// existingItem is known to be non-null here because the condition checked it.
			return existingItem!;
		}

		// This is reached when no row matched, when the parent check failed, or under another
		// collision option. Owner and timestamps come from this import, not from the export.
		var newItem = new Offering
		{
			Name = offering.Name,
			Description= offering.Description,
			Active = offering.Active,
			AdSecurityGroup= offering.AdSecurityGroup,
			AdApprovalGroup= offering.AdApprovalGroup,
			AdTeamGroup= offering.AdTeamGroup,
			Color= offering.Color,
			CostSaved= offering.CostSaved,
			Deleted= offering.Deleted,
			Icon= offering.Icon,
			ItemParentId= offering.ItemParentId,
			MobileActive= offering.MobileActive,
			OfferingType= offering.OfferingType,
			Owner= owner,
			RequiresExternalId= offering.RequiresExternalId,
			ServiceId= offering.ServiceId,
			Tag= offering.Tag,
			TimeSaved= offering.TimeSaved,
			Created = timestamp,
			Updated = timestamp,
			UniqueId = existingItem == null ? offering.UniqueId : Guid.NewGuid()
		};

		// Saving here gives newItem its Id before the recursion in ImportOffering uses it as the
		// children's parent and the fields' OfferingId.
		var added = context.Offerings.Add(newItem);
		await context.SaveChangesAsync();

		return added.Entity;
	}

	/// <summary>
	/// Markdown has its own collision rule with no Deleted check and no timestamps. Its OfferingId
	/// must already hold the local offering Id, set by ImportOffering.
	/// </summary>
	private static async Task ImportOfferingMarkdown(this AppDbContext context, OfferingMarkdown offeringMarkdown, CollisionOptions collisionOptions)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(offeringMarkdown).IsNotNull();

		var existingItem = await context.OfferingMarkdowns.FirstOrDefaultAsync(m => m.UniqueId == offeringMarkdown.UniqueId);

		// Under Keep, any match is left as is, even a soft-deleted one. This differs from the
		// other importers.
		if(collisionOptions == CollisionOptions.Keep && existingItem is not null)
		{
			return;
		}
		else if (collisionOptions == CollisionOptions.Overwrite && existingItem is not null)
		{
			// Only an Overwrite with a match reaches here. Keep with a match has already returned,
			// so this branch never handles a soft-deleted revival.
			existingItem.UniqueId = offeringMarkdown.UniqueId;
			existingItem.OfferingId = offeringMarkdown.OfferingId;
			existingItem.Text = offeringMarkdown.Text;
			existingItem.Title = offeringMarkdown.Title;
			await context.SaveChangesAsync();
		}
		else
		{
			// The new-row branch takes both the no-match case and other collision options. A fresh
			// Guid is used only when a match exists.
			var newItem = new OfferingMarkdown
			{
				OfferingId = offeringMarkdown.OfferingId,
				Text = offeringMarkdown.Text,
				Title= offeringMarkdown.Title,
				UniqueId = existingItem == null ? offeringMarkdown.UniqueId : Guid.NewGuid()
			};
			var added = context.OfferingMarkdowns.Add(newItem);
			await context.SaveChangesAsync();
		}
	}

	/// <summary>
	/// Imports fields into an existing offering after their supporting lists and queries, so field
	/// ListId and QueryId can be remapped.
	/// </summary>
	public static async Task ImportFields(this AppDbContext context, Offering offering, FieldImportExport fieldImport, CollisionOptions collisionOptions, string owner)
	{
		var listMap = await context.DoImportLists(fieldImport, collisionOptions, owner);
		await context.ImportListValues(fieldImport, collisionOptions, listMap);
		var connectionMap = await context.ImportDbConnections(fieldImport, collisionOptions, owner);
		var queryMap = await context.ImportQueries(fieldImport, collisionOptions, owner, connectionMap);
		var queryOutputMap = await context.ImportQueryOutputs(fieldImport, collisionOptions, queryMap);
		await context.ImportQueryParameters(fieldImport, collisionOptions, queryMap, queryOutputMap);
		await context.ImportFieldParameters(fieldImport, collisionOptions, queryMap);

		if (fieldImport.Fields is not null)
		{
			foreach (var field in fieldImport.Fields)
			{
				// The export's ParentUniqueId is compared with the target offering, so fields
				// exported from another offering are copied rather than overwriting the stored
				// originals.
				await context.ImportField(offering, field, collisionOptions, listMap, queryMap, fieldImport.ParentUniqueId);
			}
		}
	}

	/// <summary>
	/// A thin pass-through kept as the per-field entry point used by both offering and field
	/// imports.
	/// </summary>
	private static async Task ImportField(this AppDbContext context, Offering offering, Field field, CollisionOptions collisionOptions, Dictionary<int, int> listMap, Dictionary<int, int> queryMap, Guid? parentUniqueId = null)
	{
		await context.DoImportField(offering, field, collisionOptions, listMap, queryMap, parentUniqueId);
	}

	private static async Task DoImportField(this AppDbContext context, Offering offering, Field field, CollisionOptions collisionOptions, Dictionary<int, int> listMap, Dictionary<int, int> queryMap, Guid? parentUniqueId = null)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(field).IsNotNull();

		// This sets the local parent on the imported object, and both write branches below copy it
		// from there.
		field.OfferingId = offering.Id;

		var timestamp = DateTime.Now.ToUniversalTime();

		var existingItem = await context.Fields
			.FirstOrDefaultAsync(f => f.UniqueId == field.UniqueId);

		// A null parentUniqueId matches. Otherwise the target offering must carry the same
		// UniqueId the fields were exported under.
		var parentMatches = parentUniqueId is null || offering.UniqueId == parentUniqueId;

		// The keep check uses Deleted==false, which has the same meaning as the !Deleted used
		// elsewhere.
		if (parentMatches &&
			collisionOptions == CollisionOptions.Keep &&
			existingItem is not null &&
			existingItem.Deleted==false)
		{
			return;
		}
		else if (parentMatches &&
			((collisionOptions == CollisionOptions.Overwrite) ||
			((collisionOptions == CollisionOptions.Keep) &&
				existingItem is not null && existingItem.Deleted)) &&
				existingItem is not null)
		{
			existingItem.Name = field.Name;
			existingItem.ConfirmPassword = field.ConfirmPassword;
			existingItem.DefaultValue = field.DefaultValue;
			existingItem.Deleted = field.Deleted;
			existingItem.HelpText = field.HelpText;
			existingItem.IsQueryInput = field.IsQueryInput;
			existingItem.Masked = field.Masked;
			existingItem.OfferingId = field.OfferingId;
			existingItem.Order = field.Order;
			existingItem.RegEx = field.RegEx;
			existingItem.RegExFlags = field.RegExFlags;
			existingItem.ReadOnly = field.ReadOnly;
			existingItem.Required = field.Required;
			existingItem.Type = field.Type;
			existingItem.Value = field.Value;
			existingItem.UniqueId = field.UniqueId;
			existingItem.Created = field.Created;
			existingItem.Updated = timestamp;
			// Exported list Ids are translated through listMap. An Id missing from the map leaves
			// the stored ListId unchanged, and no exception is thrown, unlike list values and
			// queries.
			if (field.ListId != null && listMap.TryGetValue((int)field.ListId, out int localListId))
			{
				existingItem.ListId = localListId;
			}
			// QueryId follows the same rule through queryMap, so a field can keep pointing at a
			// query that was not part of this export.
			if (field.QueryId != null && queryMap.TryGetValue((int)field.QueryId, out int localQueryId))
			{
				existingItem.QueryId = localQueryId;
			}

			await context.SaveChangesAsync();
		}
		else
		{
			// The new field starts with no ListId or QueryId. They are filled only when the
			// exported Id is found in the import's maps.
			var newItem = new Field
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
				UniqueId = existingItem == null ? field.UniqueId : Guid.NewGuid(),
				Created = timestamp,
				Updated = timestamp

			};
			if (field.ListId != null && listMap.TryGetValue((int)field.ListId, out int localListId))
			{
				newItem.ListId = localListId;
			}
			if (field.QueryId != null && queryMap.TryGetValue((int)field.QueryId, out int localQueryId))
			{
				newItem.QueryId = localQueryId;
			}
			context.Fields.Add(newItem);
			await context.SaveChangesAsync();
		}
	}

	/// <summary>
	/// Imports only lists and their values. List values must follow lists because each one is
	/// resolved through the returned map.
	/// </summary>
	public static async Task ImportLists(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner)
	{
		var listMap = await context.DoImportLists(import, collisionOptions, owner);
		await context.ImportListValues(import, collisionOptions, listMap);
	}

	/// <summary>
	/// Returns a map from each list's exported Id to its local Id. The map also covers lists that
	/// were reused under Keep, so values of reused lists still resolve.
	/// </summary>
	private static async Task<Dictionary<int, int>> DoImportLists(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner)
	{
		Ensure.That(import).IsNotNull();

		var mapOldToNewIdList = new Dictionary<int, int>();
		if (import.Lists is not null)
		{
			foreach (var list in import.Lists)
			{
				// The exported Id is read before importing so it can serve as the key.
				// Dictionary.Add throws if two exported lists share an Id.
				var localListId = list.Id;
				var newList = await context.ImportList(list, collisionOptions, owner);
				mapOldToNewIdList.Add(localListId, newList.Id);
			}
		}
		return mapOldToNewIdList;
	}

	/// <summary>
	/// Creates, updates or reuses one list row and returns it with its local Id filled in.
	/// </summary>
	private static async Task<List> ImportList(this AppDbContext context, List list, CollisionOptions collisionOptions, string owner)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(list).IsNotNull();

		var timestamp = DateTime.Now.ToUniversalTime();

		var existingItem = await context.Lists.FirstOrDefaultAsync(l => l.UniqueId == list.UniqueId);

		if (collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return existingItem;
		}

		if(((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.Name = list.Name;
			existingItem.Description= list.Description;
			existingItem.Deleted = list.Deleted;
			existingItem.Created = list.Created;
			existingItem.Updated = timestamp;
			existingItem.Owner = list.Owner;
			existingItem.UniqueId = list.UniqueId;
			await context.SaveChangesAsync();
			return existingItem;
		}

		// Setting Id to 0 leaves the key for the database to generate. EF Core treats the zero key
		// as unset when adding.
		var newItem = new List
		{
			Name = list.Name,
			Description= list.Description,
			Deleted = list.Deleted,
			Id = 0,
			Created = DateTime.Now.ToUniversalTime(),
			Updated = list.Created,
			Owner = owner,
			UniqueId = existingItem == null ? list.UniqueId : Guid.NewGuid(),
		}; 
		var added = context.Lists.Add(newItem);
		await context.SaveChangesAsync();

		return added.Entity;
	}

	/// <summary>
	/// Each list value is imported on its own, so an exception on one leaves earlier values already
	/// saved.
	/// </summary>
	private static async Task ImportListValues(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
	{
		Ensure.That(import).IsNotNull();

		if (import.ListValues is not null)
		{
			foreach (var listValue in import.ListValues)
			{
				await context.ImportListValue(listValue, collisionOptions, listMap);
			}
		}
	}

	/// <summary>
	/// Imports one list value. Its ListId must be an exported list Id that appears in listMap.
	/// </summary>
	private static async Task ImportListValue(this AppDbContext context, ListValue listValue, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(listValue).IsNotNull();

		var timestamp = DateTime.Now.ToUniversalTime();

		var existingItem = await context.ListValues.FirstOrDefaultAsync(l => l.UniqueId == listValue.UniqueId);

		if (collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return;
		}

		if(((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.Created = listValue.Created;
			existingItem.Updated = timestamp;
			existingItem.UniqueId = listValue.UniqueId;
			existingItem.Value = listValue.Value;
			existingItem.Description = listValue.Description;
			existingItem.Order = listValue.Order;
			existingItem.Deleted = listValue.Deleted;
			// A value whose list is not in this import's Lists raises a plain Exception. The
			// property changes made above stay on the tracked entity but are not saved by this
			// call.
			if (!listMap.TryGetValue(listValue.ListId, out int existingList))
			{
				throw new Exception();
			}
			existingItem.ListId = existingList;
			await context.SaveChangesAsync();
			return;
		}

		var newItem = new ListValue
		{
			Created = timestamp,
			Updated = timestamp,
			Value = listValue.Value,
			Description = listValue.Description,
			Order = listValue.Order,
			Deleted = listValue.Deleted,
			UniqueId = existingItem == null ? listValue.UniqueId : Guid.NewGuid(),
		};
		// The same rule applies to new values: a ListId that cannot be remapped raises an
		// exception before the row is added.
		if (!listMap.TryGetValue(listValue.ListId, out int localList))
		{
			throw new Exception();
		}
		newItem.ListId = localList;
		context.ListValues.Add(newItem);
		await context.SaveChangesAsync();
	}

	/// <summary>
	/// Public because query imports need the connection map too. It returns exported-Id to local-Id
	/// pairs for every connection in the import.
	/// </summary>
	public static async Task<Dictionary<int, int>> ImportDbConnections(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner)
	{
		Ensure.That(import).IsNotNull();

		var mapOldToNewIdList = new Dictionary<int, int>();
		if (import.DatabaseConnections is not null)
		{
			foreach (var databaseConnection in import.DatabaseConnections)
			{
				var localDatabaseConnectionId = databaseConnection.Id;
				var newDatabaseConnection = await context.ImportDbConnection(databaseConnection, collisionOptions, owner);
				mapOldToNewIdList.Add(localDatabaseConnectionId, newDatabaseConnection.Id);
			}
		}
		return mapOldToNewIdList;
	}

	/// <summary>
	/// Creates, updates or reuses one database connection row by UniqueId, following the class's
	/// collision rule.
	/// </summary>
	private static async Task<Common.Domain.Model.DatabaseConnection> ImportDbConnection(this AppDbContext context, Common.Domain.Model.DatabaseConnection databaseConnection, CollisionOptions collisionOptions, string owner)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(databaseConnection).IsNotNull();

		var timestamp = DateTime.Now.ToUniversalTime();

		var existingItem = await context.DatabaseConnections.FirstOrDefaultAsync(d => d.UniqueId == databaseConnection.UniqueId);
		if (collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return existingItem;
		}

		if (((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.Name = databaseConnection.Name;
			existingItem.Description = databaseConnection.Description;
			existingItem.AuthenticationType = databaseConnection.AuthenticationType;
			existingItem.Deleted = databaseConnection.Deleted;
			existingItem.DataSource = databaseConnection.DataSource;
			existingItem.InitialCatalog = databaseConnection.InitialCatalog;
			// On overwrite, the exported Owner is kept. New rows take the caller's owner instead.
			existingItem.Owner = databaseConnection.Owner;
			existingItem.UserId = databaseConnection.UserId;
			existingItem.Created = databaseConnection.Created;
			existingItem.Updated = timestamp;
			existingItem.UniqueId = databaseConnection.UniqueId;
			await context.SaveChangesAsync();
			return existingItem;
		}

		var newItem = new Common.Domain.Model.DatabaseConnection
		{
			Name = databaseConnection.Name,
			Description = databaseConnection.Description,
			AuthenticationType = databaseConnection.AuthenticationType,
			Deleted = databaseConnection.Deleted,
			DataSource = databaseConnection.DataSource,
			InitialCatalog = databaseConnection.InitialCatalog,
			Owner = owner,
			UserId = databaseConnection.UserId,
			Created = timestamp,
			Updated = timestamp,
			UniqueId = existingItem == null ? databaseConnection.UniqueId : Guid.NewGuid(),
		};
		var added = context.DatabaseConnections.Add(newItem);
		await context.SaveChangesAsync();

		return added.Entity;
	}

	/// <summary>
	/// Imports queries with their connections, outputs, output-bound parameters and field
	/// parameters, in that order. This overload takes four arguments and so is distinct from the
	/// private map-returning ImportQueries below.
	/// </summary>
	public static async Task ImportQueries(this AppDbContext context, DbQueryImportExport queryImport, CollisionOptions collisionOptions, string owner)
	{
		var connectionMap = await context.ImportDbConnections(queryImport, collisionOptions, owner);
		var queryMap = await context.ImportQueries(queryImport, collisionOptions, owner, connectionMap);
		var queryOutputMap = await context.ImportQueryOutputs(queryImport, collisionOptions, queryMap);
		await context.ImportQueryParameters(queryImport, collisionOptions, queryMap, queryOutputMap);
		await context.ImportFieldParameters(queryImport, collisionOptions, queryMap);
	}

	/// <summary>
	/// Returns a map from each query's exported Id to its local Id. Outputs, parameters and fields
	/// all remap QueryId through it.
	/// </summary>
	private static async Task<Dictionary<int, int>> ImportQueries(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner, Dictionary<int, int> connectionMap)
	{
		Ensure.That(import).IsNotNull();

		var mapOldToNewIdList = new Dictionary<int, int>();
		if (import.Queries is not null)
		{
			foreach (var query in import.Queries)
			{
				var localQueryId = query.Id;
				var newQuery = await context.ImportQuery(query, collisionOptions, owner, connectionMap);
				mapOldToNewIdList.Add(localQueryId, newQuery.Id);
			}
		}
		return mapOldToNewIdList;
	}

	/// <summary>
	/// Imports one query. Its ConnectionId must be present in connectionMap, so the connection must
	/// travel in the same export.
	/// </summary>
	private static async Task<Common.Domain.Model.Query> ImportQuery(this AppDbContext context, Common.Domain.Model.Query query, CollisionOptions collisionOptions, string owner, Dictionary<int, int> connectionMap)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(query).IsNotNull();

		var timestamp = DateTime.Now.ToUniversalTime();

		var existingItem = await context.Queries.FirstOrDefaultAsync(q => q.UniqueId == query.UniqueId);
		
		if (collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return existingItem;
		}

		if (((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.CommandType = query.CommandType;
			existingItem.CommandText = query.CommandText;
			existingItem.Name = query.Name;
			existingItem.Description = query.Description;
			existingItem.Deleted = query.Deleted;
			existingItem.Owner = query.Owner;
			existingItem.Created = query.Created;
			existingItem.Updated = timestamp;
			existingItem.UniqueId = query.UniqueId;
			// A connection not found in the map aborts with an exception. The scalar changes above
			// stay on the tracked entity without being saved here.
			if (!connectionMap.TryGetValue(query.ConnectionId, out int connectionId))
			{
				throw new Exception();
			}
			existingItem.ConnectionId = connectionId;
			await context.SaveChangesAsync();
			return existingItem;
		}

		var newItem = new Common.Domain.Model.Query
		{
			CommandType = query.CommandType,
			CommandText = query.CommandText,
			Name = query.Name,
			Description = query.Description,
			Deleted = query.Deleted,
			Owner = owner,
			Created = timestamp,
			Updated = timestamp,
			UniqueId = existingItem == null ? query.UniqueId : Guid.NewGuid(),
		};
		// New queries also need a mapped connection; otherwise an exception is thrown before the
		// row is added.
		if (!connectionMap.TryGetValue(query.ConnectionId, out int connectionId2))
		{
			throw new Exception();
		}
		newItem.ConnectionId = connectionId2;
		var added = context.Queries.Add(newItem);
		await context.SaveChangesAsync();

		return added.Entity;
	}

	/// <summary>
	/// Field parameters bind query parameter names to field names. Each needs its query in
	/// queryMap.
	/// </summary>
	private static async Task ImportFieldParameters(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
	{
		Ensure.That(import).IsNotNull();
		if (import.FieldParameters is not null)
		{
			foreach (var fieldParameter in import.FieldParameters)
			{
				await context.ImportFieldParameter(fieldParameter, collisionOptions, queryMap);
			}
		}
	}

	/// <summary>
	/// Imports one field parameter. It has no timestamps, and its QueryId must be remapped through
	/// queryMap or the import throws.
	/// </summary>
	private static async Task ImportFieldParameter(this AppDbContext context, FieldParameter fieldParameter, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(fieldParameter).IsNotNull();

		var existingItem = await context.FieldParameters.FirstOrDefaultAsync(p => p.UniqueId == fieldParameter.UniqueId);
		
		if (collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return;
		}

		if (((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.ParameterName = fieldParameter.ParameterName;
			existingItem.Deleted = fieldParameter.Deleted;
			existingItem.FieldName = fieldParameter.FieldName;
			existingItem.UniqueId = fieldParameter.UniqueId;
			if (!queryMap.TryGetValue(fieldParameter.QueryId, out int localQueryId))
			{
				throw new Exception();
			}
			existingItem.QueryId = localQueryId;
			await context.SaveChangesAsync();
			return;
		}

		var newItem = new FieldParameter
		{
			ParameterName = fieldParameter.ParameterName,
			Deleted = fieldParameter.Deleted,
			FieldName = fieldParameter.FieldName,
			UniqueId = existingItem == null ? fieldParameter.UniqueId : Guid.NewGuid(),
		};
		if (!queryMap.TryGetValue(fieldParameter.QueryId, out int localQueryId2))
		{
			throw new Exception();
		}
		newItem.QueryId = localQueryId2;
		context.FieldParameters.Add(newItem);
		await context.SaveChangesAsync();
	}

	/// <summary>
	/// Returns a map from each output's exported Id to its local Id, which query parameters need
	/// for QueryOutputId.
	/// </summary>
	private static async Task<Dictionary<int, int>> ImportQueryOutputs(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
	{
		Ensure.That(import).IsNotNull();

		var mapOldToNewIdList = new Dictionary<int, int>();
		if (import.QueryOutputs is not null)
		{
			foreach (var queryOutput in import.QueryOutputs)
			{
				var localQueryOutputId = queryOutput.Id;
				var newQueryOutput = await context.ImportQueryOutput(queryOutput, collisionOptions, queryMap);
				mapOldToNewIdList.Add(localQueryOutputId, newQueryOutput.Id);
			}
		}
		return mapOldToNewIdList;
	}

	/// <summary>
	/// Imports one query output column under its remapped query and returns the entity so its Id
	/// can go into the map.
	/// </summary>
	private static async Task<Common.Domain.Model.QueryOutput> ImportQueryOutput(this AppDbContext context, Common.Domain.Model.QueryOutput queryOutput, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(queryOutput).IsNotNull();

		var existingItem = await context.QueryOutputs.FirstOrDefaultAsync(o => o.UniqueId == queryOutput.UniqueId);
		
		if (collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return existingItem;
		}

		if (((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.ColumnName = queryOutput.ColumnName;
			existingItem.Deleted = queryOutput.Deleted;
			existingItem.UniqueId = queryOutput.UniqueId;
			if (!queryMap.TryGetValue(queryOutput.QueryId, out int localQueryId))
			{
				throw new Exception();
			}
			existingItem.QueryId = localQueryId;
			await context.SaveChangesAsync();
			return existingItem;
		}

		var newItem = new Common.Domain.Model.QueryOutput
		{
			ColumnName = queryOutput.ColumnName,
			Deleted = queryOutput.Deleted,
			UniqueId = existingItem == null ? queryOutput.UniqueId : Guid.NewGuid(),
		};
		// An output whose query is missing from queryMap stops the import with an exception before
		// anything is added.
		if (!queryMap.TryGetValue(queryOutput.QueryId, out int localQueryId2))
		{
			throw new Exception();
		}
		newItem.QueryId = localQueryId2;
		var added = context.QueryOutputs.Add(newItem);
		await context.SaveChangesAsync();

		return added.Entity;
	}

	private static async Task ImportQueryParameters(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> queryMap, Dictionary<int, int> queryOutputMap)
	{
		Ensure.That(import).IsNotNull();
		if (import.QueryParameters is not null)
		{
			foreach (var queryParameter in import.QueryParameters)
			{
				await context.ImportQueryParameter(queryParameter, collisionOptions, queryMap, queryOutputMap);
			}
		}
	}

	/// <summary>
	/// Imports one query parameter. It needs both its QueryId and its QueryOutputId remapped, so
	/// ImportQueryOutputs must have run first.
	/// </summary>
	private static async Task ImportQueryParameter(this AppDbContext context, QueryParameter queryParameter, CollisionOptions collisionOptions, Dictionary<int, int> queryMap, Dictionary<int, int> queryOutputMap)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(queryParameter).IsNotNull();

		var existingItem = await context.QueryParameters.FirstOrDefaultAsync(p => p.UniqueId == queryParameter.UniqueId);
		
		if (collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return;
		}

		if (((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.ParameterName = queryParameter.ParameterName;
			existingItem.Deleted = queryParameter.Deleted;
			existingItem.UniqueId = queryParameter.UniqueId;
			if (!queryMap.TryGetValue(queryParameter.QueryId, out int localQueryId))
			{
				throw new Exception();
			}
			existingItem.QueryId = localQueryId;
			// The output lookup comes after the query lookup. Either one missing raises an
			// exception, and nothing is saved for this parameter.
			if (!queryOutputMap.TryGetValue(queryParameter.QueryOutputId, out int localQueryOutputId))
			{
				throw new Exception();
			}
			existingItem.QueryOutputId = localQueryOutputId;
			await context.SaveChangesAsync();
			return;
		}

		var newItem = new Common.Domain.Model.QueryParameter
		{
			ParameterName = queryParameter.ParameterName,
			Deleted = queryParameter.Deleted,
			UniqueId = existingItem == null ? queryParameter.UniqueId : Guid.NewGuid(),
		};
		if (!queryMap.TryGetValue(queryParameter.QueryId, out int localQueryId2))
		{
			throw new Exception();
		}
		newItem.QueryId = localQueryId2;
		if (!queryOutputMap.TryGetValue(queryParameter.QueryOutputId, out int localQueryOutputId2))
		{
			throw new Exception();
		}
		newItem.QueryOutputId = localQueryOutputId2;
		context.QueryParameters.Add(newItem);
		await context.SaveChangesAsync();
	}

	/// <summary>
	/// Imports a wiki tree under an optional folder. It imports no supporting records, because wiki
	/// items reference no lists or queries.
	/// </summary>
	public static async Task ImportWikiItems(this AppDbContext context, WikiItem? parentFolder, WikiItemImportExport wikiItemImport, CollisionOptions collisionOptions, string owner)
	{
		Guid? parentUniqueId = wikiItemImport.ParentUniqueId;
		if (wikiItemImport.WikiItems is not null)
		{
			foreach (var wikiItem in wikiItemImport.WikiItems)
			{
				await context.ImportWikiItem(parentFolder, wikiItem, collisionOptions, owner, parentUniqueId);
			}
		}
	}

	/// <summary>
	/// Imports one wiki item and then its children, with the saved item as their folder and the
	/// exported UniqueId as their expected parent.
	/// </summary>
	private static async Task ImportWikiItem(this AppDbContext context, WikiItem? parentFolder, WikiItem wikiItem, CollisionOptions collisionOptions, string owner, Guid? parentUniqueId = null)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(wikiItem).IsNotNull();

		var existingItem = await context.DoImportWikiItem(parentFolder, wikiItem, collisionOptions, owner, parentUniqueId);

		if (existingItem is not null && wikiItem.Children is not null)
		{
			foreach (var childItem in wikiItem.Children)
			{
				await context.ImportWikiItem(existingItem, childItem, collisionOptions, owner, wikiItem.UniqueId);
			}
		}
	}

	/// <summary>
	/// Creates, updates or reuses one wiki item row. It changes the imported object's ItemParentId
	/// so both write branches place the row under parentFolder.
	/// </summary>
	private static async Task<WikiItem> DoImportWikiItem(this AppDbContext context, WikiItem? parentFolder, WikiItem wikiItem, CollisionOptions collisionOptions, string owner, Guid? parentUniqueId = null)
	{
		Ensure.That(context).IsNotNull();
		Ensure.That(wikiItem).IsNotNull();

		wikiItem.ItemParentId = parentFolder?.Id;

		var timestamp = DateTime.Now.ToUniversalTime();

		var existingItem = await context.WikiItems.FirstOrDefaultAsync(s => s.UniqueId == wikiItem.UniqueId);

		// Unlike offerings, a null parentUniqueId does not always match here. For example, with no
		// target folder and parentUniqueId null, null equals null and the check passes. With a
		// target folder and parentUniqueId null, it fails and a copy is created.
		var parentMatches = parentFolder?.UniqueId == parentUniqueId;

		if (parentMatches && collisionOptions == CollisionOptions.Keep && existingItem is not null && !existingItem.Deleted)
		{
			return existingItem;
		}

		// Overwrite moves the stored item under parentFolder, because ItemParentId was set on
		// wikiItem above.
		if (parentMatches &&
			((collisionOptions == CollisionOptions.Overwrite) || ((collisionOptions == CollisionOptions.Keep) && existingItem is not null && existingItem.Deleted)) && existingItem is not null)
		{
			existingItem.Name = wikiItem.Name;
			existingItem.Description = wikiItem.Description;
			existingItem.Active = wikiItem.Active;
			existingItem.AdSecurityGroup = wikiItem.AdSecurityGroup;
			existingItem.Deleted = wikiItem.Deleted;
			existingItem.ItemParentId = wikiItem.ItemParentId;
			existingItem.WikiItemType = wikiItem.WikiItemType;
			existingItem.Owner = wikiItem.Owner;
			existingItem.Created = wikiItem.Created;
			existingItem.UniqueId = wikiItem.UniqueId;
			existingItem.Text = wikiItem.Text;
			existingItem.Updated = timestamp;

			await context.SaveChangesAsync();

			return existingItem;
		}

		// Copies get a fresh Guid when a row matched but the parent check or collision option
		// ruled out reuse. Their children then fail their own parent check and are copied too.
		var newItem = new WikiItem
		{
			Name = wikiItem.Name,
			Description = wikiItem.Description,
			Active = wikiItem.Active,
			AdSecurityGroup = wikiItem.AdSecurityGroup,
			Deleted = wikiItem.Deleted,
			ItemParentId = wikiItem.ItemParentId,
			WikiItemType = wikiItem.WikiItemType,
			Owner = owner,
			Created = timestamp,
			Updated = timestamp,
			UniqueId = existingItem == null ? wikiItem.UniqueId : Guid.NewGuid(),
			Text = wikiItem.Text,
		};

		// Saving here fills the generated Id, which the recursive call in ImportWikiItem uses as
		// the children's ItemParentId.
		var added = context.WikiItems.Add(newItem);
		await context.SaveChangesAsync();

		return added.Entity;
	}
}
