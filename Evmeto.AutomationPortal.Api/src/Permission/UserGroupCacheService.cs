/*
 * Holds one size-limited MemoryCache together with the expiry settings passed at construction,
 * which are only stored here and not applied to the cache.
 */
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Microsoft.Extensions.Caching.Memory;

namespace Evmeto.AutomationPortal.Api.Permission
{
    public class UserGroupCacheService(int sizeLimit, int slidingExpiration, int setAbsoluteExpiration) : IUserGroupCacheService
    {
        /// <summary>
        /// With SizeLimit set, each entry added must give a Size, or MemoryCache throws.
        /// </summary>
        public MemoryCache Cache { get; } = new MemoryCache(new MemoryCacheOptions { SizeLimit = sizeLimit });
        public int SizeLimit { get; } = sizeLimit;
        public int SlidingExpiration { get; } = slidingExpiration;
        public int SetAbsoluteExpiration { get; } = setAbsoluteExpiration;
    }
}
