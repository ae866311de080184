namespace Symeza.Sync
{
    /// <summary>
    /// An entry a provider reports to the synchroniser.
    /// </summary>
    public interface INotifyData
    {
        string Id { get; }

        string IdParent { get; }

        string Name { get; }

        string Version { get; }

        ChangeType Change { get; }

        bool IsFolder { get; }

        long Size { get; }
    }
}
