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
            string sBitStrength = publicKey.Substring(0, publicKey.IndexOf("</BitStrength>") + 14);
            publicKey = publicKey.Replace(sBitStrength, "");
            int bitStrength = Convert.ToInt32(sBitStrength.Replace("<BitStrength>", "").Replace("</BitStrength>", ""));

            CspParameters cspSettings = new CspParameters();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(bitStrength, cspSettings);
            rsa.FromXmlString(publicKey);

            int keySize = bitStrength / 8;
            byte[] bytes = Encoding.UTF32.GetBytes(input);
            int maxLength = keySize - 42;
            int dataLength = bytes.Length;
            int iterations = dataLength / maxLength;

            StringBuilder stringBuilder = new StringBuilder();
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

            int base64BlockSize = ((bitStrength / 8) % 3 != 0) ? (((bitStrength / 8) / 3) * 4) + 4 : ((bitStrength / 8) / 3) * 4;
            int iterations = input.Length / base64BlockSize;
            ArrayList arrayList = new ArrayList();
            for (var i = 0; i < iterations; ++i)
            {
                byte[] encryptedBytes = Convert.FromBase64String(input.Substring(base64BlockSize * i, base64BlockSize));
                arrayList.AddRange(rsa.Decrypt(encryptedBytes, true));
            }

            return Encoding.UTF32.GetString(arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
        }

        public static string CreatePublicKey()
        {
            string publicKey =
                "<BitStrength>1024</BitStrength><RSAKeyValue>" +
                "<Modulus>x0LFHBk7tTg29AHvDcU8RlEf9/rl0s8LMhp/88n+p2lunmn9fjpMzh4f/vaqHEbHCo7vrDhlThFoXJfCcvdPgU20NZsVJI648VU03P5tFxCMPVEO5rcArWoAinRvQwuwsQ704s/4cF8alwbgVkPuc3+A0t97fJ0uymVR2WU7/zM=</Modulus>" +
                "<Exponent>AQAB</Exponent></RSAKeyValue>";

            return publicKey;
        }

        public static string CreatePrivateKey()
        {
            string privateKey =
                "<BitStrength>1024</BitStrength><RSAKeyValue>" +
                "<Modulus>x0LFHBk7tTg29AHvDcU8RlEf9/rl0s8LMhp/88n+p2lunmn9fjpMzh4f/vaqHEbHCo7vrDhlThFoXJfCcvdPgU20NZsVJI648VU03P5tFxCMPVEO5rcArWoAinRvQwuwsQ704s/4cF8alwbgVkPuc3+A0t97fJ0uymVR2WU7/zM=</Modulus>" +
                "<Exponent>AQAB</Exponent>" +
                "<P>RSA_P_PLACEHOLDER</P>" +
                "<Q>RSA_Q_PLACEHOLDER</Q>" +
                "<DP>RSA_DP_PLACEHOLDER</DP>" +
                "<DQ>RSA_DQ_PLACEHOLDER</DQ>" +
                "<InverseQ>RSA_INVERSEQ_PLACEHOLDER</InverseQ>" +
                "<D>RSA_D_PLACEHOLDER</D></RSAKeyValue>";

            return privateKey;
        }
    }
}
