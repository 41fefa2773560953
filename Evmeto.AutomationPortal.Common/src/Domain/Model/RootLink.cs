using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// Keyless, so EF can read these rows but never track or update them.
    /// </summary>
    [Keyless]
    public class RootLink
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
