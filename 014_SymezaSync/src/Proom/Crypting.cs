using System;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Symeza.Sync.Proom
{
    /// <summary>
    /// Values are RSA-encrypted with PKCS#1 v1.5 padding and prefixed with the computer's UUID, so
    /// a settings file only decrypts as valid on the machine that wrote it.
    /// </summary>
    public class Crypting
    {
        public static string InvalidProcessorIDMessage = "Invalid password";
        public static string TheIdMustBeReplacedMessage = "The id must be replaced";
        private static string _PCId = null;
        private static string _CPUId = null;

        private static string PCId
        {
            get
            {
                // The WMI lookup runs once per process and is then cached. A null UUID value
                // leaves the cache null, so the lookup is repeated.
                if (_PCId == null)
                {
                    ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                    _PCId = mc.GetInstances().OfType<ManagementObject>().FirstOrDefault().Properties["UUID"].Value?.ToString();
                }
                return _PCId;
            }
        }

        private static string CPUId
        {
            get
            {
                if (_CPUId == null)
                {
                    ManagementClass mc = new ManagementClass("win32_processor");
                    _CPUId = mc.GetInstances().OfType<ManagementObject>().FirstOrDefault().Properties["processorID"].Value.ToString();
                }
                return _CPUId;
            }
        }

        internal static string Encrypt(string text)
        {
            // Format is "<UUID>@<text>". The combined UTF-8 bytes must fit the key's maximum
            // PKCS#1 v1.5 payload, or Encrypt throws.
            return Encrypt(string.Format("{0}@{1}", PCId, text), CreatePublicKey());
        }

        internal static string DecryptSave(string text)
        {
            return Decrypt(text);
        }

        internal static string Decrypt(string text)
        {

            if (!string.IsNullOrEmpty(text))
            {

                string source = Decrypt(text, CreatePrivateKey());
                // Uses the first "@", so the stored text itself may contain "@".
                string id = source.Substring(0, source.IndexOf("@"));
                // The id check is skipped when this machine reports no UUID.
                if (id != PCId && !string.IsNullOrEmpty(PCId))
                {
                    // An id equal to the processor id gets a distinct message so callers can tell
                    // that the value must be saved again.
                    if (id == CPUId)
                    {
                        throw new SecurityException(TheIdMustBeReplacedMessage);
                    }
                    else throw new SecurityException(InvalidProcessorIDMessage);

                }
                source = source.Substring(source.IndexOf("@") + 1);
                return source;

            }
            else
            {
                return string.Empty;
            }

        }

        private static string Encrypt(string text, string publicKey)
        {
            RSACryptoServiceProvider rsacsp = new RSACryptoServiceProvider(new CspParameters());
            rsacsp.FromXmlString(publicKey);
            byte[] originalData = System.Text.Encoding.UTF8.GetBytes(text);
            // The false argument selects PKCS#1 v1.5 padding, not OAEP; Decrypt must use the same
            // setting.
            byte[] result = rsacsp.Encrypt(originalData, false);
            return Convert.ToBase64String(result);
        }

        private static string Decrypt(string text, string privateKey)
        {
            RSACryptoServiceProvider rsacsp = new RSACryptoServiceProvider(new CspParameters());
            rsacsp.FromXmlString(privateKey);
            byte[] originalData = rsacsp.Decrypt(System.Convert.FromBase64String(text), false);
            return Encoding.UTF8.GetString(originalData);
        }


        public static string CreatePublicKey()
        {
            return "<RSAKeyValue><Modulus>x0LFHBk7tTg29AHvDcU8RlEf9/rl0s8LMhp/88n+p2lunmn9fjpMzh4f/vaqHEbHCo7vrDhlThFoXJfCcvdPgU20NZsVJI648VU03P5tFxCMPVEO5rcArWoAinRvQwuwsQ704s/4cF8alwbgVkPuc3+A0t97fJ0uymVR2WU7/zM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        }

        internal static string CreatePrivateKey()
        {
            return "<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
        }



    }
}
