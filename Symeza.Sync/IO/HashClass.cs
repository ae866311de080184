using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace Symeza.Sync.IO
{
    /// <summary>
    /// A single MD5 instance is shared; ComputeHash is not safe to call concurrently on one
    /// instance, so each call holds it locked.
    /// </summary>
    public class HashClass
    {
        static readonly MD5 Md5 = MD5.Create();
        /// <summary>
        /// Returns the hash as hyphenated hex, or null if the file cannot be read. FileShare.ReadWrite
        /// lets files already open for writing be read.
        /// </summary>
        public static string GetHash(FileInfo file)
        {
            string result;
            try
            {
                byte[] hashResult;
                using (var reader = new StreamReader(new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    lock (Md5)
                        hashResult = Md5.ComputeHash(reader.BaseStream);
                }
                result = BitConverter.ToString(hashResult);
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        static byte[] StringToByteArray(string str)
        {  return new UTF8Encoding().GetBytes(str); }

        /// <summary>
        /// The name is hashed as UTF-8, which gives an ASCII name the same bytes as ASCII did.
        /// </summary>
        public static string GetHash(string name)
        {
            try
            {
                lock (Md5)
                    return BitConverter.ToString(Md5.ComputeHash(StringToByteArray(name)));
            }
            catch (System.Security.SecurityException se) { return se.Message; }
            catch (IOException ioe) { return ioe.Message; }
        }
    }
}
