using System.Security;

namespace Symeza.Sync.Proom
{
  /// <summary>
  /// A security error that carries the data needed to repair it, e.g. the plain text of a
  /// stored value that must be encrypted again.
  /// </summary>
  public class ProomSecurityException : SecurityException
  {
    public ProomSecurityException(string message) : base(message)
    {
    }

    public ProomSecurityException(string message, string additionalData) : base(message)
    {
      AdditionalData = additionalData;
    }

    public string AdditionalData { get; }
  }
}
