namespace BelraLix
{
    /// <summary>ASCII character helpers for markup parameters.</summary>
    internal static class Ascii
    {
        /// <summary>The value of 0-9, a-f or A-F.</summary>
        public static bool TryHexDigit(char c, out byte value)
        {
            if (c >= '0' && c <= '9') value = (byte)(c - '0');
            else if (c >= 'a' && c <= 'f') value = (byte)(c - 'a' + 10);
            else if (c >= 'A' && c <= 'F') value = (byte)(c - 'A' + 10);
            else
            {
                value = 0;
                return false;
            }
            return true;
        }
    }
}
