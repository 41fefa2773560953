/*
 * Declares the contract for writing one log entry to a database.
 */
using System;

namespace Evmeto.AutomationPortal.Api.Domain.Logger;

public interface IDatabaseClient
{
    void InsertLog(string category, int eventId, string logMessage, int logLevel, Exception exception, DateTime created);
}
