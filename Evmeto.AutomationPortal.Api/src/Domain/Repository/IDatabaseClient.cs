/*
 * Writes a log entry with level, event id, optional exception and timestamp; returns proxy
 * settings.
 */
using Evmeto.AutomationPortal.Common.WebProxy;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;
public interface IDatabaseClient
{
	void InsertLog(string category, int eventId, string logMessage, int logLevel, System.Exception? exception, DateTime created);

	ProxySettings GetProxySettings();
}
