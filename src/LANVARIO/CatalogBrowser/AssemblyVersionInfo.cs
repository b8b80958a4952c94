namespace LANVARIO.CatalogBrowser
{
    /// <summary>
    /// Version parts kept as string constants so they can be joined into one attribute string.
    /// </summary>
    class AssemblyVersionInfo
    {
        public const string MajorVersion = "4";
        public const string MinorVersion = "5";
        public const string BuildNumber = "0";
        public const string Revision = "1";
    }
}
