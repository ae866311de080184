using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace Symeza.Sync.IO
{
    /// <summary>
    /// A single MD5 instance is shared, and ComputeHash is not safe to call concurrently on one
    /// instance.
    /// </summary>
    public class HashClass
    {
        static readonly MD5 Md5 = MD5.Create();
        /// <summary>
        /// Returns the hash as hyphenated hex, or the exception message if the file cannot be read,
        /// so callers cannot tell an error from a hash by its type. FileShare.ReadWrite lets files
        /// already open for writing be read.
        /// </summary>
        public static string GetHash(FileInfo file)
        {
            string result;
            try
            {
                byte[] hashResult;
                using (var readerB = new StreamReader(new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    hashResult = Md5.ComputeHash(readerB.BaseStream);
                }
                result = BitConverter.ToString(hashResult);
            }
            catch (System.Security.SecurityException se)
            {
                result = se.Message;
            }
            catch (System.IO.IOException ioe)
            {
                result = ioe.Message;
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }

        static byte[] StringToByteArray(string str)
        {  return new ASCIIEncoding().GetBytes(str); }

        /// <summary>
        /// Non-ASCII characters become '?' before hashing, so names differing only in such
        /// characters hash the same.
        /// </summary>
        public static string GetHash(string name)
        {
            try
            {
                return BitConverter.ToString(Md5.ComputeHash(StringToByteArray(name)));
            }
            catch (System.Security.SecurityException se) { return se.Message; }
            catch (IOException ioe) { return ioe.Message; }
        }
    }
}
