namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents an export operation, including the exported content and its content type.
	/// </summary>
	public class Export
	{
		/// <summary>
		/// Gets the content of the export (JSON, YAML).
		/// </summary>
		public byte[] Content { get; set; }

		/// <summary>
		/// Gets the content type of the exported file (e.g., application/json, text/yaml).
		/// </summary>
		public string ContentType { get; set; }
	}
}
