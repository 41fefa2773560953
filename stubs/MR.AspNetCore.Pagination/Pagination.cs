// Stand-in for the MR.AspNetCore.Pagination package, which NuGet does not serve here: only the members this
// repository calls.
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MR.EntityFrameworkCore.KeysetPagination;

namespace MR.AspNetCore.Pagination
{
    /// <summary>One page in natural order, the number of rows in the whole filtered source, and whether pages lie before and after it.</summary>
    public record KeysetPaginationResult<T>(IReadOnlyList<T> Data, int TotalCount, int PageSize, bool HasPrevious, bool HasNext);

    /// <summary>Which page to read: First, Last, or the page After or Before the row with the given id.</summary>
    public class KeysetQueryModel
    {
        public int? Size { get; set; }
        public string? After { get; set; }
        public string? Before { get; set; }
        public bool First { get; set; }
        public bool Last { get; set; }
    }

    /// <summary>The query-string keys the page is read from.</summary>
    public class PaginationOptions
    {
        public string PageSizeQueryParameterName { get; set; } = "page.size";
        public string FirstQueryParameterName { get; set; } = "page.first";
        public string BeforeQueryParameterName { get; set; } = "page.before";
        public string AfterQueryParameterName { get; set; } = "page.after";
        public string LastQueryParameterName { get; set; } = "page.last";
        public bool CanChangeSizeFromQuery { get; set; }
    }

    public interface IPaginationService
    {
        /// <summary>Pages the source as the current request's query string asks (page.first/before/after/last).</summary>
        Task<KeysetPaginationResult<T>> KeysetPaginateAsync<T>(IQueryable<T> source, Action<KeysetPaginationBuilder<T>> builderAction,
            Func<string, Task<T?>> getReferenceAsync, int? pageSize = null);

        /// <summary>Pages the source as the model asks.</summary>
        Task<KeysetPaginationResult<T>> KeysetPaginateAsync<T>(IQueryable<T> source, Action<KeysetPaginationBuilder<T>> builderAction,
            Func<string, Task<T?>> getReferenceAsync, KeysetQueryModel queryModel);
    }

    public static class PaginationServiceCollectionExtensions
    {
        public static IServiceCollection AddPagination(this IServiceCollection services, Action<PaginationOptions> configure)
        {
            services.Configure(configure);
            services.AddHttpContextAccessor();
            services.AddScoped<IPaginationService, PaginationService>();
            return services;
        }
    }

    internal sealed class PaginationService(IHttpContextAccessor httpContextAccessor, IOptions<PaginationOptions> options) : IPaginationService
    {
        private const int DefaultSize = 20;

        private PaginationOptions Options => options.Value;

        private IQueryCollection? Query => httpContextAccessor.HttpContext?.Request.Query;

        public Task<KeysetPaginationResult<T>> KeysetPaginateAsync<T>(IQueryable<T> source, Action<KeysetPaginationBuilder<T>> builderAction,
            Func<string, Task<T?>> getReferenceAsync, int? pageSize = null)
        {
            var queryModel = new KeysetQueryModel
            {
                Size = pageSize,
                First = Flag(Options.FirstQueryParameterName),
                Last = Flag(Options.LastQueryParameterName),
                After = Text(Options.AfterQueryParameterName),
                Before = Text(Options.BeforeQueryParameterName)
            };
            return KeysetPaginateAsync(source, builderAction, getReferenceAsync, queryModel);
        }

        public async Task<KeysetPaginationResult<T>> KeysetPaginateAsync<T>(IQueryable<T> source, Action<KeysetPaginationBuilder<T>> builderAction,
            Func<string, Task<T?>> getReferenceAsync, KeysetQueryModel queryModel)
        {
            var builder = new KeysetPaginationBuilder<T>();
            builderAction(builder);

            var size = queryModel.Size
                ?? (Options.CanChangeSizeFromQuery && int.TryParse(Text(Options.PageSizeQueryParameterName), out var querySize) && querySize > 0 ? querySize : DefaultSize);
            var totalCount = await source.CountAsync();

            // last: from the end backwards; after: forwards past the reference row; before: backwards from it;
            // otherwise (or first, or a reference id that finds no row) the first page.
            var backward = queryModel.Last;
            var reference = default(T);
            if (!queryModel.Last && !queryModel.First)
            {
                if (queryModel.After is not null)
                    reference = await getReferenceAsync(queryModel.After);
                else if (queryModel.Before is not null)
                    backward = (reference = await getReferenceAsync(queryModel.Before)) is not null;
            }

            var page = reference is null ? source : source.Where(builder.Beyond(reference, backward));
            var data = await builder.OrderBy(page, backward).Take(size + 1).ToListAsync();
            var more = data.Count > size;
            if (more)
                data.RemoveAt(size);
            if (backward)
                data.Reverse();

            // The side paged away from holds at least the reference row, unless the filter drops it.
            var behind = reference is not null && await source.AnyAsync(builder.Beyond(reference, !backward, orEqual: true));
            return new KeysetPaginationResult<T>(data, totalCount, size,
                HasPrevious: backward ? more : behind,
                HasNext: backward ? behind : more);
        }

        private string? Text(string name) => Query?[name].FirstOrDefault();

        /// <summary>A key counts as set unless its value says false: ?page.last, ?page.last=true.</summary>
        private bool Flag(string name) => Query?.TryGetValue(name, out var value) == true && !(bool.TryParse(value, out var flag) && !flag);
    }
}
