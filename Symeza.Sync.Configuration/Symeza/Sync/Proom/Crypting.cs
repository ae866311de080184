/*
 * Binds short secrets to the current machine by prefixing them with the machine's UUID and an '@',
 * then RSA-encrypting the result and encoding it as Base64. Decrypt reverses this and compares the
 * prefix with the current machine. A match returns the payload. A prefix equal to the processor id
 * raises TheIdMustBeReplacedMessage, carrying the payload. Any other prefix raises
 * InvalidProcessorIDMessage. DecryptSave accepts the processor-id case and returns the payload.
 * Both ids are read lazily through WMI and cached in static fields. When WMI throws
 * NotImplementedException, they fall back to /etc/machine-id and an empty string.
 */
using Symeza.Sync;
using System;
using System.Linq;

namespace Symeza.Sync.Proom
{
  public class Crypting
  {
    /// <summary>
    /// DecryptSave tells the two failure kinds apart by this exact text, so the two messages must
    /// stay different.
    /// </summary>
    public static string InvalidProcessorIDMessage = "Invalid password";
    public static string TheIdMustBeReplacedMessage = "The id must be replaced";
    private static string _PCId = null;
    private static string _CPUId = null;

    private static string PCId
    {
      get
      {
        if (_PCId == null)
        {
          try
          {
            var mos = new System.Management.ManagementClass("Win32_ComputerSystemProduct");
            var moc = mos.GetInstances();
            // If the UUID value is null, _PCId stays null and the WMI query runs again on the next
            // read.
            _PCId = moc.OfType<System.Management.ManagementObject>().FirstOrDefault().Properties["UUID"].Value?.ToString();
          }
          catch (NotImplementedException)
          {
            // No WMI (Mono): the operating system's machine id stands in for the UUID.
            _PCId = System.IO.File.ReadAllText("/etc/machine-id").Trim();
          }
        }
        return _PCId;
      }
    }

    private static String CPUId
    {
      get
      {
        if (_CPUId == null)
        {
          try
          {
            System.Management.ManagementClass mc = new System.Management.ManagementClass("win32_processor");
            System.Management.ManagementObjectCollection moc = mc.GetInstances();
            _CPUId = moc.OfType<System.Management.ManagementObject>().FirstOrDefault().Properties["processorID"].Value.ToString();
          }
          catch (NotImplementedException)
          {
            // No WMI (Mono): there is no processor id to recognise.
            _CPUId = string.Empty;
          }
        }
        return _CPUId;
      }
    }

    internal static string Encrypt(string text)
    {
      // For example, PCId "U1" and text "pw" give the plaintext "U1@pw" before encryption.
      return Crypting.Encrypt(String.Format("{0}@{1}", PCId, text), Crypting.CreatePublicKey());
    }

    internal static string DecryptSave(string text)
    {
      try
      {
        return Crypting.Decrypt(text);
      }
      catch (ProomSecurityException sEx)
      {
        // Matching on the message text is how the processor-id case is recognised; every other
        // security failure is rethrown unchanged.
        if (sEx.Message == Crypting.TheIdMustBeReplacedMessage)
        {
          return sEx.AdditionalData;
        }
        else
        {
          throw;
        }
      }
    }

    internal static string Decrypt(string text)
    {
      if (!String.IsNullOrEmpty(text))
      {
        var decrypt = Crypting.Decrypt(text, Crypting.CreatePrivateKey());
        // Splits at the first '@', so an '@' inside the payload survives. Input with no '@' makes
        // Substring throw ArgumentOutOfRangeException.
        var PCId = decrypt.Substring(0, decrypt.IndexOf("@"));
        // When the current PCId is empty, any prefix is accepted. For example, data "C7@pw" read
        // on a machine with PCId "U1" and CPUId "C7" throws the replace-id exception carrying
        // "pw".
        if (PCId != Crypting.PCId && !String.IsNullOrEmpty(Crypting.PCId))
        {
          if (PCId == Crypting.CPUId)
          {
            // The payload is passed as the second argument, which DecryptSave reads back through
            // AdditionalData.
            throw new ProomSecurityException(Crypting.TheIdMustBeReplacedMessage, decrypt.Substring(decrypt.IndexOf("@") + 1));
          }
          else
          {
            throw new ProomSecurityException(Crypting.InvalidProcessorIDMessage);
          }
        }
        else
        {
          decrypt = decrypt.Substring(decrypt.IndexOf("@") + 1);
        }
        return decrypt;
      }
      // Null or empty input returns an empty string without touching the keys.
      return String.Empty;
    }

