using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
    /// <summary>
    /// Represents an import operation, including file content details and collision handling options.
    /// </summary>
    public class Import
	{
        ///<summary>
        /// Gets the content of the import file (JSON, YAML).
        ///</summary>
        public byte[] Content { get; set; }

		/// <summary>
		/// Gets the content type of the imported file (e.g., application/json, text/yaml).
		/// </summary>
		public string ContentType { get; set; }

		/// <summary>
		/// Gets or sets the collision options for handling conflicts.
		/// </summary>
		public CollisionOptions CollisionOptions { get; set; } = CollisionOptions.Keep;
	}
}
