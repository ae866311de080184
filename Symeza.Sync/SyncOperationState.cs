namespace Symeza.Sync
{
    /// <summary>
    /// Vaste warden die al een operatie kan hebben binnen de synchronisatie
    /// </summary>
    public enum SyncOperationState
    {
        /// <summary>
        /// geen toestand
        /// </summary>
        None,
        /// <summary>
        /// in operatie
        /// </summary>
        Running,
        /// <summary>
        /// synchronisatie goed verlopen
        /// </summary>
        OK,
        /// <summary>
        /// synchronisatie niet goed verlopen
        /// </summary>
        Error,
        /// <summary>
        /// wacht op interactie
        /// </summary>
        Ready,
        /// <summary>
        /// opnieuw bezig na een fout
        /// </summary>
        Idle
    }
}
