namespace Symeza.Sync
{
    /// <summary>
    /// The kind of a data provider; DataProvidersContainer finds a provider by it.
    /// </summary>
    public enum ProviderType
    {
        LocalFilesystem,
        RemoteFilesystem
    }
}
