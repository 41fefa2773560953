namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a feedback import operation.
	/// </summary>
	public class FeedbackImport : Import
	{
	}
}
