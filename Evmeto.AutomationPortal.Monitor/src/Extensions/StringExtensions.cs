/*
 * Shortens a string to a given maximum length, passing null, empty and already-short strings
 * through unchanged.
 */
using System;
using System.Text;

namespace Evmeto.AutomationPortal.Monitor.Extensions
{
    public static class StringExtensions
    {
        public static string? Truncate(this string? str, int maxLength)
        {
            if (maxLength < 0)
            {
                throw new ArgumentException($"{nameof(maxLength)} must be greater than or equal to zero");
            }

            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            if (str.Length <= maxLength)
            {
                return str;
            }

            // Setting Length cuts the buffer, so "abcdef" with maxLength 3 yields "abc"; a
            // negative maxLength was rejected above.
            StringBuilder sb = new StringBuilder(maxLength);
            sb.Append(str);
            sb.Length = maxLength;

            return sb.ToString();
        }
    }
}
