using System.ComponentModel;

using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Base resource for sortable queries
    /// </summary>
    public abstract class SortableQueryResource
    {
        /// <summary>
        /// The list of properties used to sort the data both ascending/descending
        /// </summary>
        [FromQuery(Name = "sort")]
        public string Sort { get; set; }
    }

    /// <summary>
    /// Query resource that supports sorting and limiting
    /// </summary>
    public abstract class LimitedQueryResource : SortableQueryResource
    {
        /// <summary>
        /// Default limit to 50 results
        /// <para>Null is not accepted, API will use the default value</para>
        /// </summary>
        [FromQuery(Name = "limit")]
        [DefaultValue(50)]
        public int Limit { get; set; } = 50;
    }

    /// <summary>
    /// Query resource that supports sorting, limiting, and paging on custom id type
    /// </summary>
    public abstract class QueryResourceBase<TId> : LimitedQueryResource
    {
        /// <summary>
        /// Keyset paging; page.before and page.after take an item id rather than a page number.
        /// </summary>
        [FromQuery(Name = "page.first")]
        public bool? FirstPage { get; set; }

        /// <summary>
        /// For QueryResource TId is int?, so an absent value binds as null.
        /// </summary>
        [FromQuery(Name = "page.before")]
        public TId BeforeId { get; set; }

        [FromQuery(Name = "page.after")]
        public TId AfterId { get; set; }

        [FromQuery(Name = "page.last")]
        public bool? LastPage { get; set; }

        /// <summary>
        /// Defaults to 50, as Limit does; DefaultValue only documents the value, and the
        /// initializer is what sets it.
        /// </summary>
        [FromQuery(Name = "page.size")]
        [DefaultValue(50)]
        public int? PageSize { get; set; } = 50;
    }

    /// <summary>
    /// Query resource that supports sorting, limiting, and paging on auto increment custom id type
    /// </summary>
    public abstract class QueryResource : QueryResourceBase<int?>
    {
    }
}
