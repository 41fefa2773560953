namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Maps one database query parameter to the field whose value supplies it.
    /// </summary>
    public class FieldParameterResource
    {
        public int Id { get; set; }

        /// <summary>
        /// The ID of the DB query this parameter is for.
        /// </summary>
        public int QueryId { get; set; }

        /// <summary>
        /// The name of the parameter in the database to map to
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// the name of the field in the field list to get the value from
        /// </summary>
        public string FieldName { get; set; }
    }
}
