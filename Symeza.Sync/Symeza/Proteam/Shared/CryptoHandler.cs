/*
 * SHA-256 hashing helpers: a string is encoded as UTF-16, hashed and Base64 encoded. CryptPassword
 * and CalculateChecksum put the PRIVATEKEY constant in front of their input before hashing.
 * CalculateChecksum joins a file id, member id and flags into one string, and GiveCheckSum cuts
 * that string's hash to three characters. ANONYMOUS_USER_ID is a fixed GUID that CalculateChecksum
 * treats specially.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Symeza.Proteam.Shared
{
    /// <summary>
    /// Handlers for cryptographic operations
    /// </summary>
    public class CryptoHandler
    {
        /// <summary>
        /// Own privatekey for temporary cryptographic use
        /// </summary>
        public const string PRIVATEKEY = "CHECKSUM_KEY_PLACEHOLDER";

        /// <summary>
        /// A new Guid is built on each access; Guid equality compares values, so comparisons
        /// against it still match.
        /// </summary>
        public static Guid ANONYMOUS_USER_ID
        {
            get
            {
                return new Guid("00000000-0000-0000-0000-000000000002");
            }
        }
        /// <summary>
        /// The same member id and password always give the same 44-character Base64 string, since a
        /// 32-byte SHA-256 hash encodes to 44 characters.
        /// </summary>
        public static string CryptPassword(Guid memberId, string password)
        {
            return CryptoHandler.EncryptText(string.Format("{0}{1}{2}", PRIVATEKEY, memberId, password));
        }

        /// <summary>
        /// Gives the check sum for a string
        /// </summary>
        /// <param name="text">string to be used</param>
        /// <returns>first 3 characters of the encrypted</returns>
        public static string GiveCheckSum(string text)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            SHA256 sha256Hasher = new SHA256Managed();
            string secretKey = Convert.ToBase64String(sha256Hasher.ComputeHash(encoding.GetBytes(text)));
            // \W removes non-word characters such as the Base64 "+", "/" and "=" padding before
            // the first three characters are taken.
            string result = Regex.Replace(secretKey, @"\W", string.Empty);

            return result.Substring(0, 3);
        }

        public static string EncryptText(string text)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            SHA256 sha256Hasher = new SHA256Managed();
            return Convert.ToBase64String(sha256Hasher.ComputeHash(encoding.GetBytes(text)));
        }

        public static string CalculateChecksum(Guid fileId, Guid memberId, bool publicCheck, bool downLoadFromRecycleBin)
        {
            StringBuilder stringBuilder = new StringBuilder();

            //Start with static string for safety!
            stringBuilder.Append(PRIVATEKEY);
            stringBuilder.Append(fileId);

            // For the anonymous id the member id is left out and the recycle-bin flag is never
            // added; bools append as "True" or "False".
            if (!memberId.Equals(CryptoHandler.ANONYMOUS_USER_ID))
            {
                stringBuilder.Append(memberId);
            }

            stringBuilder.Append(publicCheck);

            if (!memberId.Equals(CryptoHandler.ANONYMOUS_USER_ID))
            {
                if (downLoadFromRecycleBin)
                {
                    stringBuilder.Append(downLoadFromRecycleBin);
                }
            }

            if (!string.IsNullOrEmpty(stringBuilder.ToString()))
            {
                return GiveCheckSum(stringBuilder.ToString());
            }

            return string.Empty;
        }
    }
}
