/*
 * Checks strings for markup by running them through an HTML sanitizer and returning true only when
 * the sanitizer's output matches the expected form of the input.
 */
using System.Net;
using Ganss.Xss;

namespace Evmeto.AutomationPortal.Api.Security;

public static class XssValidation
{
    public static bool IsStringSafe(string content)
    {
        var htmlSanitizer = new HtmlSanitizer();
        //html encode can convert \r\n in the browser to \n
        var formattedContent = content.Replace("\r\n", "\n");
        var sanitizedContent = htmlSanitizer.Sanitize(content); 
        if (formattedContent!=sanitizedContent) return false;
        return true;
    }

    public static bool IsQueryStringSafe(string queryString)
    {
        var htmlSanitizer = new HtmlSanitizer();
        var sanitizedQueryString = htmlSanitizer.Sanitize(queryString);
        // Apostrophe and double-quote entities are turned back into their characters, so only the
        // other encoded characters count in the comparison.
        var encoded = WebUtility.HtmlEncode(queryString).Replace("&#39;", "'").Replace("&quot;", "\"");
        if (encoded != sanitizedQueryString)
            return false;
        return true;
    }
}
