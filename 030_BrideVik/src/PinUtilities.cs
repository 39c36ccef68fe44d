namespace BrideVik
{
    /// <summary>
    /// Creates the random pins and passwords handed out when an operator device registers.
    /// </summary>
    public static class PinUtilities
    {
        public static string CreatePin()
        {
            return RandomIdGenerator.GetRandomString(6, "0123456789");
        }

        public static string CreatePassword()
        {
            return RandomIdGenerator.GetRandomString(16, "0123456789abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ");
        }
    }
}