    private static string Encrypt(string text, string publicKey)
    {
      // A new provider is created on each call, and FromXmlString loads the given key into it.
      System.Security.Cryptography.RSACryptoServiceProvider cspp = new System.Security.Cryptography.RSACryptoServiceProvider(new System.Security.Cryptography.CspParameters());
      cspp.FromXmlString(publicKey);

      // false selects PKCS#1 v1.5 padding, which Decrypt must match. This padding also limits the
      // plaintext to the modulus size in bytes minus 11.
      byte[] data = cspp.Encrypt(System.Text.Encoding.UTF8.GetBytes(text), false);

      return Convert.ToBase64String(data);
    }

    private static string Decrypt(string text, string privateKey)
    {
      System.Security.Cryptography.RSACryptoServiceProvider cspp = new System.Security.Cryptography.RSACryptoServiceProvider(new System.Security.Cryptography.CspParameters());
      cspp.FromXmlString(privateKey);

      byte[] data = cspp.Decrypt(Convert.FromBase64String(text), false);

      return System.Text.Encoding.UTF8.GetString(data);
    }

    public static string CreatePublicKey()
    {
      // The Modulus and Exponent are the same as those in CreatePrivateKey, so output from Encrypt
      // decrypts with that key.
      return "<RSAKeyValue><Modulus>6kHc45u0JMP9r0zmZf+hUBdluMPRrGcz8NBCuUoAf+YB2wK92JGv4q5cFCMxNOA7zUA5VrLUUfkD54xPInW0K6/0M+ZGL78WvnNCd3ltJb/Q+vvB67fd0Fd0rnEUGFrGgeesXzTw7lddPwmC0yoQU3HLh6baCKUGK/rVhZgZ3I8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }

    internal static string CreatePrivateKey()
    {
      return "<RSAKeyValue><Modulus>6kHc45u0JMP9r0zmZf+hUBdluMPRrGcz8NBCuUoAf+YB2wK92JGv4q5cFCMxNOA7zUA5VrLUUfkD54xPInW0K6/0M+ZGL78WvnNCd3ltJb/Q+vvB67fd0Fd0rnEUGFrGgeesXzTw7lddPwmC0yoQU3HLh6baCKUGK/rVhZgZ3I8=</Modulus><Exponent>AQAB</Exponent><P>/pfN11SU7dU94Q8lLcvi/5JsAk8OOE9wUlT2rqdGaAhuCgcLo8tAR0rSwTnp0j8iTW3C87ca+Se0whDMcOpFqQ==</P><Q>641Juk3lfNMOmiThV0fcXhN+grtbD5Ez089bAUD8FGcHq02t80fw8N6Z6SrSzwjzLDAjFx7lOM/GDI626d6Ddw==</Q><DP>a3CSvIGETA4GjBjBHt+BD0uyaxMDtD3J7+TNKY2MB9Eu5upsPhZDLRLleAfBpilgh35/nCw0pNrdzFwcerZS6Q==</DP><DQ>V884z+HgDfNj+ySKeI4KYWuk+rk7TgdUKb6f70y5bCWoXzy6/vkvoatp9tkG8zUj6bIcMq9Kxi32Z5IAMBjKKw==</DQ><InverseQ>grRESmk9jcTT0GMFjh022mYNPSBre098bwV7U8MwSXbBKSxfpgNBzBaN9PR69NcwdGggBR2pERzEugXdxJrMqg==</InverseQ><D>5DEEWzNxZ98DX6ApT3KUUNB55mHZ/XcKwaodVSEhG3WSmSUyiaRhEQ+H4pXlePx1RJsrP6kz6iYIB6ZF7+t4dLib550LW7fDXoGkj6N28qTuDjuWxxkQJdxjy/bgHJVZdigT+OCu/2tFr8e4J3tWlAcNbD/uLczmou/OLKBOOgE=</D></RSAKeyValue>";
    }
  }
}
