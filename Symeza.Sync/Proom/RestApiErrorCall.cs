namespace Symeza.Sync.Proom
{
  /// <summary>
  /// The server call that last failed for an item, kept in syncitems.i_restapierror; nothing
  /// records a failed call yet, so every item carries None.
  /// </summary>
  public enum RestApiErrorCall
  {
    None = 0
  }
}
