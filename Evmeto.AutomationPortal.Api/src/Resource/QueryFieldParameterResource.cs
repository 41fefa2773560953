namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Links a query parameter name to the form field that receives its data; Id is nullable,
    /// unlike QueryId.
    /// </summary>
    public class QueryFieldParameterResource
    {
        /// <summary>
        /// Id of the QueryFieldParameter
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// Id of the Query this QueryFieldParameter belongs to
        /// </summary>
        public int QueryId { get; set; }

        /// <summary>
        /// Implemented only on field that have PassQueryData on
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// The field that will receive data from output of source query
        /// </summary>
        public string FieldName { get; set; }
    }
}
