// Stand-in for GSF.StringExtensions (Grid Solutions Framework).

namespace GSF
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null or blank is false; true and false in any case; a whole number is true when not zero.
        /// </summary>
        public static bool ParseBoolean(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            value = value.Trim();

            if (bool.TryParse(value, out bool result))
                return result;

            return long.TryParse(value, out long number) && number != 0L;
        }
    }
}
