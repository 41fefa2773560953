/*
 * Base for validators; GetDateTime is their single source of current local time.
 */
using System;

namespace Evmeto.Management.Common.DotNet.Licensing.Validator
{
    public abstract class Validator
    {
        protected static DateTime GetDateTime()
        {
            return DateTime.Now;
        }
    }
}
