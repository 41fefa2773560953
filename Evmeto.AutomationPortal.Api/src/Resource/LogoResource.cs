/*
 * Logo images for four variants: standard, compact, dark and dark compact. Each variant is stored
 * as raw bytes, a path and a content type.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class LogoResource
    {
        /// <summary>
        /// Every variant follows the same pattern of bytes, then path, then content type, so code
        /// that handles one variant can be mirrored for the others.
        /// </summary>
        public byte[] Logo { get; set; }

        public string LogoPath { get; set; }

        public string LogoContentType { get; set; }

        public byte[] LogoCompact { get; set; }

        public string LogoCompactPath { get; set; }

        public string LogoCompactContentType { get; set; }

        public byte[] LogoDark { get; set; }

        public string LogoDarkPath { get; set; }

        public string LogoDarkContentType { get; set; }

        public byte[] LogoDarkCompact { get; set; }

        public string LogoDarkCompactPath { get; set; }

        public string LogoDarkCompactContentType { get; set; }
    }
}
