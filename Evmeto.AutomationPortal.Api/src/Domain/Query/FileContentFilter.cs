using AutoFilterer.Enums;
using AutoFilterer.Types;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    /// <summary>
    /// FileContentFilter filters File resource by Id, Name, FileName, ContentType
    /// </summary>
    public class FileContentFilter : FilterBase
    {
        /// <summary>
        /// Derives from FilterBase directly, not ObjectFilterBase like most filters here, so Id is
        /// listed itself and takes eq and ne only.
        /// </summary>
        public IdFilter? Id { get; set; }
        public StringFilter? Name { get; set; }
        public StringFilter? FileName { get; set; }
        public StringFilter? ContentType { get; set; }
    }
}
