namespace braraVia.Common
{
    /// <summary>
    /// Operating system information.
    /// </summary>
    public static class OS
    {
        /// <summary>True in a 64-bit process.</summary>
        public static bool Is64Bit => System.Environment.Is64BitProcess;
    }
}
