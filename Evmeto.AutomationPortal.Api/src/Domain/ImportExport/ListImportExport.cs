/*
 * List import/export container whose collections all come from the ImportExport base.
 */
namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	public class ListImportExport : ImportExport
	{
	}
}
