namespace Evmeto.AutomationPortal.Api.Domain;

public static class StringExtensions
{
    /// <summary>
    /// Fills a format string such as a resource message: "{0} {1}".WithArgs("Query", 5) gives
    /// "Query 5".
    /// </summary>
    public static string WithArgs(this string format, params object[] args)
    {
        return string.Format(format, args);
    }
}
