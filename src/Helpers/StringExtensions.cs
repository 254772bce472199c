namespace syberia.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Keeps the first character and writes '*' for each one after it; null or empty comes back as it is.
        /// </summary>
        public static string ToAsterisksObfuscate(this string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value[0] + new string('*', value.Length - 1);
        }
    }
}
