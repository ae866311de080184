namespace Symeza.Sync
{
    /// <summary>
    /// Vaste warden die al een operatie kan hebben binnen de synchronisatie
    /// </summary>
    public enum SyncOperationState
    {
        /// <summary>
        /// in operatie
        /// </summary>
        Active,
        /// <summary>
        /// synchronisatie goed verlopen
        /// </summary>
        SuccessFul,
        /// <summary>
        /// synchronisatie niet goed verlopen
        /// </summary>
        Error,
        /// <summary>
        /// wacht op interactie
        /// </summary>
        Wait
    }
}
