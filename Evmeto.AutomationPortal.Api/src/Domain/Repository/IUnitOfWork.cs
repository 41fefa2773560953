/*
 * Declares completion of pending work and the start of an EF Core transaction.
 */
using Microsoft.EntityFrameworkCore.Storage;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IUnitOfWork
{
  Task CompleteAsync();

  /// <summary>
  /// The returned IDbContextTransaction is the caller's to commit or roll back and then dispose.
  /// </summary>
  Task<IDbContextTransaction> BeginTransactionAsync();
}
