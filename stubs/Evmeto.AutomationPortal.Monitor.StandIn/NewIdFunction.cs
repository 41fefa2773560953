// Stand-in for SQL Server's newid(), which the model uses as a column default: registered as a SQLite function on every
// connection the stand-in starts open (the Monitor's, and the API's, which links this file).
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Evmeto.AutomationPortal.StandIn
{
    internal sealed class NewIdFunction : DbConnectionInterceptor
    {
        public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData) =>
            Register(connection);

        public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
        {
            Register(connection);
            return Task.CompletedTask;
        }

        // EF Core's SQLite provider stores a Guid as upper-case text.
        private static void Register(DbConnection connection) =>
            ((SqliteConnection)connection).CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), isDeterministic: false);
    }
}
