using Evmeto.AutomationPortal.Api.Domain.Repository;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Logger;

/// <summary>
/// Logger provider that writes entries to the Log table through IDatabaseClient.InsertLog, where the
/// Logs pages read them. The levels it receives are set under Logging:Database in appsettings.
/// </summary>
[ProviderAlias("Database")]
public class DatabaseLoggerProvider : ILoggerProvider
{
    private readonly IDatabaseClient _databaseClient;

    public DatabaseLoggerProvider(IDatabaseClient databaseClient) =>
        _databaseClient = databaseClient;

    public ILogger CreateLogger(string categoryName) =>
        new DatabaseLogger(categoryName, _databaseClient);

    public void Dispose()
    {
    }
}
