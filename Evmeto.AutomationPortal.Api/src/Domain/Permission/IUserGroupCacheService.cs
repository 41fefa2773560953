/*
 * Exposes a MemoryCache together with integer size and expiration settings for it.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Evmeto.AutomationPortal.Api.Domain.Permission;

public interface IUserGroupCacheService
{
	MemoryCache Cache { get; }
	int SizeLimit { get; }
	int SlidingExpiration { get; }
	int SetAbsoluteExpiration { get; }
}
