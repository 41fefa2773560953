namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    // Wrapper class containing optional parameters for use in custom queries.
    public class CustomQuery
    {
        public IList<CustomQueryParameter>? Parameters { get; set; } = null;
        
        public string? Search { get; set; } = null;
        public string? Sort { get; set; } = null;
        public bool Descending { get; set; } = false;

        /// <summary>
        /// The first page of 50 rows is used unless the request overrides Offset or PageSize.
        /// </summary>
        public int? Offset { get; set; } = 0;
        public int? PageSize { get; set; } = 50;
    }

    // Key value pairs for passing SQL parameters
    public class CustomQueryParameter
    {
        /// <summary>
        /// Both may be null; nothing here validates them.
        /// </summary>
        public string? Name { get; set; }
        public string? Value { get; set; }
    }
}
