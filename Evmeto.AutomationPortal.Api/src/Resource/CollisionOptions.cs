using System.Xml.Serialization;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     What to do on finding item collisions on import
/// </summary>
public enum CollisionOptions
{
    /// <summary>
    /// Import files carry these as the strings "0", "1" and "2", so changing a Name breaks files
    /// already exported, while reordering members does not.
    /// </summary>
    [XmlEnum(Name = "0")]
    Duplicate,
    [XmlEnum(Name = "1")]
    Overwrite,
    [XmlEnum(Name = "2")]
    Keep,
}
