/*
 * Extends query pipelines with three composable steps: an optional AutoFilterer filter, an
 * ordering built from a column-to-direction dictionary, and a row restriction on requests by the
 * caller's authorization. Each step returns a query that has not yet run, so callers chain them
 * and the database executes the combined query only when it is materialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using AutoFilterer.Abstractions;
using AutoFilterer.Extensions;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    /// <summary>
    /// These are extension functions for queryable objects
    /// </summary>
    public static class QueryableExtensions
    {
        /// <summary>
        /// Apply a specific filter on the data that is coming
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="source">Data</param>
        /// <param name="filter">Filter</param>
        /// <returns></returns>
        public static IQueryable<T> ApplyQueryFilter<T>(this IQueryable<T> source, IFilter filter)
        {
            // A null filter leaves the query unchanged instead of failing.
            if (filter != null)
            {
                source = source.ApplyFilter(filter);
            }

            return source;
        }

        /// <summary>
        /// Apply a specific sort on the data that is coming
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="source">Data</param>
        /// <param name="sort">Sort order</param>
        /// <returns></returns>
        public static IQueryable<T> ApplySort<T>(this IQueryable<T> source, IDictionary<string, SortOrder> sort)
        {
            // The dictionary must not be null; an empty one adds no ordering.
            if (!sort.Any())
            {
                return source;
            }

            var orderByQuery = new System.Text.StringBuilder();
            foreach (var (propName, value) in sort)
            {
                // Each entry becomes a Dynamic LINQ clause with the enum written by name, so
                // {Name: Ascending, Created: Descending} builds "Name Ascending, Created
                // Descending, " before trimming.
                orderByQuery.Append($"{propName} {value}, ");
            }

            // Trimming removes only the trailing separator; earlier keys sort first.
            var orderBy = orderByQuery.ToString().TrimEnd(',', ' ');
            return source.OrderBy(orderBy);
        }

        public static IQueryable<Request> ApplyAuthorizationFilter(this IQueryable<Request> requestQuery, AuthorizationInfo authorizationInfo)
        {
            // Kept as an expression tree so EF Core can translate it to SQL: a request is visible
            // if its offering is in the approval/team set, or if the user requested it and either
            // its offering is in the security set or the user is a developer.
            Expression<Func<Request, bool>> shouldBeAuthorized = r => 
                    authorizationInfo.AuthorizedOfferings.ForApprovalAndTeamGroups.Contains(r.OfferingId)
                    || (authorizationInfo.AuthorizedOfferings.ForSecurityGroups.Contains(r.OfferingId)
                        && r.RequestedBy == authorizationInfo.CurrentUser)
                    || (authorizationInfo.CurrentUserIsDeveloper
                        && r.RequestedBy == authorizationInfo.CurrentUser)
                    ;

            // Admins and reporters skip the restriction and see every request.
            if (!(authorizationInfo.CurrentUserIsAdmin || authorizationInfo.CurrentUserIsReporter))
            {
                requestQuery = requestQuery.Where(shouldBeAuthorized);
            }
            return requestQuery;
            
        }
    }
}
