/*
 * Wraps string.Format as extension methods on the format string itself, with the culture fixed to
 * either the current culture or the invariant culture.
 */
namespace Server.Extensions.System
{
    using global::System.Globalization;

    public static class StringExtensions
    {
        public static string CurrentFormat(this string source, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, source, args);
        }

        public static string InvariantFormat(this string source, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, source, args);
        }
    }
}
