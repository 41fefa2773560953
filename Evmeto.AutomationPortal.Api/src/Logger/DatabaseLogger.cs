using Evmeto.AutomationPortal.Api.Domain.Repository;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Logger;

/// <summary>
/// One Log row per entry: category, event id, formatted message, numeric level, the exception's
/// stack trace (if any) and the time in UTC.
/// </summary>
public class DatabaseLogger : ILogger
{
    private readonly string _category;
    private readonly IDatabaseClient _databaseClient;

    public DatabaseLogger(string category, IDatabaseClient databaseClient)
    {
        _category = category;
        _databaseClient = databaseClient;
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, System.Exception? exception, Func<TState, System.Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        _databaseClient.InsertLog(_category, eventId.Id, formatter(state, exception), (int)logLevel, exception, DateTime.UtcNow);
    }
}
