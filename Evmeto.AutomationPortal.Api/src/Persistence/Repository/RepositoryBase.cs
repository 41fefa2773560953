using System;
using AutoFilterer.Types;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public abstract class RepositoryBase
{
    protected RepositoryBase(AppDbContext context, IPaginationService paginationService,
        IModelSerializer modelSerializer)
    {
        Context = context;
        PaginationService = paginationService;
        ModelSerializer = modelSerializer;
    }

    protected AppDbContext Context { get; }

    protected IPaginationService PaginationService { get; }

    protected IModelSerializer ModelSerializer { get; }

    /// <summary>For keyset pagination the reference column should be unique and sequential
    ///
    /// eg creationDates are unique but not particularly sequential because Requests might not be approved in the correct order, so that is not a good reference field to use. Name is also not unique because multiple requests can have the same name, and console resources are unique across sources, not within them.
    ///
    /// The Id column is therefore the most sensible candidate for use as the sort reference column</summary>
    /// <remarks>If we want to sort by name, we need to do an additional search, so the name is unique, we should add the name to the search parameter</remarks>
    /// <typeparam name="T">The type of the model</typeparam>
    /// <typeparam name="TProp">The type of the sort property</typeparam>
    /// <param name="builder">The keyset pagination builder</param>
    /// <param name="sortValue">The sort value (ascending or descending)</param>
    /// <param name="propertyExpression">The expression for the sorting property</param>
    /// <returns></returns>
    protected static KeysetPaginationBuilder<T> BuildKeysetPaginationSort<T, TProp>(KeysetPaginationBuilder<T> builder,
        SortOrder sortValue,
        System.Linq.Expressions.Expression<Func<T, TProp>> propertyExpression) where T : class
    {
        // Anything other than Descending sorts ascending.
        builder = sortValue == SortOrder.Descending
            ? builder.Descending(propertyExpression)
            : builder.Ascending(propertyExpression);
        return builder;
    }

    /// <summary>
    /// Standard ID parsing. Throw an exception here if it fails.
    /// </summary>
    /// <typeparam name="T">The type to get an ID for</typeparam>
    /// <param name="id">The ID string</param>
    /// <exception cref="Domain.Exception.PortalApiException">The ID was invalid</exception>
    /// <returns></returns>
    protected static int GetId<T>(string id)
    {
        // Non-numeric, empty, null or out-of-range text fails here and becomes a
        // PortalApiException naming the expected type.
        if (!int.TryParse(id, out var intId))
        {
            throw new Domain.Exception.PortalApiException($"'{id}' is not a valid ID for type {typeof(T).Name}.");
        }

        return intId;
    }

    protected static KeysetQueryModel KeysetQueryModel(RequestQuery query)
    {
        // Throws when the query is null, before any paging value is read.
        EnsureArg.IsNotNull(query, nameof(query));

        // Missing after or before ids stay null; missing first or last page flags become false.
        // For example, AfterId 42 becomes "42".
        var keysetQueryModel = new KeysetQueryModel
        {
            Size = query.PageSize,
            After = query.AfterId?.ToString(),
            Before = query.BeforeId?.ToString(),
            First = query.FirstPage ?? default,
            Last = query.LastPage ?? default
        };
        return keysetQueryModel;
    }
}
