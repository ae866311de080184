namespace Symeza.Sync
{
    public static class ProviderConfig
    {
        /// <summary>
        /// Debug switch: synchronise from the databases alone, without asking the providers.
        /// </summary>
        public static bool UseOnlyDatabases { get; set; }
    }
}
