/*
 * License kinds; XmlSerializer writes and reads them by name, not number.
 */
namespace Evmeto.Management.Common.DotNet.Model
{
    public enum PortalLicenseType
    {
        Production = 0,
        NonProduction = 1,
        Evaluation = 2
    }
}
