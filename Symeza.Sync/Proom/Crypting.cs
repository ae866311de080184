/*
 * Encrypts short strings with RSA after tagging them with an id of the current machine, and checks
 * that tag again on decryption. Encrypt puts the machine UUID and "@" before the text, encrypts
 * with the embedded public key and returns Base64. Decrypt reverses this with the embedded private
 * key, splits off the tag at the first "@" and compares it with the current machine's ids. Both
 * ids come from WMI and are kept in static fields once read as non-null. Where WMI throws
 * NotImplementedException, fallbacks are used. A tag mismatch raises SecurityException with one of
 * the two public messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Symeza.Sync.Proom
{
    public class Crypting
    {
        /// <summary>
        /// Message for a SecurityException when the stored tag matches neither the machine UUID nor
        /// the processor id; public and mutable, so callers can replace it.
        /// </summary>
        public static string InvalidProcessorIDMessage = "Invalid password";
        /// <summary>
        /// Message for data whose tag equals the processor id rather than the machine UUID.
        /// </summary>
        public static string TheIdMustBeReplacedMessage = "The id must be replaced";
        /// <summary>
        /// Null means not yet read; a null UUID value leaves it null, so WMI is queried again on
        /// the next access.
        /// </summary>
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
                        ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                        // Uses the first Win32_ComputerSystemProduct instance; the ?. keeps the
                        // cache null when UUID has no value.
                        _PCId = mc.GetInstances().OfType<ManagementObject>().FirstOrDefault().Properties["UUID"].Value?.ToString();
                    }
                    catch (NotImplementedException)
                    {
                        // No WMI (Mono): the operating system's machine id stands in for the UUID.
                        _PCId = File.ReadAllText("/etc/machine-id").Trim();
                    }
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
                    try
                    {
                        ManagementClass mc = new ManagementClass("win32_processor");
                        // Reads processorID from the first win32_processor instance.
                        _CPUId = mc.GetInstances().OfType<ManagementObject>().FirstOrDefault().Properties["processorID"].Value.ToString();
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
            // For text "abc" on a machine with UUID U, the encrypted plaintext is "U@abc"; with
            // PKCS#1 v1.5 padding it must fit the key's size limit or RSA throws
            // CryptographicException.
            return Encrypt(string.Format("{0}@{1}", PCId, text), CreatePublicKey());
        }

        /// <summary>
        /// Only delegates to Decrypt; no separate behaviour.
        /// </summary>
        internal static string DecryptSave(string text)
        {
            return Decrypt(text);
        }

        internal static string Decrypt(string text)
        {

            // Null or empty input returns an empty string without any decryption.
            if (!string.IsNullOrEmpty(text))
            {

                string source = Decrypt(text, CreatePrivateKey());
                // The tag ends at the first "@", so the payload may itself contain "@": "U@a@b"
                // gives id "U" and text "a@b". Without any "@", IndexOf returns -1 and Substring
                // throws.
                string id = source.Substring(0, source.IndexOf("@"));
                // When the current UUID is null or empty the check is skipped, so any tag is
                // accepted.
                if (id != PCId && !string.IsNullOrEmpty(PCId))
                {
                    // A tag equal to the processor id gets the "must be replaced" message rather
                    // than the invalid one.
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
            // FromXmlString replaces the key of the default provider; false selects PKCS#1 v1.5
            // instead of OAEP, and Decrypt must use the same padding.
            RSACryptoServiceProvider rsacsp = new RSACryptoServiceProvider(new CspParameters());
            rsacsp.FromXmlString(publicKey);
            byte[] originalData = System.Text.Encoding.UTF8.GetBytes(text);
            byte[] result = rsacsp.Encrypt(originalData, false);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Needs the private key parts; the public key alone cannot decrypt.
        /// </summary>
        private static string Decrypt(string text, string privateKey)
        {
            RSACryptoServiceProvider rsacsp = new RSACryptoServiceProvider(new CspParameters());
            rsacsp.FromXmlString(privateKey);
            byte[] originalData = rsacsp.Decrypt(System.Convert.FromBase64String(text), false);
            return Encoding.UTF8.GetString(originalData);
        }


        /// <summary>
        /// Holds only Modulus and Exponent, enough for encryption; CreatePrivateKey adds the same
        /// modulus plus the private parts.
        /// </summary>
        public static string CreatePublicKey()
        {
            return "<RSAKeyValue><Modulus>6kHc45u0JMP9r0zmZf+hUBdluMPRrGcz8NBCuUoAf+YB2wK92JGv4q5cFCMxNOA7zUA5VrLUUfkD54xPInW0K6/0M+ZGL78WvnNCd3ltJb/Q+vvB67fd0Fd0rnEUGFrGgeesXzTw7lddPwmC0yoQU3HLh6baCKUGK/rVhZgZ3I8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        }

        internal static string CreatePrivateKey()
        {
            return "<RSAKeyValue><Modulus>6kHc45u0JMP9r0zmZf+hUBdluMPRrGcz8NBCuUoAf+YB2wK92JGv4q5cFCMxNOA7zUA5VrLUUfkD54xPInW0K6/0M+ZGL78WvnNCd3ltJb/Q+vvB67fd0Fd0rnEUGFrGgeesXzTw7lddPwmC0yoQU3HLh6baCKUGK/rVhZgZ3I8=</Modulus><Exponent>AQAB</Exponent><P>/pfN11SU7dU94Q8lLcvi/5JsAk8OOE9wUlT2rqdGaAhuCgcLo8tAR0rSwTnp0j8iTW3C87ca+Se0whDMcOpFqQ==</P><Q>641Juk3lfNMOmiThV0fcXhN+grtbD5Ez089bAUD8FGcHq02t80fw8N6Z6SrSzwjzLDAjFx7lOM/GDI626d6Ddw==</Q><DP>a3CSvIGETA4GjBjBHt+BD0uyaxMDtD3J7+TNKY2MB9Eu5upsPhZDLRLleAfBpilgh35/nCw0pNrdzFwcerZS6Q==</DP><DQ>V884z+HgDfNj+ySKeI4KYWuk+rk7TgdUKb6f70y5bCWoXzy6/vkvoatp9tkG8zUj6bIcMq9Kxi32Z5IAMBjKKw==</DQ><InverseQ>grRESmk9jcTT0GMFjh022mYNPSBre098bwV7U8MwSXbBKSxfpgNBzBaN9PR69NcwdGggBR2pERzEugXdxJrMqg==</InverseQ><D>5DEEWzNxZ98DX6ApT3KUUNB55mHZ/XcKwaodVSEhG3WSmSUyiaRhEQ+H4pXlePx1RJsrP6kz6iYIB6ZF7+t4dLib550LW7fDXoGkj6N28qTuDjuWxxkQJdxjy/bgHJVZdigT+OCu/2tFr8e4J3tWlAcNbD/uLczmou/OLKBOOgE=</D></RSAKeyValue>";
        }



    }
}
