namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// One output column of a query; QueryParameterResource points at it through QueryOutputId.
    /// </summary>
    public class QueryOutputResource
    {
        /// <summary>
        /// Id of the QueryOutput
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// Id of the Query this QueryOutput belongs to
        /// </summary>
        public int QueryId { get; set; }

        /// <summary>
        /// Implemented only on data query runbook.  The column name in the sql output of data query
        /// </summary>
        public string ColumnName { get; set; }
    }
}
