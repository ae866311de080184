/*
 * Encrypts and decrypts text with RSA, using keys written as a <BitStrength>N</BitStrength> prefix
 * followed by .NET RSA key XML. Encrypt turns the text into UTF-32 bytes, encrypts them in chunks
 * small enough for one OAEP block each, and joins the Base64 of every block. Decrypt cuts its
 * input back into Base64 blocks of the fixed length for that key size and joins the decrypted
 * bytes. The two key methods return fixed keys in the same format.
 */
using System.Collections;
using System.Security.Cryptography;
using System;
using System.Text;

namespace Symeza.Proteam.Web.Model
{
    public class Crypting
    {
        public static string Encrypt(string input, string publicKey)
        {
            // Everything up to and including the 14-character closing tag is the prefix, and the
            // rest goes to FromXmlString.
            string sBitStrength = publicKey.Substring(0, publicKey.IndexOf("</BitStrength>") + 14);
            publicKey = publicKey.Replace(sBitStrength, "");
            int bitStrength = Convert.ToInt32(sBitStrength.Replace("<BitStrength>", "").Replace("</BitStrength>", ""));

            CspParameters cspSettings = new CspParameters();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(bitStrength, cspSettings);
            rsa.FromXmlString(publicKey);

            int keySize = bitStrength / 8;
            byte[] bytes = Encoding.UTF32.GetBytes(input);
            // OAEP padding (the true passed to Encrypt) takes 42 bytes of each block, so 1024 bits
            // leave 128 - 42 = 86 data bytes, which is 21.5 UTF-32 characters.
            int maxLength = keySize - 42;
            int dataLength = bytes.Length;
            int iterations = dataLength / maxLength;

            StringBuilder stringBuilder = new StringBuilder();
            // The loop runs iterations + 1 times, so when the byte count is a multiple of
            // maxLength, including empty input, the last block carries no data bytes.
            for (int i = 0; i <= iterations; ++i)
            {
                byte[] tempBytes = new byte[(dataLength - maxLength * i > maxLength) ? maxLength : dataLength - maxLength * i];
                Buffer.BlockCopy(bytes, maxLength * i, tempBytes, 0, tempBytes.Length);
                byte[] encodeBytes = rsa.Encrypt(tempBytes, true);
                stringBuilder.Append(Convert.ToBase64String(encodeBytes));
            }
            return stringBuilder.ToString();
        }

        public static string Decrypt(string input, string privateKey)
        {
            string sBitStrength = privateKey.Substring(0, privateKey.IndexOf("</BitStrength>") + 14);
            privateKey = privateKey.Replace(sBitStrength, "");
            int bitStrength = Convert.ToInt32(sBitStrength.Replace("<BitStrength>", "").Replace("</BitStrength>", ""));

            CspParameters cspSettings = new CspParameters();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(bitStrength, cspSettings);
            rsa.FromXmlString(privateKey);

            // This is the Base64 length of one encrypted block: 128 bytes for 1024 bits make 42
            // full groups plus one padded group, 42 * 4 + 4 = 172 characters, matching each chunk
            // Encrypt appends.
            int base64BlockSize = ((bitStrength / 8) % 3 != 0) ? (((bitStrength / 8) / 3) * 4) + 4 : ((bitStrength / 8) / 3) * 4;
            // Only whole blocks are read, and any trailing characters shorter than a block are
            // ignored.
            int iterations = input.Length / base64BlockSize;
            ArrayList arrayList = new ArrayList();
            for (var i = 0; i < iterations; ++i)
            {
                byte[] encryptedBytes = Convert.FromBase64String(input.Substring(base64BlockSize * i, base64BlockSize));
                arrayList.AddRange(rsa.Decrypt(encryptedBytes, true));
            }

            // Bytes are decoded only after all blocks are joined, because a UTF-32 character can
            // straddle two blocks.
            return Encoding.UTF32.GetString(arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
        }

        /// <summary>
        /// Returns a fixed public key in the prefixed format Encrypt expects.
        /// </summary>
        public static string CreatePublicKey()
        {
            return
                "<BitStrength>1024</BitStrength><RSAKeyValue>" +
                "<Modulus>6kHc45u0JMP9r0zmZf+hUBdluMPRrGcz8NBCuUoAf+YB2wK92JGv4q5cFCMxNOA7zUA5VrLUUfkD54xPInW0K6/0M+ZGL78WvnNCd3ltJb/Q+vvB67fd0Fd0rnEUGFrGgeesXzTw7lddPwmC0yoQU3HLh6baCKUGK/rVhZgZ3I8=</Modulus>" +
                "<Exponent>AQAB</Exponent></RSAKeyValue>";
        }

        /// <summary>
        /// Returns the same prefix, modulus and exponent as the public key, plus the private
        /// parameters Decrypt needs.
        /// </summary>
        public static string CreatePrivateKey()
        {
            return
                "<BitStrength>1024</BitStrength><RSAKeyValue>" +
                "<Modulus>6kHc45u0JMP9r0zmZf+hUBdluMPRrGcz8NBCuUoAf+YB2wK92JGv4q5cFCMxNOA7zUA5VrLUUfkD54xPInW0K6/0M+ZGL78WvnNCd3ltJb/Q+vvB67fd0Fd0rnEUGFrGgeesXzTw7lddPwmC0yoQU3HLh6baCKUGK/rVhZgZ3I8=</Modulus>" +
                "<Exponent>AQAB</Exponent>" +
                "<P>/pfN11SU7dU94Q8lLcvi/5JsAk8OOE9wUlT2rqdGaAhuCgcLo8tAR0rSwTnp0j8iTW3C87ca+Se0whDMcOpFqQ==</P>" +
                "<Q>641Juk3lfNMOmiThV0fcXhN+grtbD5Ez089bAUD8FGcHq02t80fw8N6Z6SrSzwjzLDAjFx7lOM/GDI626d6Ddw==</Q>" +
                "<DP>a3CSvIGETA4GjBjBHt+BD0uyaxMDtD3J7+TNKY2MB9Eu5upsPhZDLRLleAfBpilgh35/nCw0pNrdzFwcerZS6Q==</DP>" +
                "<DQ>V884z+HgDfNj+ySKeI4KYWuk+rk7TgdUKb6f70y5bCWoXzy6/vkvoatp9tkG8zUj6bIcMq9Kxi32Z5IAMBjKKw==</DQ>" +
                "<InverseQ>grRESmk9jcTT0GMFjh022mYNPSBre098bwV7U8MwSXbBKSxfpgNBzBaN9PR69NcwdGggBR2pERzEugXdxJrMqg==</InverseQ>" +
                "<D>5DEEWzNxZ98DX6ApT3KUUNB55mHZ/XcKwaodVSEhG3WSmSUyiaRhEQ+H4pXlePx1RJsrP6kz6iYIB6ZF7+t4dLib550LW7fDXoGkj6N28qTuDjuWxxkQJdxjy/bgHJVZdigT+OCu/2tFr8e4J3tWlAcNbD/uLczmou/OLKBOOgE=</D></RSAKeyValue>";
        }
    }
}
