/*
 * Portal license status returned by the API: the license object, validity, server id, and an
 * expiry that may be absent because it is nullable. It also holds the current user count, two
 * capacity flags and whether mobile is enabled.
 */
using System;
using Evmeto.Management.Common.DotNet.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class LicenseResource
    {
        public PortalLicense License { get; set; }

        public bool IsValid { get; set; }

        public string ServerId { get; set; }

        public bool IsLicenseNearingUserCapacity { get; set; }

        public DateTime? ExpiryDate { get; set; }

        public bool MobileEnabled { get; set; }

        public int CurrentUserCount { get; set; }

        public bool IsOverLicensedUserCapacity { get; set; }
    }
}
