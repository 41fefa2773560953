namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// One input parameter of a query. QueryOutputId and SourceQueryId are plain ints, so leaving
    /// them out of the body gives 0, not null. QueryOutputName, SourceQueryName and SourceQueryId
    /// are filled when queries are read and are not needed when modifying.
    /// </summary>
    public class QueryParameterResource
    {
        /// <summary>
        /// Id of the QueryParameter
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// Id of the Query this QueryParameter belongs to
        /// </summary>
        public int QueryId { get; set; }

        /// <summary>
        /// Name of the parameter from the SourceQuery to be passsed into this query
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Only required if set as a valueType QueryOutput. The Id of the QueryOutput being passed into this query OR BLANK if parameters are in 'static' or 'manual' modes
        /// </summary>
        public int QueryOutputId { get; set; }

        /// <summary>
        /// Name of the column being passed from the SourceQuery to this query.  THIS IS RETRIEVED VIA A join ON QueryOutputId - it is only populated in Query results (if it's even null/blank).  Doesn't need to be supplied when mondifying any Query.
        /// </summary>
        public string QueryOutputName { get; set; }

        /// <summary>
        /// The name of the Query passing data into this query - same situation as above - only returned on retrieving queries and isn't required when modifying.
        /// </summary>
        public string SourceQueryName { get; set; }

        /// <summary>
        /// The id of the Query passing the data into this query - same situation as above - only returned on retrieving queries and isn't required when modifying.
        /// </summary>
        public int SourceQueryId { get; set; }
    }
}
